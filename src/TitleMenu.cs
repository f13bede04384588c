/*
 * Runs the title screen. Start plays the default music and resets battleData to single-player with
 * player 1. It also shows the version label and greys out buttons for features the save has not
 * unlocked. Each public handler checks the same unlock flags again, then either plays a sound and
 * loads the target scene or shows a dialog.
 */
using UnityEngine;
using System.Collections;

public class TitleMenu : MonoBehaviour
{
	public BattleData battleData;
	public UILabel version;
	public UIButton partyButton;
	public UIButton networkButton;
	public UIButton challengeButton;
	public UIButton onmyoButton;
	
	// Use this for initialization
	IEnumerator Start()
	{
		SoundManager.StartDefaultBGM();
		FadeManager.Fade(Color.clear);
		
		battleData.gameMode = BattleData.GameMode.SingleTest;
		battleData.controllerType = BattleData.ControllerType.Player1;
		
		if (Version.isBeta)
		{
			version.text = "5.0.0";
		}
		else
		{
			version.text = "v5.0.0";
		}
		
		if (!SaveData.IsPartyBuildUnlocked())
		{
			// Greying only recolours the buttons and leaves them clickable, so the handlers below
			// repeat the unlock check and explain the lock in a dialog.
			networkButton.defaultColor = networkButton.pressed = networkButton.hover = Color.grey;
			partyButton.defaultColor = partyButton.pressed = partyButton.hover = Color.grey;
		}
		if (!SaveData.IsOnmyoBuildUnlocked())
		{
			onmyoButton.defaultColor = onmyoButton.pressed = onmyoButton.hover = Color.grey;
		}
		if (!SaveData.IsChallengeModeUnlocked())
		{
			challengeButton.defaultColor = challengeButton.pressed = challengeButton.hover = Color.grey;
		}
		
		if (StageDB.previousSceneName == "Logo")
		{
			yield return new WaitForSeconds(5.0f);
		}
	}
	
	public void GotoScenario()
	{
		SoundManager.DecideSE();
		StageDB.GotoScene("Scenario");
	}
	
	public void GotoChallengeMode()
	{
		if (!SaveData.IsChallengeModeUnlocked())
		{
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("選択不可能", "チャレンジモードは、シナリオ「地霊の章」の\nチャプター４をクリアするまで選択できません。");
			return;
		}
		
		SoundManager.DecideSE();
		StageDB.GotoScene("Challenge");
	}
	
	public void GotoNetwork()
	{
		// Network play uses the party-build unlock, the same flag as OpenParty, rather than having
		// its own.
		if (!SaveData.IsPartyBuildUnlocked())
		{
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("選択不可能", "通信対戦は、シナリオ「紅魔の章」のチャプター４を\nクリアして、パーティ編成画面が解放されるまで選択\nできません。");
			return;
		}
		
		SoundManager.DecideSE();
		StageDB.GotoScene("Lobby");
	}
	
	public void OpenParty()
	{
		if (!SaveData.IsPartyBuildUnlocked())
		{
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("選択不可能", "シナリオ「紅魔の章」のチャプター４をクリアして、\nパーティ編成画面が解放されるまで選択できません。");
			return;
		}
		
		SoundManager.DecideSE();
		StageDB.GotoScene("Party");
	}
	
	public void OpenOnmyo()
	{
		// The demo check runs first, so demo players see the demo notice even when the Onmyo build
		// is also locked.
		if (Version.isDemo)
		{
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("使用不可能", "体験版では使用できません");
			return;
		}
		
		if (!SaveData.IsOnmyoBuildUnlocked())
		{
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("選択不可能", "シナリオ「永花の章」のチャプター１をクリアして、\n陰陽玉を手に入れてからでなければ選択できません。");
			return;
		}
		
		SoundManager.DecideSE();
		StageDB.GotoScene("Onmyo");
	}
	
	public void OpenConfig()
	{
		SoundManager.DecideSE();
		StageDB.GotoScene("Config");
	}
	
	public void QuitGame()
	{
		// Saves first so progress is written before the application closes.
		SaveData.Save();
		Application.Quit();
	}
}
