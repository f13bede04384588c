/*
 * Runs one scene-wide overlay for modal dialogs, stacked notifications and battle pausing. Awake
 * stores the component in a static instance, and the static dialog, mask and notification calls
 * act on it; before Awake or after OnDestroy they log an error and return. When Start runs,
 * dialogs queued with DelayedDialog are shown one at a time, each after the previous one closes.
 * After that, while a BattleManager exists, Start checks the Menu button every frame to toggle
 * pause. Pausing is skipped while a dialog is open.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SystemMenu : MonoBehaviour
{
	public GameObject mask = null;
	public GameObject dialog = null;
	public UILabel dialogTitle = null;
	public UILabel dialogContent = null;
	public UILabel dialogButtonLabel = null;
	public UIButton dialogButton = null;
	public UILabel yesButtonLabel = null;
	public UIButton yesButton = null;
	public UILabel noButtonLabel = null;
	public UIButton noButton = null;
	public GameObject notificationRoot = null;
	public GameObject notificationPrefab = null;
	public GameObject pause = null;
	public AudioClip pauseSE = null;
	public AudioClip unpauseSE = null;
	public UnityEngine.Audio.AudioMixerSnapshot snapDefault = null;
	public UnityEngine.Audio.AudioMixerSnapshot snapPaused = null;

	/// <summary>
	/// Y position handed to each new notification's Setup. Awake sets it to -336, and Start sets it
	/// to -316 when a battle is running.
	/// </summary>
	float notificationBaseLine = 0.0f;
	/// <summary>
	/// Notifications in creation order. Destroyed ones compare as null in Unity, so Notify drops
	/// them from the front.
	/// </summary>
	Queue<SystemNotification> noteQueue = null;
	/// <summary>
	/// Cleared in OnDestroy only if it still points here, so a newer SystemMenu that already
	/// replaced it stays registered.
	/// </summary>
	static SystemMenu instance = null;

	// 遅延ダイアログ
	static Queue<System.Action> delayedDialogQueue = new Queue<System.Action>();

	void Awake()
	{
		instance = this;
		notificationBaseLine = -336.0f;
		noteQueue = new Queue<SystemNotification>();
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	void OnApplicationFocus(bool focused)
	{
		// Pauses only on focus loss, with auto-pause enabled, while offline. Regaining focus does
		// not unpause; the player resumes from the menu.
		if (!focused && SaveData.autoPauseBackground && !NetworkManager.isOnline)
		{
			Pause(true);
		}
	}
	/// <summary>
	/// Ignored outside battle and while a dialog is open, so pausing can never hide or overlap a
	/// dialog. The sound, mixer snapshot, battle state, mask and pause panel all follow the same
	/// flag.
	/// </summary>
	void Pause(bool paused)
	{
		// 戦闘中でないかダイアログを開いていたら何もしない
		if (!BattleManager.exists || dialog.activeSelf)
			return;

		SoundManager.PlaySE(paused ? pauseSE : unpauseSE);
		if(paused)
		{
			snapPaused.TransitionTo(0.0f);
		}
		else
		{
			snapDefault.TransitionTo(0.0f);
		}

		BattleManager.instance.Pause(paused);
		mask.SetActive(paused);
		pause.SetActive(paused);
		TweenAlpha.Begin(mask, 0.1f, 1.0f, 0.0f);
	}

	/// <summary>
	/// The queue is static, so dialogs queued before a scene change are shown here. If a queued
	/// action opens no dialog, the inner wait ends at once.
	/// </summary>
	IEnumerator Start()
	{
		// ダイアログキューを順に表示する
		while(delayedDialogQueue.Count > 0)
		{
			delayedDialogQueue.Dequeue().Invoke();
			while(dialog.activeSelf)// ダイアログを開いている間は待機
				yield return null;
		}

		// 戦闘中なら入力待ち
		BattleManager battleManager = BattleManager.instance;
		if (battleManager != null)
		{
			SystemMenu.SetNotificationBaseLine(-316.0f);

			// Uses Unity's object-to-bool test, so the loop ends when the BattleManager captured
			// above is destroyed.
			for(;battleManager;)
			{
				// Menu ボタンが押されたらポーズ状態を反転
				if (Input.GetButtonDown("Menu"))
					Pause(!battleManager.isPaused);
				yield return null;
			}
		}
	}

	public void ResumeBattle()
	{
		// 戦闘中でなければ何もしない
		if (!BattleManager.exists)
			return;

		Pause(false);
	}
	/// <summary>
	/// The scenario check comes first, so a scenario battle reloads SaveData whatever its game
	/// mode. Each branch leaves the battle differently.
	/// </summary>
	public void AbortBattle()
	{
		// 戦闘中でなければ何もしない
		if (!BattleManager.exists)
			return;

		SoundManager.CancelSE();
		if (EventManager.exists)
		{// シナリオステージのときはデータを戻す
			// NOTE: データを戻さない場合、ステータス(攻防)、スロット内容、メダル位置が残ってしまう。
			SaveData.Load();
			SoundManager.FadeOut(0.5f);
			StageDB.GotoScene("Scenario");
		}
		else if (BattleManager.instance.battleData.gameMode == BattleData.GameMode.SingleChallenge)
		{// チャレンジステージのときは記録をなしにしてチャレンジ選択に戻る
			SoundManager.FadeOut(0.5f);
			StageDB.GotoScene("Challenge");
		}
		else if (NetworkManager.isOnline)
		{// オンライン対戦時はキャンセルして戻る
			NetworkManager.CancelBattle();
		}
		else
		{// ゲーム自体をやめる
			StageDB.GotoScene("Title");
		}
	}
	public void QuitGame()
	{
		Application.Quit();
	}

	/// <summary>
	/// Hides the dialog without resetting its buttons, unlike CloseDialog.
	/// </summary>
	public static void ShowMask(bool shown)
	{
		if( instance == null )
		{
			Debug.LogError("SystemMenu.ShowMask was called but instance == null.");
			return;
		}
		instance.mask.SetActive(shown);
		instance.dialog.SetActive(false);
	}

	void CloseDialog()
	{
		// A zero-length tween sets the mask alpha to 0 at once, so the next dialog's fade starts
		// from transparent.
		TweenAlpha.Begin(mask, 0.0f, 0.0f, 0.0f);
		mask.SetActive(false);
		dialog.SetActive(false);
		// これないと次ダイアログ表示したときにボタンの面積が拡大する
		dialogButton.gameObject.SetActive(false);
		yesButton.gameObject.SetActive(false);
		noButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Only queues the dialog; it appears when the next SystemMenu's Start drains the queue, with a
	/// notice sound.
	/// </summary>
	public static void DelayedDialog(string title, string content)
	{
		delayedDialogQueue.Enqueue( () => {
			SoundManager.NoticeSE();// 通知音
			ShowDialog(title, content);
		} );
	}

	/// <summary>
	/// False when there is no instance, otherwise whether the dialog is active.
	/// </summary>
	public static bool isDialogBusy{ get{ return (instance && instance.dialog.activeSelf); } }

	public static void ShowDialog(string title, string content)
	{
		ShowDialog(title, content, "ＯＫ");
	}
	public static void ShowDialog(string title, string content, string button)
	{
		ShowDialog(title, content, button, null);
	}
	/// <summary>
	/// Set replaces the listeners left by the previous dialog, so old callbacks cannot fire.
	/// CloseDialog is registered before the callback, so the callback runs after the dialog has
	/// closed and may open another one.
	/// </summary>
	public static void ShowDialog(string title, string content, string button, EventDelegate.Callback callback)
	{
		if(instance == null)
		{
			Debug.LogError("SystemMenu.ShowDialog was called but instance == null.");
			return;
		}

		instance.mask.SetActive(true);
		TweenAlpha.Begin(instance.mask, 0.1f, 1.0f, 0.0f);
		instance.dialog.SetActive(true);
		instance.dialogTitle.text = title;
		instance.dialogContent.text = content;
		instance.dialogButton.gameObject.SetActive(true);
		instance.dialogButtonLabel.text = button;
		EventDelegate.Set( instance.dialogButton.onClick, new EventDelegate(instance.CloseDialog) );
		if(callback != null)
		{
			EventDelegate.Add( instance.dialogButton.onClick, new EventDelegate(callback) );
		}
	}
	/// <summary>
	/// The single OK button stays inactive here. Each button closes the dialog before running its
	/// own callback, and a null noCallback just closes it.
	/// </summary>
	public static void ShowYesNoDialog(string title, string content, string yesButton, EventDelegate.Callback yesCallback, string noButton, EventDelegate.Callback noCallback = null)
	{
		if(instance == null)
		{
			Debug.LogError("SystemMenu.ShowDialog was called but instance == null.");
			return;
		}
		
		instance.mask.SetActive(true);
		TweenAlpha.Begin(instance.mask, 0.1f, 1.0f, 0.0f);
		instance.dialog.SetActive(true);
		instance.dialogTitle.text = title;
		instance.dialogContent.text = content;
		instance.yesButton.gameObject.SetActive(true);
		instance.noButton.gameObject.SetActive(true);
		instance.yesButtonLabel.text = yesButton;
		EventDelegate.Set( instance.yesButton.onClick, new EventDelegate(instance.CloseDialog) );
		if(yesCallback != null)
		{
			EventDelegate.Add( instance.yesButton.onClick, new EventDelegate(yesCallback) );
		}
		instance.noButtonLabel.text = noButton;
		EventDelegate.Set( instance.noButton.onClick, new EventDelegate(instance.CloseDialog) );
		if(noCallback != null)
		{
			EventDelegate.Add( instance.noButton.onClick, new EventDelegate(noCallback) );
		}
	}

	public static void SetNotificationBaseLine(float y)
	{
		if(instance == null)
		{
			Debug.LogError("SystemMenu.SetNotificationBaseLine was called but instance == null.");
			return;
		}

		instance.notificationBaseLine = y;
	}
	/// <summary>
	/// Example: with two live notes queued, both move up one step and the new note sits at the
	/// baseline behind them. Only destroyed notes at the front are dequeued.
	/// </summary>
	public static void Notify(string content)
	{
		if(instance == null)
		{
			Debug.LogError("SystemMenu.Notify was called but instance == null.");
			return;
		}

		SystemNotification note = NGUITools.AddChild(instance.notificationRoot, instance.notificationPrefab).GetComponent<SystemNotification>();
		note.Setup(instance.notificationBaseLine, content);
		while(instance.noteQueue.Count > 0 && !instance.noteQueue.Peek())
		{
			instance.noteQueue.Dequeue();
		}
		foreach(SystemNotification visible in instance.noteQueue)
		{
			visible.MoveUp();
		}
		instance.noteQueue.Enqueue(note);
	}
	/// <summary>
	/// Same steps as the other Notify overload, except that the colour is passed to Setup.
	/// </summary>
	public static void Notify(string content, Color color)
	{
		if (instance == null)
		{
			Debug.LogError("SystemMenu.Notify was called but instance == null.");
			return;
		}

		SystemNotification note = NGUITools.AddChild(instance.notificationRoot, instance.notificationPrefab).GetComponent<SystemNotification>();
		note.Setup(instance.notificationBaseLine, content, color);
		while (instance.noteQueue.Count > 0 && !instance.noteQueue.Peek())
			instance.noteQueue.Dequeue();
		foreach (SystemNotification visible in instance.noteQueue)
			visible.MoveUp();
		instance.noteQueue.Enqueue(note);
	}
};
