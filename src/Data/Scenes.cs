/*
 * Registers every scene builder with Engine by name, in a fixed order, so moving one line changes
 * the numbers of all scenes after it. BattleScene.Register comes last, so whatever it registers
 * follows PreMatch.
 */
using UnityEngine;

/// <summary>
/// シーンの一覧: 名前ごとに、そのシーンのオブジェクトを作るビルダーを登録する (エディタのシーンの代わり).
/// 登録順がビルド番号.
/// </summary>
public static class Scenes
{
	public static void Register()
	{
		Engine.RegisterScene("Logo", LogoScene.Build);
		Engine.RegisterScene("Title", TitleScene.Build);
		Engine.RegisterScene("Config", ConfigScene.Build);
		Engine.RegisterScene("Lobby", LobbyScene.Build);
		Engine.RegisterScene("Room", RoomScene.Build);
		CharDBAsset.RegisterResources();
		Engine.RegisterScene("Party", PartyScene.Build);
		Engine.RegisterScene("Onmyo", OnmyoScene.Build);
		Engine.RegisterScene("Challenge", ChallengeScene.Build);
		Engine.RegisterScene("Scenario", ScenarioScene.Build);
		Engine.RegisterScene("PreMatch", PreMatchScene.Build);
		BattleScene.Register();
	}
}
