using System.Linq;

/// <summary>
/// ステージデータベース (StageDB): SaveData.BattleSceneNameList の 20 ステージ.
/// </summary>
public static class StageDBAsset
{
	public static StageDB Get()
	{
		return Assets.Asset<StageDB>("StageDB", db => db.db = SaveData.BattleSceneNameList
			.Select(s => new StageData { sceneName = s, stageSpriteName = "Stage " + s }).ToArray());
	}
}
