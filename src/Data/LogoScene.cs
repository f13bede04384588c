/*
 * Builds the first scene: a common menu root with no music, the logo menu with its backdrop camera
 * and update URLs, a one-second curtain fade, and a hidden player-name dialog.
 */
using UnityEngine;

/// <summary>
/// 起動して最初のシーン: 更新の確認, プレイヤー名の入力, 旧セーブデータの引き継ぎ.
/// </summary>
public static class LogoScene
{
	/// <summary>
	/// 最新バージョンの文字列を置く場所 (このマシン).
	/// </summary>
	public const string VersionTextURL = "http://localhost:50080/version.txt";
	public const string DownloadPageURL = "http://localhost:50080/download.html";

	public static void Build()
	{
		var root = Common.MenuScene(null);
		// The menu and the camera get null parents, so they sit at the scene's top level and not
		// under root.
		var menu = UI.Add<LogoMenu>(null, "Logo Menu");
		menu.backdropCamera = UI.Add<Camera>(null, "Backdrop Camera").gameObject;
		menu.versionTextURL = VersionTextURL;
		menu.downloadPageURL = DownloadPageURL;

		// タイトルが読み込まれたら消えるロゴの幕
		menu.tween = UI.Sprite(menu.gameObject, "Curtain").gameObject.AddComponent<TweenAlpha>();
		menu.tween.from = 1f;
		menu.tween.to = 0f;
		menu.tween.duration = 1f;
		// The fade goes from fully opaque to clear and stays disabled until something enables it.
		menu.tween.enabled = false;

		menu.dialog = UI.Child(root, "Name Dialog", false);
		UI.Label(menu.dialog, "Title", "プレイヤー名を入力してください");
		// Pressing submit in the field and clicking OK both call SubmitPlayerName.
		menu.playerNameInput = UI.Input(menu.dialog, "Player Name", menu, "SubmitPlayerName");
		UI.Button(menu.dialog, "Submit", "ＯＫ", menu, "SubmitPlayerName");
	}
}
