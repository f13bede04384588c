/*
 * Maps each spell card to a coroutine that runs its effect, given the card's SpecaBehaviour and
 * the cast Params. Many cards hand off to shared helpers such as SelfBuff, AreaDamage, AreaHeal
 * and AreaDebuff, with amounts and durations scaled by the caster's INT. The summon and trap
 * helpers spawn an object either through the caster's network call or by local instantiation
 * followed by Initialize, depending on NetworkManager.isOnline. The hand-written effects move the
 * battle camera, apply buffs only when the caster isUnderControl, wait DefaultEffectTime, and then
 * set the card's cooldown.
 */
using System.Collections;
using System.Collections.Generic;
using JALDADOR;
using UnityEngine;

public static partial class SpecaEffects
{
	/// <summary>
	/// Value 借りてくぜっ passes to SetCooldownTime when it ends, so the card's cooldown drops to this
	/// short value.
	/// </summary>
	public const float InstantCoolDown = 1f;

	/// <summary>
	/// Seconds the hand-written effects wait with WaitForSeconds before they set the cooldown,
	/// which keeps the camera on the effect for that long.
	/// </summary>
	const float DefaultEffectTime = 2.5f;

	/// <summary>
	/// Close camera distance that 借りてくぜっ passes to SetDistance before it looks at a single target.
	/// </summary>
	const float CamDistSelf = 30f;
	/// <summary>
	/// Wider camera distance that ザワールド uses so the area around the caster stays in view.
	/// </summary>
	const float CamDistWide = 45f;

	const float CamDistHigh = 60f;

	#region utility

	// method to be used commonly by multiple speca effect methods wherein creature is summoned
	static void SummonCreature(SpecaEffects.Params param,
					  int fxID, // effect index to be instantiated
					  Vector3 pos, Quaternion rot, // position and rotation of effect
					  float time)
	{
		// The caster's slot for the casting character; both branches pass it on, so the spawned
		// creature knows which character owns it.
		var casterIndex = param.caster.GetCharIndex(param.casterChar);

		// networked
		if(NetworkManager.isOnline)
		{
			// Online, spawning is handed to the caster's network call with the same arguments, and
			// nothing is instantiated locally.
			param.caster.InstantiateCreatureOverNetwork(casterIndex, fxID, pos, rot, time);
		}
		// local
		else
		{
			// Offline, the prefab is param.casterChar.specaFx[fxID], so fxID must be a valid index
			// into that character's effect array.
			var creatureSpawned
				= JALDADOR.Utils.Instantiate<CreatureBehaviour>(param.casterChar.specaFx[fxID],
									pos,
									rot);
			
			// Initialize must run right after instantiation so the creature gets its owner, owner
			// index and lifetime before it acts.
			creatureSpawned.Initialize(param.caster, casterIndex, time);
		}
	}
	
	/// <summary>
	/// Same online/offline split as SummonCreature, but it spawns a TrapObjectBehaviour, and it is
	/// public, so it can be called from outside this class.
	/// </summary>
	public static void SetupTrap(SpecaEffects.Params param,
					  int fxID, // effect index to be instantiated
					  Vector3 pos, Quaternion rot, // position and rotation of effect
					  float time)
	{
		var casterIndex = param.caster.GetCharIndex(param.casterChar);

		// networked
		if(NetworkManager.isOnline)
		{
			param.caster.InstantiateTrapObjectOverNetwork(casterIndex, fxID, pos, rot, time);
		}
		// local
		else
		{
			var trapSpawned
				= JALDADOR.Utils.Instantiate<TrapObjectBehaviour>(param.casterChar.specaFx[fxID],
									pos,
									rot);

			trapSpawned.Initialize(param.caster, casterIndex, time);
		}
	}

	#endregion

