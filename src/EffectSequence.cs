using UnityEngine;
using System.Collections;

/// <summary>
/// Battle event that plays an effect where a trap ended, optionally with the camera on it.
/// </summary>
public class EffectSequence : BattleManager.IEventSequence
{
	const float EffectTime = 1.5f;

	Vector3 position;
	bool focusCamera;
	GameObject fxPrefab;

	public bool isDone { get; private set; }

	public EffectSequence(TrapObjectBehaviour owner, bool focusCamera, GameObject fxPrefab)
	{
		// The trap is gone by the time the event runs, so only its position is kept.
		position = owner.transform.position;
		this.focusCamera = focusCamera;
		this.fxPrefab = fxPrefab;
	}

	public IEnumerator Action()
	{
		var camera = BattleManager.instance.battleCamera;
		if (focusCamera) {
			camera.BackupState();
			camera.Birdview(false);
			camera.SetPos(position);
		}
		if (fxPrefab) {
			var fx = Object.Instantiate(fxPrefab, position, Quaternion.identity);
			var se = fx.GetComponent<AudioSource>();
			if (se) SoundManager.PlaySE(se.clip);
		}
		yield return new WaitForSeconds(EffectTime);
		if (focusCamera) camera.RestoreState();
		isDone = true;
	}
}
