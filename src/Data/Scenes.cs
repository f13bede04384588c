using UnityEngine;

/// <summary>
/// シーンの一覧: 名前ごとに、そのシーンのオブジェクトを作るビルダーを登録する (エディタのシーンの代わり).
/// </summary>
public static class Scenes
{
	public static void Register()
	{
	}
}
