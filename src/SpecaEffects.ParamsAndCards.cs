/*
 * Each public coroutine here plays one special card: it points the battle camera at a spot derived
 * from the caster's position, direction and distance, waits a fixed effect time, and then sets the
 * card's cooldown with SpecaBehaviour.SetCooldownTime. Damage, buffs, traps and summons happen
 * only when the caster's isUnderControl is true, while the camera moves and waits run for every
 * caster. Most durations grow with INT under integer division or a truncating cast, and they are
 * reused as the cooldown. Some cards instead pass a float factor that depends on whether any
 * target's currentHP is below the caster's ATK. A few cards just hand back another effect's
 * enumerator, and the party-wide cards walk AllParties with a wait after each party.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public static partial class SpecaEffects
{
	/// <summary>
	/// Read-only bundle given to every effect coroutine; none of the code here writes to its
	/// fields.
	/// </summary>
	public class Params
	{
		/// <summary>
		/// The acting party: its position anchors every camera and effect point, its status feeds
		/// the formulas, and its isUnderControl gates each gameplay change.
		/// </summary>
		public PartyBehaviour caster;
		/// <summary>
		/// Character record of the caster. 遊んでくれるの clones its specaFx[1] once per target, and the
		/// skill message calls also take it.
		/// </summary>
		public BattleChar casterChar;
		/// <summary>
		/// Scaled by distance and added to caster.position to get the aim point. Summons and the
		/// lingering-cold trap also use it as their facing.
		/// </summary>
		public Vector3 direction;
		public float distance;
		/// <summary>
		/// The loops read Length directly, so cards that scan targets need this array to be
		/// non-null. An empty array skips every scan and leaves the starting factor in place.
		/// </summary>
		public BattleActor[] targets;
	}



	/// <summary>
	/// Moves the camera only. Zeroing offset.z keeps the camera target at the caster's z, so only x
	/// and y shift.
	/// </summary>
	public static IEnumerator 夜霧の幻影殺人鬼(SpecaBehaviour speca, Params param)
	{
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			Vector3 offset = param.direction * param.distance;
			offset.z = 0f;
			battleCamera.SetPos(param.caster.position + offset);
			
			// Damage is dealt before the wait, so it lands when the camera moves, not when the
			// animation ends. With INT 20 the two arguments are 260 and 50.
			if (param.caster.isUnderControl)
				SpecaDamage(param, 200 + param.caster.status.INT * 3, 40 + param.caster.status.INT / 2);
			
			yield return new WaitForSeconds(DefaultEffectTime);
		}
		
		// This runs only after the wait has been resumed. If the coroutine is stopped during the
		// wait, no cooldown is set.
		speca.SetCooldownTime(InstantCoolDown);
	}
	
	public static IEnumerator メイドのたしなみ(SpecaBehaviour speca, Params param) //メイド秘技
	{
		// INT/5 truncates, so INT 24 adds 4 and gives 19. That value is both the buff's length and
		// the cooldown.
		int duration = 15 + param.caster.status.INT / 5;
		
		// Unlike the z-zeroed offsets, this point keeps the direction vector's full z component.
		Vector3 position = param.caster.position + param.direction * param.distance;
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			battleCamera.SetPos(position);
			
			// Only a caster under control sets up the cage around itself (amount is the squared
			// radius). Camera and wait run for every caster, so the cooldown is set either way.
			if (param.caster.isUnderControl){
				// For example, a width_radius of 2.5 squares to 6.25, which floors to 6.
				param.caster.AddBuff<BuffMaidBoundary>(param.caster, Mathf.FloorToInt(Mathf.Pow(speca.area.width_radius, 2f)), duration);
			}
			
			yield return new WaitForSeconds(DefaultEffectTime);
		}
		
		speca.SetCooldownTime(duration);
	}
	
	
	public static IEnumerator 吸血鬼のカリスマ(SpecaBehaviour speca, Params param)
	{
		// INT 30 gives 20 + 10 = 30, which is used for both the buff's time and the cooldown.
		int duration = 20 + param.caster.status.INT / 3;
		
		
		Vector3 position = param.caster.position + param.direction * param.distance;
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistSelf, true);
			battleCamera.SetPos(position);
			
			if (param.caster.isUnderControl){
				param.caster.AddBuff<BuffCharisma>(param.caster, 0, duration);
			}
			
			yield return new WaitForSeconds(DefaultEffectTime);
		}
		
		speca.SetCooldownTime(duration);
	}
	
	
	public static IEnumerator スピアザグングニル(SpecaBehaviour speca, Params param)
	{
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			Vector3 offset = param.direction * param.distance;
			offset.z = 0f;
			Vector3 position = param.caster.position + offset;
			// The camera aims at what Map.TraceForward returns for the point, not at the raw point
			// as the other cards do.
			battleCamera.SetPos(Map.instance.TraceForward(position));
			
			// With INT 20 the damage arguments are 460 and 90. This card waits the longer
			// LongEffectTime.
			if (param.caster.isUnderControl)
				SpecaDamage(param, 400 + param.caster.status.INT * 3, 80 + param.caster.status.INT / 2);
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(InstantCoolDown);
	}
	
	public static IEnumerator 不夜城レッド(SpecaBehaviour speca, Params param)
	{
		// For example, INT 30 gives 15 + 6 = 21, which is used for both the buff and the cooldown.
		int duration = 15 + param.caster.status.INT / 5;
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistHigh);
			Vector3 position = param.caster.position + param.direction * param.distance;
			// The offset is not flattened here; the camera target is raised one unit in y.
			position.y += 1f;
			battleCamera.SetPos(position);
			
			// The cross hits the enemies in it, and the caster is powered up for the duration.
			if (param.caster.isUnderControl){
				// The damage call runs before the buff is added, in the same frame. The buff gets
				// a fixed amount of 2 and the INT-based duration.
				SpecaDamage(param, 300 + param.caster.status.INT * 3, 50 + param.caster.status.INT / 2);
				param.caster.AddBuff<BuffFuyajouRed>(param.caster, 2, duration);
			}
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(duration);
	}
	
	public static IEnumerator そして誰もいなくなるか(SpecaBehaviour speca, Params param)
	{
		int duration = 15 + param.caster.status.INT / 5;
		
		Vector3 position = param.caster.position + param.direction * param.distance;
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistSelf, true);
			battleCamera.SetPos(position);
			
			if (param.caster.isUnderControl){
				param.caster.AddBuff<BuffDareIna>(param.caster, 0, duration);
			}
			
			yield return new WaitForSeconds(DefaultEffectTime);
		}
		
		speca.SetCooldownTime(duration);
	}
	
	public static IEnumerator 遊んでくれるの(SpecaBehaviour speca, Params param)
	{
		// The targets are taunted to attack the caster while a chain (specaFx[1]) binds them; the
		// caster is powered up for the same time.
		int duration = 10 + param.caster.status.INT / 5;
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			Vector3 offset = param.direction * param.distance;
			offset.z = 0f;
			battleCamera.SetPos(param.caster.position + offset);
			
			// For example, INT 25 gives 10 + 5 = 15.
			if (param.caster.isUnderControl)
				param.caster.AddBuff<BuffAsondeUp>(param.caster, 0, duration);
			foreach (BattleActor target in param.targets){
				// A chain is created for each target whatever the control flag, so the visual
				// appears for every caster. Only a controlled caster also adds the taunt, and both
				// last the same duration.
				JALDADOR.Utils.Instantiate<SpecaFxAsonde>(param.casterChar.specaFx[1]).Initialize(param.caster, target, duration);
				if (param.caster.isUnderControl)
					target.AddBuff<DebuffAsondeTaunt>(param.caster, 0, duration);
			}
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(duration);
	}
	
	/// <summary>
	/// Camera-only card: no damage or buff is applied, just the view, the wait and the instant
	/// cooldown. Several later cards follow the same pattern.
	/// </summary>
	public static IEnumerator 客星の明るすぎる夜(SpecaBehaviour speca, Params param)
	{
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			Vector3 offset = param.direction * param.distance;
			offset.z = 0f;
			battleCamera.SetPos(param.caster.position + offset);
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(InstantCoolDown );
	}
	
	public static IEnumerator 小さな小さな賢将(SpecaBehaviour speca, Params param)
	{
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			Vector3 offset = param.direction * param.distance;
			offset.z = 0f;
			battleCamera.SetPos(param.caster.position + offset);
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(InstantCoolDown );
	}
	
	

	public static IEnumerator 雨夜の怪談(SpecaBehaviour speca, Params param)
	{
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			Vector3 offset = param.direction * param.distance;
			offset.z = 0f;
			battleCamera.SetPos(param.caster.position + offset);
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(InstantCoolDown );
	}
	
	public static IEnumerator 天上天下連続フック(SpecaBehaviour speca, Params param)
	{
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			Vector3 offset = param.direction * param.distance;
			offset.z = 0f;
			battleCamera.SetPos(param.caster.position + offset);
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(InstantCoolDown);
	}
	
	public static IEnumerator 華麗なる親父時代(SpecaBehaviour speca, Params param)
	{
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			Vector3 offset = param.direction * param.distance;
			offset.z = 0f;
			battleCamera.SetPos(param.caster.position + offset);
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(InstantCoolDown);
	}
	
	public static IEnumerator 撃沈アンカー(SpecaBehaviour speca, Params param)
	{
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			Vector3 position = param.caster.position + param.direction * param.distance;
			position.y += 1f;
			battleCamera.SetPos(position);
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(InstantCoolDown);
	}
	
	/// <summary>
	/// Because this body has no yield, the method is not an iterator itself. Speca201 is called as
	/// soon as this method is, and its enumerator is returned unchanged, so Speca201 alone decides
	/// the camera, the effect and the cooldown.
	/// </summary>
	public static IEnumerator 幽霊船永久停泊(SpecaBehaviour speca, Params param)
	{
		// 効果の本体は Speca201
		return Speca201(speca, param);
	}
	
	public static IEnumerator 毘天の弟子(SpecaBehaviour speca, Params param)
	{
		// Fixed at 15 whatever INT is. No effect is applied before the cooldown.
		const int duration  = 15;
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			Vector3 position = param.caster.position + param.direction * param.distance;
			position.y += 1f;
			battleCamera.SetPos(position);
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(duration);
	}
	
	public static IEnumerator レイディアントトレジャーガン(SpecaBehaviour speca, Params param)
	{
		float counterFactor = 1f;
		// Scans for the first target whose currentHP is below the caster's ATK and stops there. One
		// such target is enough. With no targets or none below ATK, the factor stays at its starting
		// value.
		for (int n=0; n<(param.targets.Length); n++)
		{
			// ATK is read fresh each pass but does not change within the loop, so every target is
			// compared against the same threshold.
			int damage = param.caster.status.ATK;
			
			// For example, with ATK 50 and targets at HP 120 and 40, the second one matches and
			// the factor becomes 0.75.
			if (param.targets[n].currentHP < damage){
				counterFactor = 0.75f;
				break;
			}
		}
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			Vector3 offset = param.direction * param.distance;
			offset.z = 0f;
			battleCamera.SetPos(param.caster.position + offset);
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		// SetCooldownTime receives the factor itself, 1 or 0.75, rather than a duration in
		// seconds.
		speca.SetCooldownTime(counterFactor );
	}
	
	public static IEnumerator 垂迹大日如来(SpecaBehaviour speca, Params param)
	{
		// For example, INT 30 gives 20 + 6 = 26, which is both the summon's lifetime and the
		// cooldown.
		int duration = 20 + param.caster.status.INT / 5;
		
		Vector3 position = param.caster.position + param.direction * param.distance;
		// The summon faces along param.direction. Neither the position nor this rotation is
		// flattened in z.
		Quaternion direction = Quaternion.LookRotation(param.direction);
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistSelf, true);
			battleCamera.SetPos(position);
			
			if (param.caster.isUnderControl){
				SummonCreature(param, Specaid.shinki_suijaku, position, direction, duration);
			}
			
			yield return new WaitForSeconds(DefaultEffectTime);
		}
		
		speca.SetCooldownTime(duration);
	}
	
	public static IEnumerator 超人聖白蓮(SpecaBehaviour speca, Params param)
	{
		// Fixed 0.5 with no target scan, unlike the cards that lower their factor when a target is
		// below ATK.
		float counterFactor = 0.5f;
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			Vector3 offset = param.direction * param.distance;
			offset.z = 0f;
			battleCamera.SetPos(param.caster.position + offset);
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(counterFactor );
	}
	
	public static IEnumerator 正体不明の種(SpecaBehaviour speca, Params param)
	{
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			Vector3 offset = param.direction * param.distance;
			offset.z = 0f;
			battleCamera.SetPos(param.caster.position + offset);
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(InstantCoolDown);
	}
	
	public static IEnumerator 平安京の悪夢(SpecaBehaviour speca, Params param)
	{
		// 効果の本体は Speca209
		return Speca209(speca, param);
	}
	
	public static IEnumerator 仮面喪心舞暗黒能楽(SpecaBehaviour speca, Params param)
	{
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			Vector3 position = param.caster.position + param.direction * param.distance;
			position.y += 1f;
			battleCamera.SetPos(position);
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(InstantCoolDown);
	}
	
	
	
	public static IEnumerator リンガリングコールド(SpecaBehaviour speca, Params param)
	{
		// 25 + INT/3, so INT 30 gives 35, which is used for both the trap and the cooldown.
		int duration = 25 + param.caster.status.INT / 3;
		
		Vector3 position = param.caster.position + param.direction * param.distance;
		Quaternion direction = Quaternion.LookRotation(param.direction);
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			battleCamera.SetPos(position);
			
			if (param.caster.isUnderControl){
				// The trap is placed at the aim point and faces along param.direction.
				SetupTrap(param, Specaid.cirno_lingering_cold, position, direction, duration);
			}
			
			yield return new WaitForSeconds(DefaultEffectTime);
		}
		
		speca.SetCooldownTime(duration);
	}
	
	public static IEnumerator コールドスナップ(SpecaBehaviour speca, Params param)
	{
		// 効果の本体は Speca205
		return Speca205(speca, param);
	}
	
	public static IEnumerator 式走る(SpecaBehaviour speca, Params param)
	{
		// The factor drops from 0.5 to 0.25 when any target's currentHP is under ATK, halving the
		// cooldown for a likely finishing blow.
		float counterFactor = 0.5f;
		// Same scan as in レイディアントトレジャーガン, but with a starting value of 0.5.
		for (int n=0; n<(param.targets.Length); n++)
		{
			int damage = param.caster.status.ATK;
			
			if (param.targets[n].currentHP < damage){
				counterFactor = 0.25f;
				break;
			}
		}
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			Vector3 offset = param.direction * param.distance;
			offset.z = 0f;
			battleCamera.SetPos(param.caster.position + offset);
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(counterFactor );
	}
	
	public static IEnumerator 飛翔毘沙門天(SpecaBehaviour speca, Params param)
	{
		// Same thresholds as 式走る: 0.5 by default, and 0.25 once any target's HP is below ATK.
		float counterFactor = 0.5f;
		for (int n=0; n<(param.targets.Length); n++)
		{
			int damage = param.caster.status.ATK;
			
			if (param.targets[n].currentHP < damage){
				counterFactor = 0.25f;
				break;
			}
		}
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			Vector3 offset = param.direction * param.distance;
			offset.z = 0f;
			battleCamera.SetPos(param.caster.position + offset);
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(counterFactor );
	}
	
	public static IEnumerator 七色の人形(SpecaBehaviour speca, Params param)
	{
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			Vector3 offset = param.direction * param.distance;
			offset.z = 0f;
			battleCamera.SetPos(param.caster.position + offset);
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(InstantCoolDown);
	}
	
	public static IEnumerator アーティフルサクリファイス(SpecaBehaviour speca, Params param)
	{
		int duration = 15 + param.caster.status.INT / 5;
		
		Vector3 position = param.caster.position + param.direction * param.distance;
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			battleCamera.SetPos(position);
			
			if (param.caster.isUnderControl){
				// The trap uses the identity rotation, so param.direction only decides where it
				// goes, not which way it faces.
				SetupTrap(param, Specaid.alice_artful_sacrifice, position, Quaternion.identity, duration);
			}
			
			yield return new WaitForSeconds(DefaultEffectTime);
		}
		
		speca.SetCooldownTime(duration);
	}
	
	public static IEnumerator 春を告げる程度の能力(SpecaBehaviour speca, Params param)
	{
		int duration = 15 + param.caster.status.INT / 5;
		
		Vector3 position = param.caster.position + param.direction * param.distance;
		Quaternion direction = Quaternion.LookRotation(param.direction);
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistSelf, true);
			battleCamera.SetPos(position);
			
			if (param.caster.isUnderControl){
				// Same timing and formula as 春眠暁を覚えず; only the Specaid of the summoned creature
				// differs.
				SummonCreature(param, Specaid.lily_spring_call, position, direction, duration);
			}
			
			yield return new WaitForSeconds(DefaultEffectTime);
		}
		
		speca.SetCooldownTime(duration);
	}
	
	public static IEnumerator 春眠暁を覚えず(SpecaBehaviour speca, Params param)
	{
		int duration = 15 + param.caster.status.INT / 5;
		
		Vector3 position = param.caster.position + param.direction * param.distance;
		Quaternion direction = Quaternion.LookRotation(param.direction);
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistSelf, true);
			battleCamera.SetPos(position);
			
			if (param.caster.isUnderControl){
				SummonCreature(param, Specaid.lily_spring_dest, position, direction, duration);
			}
			
			yield return new WaitForSeconds(DefaultEffectTime);
		}
		
		speca.SetCooldownTime(duration);
	}
	
	/// <summary>
	/// Shared helper for music-style effects. The concert level (1..3) is read once, before the
	/// wait, after the cut-in has played the concert. The action runs once per target after the
	/// animation, and only for a controlled caster.
	/// </summary>
	private static IEnumerator ApplyMusicEffect(SpecaBehaviour speca, Params param, Action<BattleActor, int> action)
	{
		// The level is read once, before the wait, so a change during the animation is not seen.
		// Every target gets this same value.
		int amount = MusicTimer.Find(param.caster.teamID).level;
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			// The camera's own current position is applied again before the distance changes, and
			// only then is the camera moved to the caster.
			battleCamera.SetPos(battleCamera.pos);
			battleCamera.SetDistance(CamDistWide);
			battleCamera.SetPos(param.caster.position);
			
			yield return new WaitForSeconds(DefaultEffectTime);
		}
		
		// The action runs after the wait, once per target, in array order. This helper never calls
		// SetCooldownTime itself.
		if (param.caster.isUnderControl){
			Debug.Log(param.targets);
			for (int n=0; n<(param.targets.Length); n++)
				action(param.targets[n], amount);
		}
	}
	
	public static IEnumerator グァルネリデルジェス(SpecaBehaviour speca, Params param)
	{
		// 効果の本体は Speca202
		return Speca202(speca, param);
	}

	public static IEnumerator ヒノファンタズム(SpecaBehaviour speca, Params param)
	{
		// 効果の本体は Tactics_3_0
		return Tactics_3_0(speca, param);
	}
	
	public static IEnumerator ファツィオーリ冥奏(SpecaBehaviour speca, Params param)
	{
		// 効果の本体は Tactics_4_0
		return Tactics_4_0(speca, param);
	}
	
	public static IEnumerator 斬れぬものなどあんまり無い(SpecaBehaviour speca, Params param)
	{
		// Drops from 0.75 to 0.5 when any target's HP is below ATK; otherwise the scan is the same
		// as in the other cards.
		float counterFactor = 0.75f;
		for (int n=0; n<(param.targets.Length); n++){
			int damage = param.caster.status.ATK;
			if (param.targets[n].currentHP < damage){
				counterFactor = 0.5f;
				break;
			}
		}
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			Vector3 offset = param.direction * param.distance;
			offset.z = 0f;
			battleCamera.SetPos(param.caster.position + offset);
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(counterFactor );
	}
	
	public static IEnumerator 未来永劫斬(SpecaBehaviour speca, Params param)
	{
		// 0.5 by default, and 0.25 once a target is below ATK. The camera target here is raised
		// one unit in y.
		float counterFactor = 0.5f;
		for (int n=0; n<(param.targets.Length); n++){
			int damage = param.caster.status.ATK;
			if (param.targets[n].currentHP < damage){
				counterFactor = 0.25f;
				break;
			}
		}
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			Vector3 position = param.caster.position + param.direction * param.distance;
			position.y += 1f;
			battleCamera.SetPos(position);
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(counterFactor );
	}
	
	public static IEnumerator 閃々散華(SpecaBehaviour speca, Params param)
	{
		// SPD adds 0.001 per point to either base. SPD 10 gives 0.75 + 0.01 = 0.76, or 0.5 + 0.01 =
		// 0.51 when a target is below ATK.
		float counterFactor = 0.75f + (param.caster.status.SPD * 0.1f /100f);
		for (int n=0; n<(param.targets.Length); n++){
			int damage = param.caster.status.ATK;
			if (param.targets[n].currentHP < damage){
				// The SPD bonus is worked out again on the lower base, so a target below ATK takes
				// off exactly 0.25.
				counterFactor = 0.5f + (param.caster.status.SPD * 0.1f /100f);
				break;
			}
		}
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			
			Vector3 position = param.caster.position + param.direction * param.distance;
			position.y += 1f;
			
			battleCamera.SetPos(position);
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(counterFactor );
	}
	
	public static IEnumerator 完全なる墨染の桜(SpecaBehaviour speca, Params param)
	{
		float counterFactor = 0.75f;
		for (int n=0; n<(param.targets.Length); n++){
			int damage = param.caster.status.ATK;
			if (param.targets[n].currentHP < damage){
				counterFactor = 0.5f;
				break;
			}
		}
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			
			Vector3 offset = param.direction * param.distance;
			offset.z = 0f;
			Vector3 position = param.caster.position + offset;
			
			// This card both zeroes z and raises y, combining two adjustments that other cards
			// make separately.
			position.y += 1f;
			battleCamera.SetPos(position);
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(counterFactor );
	}
	
	public static IEnumerator 反魂蝶(SpecaBehaviour speca, Params param)
	{
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			Vector3 offset = param.direction * param.distance;
			offset.z = 0f;
			battleCamera.SetPos(param.caster.position + offset);
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(InstantCoolDown );
	}
	
	public static IEnumerator 八千万枚護摩(SpecaBehaviour speca, Params param)
	{
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			Vector3 offset = param.direction * param.distance;
			offset.z = 0f;
			battleCamera.SetPos(param.caster.position + offset);
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(InstantCoolDown );
	}
	
	public static IEnumerator プリンセス天狐(SpecaBehaviour speca, Params param)
	{
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			battleCamera.SetPos(param.caster.position);
			
			yield return new WaitForSeconds(DefaultEffectTime);
		}
		
		// Null entries are skipped with no wait. Every other party adds one LongEffectTime, so
		// three parties put three waits before the cooldown.
		foreach (PartyBehaviour pb in BattleManager.instance.AllParties(param.caster.teamID)){
			if (pb==null)
				continue;
			
			SummonEffect("Nice", pb.leaderChar, 0.8f);
			// Each member gets the same SPD +3 for 60 s (the mounted-speed buff). These do not
			// scale with INT.
			pb.AddBuff<BuffSPD>(param.caster, 3, 60);
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(InstantCoolDown);
	}
	
	public static IEnumerator 弾幕結界(SpecaBehaviour speca, Params param)
	{
		// The (int) cast truncates: INT 30 gives 4.5, which becomes 4, for a total of 24.
		int duration = 20 + (int)(param.caster.status.INT * 0.15f);
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			battleCamera.SetPos(param.caster.position);
			
			yield return new WaitForSeconds(DefaultEffectTime);
		}
		
		foreach (PartyBehaviour pb in BattleManager.instance.AllParties(param.caster.teamID)){
			if (pb==null)
				continue;
			
			SummonEffect("Seal1", pb.leaderChar, 0.8f);
			// The amount -15 is passed as is, and the same duration is then used as the cooldown.
			pb.AddBuff<BuffDanmakuKekkai>(param.caster, -15, duration);
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(duration);
	}
	
	public static IEnumerator 八雲紫の神隠し(SpecaBehaviour speca, Params param)
	{
		// Fixed 20 whatever INT is. Only the camera, the wait and the cooldown run.
		const int duration = 20;
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			battleCamera.SetPos(param.caster.position);
			
			yield return new WaitForSeconds(DefaultEffectTime);
		}
		
		speca.SetCooldownTime(duration);
	}
	
	public static IEnumerator ミッシングパワー(SpecaBehaviour speca, Params param)
	{
		int duration = 20 + (int)(param.caster.status.INT * 0.15f);
		// Weather above 7 or below 0 forces the duration to 10. For example, weather 9 gives 10,
		// while weather 3 keeps the INT-based value.
		if (7 < PartyManager.instance.weather || 0 > PartyManager.instance.weather)
			duration = 10;
		
		// Checked separately from the duration rule: weather 6 to 10 takes the positive branch. So
		// weather 8 gives a positive effect lasting only 10, and weather 5 takes the stun branch
		// with the INT-based duration.
		bool isPositive = (6<=PartyManager.instance.weather && PartyManager.instance.weather<=10);
		
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			
			battleCamera.SetPos(param.caster.position);
			yield return new WaitForSeconds(DefaultEffectTime);
		}
		
		if (isPositive)
		{
			foreach (PartyBehaviour pb in BattleManager.instance.AllParties(param.caster.teamID)){
				if (pb==null)
					continue;
				
				SummonEffect("EffectEkimu3", pb.leaderChar, 0.8f);
				// The message is shown once for each party visited, not once for the whole card.
				SkillMsgNormal(param.caster, param.casterChar, "誘蛾");
				BuffPositive(param.caster, pb, duration);
				
				yield return new WaitForSeconds(LongEffectTime);
			}
		}else{
			foreach (PartyBehaviour pb in BattleManager.instance.AllParties(param.caster.teamID)){
				if (pb==null)
					continue;
				
				SummonEffect("EffectEkimu1", pb.leaderChar, 0.8f);
				SkillMsgNormal(param.caster, param.casterChar, "呪殺");
				// The stun uses amount 0, and its length is the weather-adjusted duration that
				// also becomes the cooldown.
				pb.AddBuff<DebuffStun>(param.caster, 0, duration);
				
				yield return new WaitForSeconds(LongEffectTime);
			}
		}
		
		speca.SetCooldownTime(duration);
	}
	
	public static IEnumerator 百万同一鬼(SpecaBehaviour speca, Params param)
	{
		// For example, INT 30 gives 15 + 4 = 19, because 4.5 truncates to 4.
		int duration = 15 + (int)(param.caster.status.INT * 0.15f);
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide);
			
			battleCamera.SetPos(param.caster.position);
			yield return new WaitForSeconds(DefaultEffectTime);
		}
		
		foreach (PartyBehaviour pb in BattleManager.instance.AllParties(param.caster.teamID)){
			if (pb==null)
				continue;
			// As in ミッシングパワー, the message is repeated for each non-null party before the panic is
			// added to it.
			SkillMsgNormal(param.caster, param.casterChar, "百万同一鬼");
			pb.AddBuff<DebuffPanic>(param.caster, 0, duration);
			
			yield return new WaitForSeconds(LongEffectTime);
		}
		
		speca.SetCooldownTime(duration);
	}
}
