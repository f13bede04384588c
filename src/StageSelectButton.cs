/*
 * Lets the player pick a battle stage. Awake picks a random scene unless the previous scene was
 * Party, and Start disables locked stage buttons and, for non-server multiplayer clients, the
 * picker itself. SelectStage writes the chosen name into battleData, and Update mirrors it onto
 * the selected-stage button as "Stage " plus the name.
 */
using UnityEngine;

public class StageSelectButton : MonoBehaviour
{
	public BattleData battleData;
	public UIButton selectedStage;
	public GameObject stageList;
	public UIButton[] stageButton;
	public AudioClip stageSelectSE;
	
	void Awake()
	{
		if (StageDB.previousSceneName != "Party")
		{
			battleData.sceneName = StageData.Random.sceneName;
		}
	}
	
	// Use this for initialization
	void Start()
	{
		if (battleData.gameMode >= BattleData.GameMode.MultiTest && !Network.isServer)
		{
			selectedStage.isEnabled = false;
		}
		
		foreach (UIButton button in stageButton)
		{
			button.isEnabled = SaveData.IsStageSelectable(button.normalSprite.Remove(0, "Stage ".Length));
		}
	}
	
	public void StartSelectStage()
	{
		SoundManager.DecideSE();
		selectedStage.gameObject.SetActive(false);
		stageList.SetActive(true);
	}
	
	public void SelectStage(UISprite sender)
	{
		selectedStage.gameObject.SetActive(true);
		stageList.SetActive(false);
		
		if (sender == null)
		{
			SoundManager.CancelSE();
			return;
		}
		
		SoundManager.PlaySE(stageSelectSE);
		// Strips the 6-character "Stage " prefix, so a sprite named "Stage X" yields scene name
		// "X". A null sender returns above without changing it.
		battleData.sceneName = sender.spriteName.Remove(0, 6);
		
		if (battleData.gameMode >= BattleData.GameMode.MultiTest)
		{
			NetworkManager.SyncStageSelect();
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		if (FadeManager.isFading) { return; }
		
		string newSpriteName = "Stage " + battleData.sceneName;
		
		if (selectedStage.normalSprite != newSpriteName)
		{
			selectedStage.normalSprite = newSpriteName;
		}
	}
}
