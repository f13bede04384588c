/*
 * Builds the shared BattleData once through Assets, filling both databases, two onmyo slots, the
 * twelve default member indices and single-test settings.
 */
using System.Linq;

/// <summary>
/// シーンをまたいで共有する BattleData. 既定は戦闘ステージを直接開いたときの SingleTest 用の顔ぶれ.
/// </summary>
public static class BattleDataAsset
{
	// 既定のメンバー (2 人で 1 パーティ、6 人で 1 チーム)
	static readonly CharType[] defaultMember =
	{
		CharType.Reimu, CharType.Marisa, CharType.Cirno, CharType.Daiyousei, CharType.Meirin, CharType.Sakuya,
		CharType.Remilia, CharType.Patchouli, CharType.Rumia, CharType.Koakuma, CharType.Frandre, CharType.Meirin,
	};

	public static BattleData Get()
	{
		return Assets.Asset<BattleData>("BattleData", data =>
		{
			data.charDB = CharDBAsset.Get();
			data.onmyoDB = OnmyoDBAsset.Get();
			data.onmyoDama = new[] { new OnmyoDama(-1, -1), new OnmyoDama(-1, -1) };
			// Each type is looked up at rank 0. Meirin is listed twice, so its index fills two
			// member slots.
			data.member = defaultMember.Select(t => data.charDB.GetCharIndex(new CharID(t, 0))).ToArray();
			data.teamName = new[] { "プレイヤー", "コンピュータ" };
			data.sceneName = "Hakurei";
			data.AIDifficulty = 5;
			data.gameMode = BattleData.GameMode.SingleTest;
			data.controllerType = BattleData.ControllerType.Player1;
		});
	}
}
