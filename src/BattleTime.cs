/*
 * Keeps a battle clock that advances only while a Stopwatch runs. Each Update call adds the real
 * time since the last sample, scaled by Time.timeScale. A forward-only offset set by Sync is added
 * on top. Pausing stops the watch and freezes scene components, and unpausing restores them. Start
 * must come before the clock moves. Update must run every frame, because time and deltaTime only
 * change when it samples.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Diagnostics;

public static class BattleTime {
	/// <summary>
	/// Components on these layers are never frozen by a pause.
	/// </summary>
	private static int layerMask = LayerMask.GetMask("NGUI", "NGUI Overlay", "Manager");
	private static int waterLayer = LayerMask.NameToLayer("Water");
	private static Stopwatch watch = new Stopwatch();
	/// <summary>
	/// Holds every component a pause changed, so that unpausing can undo exactly those; it is
	/// emptied after each unpause.
	/// </summary>
	private static List<Component> freezed = new List<Component>();
	
	/// <summary>
	/// oldTime and nowTime are the scaled battle time at the previous and current Update, watchTime
	/// is the raw stopwatch reading at the last Update, and syncTime is the offset from Sync.
	/// </summary>
	private static double oldTime = 0f;
	private static double nowTime = 0f;
	private static double syncTime = 0f;
	private static double watchTime = 0f;

	public static float time { get { return (float)(nowTime + syncTime); } }
	/// <summary>
	/// Example: with timeScale 2 and 0.016 real seconds between Updates, this reads 0.032.
	/// </summary>
	public static float deltaTime { get { return isPaused ? 0f : (float)(nowTime - oldTime); } }

	/// <summary>
	/// Polls once per frame against battle time, so a pause stretches the wait. A sec of zero or
	/// less ends at the first check without yielding.
	/// </summary>
	public static IEnumerator WaitForSeconds(float sec) {
		var nextTime = time + sec;
		while (time < nextTime) {
			yield return null;
		}
	}

	/// <summary>
	/// Leaves the watch stopped, so isPaused reads true until Start runs.
	/// </summary>
	public static void Reset() {
		watch.Reset();
		Time.timeScale = 1f;
		syncTime = nowTime = oldTime = watchTime = 0f;
	}
	
	public static void Start() {
		Reset();
		watch.Start();
	}

	public static void Stop() {
		watch.Stop();
	}

	public static void Update() {
		if (watch.IsRunning) {
			oldTime = nowTime;
			// Only the real time since the last sample is multiplied by the current timeScale, so
			// changing the scale mid-battle changes the pace from now on, not the time already
			// elapsed.
			var elapsed = watch.Elapsed.TotalSeconds;
			nowTime += (elapsed - watchTime) * Time.timeScale;
			watchTime = elapsed;
		}
	}

	/// <summary>
	/// The offset is replaced, not added to, and it never goes negative. Example: target 10 with
	/// nowTime 7 gives 3, so time reads 10; a target of 5 gives 0.
	/// </summary>
	public static void Sync(double target) {
		syncTime = Math.Max(0, target - nowTime);
	}

	/// <summary>
	/// Setting the state it already has only logs an error. Components are frozen after the watch
	/// stops and unfrozen before it restarts.
	/// </summary>
	public static bool isPaused {
		get { return !watch.IsRunning; }
		set {
			if (value) {
				if (!isPaused) {
					watch.Stop();
					FreezeAllComponent();
				} else {
					UnityEngine.Debug.LogError("Try to pause when pausing!");
				}
			} else {
				if (isPaused) {
					UnfreezeAllComponent();
					watch.Start();
				} else {
					UnityEngine.Debug.LogError("Try to unpause when not pausing!");
				}
			}
		}
	}

	/// <summary>
	/// Freezes objects spawned during a pause; outside a pause it does nothing. The root's own
	/// components are among those of its children and pass the same filter.
	/// </summary>
	public static void FreezeGameObject(GameObject root) {
		if (!isPaused) return;
		freezed.AddRange(root.GetComponentsInChildren<Component>().Where(FreezeComponent));
	}

	private static void FreezeAllComponent() {
		freezed.AddRange(UnityEngine.Object.FindObjectsOfType<Component>().Where(FreezeComponent));
	}

	private static bool FreezeComponent(Component c) {
		if ((1 << c.gameObject.layer & layerMask) != 0) return false;
		if (c is Terrain) return false;
		if (c is NetworkView) return false;
		// On the water layer, only MeshRenderers are frozen: their wave bump direction is scaled
		// by 0.001 and later multiplied by 1000 on unpause. Other water components are left alone.
		if (c.gameObject.layer == waterLayer) {
			MeshRenderer mr = c as MeshRenderer;
			if (mr) {
				Vector4 v = mr.material.GetVector("_BumpDirection");
				v *= 0.001f;
				mr.material.SetVector("_BumpDirection", v);
				return true;
			} else {
				return false;
			}
		}
		
		// Each branch takes only components that are currently active, so components already
		// disabled are not recorded and unpausing will not enable them.
		if (c is MonoBehaviour && ((MonoBehaviour)c).enabled) {
			((MonoBehaviour)c).enabled = false;
			return true;
		} else if (c is Animator && ((Animator)c).enabled) {
			((Animator)c).speed = 0f;
			return true;
		} else if (c is Animation && ((Animation)c).isPlaying) {
			((Animation)c).enabled = false;
			return true;
		} else if (c is ParticleSystem && ((ParticleSystem)c).isPlaying) {
			var main = ((ParticleSystem)c).main;
			main.simulationSpeed = 0f;
			return true;
		} else if (c is TrailRenderer && ((TrailRenderer)c).enabled) {
			((TrailRenderer)c).time *= 99;
			return true;
		} else {
			return false;
		}
	}

	private static void UnfreezeAllComponent() {
		foreach (var c in freezed) {
			// Components destroyed during the pause compare equal to null and are skipped.
			if (c == null) continue;
			if (c.gameObject.layer == waterLayer) {
				MeshRenderer mr = c as MeshRenderer;
				Vector4 v = mr.material.GetVector("_BumpDirection");
				v *= 1000f;
				mr.material.SetVector("_BumpDirection", v);
				continue;
			}
			
			// Restores fixed values, speed 1 and simulationSpeed 1, not the values the components
			// had before the pause.
			if (c is MonoBehaviour) {
				((MonoBehaviour)c).enabled = true;
			} else if (c is Animator) {
				((Animator)c).speed = 1f;
			} else if (c is Animation) {
				((Animation)c).enabled = true;
			} else if (c is ParticleSystem) {
				var main = ((ParticleSystem)c).main;
				main.simulationSpeed = 1f;
			} else if (c is TrailRenderer) {
				((TrailRenderer)c).time /= 99;
			}
		}
		freezed.Clear();
	}
}
