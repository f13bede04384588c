/*
 * Coroutines for special-move effects. Each one aims the battle camera and applies its buff,
 * debuff or damage only when the caster is under control. It then waits for the effect to play and
 * sets the move's cooldown on the SpecaBehaviour last. The caller must run them as coroutines,
 * since the cooldown is set only after every wait finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

//================================================================================
// 必殺技エフェクトスクリプト
//================================================================================
public static partial class SpecaEffects
{
	//--------------------------------------------------------------------------------
	// 単体ターゲットにデバフを付与する必殺技エフェクト生成
	//--------------------------------------------------------------------------------
	public static IEnumerator MakeSpecaGionSama( Params param, SpecaBehaviour speca )
	{
		BattleCamera bc = BattleManager.instance.battleCamera;

		// The camera distance is set before any position, so both branches below share the same
		// framing.
		bc.SetDistance( CamDistSelf, true );

		// With no targets the camera aims at the point the given distance along the direction from
		// the caster. No debuff is applied, but the 14-second cooldown is still set.
		if( param.targets.Length > 0 )
		{
			BattleActor target = param.targets[0];
			bc.SetPos( target.position );

			yield return new WaitForSeconds( 0.25f );

			// Only the side that controls the caster applies the debuff. The camera and waits run
			// either way, so timing is the same on both sides.
			if( param.caster.isUnderControl )
				target.AddBuff<DebuffGionSama>( param.caster, 0, 7f );
		}
		else
			bc.SetPos( param.caster.position + param.direction * param.distance );

		yield return new WaitForSeconds( DefaultEffectTime );

		speca.SetCooldownTime( 14f );
	}

	//--------------------------------------------------------------------------------
	// 結界バフを付与する必殺技エフェクト生成
	//--------------------------------------------------------------------------------
	public static IEnumerator MakeSpecaSizuha( Params param, SpecaBehaviour speca )
	{
		int duration;
		int fieldAreaSqrSize;

		// Integer division truncates, so INT 9 gives 15 + 4 = 19. This value is both the buff
		// duration and the cooldown.
		duration = 15 + param.caster.status.INT / 2;

		var bc = BattleManager.instance.battleCamera;

		bc.SetDistance( CamDistWide, true );

		{
			if( param.caster.isUnderControl )
			{
				// The squared radius is floored to an int for the buff's value, so a radius of 3.5
				// gives 12.25, which becomes 12.
				fieldAreaSqrSize = Mathf.FloorToInt( Mathf.Pow( speca.area.width_radius, 2f ) );
				param.caster.AddBuff<BuffSizuhaBoundary>( param.caster, fieldAreaSqrSize, duration );
			}

			yield return new WaitForSeconds( DefaultEffectTime );
		}

		// The cooldown equals the buff duration even when no buff was applied.
		speca.SetCooldownTime( duration );
	}


	//--------------------------------------------------------------------------------
	// 結界バフを付与する必殺技エフェクト生成
	//--------------------------------------------------------------------------------
	public static IEnumerator MakeSpecaMinori( Params param, SpecaBehaviour speca )
	{
		int duration;
		int fieldAreaSqrSize;

		BattleCamera bc = BattleManager.instance.battleCamera;

		bc.SetDistance( CamDistWide, true );

		{
			// This uses the same duration formula as MakeSpecaSizuha, so both moves scale
			// identically with INT.
			duration = 15 + param.caster.status.INT / 2;
			if( param.caster.isUnderControl )
			{
				fieldAreaSqrSize = Mathf.FloorToInt( Mathf.Pow( speca.area.width_radius, 2f ) );
				param.caster.AddBuff<BuffMinoriBoundary>( param.caster, fieldAreaSqrSize, duration );
			}

			yield return new WaitForSeconds( DefaultEffectTime );
		}

		speca.SetCooldownTime( duration );
	}

	//--------------------------------------------------------------------------------
	// ターゲットにデバフを付与する必殺技エフェクト生成
	//--------------------------------------------------------------------------------
	public static IEnumerator MakeSpecaYakujinSama( Params param, SpecaBehaviour speca )
	{
		float cooldown = InstantCoolDown;

		BattleCamera bc = BattleManager.instance.battleCamera;
		bc.SetDistance( CamDistSelf, true );
		bc.SetPos( param.caster.position + param.direction * param.distance );

		if( param.targets.Length > 0 )
		{
			foreach( BattleActor target in param.targets )
			{
				// The minimum is 5. Caster INT 20 against target INT 10 gives 12 + 5 = 17. Caster
				// 0 against target 30 gives 12 - 15 = -3, which is raised to 5.
				int duration = Mathf.Max( 5, 12 + ( param.caster.status.INT - target.status.INT ) / 2 );
				// The cooldown becomes the longest duration across all targets, but never less
				// than InstantCoolDown.
				if( cooldown < duration )
					cooldown = duration;
				if( param.caster.isUnderControl )
					target.AddBuff<DebuffYakujinSama>( param.caster, 0, duration );
			}

			// The sound plays only when there are targets, using the clip of the first specaFx
			// entry's AudioSource.
			SoundManager.PlaySE( param.casterChar.specaFx[0].GetComponent<AudioSource>().clip );
		}
		yield return new WaitForSeconds( DefaultEffectTime );

		speca.SetCooldownTime( cooldown );
	}

	//--------------------------------------------------------------------------------
	// ターゲットにデバフを付与する必殺技エフェクト生成
	//--------------------------------------------------------------------------------
	public static IEnumerator MakeSpecaMishagujiSama( Params param, SpecaBehaviour speca )
	{
		float cooldown = InstantCoolDown;

		BattleCamera bc = BattleManager.instance.battleCamera;
		bc.SetDistance( CamDistWide, true );
		bc.SetPos( param.caster.position + param.direction * param.distance );

		if( param.targets.Length > 0 )
		{
			foreach( BattleActor target in param.targets )
			{
				// This follows the same per-target duration and cooldown rule as
				// MakeSpecaYakujinSama, but with the wide camera.
				int duration = Mathf.Max( 5, 12 + ( param.caster.status.INT - target.status.INT ) / 2 );
				if( cooldown < duration )
					cooldown = duration;
				if( param.caster.isUnderControl )
					target.AddBuff<DebuffMishagujiSama>( param.caster, 0, duration );
			}

			SoundManager.PlaySE( param.casterChar.specaFx[0].GetComponent<AudioSource>().clip );
		}

		yield return new WaitForSeconds( DefaultEffectTime );

		speca.SetCooldownTime( cooldown );
	}

	//--------------------------------------------------------------------------------
	// ランダムなターゲットに3回ダメージを与える必殺技エフェクト生成
	//--------------------------------------------------------------------------------
	public static IEnumerator MakeSpecaShigezo( Params param, SpecaBehaviour speca )
	{
		var battleCamera = BattleManager.instance.battleCamera;
		battleCamera.SetDistance( CamDistWide, true );
		battleCamera.SetPos( param.caster.position + param.direction * param.distance );

		if( param.targets.Length > 0 )
		{
			// The character index selects which character's effect prefab is spawned over the
			// network for each hit.
			int charIndex = param.caster.GetCharIndex( param.casterChar );
			for( int loopCount = 0; loopCount < 3; loopCount++ )
			{
				if( param.caster.isUnderControl )
				{
					// The integer Random.Range excludes the upper bound, so any target can be
					// picked, and the same target may be hit more than once.
					BattleActor target = param.targets[ Random.Range( 0, param.targets.Length ) ];
					// Damage never falls below 220. Caster INT 30 against target INT 10 gives 220
					// + 60 = 280.
					int damage = Mathf.Max( 220, 220 + ( param.caster.status.INT - target.status.INT ) * 3 );
					target.Damage( param.caster, damage, false );
					param.caster.InstantiateSpecaFxOverNetwork( charIndex, 0, target.position, Quaternion.identity, true );
				}

				// The wait runs even when the caster is not controlled, so the whole move takes 4
				// seconds with three hits one second apart.
				yield return new WaitForSeconds( 1f );
			}
			yield return new WaitForSeconds( 1f );
		}
		else
			yield return new WaitForSeconds( DefaultEffectTime );

		speca.SetCooldownTime( InstantCoolDown );
	}
}
