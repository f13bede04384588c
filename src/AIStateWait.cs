/*
 * Keeps the AI idle for time battle seconds, then removes itself.
 */
using System.Collections;
using UnityEngine;

public class AIStateWait : AIState
{
	public float time;
	
	IEnumerator Start()
	{
		yield return StartCoroutine(BattleTime.WaitForSeconds(time));

		Destroy(this);
	}
}
