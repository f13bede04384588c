/*
 * Draws a line from the trap to its summoner that follows the summoner while it is alive on the
 * owner's team or selectable by the opposing team, and removes itself at once on death.
 */
using UnityEngine;
using System.Collections;

public class KoishiHeartBehaviour : TrapObjectBehaviour
{
	public LineRenderer line;
	
	protected override void OnInitialize()
	{
		line.SetPosition(0, transform.position + Vector3.up);
		line.SetPosition(1, summoner.position + Vector3.up);
	}
	
	protected override void OnUpdate()
	{
		if ((batman.battleData.IsOwnerTeam(summoner.teamID) && summoner.isAlive) || summoner.IsSelectable(1 - summoner.teamID)) {
			line.enabled = true;
			line.SetPosition(1, summoner.position + Vector3.up);
		}
		else {
			line.enabled = false;
		}
	}
	
	protected override IEnumerator DieCoroutine()
	{
		Destroy(gameObject);
		yield break;
	}
}
