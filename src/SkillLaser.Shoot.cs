using UnityEngine;

public sealed partial class SkillLaser
{
	[RPC]
	private void ShootLaser(float yAngle)
	{
		// Beam prefab per level, as SkillMelee picks its effect.
		var prefabs = party.laserPrefab;
		Fire(prefabs.Length > 0 ? prefabs[Mathf.Clamp(level - 1, 0, prefabs.Length - 1)] : null, yAngle);
	}

	[RPC]
	private void ShootOnbasira(float yAngle)
	{
		// The pillar is the BuffOnbasira caster's effect that carries SpecaFxOnbasira.
		var buff = party.GetComponent<BuffOnbasira>();
		GameObject prefab = null;
		if (buff && buff.casterChar) {
			foreach (var fx in buff.casterChar.specaFx) {
				if (fx && fx.GetComponent<SpecaFxOnbasira>()) {
					prefab = fx;
					break;
				}
			}
		}
		Fire(prefab, yAngle);
	}

	// Runs on every peer: the charge ends and the cooldown is spent everywhere.
	private void Fire(GameObject prefab, float yAngle)
	{
		EndChargeLaser();
		Exhaust();
		if (!prefab)
			return;
		var fx = Instantiate(prefab, party.position, Quaternion.Euler(0f, yAngle, 0f));
		var se = fx.GetComponent<AudioSource>();
		if (se)
			SoundManager.PlaySE(se.clip);
	}
}
