/// <summary>
/// 試合前の会話: PreMatchMenu が章の会話を UIRoot の上で流し、終われば対戦画面へ.
/// </summary>
public static class PreMatchScene
{
	public static void Build()
	{
		var root = Common.MenuScene("bgm_prematch");
		UI.Add<PreMatchMenu>(root, "PreMatch Menu");
	}
}
