/*
 * Builds a few shared speca effect prefabs, then one character prefab per CharDB row, registered
 * as a resource under the row's assetName. Prefabs are cached by name, so later calls reuse them.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// キャラクターのプレハブ (AssetBundle の代わり): CharDB の assetName ごとに BattleChar を Resources に登録する.
/// 見た目は描画部品とアニメーターだけ、絵は白紙. スペカの演出 (specaFx) は白紙のエフェクト.
/// </summary>
public static class CharPrefabs
{
	const int SpecaFxCount = 3;

	public static void Register()
	{
		// Three silent effect prefabs, with clips se_speca_fx0 to se_speca_fx2, handed to
		// SpecaFxPrefabs.For for each row's type.
		var specaFx = Enumerable.Range(0, SpecaFxCount).Select(i => Assets.Prefab("Speca Fx " + i, p =>
		{
			p.AddComponent<ParticleSystem>();
			p.AddComponent<ParticleSystemRenderer>();
			p.AddComponent<AudioSource>().clip = Assets.Sound("se_speca_fx" + i);
		})).ToArray();
		foreach (var status in CharDBAsset.Get().db)
		{
			// There is one prefab per row, so each rank of a type gets its own.
			Engine.RegisterResource(status.assetName, Assets.Prefab("Char " + status.assetName, p =>
			{
				var model = UI.Child(p, "Model");
				model.AddComponent<SkinnedMeshRenderer>();
				var battleChar = p.AddComponent<BattleChar>();
				battleChar.mainAnimator = model.AddComponent<Animator>();
				battleChar.specaFx = SpecaFxPrefabs.For(status.charID.type, specaFx);
				battleChar.victoryText = status.charName + "たちが勝利を収めた。";
				Inspector.Fill(battleChar, ("specaCutin", 3), ("option", 0));
			}));
		}
	}
}
