/*
 * Edits game settings on a menu: Start copies each saved value from SaveData into both a widget
 * and a private cache field, the widget callbacks update the cache, and Decide writes every cached
 * value back and saves. Volume changes reach SoundManager as soon as a slider moves, so they can
 * be heard before saving. Back therefore puts the saved volumes back into SoundManager when
 * leaving without saving.
 */
using UnityEngine;

public class ConfigMenu : MonoBehaviour
{
	public UIInput playerName;
	public UISlider volumeMaster;
	public UISlider volumeBGM;
	public UISlider volumeSE;
	public UIToggle checkBirdview;
	public UIToggle checkMinimap;
	public UIToggle checkAutoPause;
	public UIToggle checkZoom;

	/// <summary>
	/// Cached edits; they differ from SaveData until Decide copies them over.
	/// </summary>
	string pname;
	float volMas;
	float volBGM;
	float volSE;
	bool birdview;
	bool minimap;
	bool zoom;
	bool autopause;

	public void SubmitPlayerName(string text)
	{
		if (pname == text)
			return;
		// An invalid name is not cached: the input is reset to the saved name, and pname keeps its
		// last accepted value.
		if (!SaveData.ValidatePlayerName(text))
		{
			playerName.value = SaveData.playerName;

			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("不正なプレイヤー名", "プレイヤー名を空白にすることは\nできません。");
			return;
		}
		pname = text;
	}

	public void ChangeVolumeMaster(float value)
	{
		if (volMas == value)
			return;

		// Applied to SoundManager at once and confirmed with a sample sound; SaveData only changes
		// in Decide.
		SoundManager.masterVolume = volMas = value;
		SoundManager.SelectSE();
	}

	public void ChangeVolumeBGM(float value)
	{
		if (volBGM == value)
			return;

		SoundManager.volumeBGM = volBGM = value;
	}

	public void ChangeVolumeSE(float value)
	{
		if (volSE == value)
			return;

		SoundManager.volumeSE = volSE = value;
		SoundManager.SelectSE();
	}

	public void ChangeBirdview(bool enabled)
	{
		if (birdview == enabled)
			return;

		birdview = enabled;
	}

	public void ChangeMinimap(bool enabled)
	{
		if (minimap == enabled)
			return;

		minimap = enabled;
	}

	public void ChangeZoom(bool enabled)
	{
		if (zoom == enabled)
			return;

		zoom = enabled;
	}

	public void ChangeAutoPause(bool enabled)
	{
		if (autopause == enabled)
			return;

		autopause = enabled;
	}

	public void Decide()
	{
		// Reads the input directly, since text that was typed but never submitted has not gone
		// through SubmitPlayerName.
		if (pname != playerName.value)
		{
			pname = playerName.value;
		}
		if (!SaveData.ValidatePlayerName(pname))
		{
			playerName.value = SaveData.playerName;

			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("不正なプレイヤー名", "プレイヤー名を空白にすることは\nできません。");
			return;
		}

		SoundManager.DecideSE();

		SaveData.playerName           = pname;
		SaveData.masterVolume         = volMas;
		SaveData.volumeBGM            = volBGM;
		SaveData.volumeSE             = volSE;
		SaveData.autoBirdview         = birdview;
		SaveData.alwaysShowMiniMap    = minimap;
		SaveData.autoPauseBackground  = autopause;
		SaveData.noCameraZoom         = zoom;

		// All eight fields are assigned before this single Save, so the whole set is stored
		// together before returning to the previous scene.
		SaveData.Save();

		StageDB.GotoPreviousScene();
	}

	public void Back()
	{
		bool change = false;
		// Compares the input text rather than pname, so an edit that was never submitted also
		// counts as a change.
		if (playerName.value != SaveData.playerName)
			change = true;
		if (volMas != SaveData.masterVolume)
			change = true;
		if (volBGM != SaveData.volumeBGM)
			change = true;
		if (volSE != SaveData.volumeSE)
			change = true;
		if (birdview != SaveData.autoBirdview)
			change = true;
		if (minimap != SaveData.alwaysShowMiniMap)
			change = true;
		if (autopause != SaveData.autoPauseBackground)
			change = true;
		if (zoom != SaveData.noCameraZoom)
			change = true;

		if (change)
		{
			SoundManager.NoticeSE();
			// Only the confirm choice restores the saved volumes and leaves; the other choice has
			// a null callback, so the menu stays open with the edits intact.
			SystemMenu.ShowYesNoDialog("変更されています", "変更内容を保存せずに戻りますか？", "ＯＫ", delegate {
				SoundManager.masterVolume = SaveData.masterVolume;
				SoundManager.volumeBGM = SaveData.volumeBGM;
				SoundManager.volumeSE = SaveData.volumeSE;
				SoundManager.CancelSE();
				StageDB.GotoPreviousScene();
			}, "戻らない", null);
		}
		else
		{
			SoundManager.CancelSE();
			StageDB.GotoPreviousScene();
		}
	}

	void Start()
	{
		SoundManager.StartDefaultBGM();
		FadeManager.Fade(Color.clear);

		playerName.value = pname = SaveData.playerName;
		volumeMaster.value = volMas = SaveData.masterVolume;
		volumeBGM.value = volBGM = SaveData.volumeBGM;
		volumeSE.value = volSE = SaveData.volumeSE;
		checkBirdview.value = birdview = SaveData.autoBirdview;
		checkMinimap.value = minimap = SaveData.alwaysShowMiniMap;
		checkAutoPause.value = autopause = SaveData.autoPauseBackground;
		checkZoom.value = zoom = SaveData.noCameraZoom;
	}
}
