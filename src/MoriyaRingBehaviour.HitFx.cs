/*
 * RPC that spawns the hit effect at pos and plays its clip, if any.
 */
using UnityEngine;

public partial class MoriyaRingBehaviour
{
	[RPC]
	private void HitFx(Vector3 pos)
	{
		var fx = Instantiate(hitFxPrefab, pos, Quaternion.identity);
		var se = fx.GetComponent<AudioSource>();
		if (se)
			SoundManager.PlaySE(se.clip);
	}
}
