/*
 * Runs the scenario and chapter selection screen as a rotating wheel of panels. It has two modes:
 * currentChapterID 0 means scenario selection, and any positive value means chapter selection
 * inside the panel for currentScenarioID (both IDs are 1-based). Awake takes the starting IDs from
 * EventManager, creating it from a prefab if absent, and Start opens the matching mode and adds
 * NEW signs for newly unlocked content. Arrow, click and button handlers change the IDs, then call
 * the rotate, open or close routines, which tween panel colours, depths and rotations.
 * SetupChapterInfo refreshes the chapter display, and Decide hands the choice to
 * EventManager.Begin.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

/// <summary>
/// Chapter tile that forwards hover and click to its ScenarioMenu. The menu recolours it through
/// the sprite and tween cached in Awake from components on the same object.
/// </summary>
public class ScenarioChapterPanel : MonoBehaviour {
	public ScenarioMenu menu;
	public int chapterID;

	private UISprite sprite_;
	public UISprite sprite { get { return sprite_; } private set { sprite_ = value; } }

	private TweenColor tween_;
	public TweenColor tween { get { return tween_; } private set { tween_ = value; } }

	private void Awake() {
		sprite = GetComponent<UISprite>();
		tween = GetComponent<TweenColor>();
	}

	private void OnHover(bool isOver) {
		// The selected chapter does not grow on hover, so its scale stays at one.
		if (menu.currentChapterID == chapterID) return;
		transform.localScale = isOver ? new Vector3(1.03f, 1.05f, 1) : Vector3.one;
	}
   
	private void OnClick() {
		// Scale is reset before selecting, because once this tile is current OnHover ignores it
		// and could never shrink it back.
		transform.localScale = Vector3.one;
		menu.SelectChapter(chapterID);
	}
}

public class ScenarioMenu : MonoBehaviour {
	public BattleData battleData;		// バトルデータ
	public EventDB eventDB;				// イベント情報
	public StageDB stageDB;				// ステージ情報
	public GameObject eventManagerPrefab;		// EventManagerがなければ生成
	public AudioClip wheelSE;			// ホイールを回転する時の音
	
	public GameObject wheelRoot;
	public UIButton wheelUp;
	public UIButton wheelDown;
	public UIButton wheelClose;
	
	public ScenarioPanel[] scenarioPanel;	// 各シナリオパネルへの参照
	public AudioClip newChapterSE;			// 増加章アニメーション開始時の音
	public GameObject newSignPrefab;		// 新規シナリオ/新規章到達時に生成するNEW注目ラベルプレハブ

	public UITweener chapterInfoTween;		// 章情報表示を制御するトゥイーナー

	public UISprite scenarioTitle;			// シナリオ表題ラベル
	public string[] scenarioTitleSpriteName;// 表示シナリオとシナリオ表題スプライトの対応表

	public UISprite stageNamePanel;			// ステージ名パネル

	public float textPlotDelay;				// テキストの表示間隔
	public UILabel chapterDesc;				// 章完了要件説明

	public UISprite tutorialDisp;			// チュートリアルメッセージ表示の有効無効を変えるスプライト

	public UILabel eventProgress;			// イベント達成度表示

	public GameObject eventFlagSelector;	// 選択中イベントフラグへの参照
	public UIButton[] eventFlags;			// ボタン化したイベントフラグへの参照
	public string[] eventFlagSpriteName;	// 達成度に対するスプライト名の対応表

	public GameObject eventFaceTitle;		// 達成条件キャラクターのテキスト
	public UITexture[] eventFaceIcons;		// 該当キャラクター表示

	////////////////////////////////////////////////////////////////

	// 現在のシナリオID
	private int _currentScenarioID;
	public int currentScenarioID { get { return _currentScenarioID; } private set { _currentScenarioID = value; } }
	// 現在のチャプターID（0ならシナリオ選択画面）
	private int _currentChapterID;
	public int currentChapterID { get { return _currentChapterID; } private set { _currentChapterID = value; } }
	// 現在選択してる章のイベントインデックス
	private int _currentTriggerIndex;
	public int currentTriggerIndex { get { return _currentTriggerIndex; } private set { _currentTriggerIndex = value; } }

	// シナリオ選択中判定
	private bool isScenarioSelectMode { get { return currentChapterID == 0; } }
	// 現在のシナリオパネルへの参照
	private ScenarioPanel currentScenarioPanel { get { return scenarioPanel[currentScenarioID-1]; } }

	////////////////////////////////////////////////////////////////

	// シナリオ選択ホイールをcurrentScenarioIDが示すパネルに合わせて回す
	private void RotateWheelToCurrentScenario(bool tween) {
		// シナリオの端に到達した時の無効化
		wheelUp.isEnabled = (currentScenarioID < scenarioPanel.Length);
		// The arrows disable at the ends, scenario 1 and scenarioPanel.Length.
		wheelDown.isEnabled = (currentScenarioID > 1);

		foreach (ScenarioPanel e in scenarioPanel) {
			if (tween) {
				// トゥイーナーに委譲する
				if (e.scenarioID == currentScenarioID) {
					// 色を白に
					e.tween.PlayForward();
				} else {
					// 色を灰に
					e.tween.PlayReverse();
				}
			} else {
				// 直接処理する
				e.sprite.color = (e.scenarioID == currentScenarioID) ? Color.white : Color.gray;
			}
		}

		// 回転角度計算
		float rot = -30 * (currentScenarioID - 1);
		// Each scenario step is 30 degrees. From scenario 8 the angle is -210, which becomes 150
		// so the elastic tween turns the short way rather than past -180.
		if (tween) {
			if (rot < -180) rot += 360;	// 最短経路回転のため
			SoundManager.PlaySE(wheelSE);
			iTween.Stop(wheelRoot);
			iTween.RotateTo(wheelRoot, iTween.Hash (
				"z", rot,
				"islocal", true,
				"easetype", iTween.EaseType.easeOutElastic,
				"time", 0.2f
			));
		} else {
			// 直接回しちゃう
			wheelRoot.transform.localRotation = Quaternion.Euler(0,0,rot);
		}
	}

	// シナリオ選択ホイールを、章選択モード用契機で回す
	private void RotateWheelToCurrentChapter(bool tween) {
		// シナリオの端に到達した時の無効化
		wheelUp.isEnabled = currentChapterID < currentScenarioPanel.numAvairable;
		wheelDown.isEnabled = currentChapterID > 1;

		// Inactive chapter panels, beyond numAvairable, are skipped.
		foreach (ScenarioChapterPanel e in currentScenarioPanel.chapters) {
			if (!e.gameObject.activeSelf) continue;	// 無効なパネルにはToggleイベント送らない

			if (tween) {
				// トゥイーナーに委譲する
				if (e.chapterID == currentChapterID) {
					// 色を白に
					e.tween.PlayForward();
				} else {
					// 色を灰に
					e.tween.PlayReverse();
				}
			} else {
				// 直接処理する
				e.sprite.color = (e.chapterID == currentChapterID) ? Color.white : Color.gray;
			}
		}

		// 回転角度計算
		float rot = -30 * (currentScenarioID + currentChapterID - 2);
		// Chapter mode continues the same 30-degree slots after the scenario's own slot. For
		// example, scenario 2 chapter 3 gives -30 × 3 = -90.
		if (tween) {
			if (rot < -180) rot += 360;	// 最短経路回転のため
			SoundManager.PlaySE(wheelSE);
			iTween.Stop(wheelRoot);
			iTween.RotateTo(wheelRoot, iTween.Hash (
				"z", rot,
				"islocal", true,
				"easetype", iTween.EaseType.easeOutElastic,
				"time", 0.2f
			));
		} else {
			// 直接回しちゃう
			wheelRoot.transform.localRotation = Quaternion.Euler(0,0,rot);
		}
	}
	
	// チャプターパネルの展開時の演出
	private void OpenChapterPanel(bool tween) {
		// シナリオの端に到達した時の無効化
		wheelUp.isEnabled = currentChapterID < currentScenarioPanel.numAvairable;
		wheelDown.isEnabled = currentChapterID > 1;
		wheelClose.gameObject.SetActive(true);

		// チャプター情報表示設定
		SetupChapterInfo(tween);
		
		// チャプターホイール再配置
		int index = 0;
		// Only the first numAvairable panels are activated and placed at 30 degrees per index;
		// later panels keep their current state.
		foreach (ScenarioChapterPanel e in currentScenarioPanel.chapters) {
			if (index < currentScenarioPanel.numAvairable) {
				e.gameObject.SetActive(true);
				// With tween, each other chapter starts at the current chapter's angle and rotates
				// by the difference to its own slot, fanning out from behind it at depth 1 while
				// the current one sits at depth 2. For example, with chapter 3 current it starts
				// at 60, and index 0 adds -60 to land at 0.
				if (tween && e.chapterID != currentChapterID) {
					// 前の位置から回転して表示する
					int prevRot = 30 * (currentChapterID-1);	// 元の位置
					e.sprite.depth = 1;		// 背面に送る
					e.transform.parent.localRotation = Quaternion.Euler(0, 0, prevRot);
					iTween.Stop(e.transform.parent.gameObject);
					iTween.RotateAdd(e.transform.parent.gameObject, iTween.Hash (
						"z", (30 * index - prevRot),
						"islocal", true,
						"easetype", iTween.EaseType.easeOutElastic,
						"time", 0.5f
						));
				} else {
					e.sprite.depth = 2;
					e.transform.parent.localRotation = Quaternion.Euler(0, 0, 30 * index);
				}
			}
			++index;
		}

		// シナリオホイールは無効化
		foreach (ScenarioPanel e in scenarioPanel) {
			// Scenario panels are hidden while chapters are shown; CloseChapterPanel reactivates
			// them.
			e.gameObject.SetActive(false);
		}
	}

	// シナリオパネルの収縮時の演出
	private void CloseChapterPanel() {
		SoundManager.CancelSE();
		// メニュー終了ではなくシナリオ選択に戻るとき
		currentScenarioPanel.lastSelectedChapterID = currentChapterID;
		currentChapterID = 0;

		// シナリオの端に到達した時の無効化
		wheelUp.isEnabled = currentScenarioID < scenarioPanel.Length;
		wheelDown.isEnabled = currentScenarioID > 1;
		wheelClose.gameObject.SetActive(false);

		// 表示情報トゥイーン開始
		chapterInfoTween.PlayReverse();

		// チャプターパネルを無効化
		foreach (ScenarioChapterPanel e in currentScenarioPanel.chapters) {
			// The identity rotation resets chapter slots so the next OpenChapterPanel starts from
			// a clean angle.
			e.gameObject.SetActive(false);
			e.transform.parent.localRotation = Quaternion.identity;
		}
		// シナリオパネルを有効化
		foreach (ScenarioPanel e in scenarioPanel) {
			e.gameObject.SetActive(true);
			// Other panels are set to their own slot, and RotateFrom animates them from the
			// current scenario's angle. Depth falls by 2 per step of distance, so a neighbour at
			// distance 1 gets sprite 15 and lock 16, below the current panel's 19 and 20.
			if (e.scenarioID != currentScenarioID) {
				// 選択シナリオに戻る演出開始
				int dist = Mathf.Abs(e.scenarioID - currentScenarioID);
				int prevRot = 30 * (currentScenarioID - 1);
				e.sprite.depth = 17-2*dist;
				e.locked.depth = 18-2*dist;
				e.transform.parent.localRotation = Quaternion.Euler(0, 0, 30 * (e.scenarioID - 1));
				iTween.Stop(e.transform.parent.gameObject);
				iTween.RotateFrom(e.transform.parent.gameObject, iTween.Hash (
					"z", prevRot,
					"islocal", true,
					"easetype", iTween.EaseType.easeOutElastic,
					"time", 0.5f
				));
			} else {
				e.sprite.depth = 19;
				e.locked.depth = 20;
			}
		}
		// ホイールを元シナリオに位置に戻す
		RotateWheelToCurrentScenario(false);
	}

	// 上矢印を押した時の動作
	public void WheelUp() {
		if (isScenarioSelectMode) {
			// シナリオ選択モード中
			// 表示情報更新
			++currentScenarioID;
			// Clamped to the last scenario. The upper arrow is disabled there as well.
			if (currentScenarioID >= scenarioPanel.Length) {
				currentScenarioID = scenarioPanel.Length;
			}
			// ホイール回転を反映
			RotateWheelToCurrentScenario(true);
		} else {
			// 章選択モード中
			// 表示情報更新
			++currentChapterID;
			// Clamped to the number of available chapters in the current scenario.
			if (currentChapterID >= currentScenarioPanel.numAvairable) {
				currentChapterID = currentScenarioPanel.numAvairable;
			}
			// ホイール回転を反映
			SetupChapterInfo(false);
			// Info is refreshed before rotating, without restarting the panel tween.
			RotateWheelToCurrentChapter(true);
		}
	}
	
	// 下矢印を押した時の動作
	public void WheelDown() {
		if (isScenarioSelectMode) {
			// シナリオ選択モード中
			// 表示情報更新
			--currentScenarioID;
			if (currentScenarioID <= 1) {
				currentScenarioID = 1;
			}
			// ホイール回転を反映
			RotateWheelToCurrentScenario(true);
		} else {
			// 章選択モード中
			// 表示情報更新
			--currentChapterID;
			if (currentChapterID <= 1) {
				currentChapterID = 1;
			}
			// ホイール回転を反映
			SetupChapterInfo(false);
			RotateWheelToCurrentChapter(true);
		}
	}

	public void WheelClose() {
		CloseChapterPanel();
	}

	// シナリオパネルを選択
	public void SelectScenario(int scenarioID) {
		// A call while in chapter mode returns to scenario mode whatever ID is passed. In scenario
		// mode, the first selection of a panel rotates to it and a repeated one opens it.
		if (!isScenarioSelectMode) {
			CloseChapterPanel();
		} else {
			if (currentScenarioID != scenarioID) {
				// 表示情報更新
				currentScenarioID = scenarioID;
				// ホイール回転を反映
				RotateWheelToCurrentScenario(true);
			} else {
				if (currentScenarioPanel.isEnable) {
					// シナリオパネルを展開
					SoundManager.DecideSE();
					// Reopens the chapter remembered by CloseChapterPanel, or chapter 1 the first
					// time.
					if (currentScenarioPanel.lastSelectedChapterID > 0) {
						currentChapterID = currentScenarioPanel.lastSelectedChapterID;
					} else {
						currentChapterID = 1;
					}
					OpenChapterPanel(true);
					RotateWheelToCurrentChapter(false);
				} else {
					// 章無効
					SoundManager.NoticeSE();
					// A locked scenario only shakes and plays the notice sound.
					iTween.ShakePosition(currentScenarioPanel.transform.parent.gameObject, iTween.Hash(
						"x", 5,
						"y", 5,
						"islocal", true,
						"time", 0.2f
					));
				}
			}
		}
	}

	public void SelectChapter(int chapterID) {
		// Reselecting the current chapter does nothing.
		if (currentChapterID != chapterID) {
			// 章番号が現在の選択と異なるとき
			// 表示情報更新
			currentChapterID = chapterID;
			SetupChapterInfo(false);
			// ホイール回転を反映
			RotateWheelToCurrentChapter(true);
		}
	}

	// イベントフラグ選択時に追従するセレクター
	public void SelectEventFlag(GameObject go) {
		// 選択されてるときに前回の情報が残るのを防止するため、表示前に設定を済ませる
		// 表示位置調整
		eventFlagSelector.SetActive((eventDB.GetAchivementCount(currentScenarioID, currentChapterID) != 0));
		// The selector follows the pressed flag and stays hidden for chapters with no
		// achievements.
		eventFlagSelector.transform.position = go.transform.position;
		
		// Flag objects are named by 1-based number, so a button named 3 gives trigger index 2. A
		// non-numeric name makes int.Parse throw.
		currentTriggerIndex = int.Parse(go.name)-1;
		// キャラクター達成条件にキャラがいたら表示する
		CharID[] eventChars = eventDB.GetEventChar(currentScenarioID, currentChapterID, currentTriggerIndex);
		eventFaceTitle.SetActive(eventChars.Length > 0);
		// There are four icon slots. Characters beyond the fourth are not shown, and a character
		// with no status entry hides its slot.
		for(int i = 0; i < 4; ++i) {
			if (i < eventChars.Length) {
				CharID eventCharID = eventChars[i];
				if (eventCharID.rank < 0) eventCharID.rank = 0;	// なんかの拍子に-1が入っててハマるので
				CharStatus status = battleData.charDB.GetCharStatus(eventChars[i]);
				if (status != null) {
					eventFaceIcons[i].transform.parent.gameObject.SetActive(true);
					eventFaceIcons[i].mainTexture = status.faceIcon;
				} else {
					eventFaceIcons[i].transform.parent.gameObject.SetActive(false);
				}
			} else {
				eventFaceIcons[i].transform.parent.gameObject.SetActive(false);
			}
		}
	}

	// 決定ボタン押した時の処理
	public void Decide() {
		if (isScenarioSelectMode)
			SelectScenario(currentScenarioID);
		else {
			SoundManager.DecideSE();
			// The IDs are written into the EventManager singleton before Begin is called.
			EventManager.instance.scenarioID = currentScenarioID;
			EventManager.instance.chapterID = currentChapterID;
			EventManager.instance.Begin();
		}
	}

	// 戻るボタン押した時の処理
	public void Back() {
		// Backing out of scenario mode leaves to Title. In chapter mode, SelectScenario closes the
		// chapter panel instead.
		if (isScenarioSelectMode) {
			SoundManager.CancelSE();
			EventManager.Shutdown();
			StageDB.GotoScene("Title");
		} else
			SelectScenario(currentScenarioID);
	}

	// ラベルへのスクロールプロットのコルーチン
	private IEnumerator PlotText(UILabel label, string str, float delay) {
		// Appends one character per step, waiting after each in multiples of delay.
		label.text = "";
		
		for (int i = 0; i < str.Length; ++i) {
			// プロット
			char curr = str[i];
			char next = (i < str.Length - 1) ? str[i + 1] : '\0';
			label.text = label.text + curr;

			// ディレイ判定
			switch (curr) {
			// Commas, ellipses and middle dots wait 5 × delay; full stops wait 10 × delay.
			case '、':
			case '…':
			case '・':
				yield return new WaitForSeconds(delay * 5);
				break;
			case '。':
				yield return new WaitForSeconds(delay * 10);
				break;
			case '！':
			case '？':
				// A mark before a closing parenthesis waits only the base delay. The first mark of
				// a ！？ or ？！ pair waits nothing, so its pause falls on the second mark.
				if (next == '）') {
					yield return new WaitForSeconds(delay);
				} else if (!((curr == '！' && next == '？') || (curr == '？' && next == '！'))) {
					// 記号が続く時は待たない
					yield return new WaitForSeconds(delay * 10);
				}
				break;
			default:
				yield return new WaitForSeconds(delay);
				break;
			}
		}
	}
	// Coroutine用
	IEnumerator textPlotter;

	// 章情報表示設定
	private void SetupChapterInfo(bool tween) {
		if (tween) {
			chapterInfoTween.PlayForward();
		}
		// シナリオタイトル表示
		scenarioTitle.spriteName = scenarioTitleSpriteName[currentScenarioID - 1];
		
		// ステージ名パネル
		ChapterData chapterData = eventDB.GetChapterData(currentScenarioID, currentChapterID);
		StageData stageData = stageDB[chapterData.sceneName];
		stageNamePanel.spriteName = stageData.stageSpriteName;

		// テキストプロット開始
		// コルーチンチェック
		if (textPlotter != null) {
			// The previous plotter is stopped so two coroutines never write into chapterDesc at
			// once.
			StopCoroutine(textPlotter);
		}
		textPlotter = PlotText(chapterDesc, chapterData.chapterDesc, textPlotDelay);
		StartCoroutine(textPlotter);

		// チュートリアルフレーム表示
		if (chapterData.tutorial > 0) {
			// The tutorial number selects the sprite, and 0 or less hides the frame.
			tutorialDisp.spriteName = "tutorial " + chapterData.tutorial;
			tutorialDisp.gameObject.SetActive(true);
		} else {
			tutorialDisp.gameObject.SetActive(false);
		}

		// 達成率テキスト
		eventProgress.text = Mathf.FloorToInt(eventDB.GetAchivementProgress(currentScenarioID, currentChapterID) * 100).ToString();

		// フラグ情報初期化
		SelectEventFlag(eventFlags[0].gameObject);

		// イベント達成フラグ数
		int eventCount = eventDB.GetAchivementCount(currentScenarioID, currentChapterID);
		// There are ten flag buttons, and the first eventCount are shown. Sprite names 0 and 1
		// mark an achievement not yet achieved, and 2 and 3 an achieved one. Achievement numbers
		// are 1-based, so button i checks achievement i + 1.
		for (int i = 0; i < 10; ++i) {
			if (i < eventCount) {
				if (!SaveData.IsAchivementOpen(currentScenarioID, currentChapterID, i + 1)) {
					eventFlags[i].normalSprite = eventFlagSpriteName[0];
					eventFlags[i].hoverSprite = eventFlagSpriteName[1];
				} else {
					eventFlags[i].normalSprite = eventFlagSpriteName[2];
					eventFlags[i].hoverSprite = eventFlagSpriteName[3];
				}
				eventFlags[i].gameObject.SetActive(true);
			} else {
				eventFlags[i].gameObject.SetActive(false);
			}
		}

	}

	// Awakeイベント
	private void Awake() {
		// ゲームモードを正常化しておく
		battleData.gameMode = BattleData.GameMode.SingleScenario;

		// EventManagerがなければ生成
		if (EventManager.exists) {
			// EventManagerがあったらデータ語気をする
			if(EventManager.instance.isLoaded) {
				// Previously loaded event data is unloaded before freeing unused assets.
				EventManager.instance.UnloadEvent();
			}

			// ロードしたリソースを開放
			Resources.UnloadUnusedAssets();
		} else {
			// The instantiated prefab is what EventManager.instance reads from below.
			Instantiate(eventManagerPrefab);
		}

		// 現在表示するシナリオの設定
		currentScenarioID = EventManager.instance.scenarioID;
		// Chapter 0 here makes Start open scenario mode; any other value opens chapter mode.
		currentChapterID = EventManager.instance.chapterID;
	}
	
	// Startイベント
	private void Start() {
		// BGM再生開始
		SoundManager.StartDefaultBGM();
		// フェードイン
		FadeManager.Fade(Color.clear);

		// Scenario mode adds signs, then snaps the wheel without animation.
		if (isScenarioSelectMode) {
			// 新規ルートの追加判定
			foreach (int e in Enumerable.Range(1, eventDB.GetScenarioCount())) {
				// 新規解禁確認
				if (SaveData.IsChapterUnlocked(e, 1) && !SaveData.WasChapterUnlocked(e, 1)) {
					// A NEW sign goes on each scenario whose first chapter is unlocked but not yet
					// recorded as unlocked.
					NGUITools.AddChild(scenarioPanel[e - 1].gameObject, newSignPrefab);
				}
			}
			
			wheelDown.isEnabled = false;
			wheelClose.gameObject.SetActive(false);
			chapterInfoTween.ResetToBeginning();

			// 初期化時はアニメーション無しでホイールを合わせておく
			RotateWheelToCurrentScenario(false);
		} else {
			// シナリオメニューをシナリオパネルが選択された状態で開始

			// 新規章解放判定
			GameObject newSignObject = null;
			// Only the next chapter is checked, and only when the current one is not the last.
			if (currentChapterID < eventDB.GetChapterCount(currentScenarioID)) {
				// 現在表示中の章の一つ上の章が解禁されているかチェックする
				if (SaveData.IsChapterUnlocked(currentScenarioID, currentChapterID + 1)
					&& !SaveData.WasChapterUnlocked(currentScenarioID, currentChapterID + 1)) {
						// 新規解禁された章発見
						SaveData.ObsoleteChapter(currentScenarioID, currentChapterID + 1);
						// chapters[currentChapterID] is the 0-based slot of chapter
						// currentChapterID + 1, and the selection then advances onto it. For
						// example, returning from chapter 2 with chapter 3 newly open tags
						// chapters[2] and selects chapter 3.
						newSignObject = NGUITools.AddChild(scenarioPanel[currentScenarioID - 1].chapters[currentChapterID].gameObject, newSignPrefab);
						// 選択を繰り上げる
						++currentChapterID;
						// 演出付きで再生する
						SoundManager.PlaySE(newChapterSE);
					}
			}
			
			// チャプターパネルを展開する（完全表示型なので、ホイールは回したいからね）
			OpenChapterPanel(false);

			// 初期化時はアニメーション無しでホイールを合わせておく
			RotateWheelToCurrentChapter(false);

			// 新規章マークの演出再生
			if (newSignObject != null) {
				// The sign's particles play only after the panel has been opened and positioned.
				newSignObject.GetComponentInChildren<ParticleSystem>().Play();
			}
		}
	}
}
