/*
 * A freeze that stops every Animator, Animation and ParticleSystem under the victim. Each update
 * it tints the victim blue and stops them again. On removal it restarts them unless the battle
 * clock is paused, then clears the tint.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public sealed class DebuffLunaClock : DebuffFreeze
{
	static readonly Color freezeColor = new Color(0f, 0f, 1f, 0.3f);

	IEnumerable<Animator> animators;
	IEnumerable<Animation> animations;
	IEnumerable<ParticleSystem> particles;

	protected override void OnInitialize()
	{
		ExceptOther<DebuffLunaClock>();
		base.OnInitialize();
		onUpdate += OnUpdate;
		// The component lists are captured once here, so components added later are never stopped.
		animators = victim.GetComponentsInChildren<Animator>();
		animations = victim.GetComponentsInChildren<Animation>();
		particles = victim.GetComponentsInChildren<ParticleSystem>();
		foreach(var child in animators)
		{
			child.speed = 0f;
		}
		foreach(var child in animations)
		{
			child.enabled = false;
		}
		foreach(var child in particles)
		{
			var main = child.main;
			main.simulationSpeed = 0f;
		}
	}

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		// While the battle clock is paused, the components are left stopped here.
		if(!BattleTime.isPaused)
		{
			// The Where filter skips components destroyed since capture, using Unity's
			// destroyed-object test.
			foreach(var child in animators.Where(a => a))
			{
				child.speed = 1f;
			}
			foreach(var child in animations.Where(a => a))
			{
				child.enabled = true;
			}
			foreach(var child in particles.Where(p => p))
			{
				var main = child.main;
				main.simulationSpeed = 1f;
			}
		}
		victim.SetOverlayColor(JALDADOR.Utils.clearWhite);
		base.OnDestroy();
	}

	/// <summary>
	/// Reapplies the tint and the zero speeds on every update while the debuff is active.
	/// </summary>
	void OnUpdate()
	{
		victim.SetOverlayColor(freezeColor);
		foreach(var child in animators.Where(a => a))
		{
			child.speed = 0f;
		}
		foreach(var child in animations.Where(a => a))
		{
			child.enabled = false;
		}
		foreach(var child in particles.Where(p => p))
		{
			var main = child.main;
			main.simulationSpeed = 0f;
		}
	}
}
