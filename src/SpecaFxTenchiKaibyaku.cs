/*
 * Waits 1.9 seconds of scaled time, shatters explodeTarget with the exploder, then destroys this
 * effect a second later.
 */
using UnityEngine;
using System.Collections;

public class SpecaFxTenchiKaibyaku : MonoBehaviour
{
	public Exploder.ExploderObject exploder;
	public GameObject explodeTarget;

	private IEnumerator Start()
	{
		yield return new WaitForSeconds(1.9f);

		exploder.ExplodeObject(explodeTarget);

		yield return new WaitForSeconds(1f);

		Destroy(gameObject);
	}
}
