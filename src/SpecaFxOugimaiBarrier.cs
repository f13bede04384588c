/*
 * A barrier effect that puts one ring over each living outpost and hides rings for outposts that
 * are missing or dead. It then animates one shared tint alpha across all renderers over four
 * seconds. The alpha ramps from 0 to 0.25 in the first second, holds until three seconds, and
 * falls back to 0 by four. A fast sine adds up to 0.05 of flicker throughout.
 */
using UnityEngine;
using System.Collections;

public class SpecaFxOugimaiBarrier : MonoBehaviour
{
	public Renderer[] barrier;

	private IEnumerator Start()
	{
		var battleManager = BattleManager.instance;

		for (var t = 0; t < BattleManager.TeamSize; t++)
		{
			for (var i = 0; i < BattleManager.PartySize; i++)
			{
				// Slot 0 is not tied to an outpost; team t, outpost i uses slot 1 + t * PartySize
				// + i.
				var renderer = barrier[1 + t * BattleManager.PartySize + i];
				var outpost = battleManager.outposts[t, i] as OutpostBehaviour;

				if (outpost && outpost.isAlive)
				{
					renderer.transform.position = outpost.position;
					// The ring is scaled to twice outerRingSize, so that value acts as a radius.
					renderer.transform.localScale = Vector3.one * outpost.outerRingSize * 2f;
				}
				else
				{
					renderer.gameObject.SetActive(false);
				}
			}
		}

		// fade in
		var tintColor = barrier[0].material.GetColor("_TintColor");
		var time = 0f;

		while (time <= 1f)
		{
			time += Time.deltaTime;
			// At time 0.5 the base alpha is 0.125 before flicker.
			tintColor.a = 0.25f * time + 0.05f * Mathf.Sin(time * 100f);

			foreach (var renderer in barrier)
			{
				renderer.material.SetColor("_TintColor", tintColor);
			}

			yield return null;
		}

		// sustain
		while (time <= 3f)
		{
			time += Time.deltaTime;
			tintColor.a = 0.25f + 0.05f * Mathf.Sin(time * 100f);

			foreach (var renderer in barrier)
			{
				renderer.material.SetColor("_TintColor", tintColor);
			}

			yield return null;
		}

		// fade out
		while (time <= 4f)
		{
			time += Time.deltaTime;
			tintColor.a = 0.25f * (4f - time) + 0.05f * Mathf.Sin(time * 100f);

			foreach (var renderer in barrier)
			{
				renderer.material.SetColor("_TintColor", tintColor);
			}

			yield return null;
		}
	}
}
