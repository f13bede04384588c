using System.Collections;

/// <summary>
/// Chases and shoots one enemy party until it can no longer be selected.
/// </summary>
public class AITacticsKill : AITactics
{
	public PartyBehaviour target;

	IEnumerator Start()
	{
		while (target && target.IsSelectable(party.teamID) && !party.isDead) {
			party.autoAttack.target = target;
			if (!isBusy) {
				Order<AIStateAttack>().target = target;
				OrderSpellCard(target);
			}
			yield return null;
		}
		Destroy(this);
	}
}