	/// <summary>
	/// Finishes on its first step without touching the battle, for cards that have no effect.
	/// </summary>
	public static IEnumerator None(SpecaBehaviour speca, Params param)
	{
		
		yield break;
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator 幻想郷縁起見聞録(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 釣瓶落としの怪(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator キャプチャーウェブ(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 大きな葛籠と小さな葛籠(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 丑の刻参り七日目(SpecaBehaviour speca, Params param)
	{
		// Returns the helper's enumerator instead of yielding, so this method is not an iterator
		// itself; the helper's coroutine is the one that runs, and its arguments are read when
		// this method is called.
		return CurseStep(param, speca);
	}

	public static IEnumerator 怪力乱神(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 三歩必殺(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator サードアイの明察(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator 恐怖催眠術(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator ゾンビフェアリー(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 火焔の車輪(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator ニュークリアフュージョン(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator サブタレイニアンサン(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator セプテントリオン(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 無意識の凶弾(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator イドの解放(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator スーパーエゴ(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 今から電話をするから出てね(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator リトルバグストーム(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator リグルキック(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 夜雀の歌(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator 真夜中のコーラスマスター(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 玄妙な歴史修正(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator 一条戻り橋(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator ハリけーねミキサー(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator フラスターエスケープ(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 幻視調律(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 幻朧月睨(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator 赤月下(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 天才薬師の教え(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator オモイカネブレイン(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 金閣寺の一枚天井(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator 姫君の哄笑(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator フェニックス再誕(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator フジヤマヴォルケイノ(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 月の兎(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 祇園様の力(SpecaBehaviour speca, Params param)
	{
		// Delegates the whole effect, camera and timing included, to MakeSpecaGionSama, as the
		// other single-call cards below do with their own helpers.
		return MakeSpecaGionSama(param, speca);
	}

	public static IEnumerator 天宇受売命(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 天照大神(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 光風霽月(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 狂いの落葉(SpecaBehaviour speca, Params param)
	{
		return MakeSpecaSizuha(param, speca);
	}

	public static IEnumerator 秋の空と乙女の心(SpecaBehaviour speca, Params param)
	{
		return MakeSpecaMinori(param, speca);
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator 厄神様のバイオリズム(SpecaBehaviour speca, Params param)
	{
		return MakeSpecaYakujinSama(param, speca);
	}

	public static IEnumerator 河童のポロロッカ(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator ハイドロカモフラージュ(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator レイビーズバイト(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator サモンタケミナカタ(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator エクスパンデッドオンバシラ(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 軍神信仰(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator ミシャグジさま(SpecaBehaviour speca, Params param)
	{
		return MakeSpecaMishagujiSama(param, speca);
	}

	public static IEnumerator 洩矢の鉄の輪(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator エレキテルの龍宮(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator 天女の檄雷(SpecaBehaviour speca, Params param)
	{
		return MakeSpecaShigezo(param, speca);
	}

	public static IEnumerator 雷雲棘魚(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator 天地開闢プレス(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 緋想の剣(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 仙人様のお説教(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 天狗颪(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator 幻想風靡(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator ラピッドショット(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 天狗サイコグラフィ(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator イントゥデリリウム(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 元祖マスタースパーク(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 天花無双(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator 三途川の仁王(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 死者選別の鎌(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	public static IEnumerator 浄玻璃の鏡(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator ラストジャッジメント(SpecaBehaviour speca, Params param)
	{
		yield break;
	}

	/// <summary>
	/// The duration 15 + INT / 5 uses integer division and is worked out when the card is cast. For
	/// example, INT 42 gives 15 + 8 = 23, and INT 4 gives just 15.
	/// </summary>
	public static IEnumerator 夢想封印(SpecaBehaviour speca, Params param)
	{
		// amount 200: ATK と INT +20、連射 0.58 倍、被ダメージ -60
		return SelfBuff<BuffMusouFuuin>(speca, param, 200, 15 + param.caster.status.INT / 5);
	}

	public static IEnumerator 博麗大結界(SpecaBehaviour speca, Params param)
	{
		// Delegates to Daikekkai; note the helper takes param first and speca second, the reverse
		// of the card's own order.
		return Daikekkai(param, speca);
	}

	public static IEnumerator 妖怪退治のエキスパート(SpecaBehaviour speca, Params param)
	{
		// Passes an amount of 0, so this buff is defined only by its type and by the INT-scaled
		// duration.
		return SelfBuff<BuffExpert>(speca, param, 0, 15 + param.caster.status.INT / 5);
	}

	public static IEnumerator スターダストレヴァリエ(SpecaBehaviour speca, Params param)
	{
		// ダッシュが暴走し、突進中は specaFx[1] をまとって当たった敵を攻撃する (BattleCharDash)
		return SelfBuff<BuffStarDust>(speca, param, 0, 15 + param.caster.status.INT / 5);
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator 借りてくぜっ(SpecaBehaviour speca, Params param)
	{
		// Camera steps run on every client, so everyone sees the same view, while the buff steps
		// below are guarded by isUnderControl.
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		battleCamera.SetDistance(CamDistSelf, true);

		// Only the first target counts. An empty array, or a first target that is not a
		// PartyBehaviour (the as cast), gives null and takes the else branch.
		PartyBehaviour target = param.targets.Length > 0 ? param.targets[0] as PartyBehaviour : null;
		if (target)
		{
			battleCamera.SetPos(target.position);

			// A short pause with the camera on the target before the card is swapped.
			yield return new WaitForSeconds(0.25f);

			// 相手のリーダーのスペカを 15 秒借りる (BuffSpecaReplace が返す). 借りている間、相手はそのスペカを使えない.
			if (param.caster.isUnderControl)
			{
				// Reads the target's currentLeaderIndex at this moment, so the slot that gets
				// blocked is whoever leads when the pause ends. The caster's replace buff is keyed
				// by target.partyID, and BuffKaritekuZe then times the loan with 15f.
				target.AddBuff<DebuffSpecaReplace>(param.caster, target.currentLeaderIndex);
				param.caster.AddBuff<BuffSpecaReplace>(param.caster, target.partyID);
				param.caster.AddBuff<BuffKaritekuZe>(param.caster, 0, 15f);
			}
		}
		else
			battleCamera.SetPos(param.caster.position + param.direction * param.distance);

		// Runs whether or not a target was found. Without one, the camera looks at the point
		// distance units along direction from the caster, no buff is added, and the short cooldown
		// is still set.
		yield return new WaitForSeconds(DefaultEffectTime);

		// 借りたスペカはすぐ使える. 元のスペカは返されたときに再詠唱が済む.
		speca.SetCooldownTime(InstantCoolDown);
	}

	public static IEnumerator マスタースパーク(SpecaBehaviour speca, Params param)
	{
		// Both values grow with INT. For example, INT 40 gives 360 + 120 = 480 for the first value
		// and 60 + 20 = 80 for the second.
		return AreaDamage(speca, param, 360 + param.caster.status.INT * 3, 60 + param.caster.status.INT / 2);
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator ナイトバード(SpecaBehaviour speca, Params param)
	{
		// Delegates to NightBirdSpeca, which takes param before speca.
		return NightBirdSpeca(param, speca);
	}

	public static IEnumerator 大妖精の息吹(SpecaBehaviour speca, Params param)
	{
		// Heal amount grows by 5 per INT; for example, INT 40 gives 100 + 200 = 300.
		return AreaHeal(speca, param, 100 + param.caster.status.INT * 5);
	}

	public static IEnumerator アイシクルフォール(SpecaBehaviour speca, Params param)
	{
		// The same shape as マスタースパーク at half the base values. For example, INT 40 gives 180 + 120
		// = 300 and 30 + 20 = 50.
		return AreaDamage(speca, param, 180 + param.caster.status.INT * 3, 30 + param.caster.status.INT / 2);
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator あたいったら最強ね(SpecaBehaviour speca, Params param)
	{
		// ATK +20、被ダメージ -50. 時間切れで倒れる
		return SelfBuff<BuffSaikyou>(speca, param, 20, 15 + param.caster.status.INT / 5);
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator ソードフリーザー(SpecaBehaviour speca, Params param)
	{
		// 格闘で斬った敵に DebuffSwordFreezer (SkillMelee)
		return SelfBuff<BuffSwordFreezer>(speca, param, 0, 15 + param.caster.status.INT / 5);
	}

	/// <summary>
	/// The heal is multiplied before it is divided, so integer division cuts only the final result.
	/// For example, maxHP 1005 gives 3015 / 10 = 301, while dividing first would give 1005 / 10 * 3
	/// = 300.
	/// </summary>
	public static IEnumerator 気を使う程度の能力(SpecaBehaviour speca, Params param)
	{
		// 自分のパーティ (Self) を最大ライフの 3 割回復
		return AreaHeal(speca, param, param.caster.maxHP * 3 / 10);
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator 極彩颱風(SpecaBehaviour speca, Params param)
	{
		// Another zero-amount self buff that shares the common 15 + INT / 5 duration.
		return SelfBuff<BuffGokusai>(speca, param, 0, 15 + param.caster.status.INT / 5);
	}

	public static IEnumerator 小悪魔の悪戯(SpecaBehaviour speca, Params param)
	{
		// The debuff strength of 12 is fixed and does not scale with the caster's stats.
		return AreaDebuff<DebuffPanic>(speca, param, 12);
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator 賢者の石(SpecaBehaviour speca, Params param)
	{
		// Zero amount, INT-scaled duration; how the elixir works is left to BuffElixir.
		return SelfBuff<BuffElixir>(speca, param, 0, 15 + param.caster.status.INT / 5);
	}

	/// <summary>
	/// Specaエフェクトです。
	/// </summary>
	public static IEnumerator ロイヤルフレア(SpecaBehaviour speca, Params param)
	{
		// The largest area damage here. For example, INT 40 gives 420 + 120 = 540 and 70 + 20 =
		// 90.
		return AreaDamage(speca, param, 420 + param.caster.status.INT * 3, 70 + param.caster.status.INT / 2);
	}

	public static IEnumerator ザワールド(SpecaBehaviour speca, Params param)
	{
		// 時計の演出 (specaFx[1] の子の SpecaFxTheWorld) が消えるまで、範囲内の敵の時を止める.
		const float duration = 7f;

		// The bare braces below only group the camera and spawn steps; the cooldown is set after
		// the wait.
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			// Wide distance centred on the caster, so the clock effect and the frozen enemies stay
			// in view.
			battleCamera.SetDistance(CamDistWide, true);
			battleCamera.SetPos(param.caster.position);

			if (param.caster.isUnderControl)
			{
				// Spawns effect index 1 over the network at the caster's position with no
				// rotation. Only the controlling client does this, so it is spawned once rather
				// than once per client.
				param.caster.InstantiateSpecaFxOverNetwork(param.caster.GetCharIndex(param.casterChar), 1, param.caster.position, Quaternion.identity, false);
				// Every target in param.targets gets DebuffLunaClock for the same 7 seconds; with
				// an empty array, nothing is frozen.
				foreach (BattleActor target in param.targets)
					target.AddBuff<DebuffLunaClock>(param.caster, 0, duration);
			}

			// The wait runs on every client, including those that spawned nothing.
			yield return new WaitForSeconds(DefaultEffectTime);
		}

		// The cooldown equals the freeze duration. It is set after the 2.5-second wait, so it
		// starts counting once the camera phase is over.
		speca.SetCooldownTime(duration);
	}
}
