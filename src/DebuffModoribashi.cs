/*
 * A fear debuff. On the controlling side it sends the victim's party to its own outpost chosen by
 * amount. If that outpost falls, it retargets the home base, and it ends once the home base falls
 * too.
 */
using UnityEngine;

public sealed class DebuffModoribashi : DebuffDontEnterBase
{
	public OutpostBehaviour target { get; private set; }

	protected override void OnInitialize()
	{
		base.OnInitialize();
		victimParty.fearFx.Play();
		if(victim.isUnderControl)
		{
			target = BattleManager.instance.outposts[victim.teamID, amount];
			// The destination is one unit beside the outpost: to the right for team 0, and to the
			// left otherwise.
			victimParty.MoveTo(target.position + (victim.teamID == 0 ? Vector3.right : Vector3.left));
			onUpdate += OnUpdate;
		}
	}

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		// fearFx is shared with DebuffPanic, so it stops only when no panic remains.
		if(!IsExistOther<DebuffPanic>())
			victimParty.fearFx.Stop();
		if(victim.isUnderControl)
			onUpdate -= OnUpdate;
		base.OnDestroy();
	}

	void OnUpdate()
	{
		if(target.isAlive) return;
		if(target.partyID != OutpostBehaviour.HomebaseID)
		{
			target = BattleManager.instance.outposts[victim.teamID, OutpostBehaviour.HomebaseID];
			victimParty.MoveTo(target.position + (victim.teamID == 0 ? Vector3.right : Vector3.left));
		}
		else Dismiss();
	}
}
