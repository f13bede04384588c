/*
 * Attached to a party to besiege an outpost. Initialize stores the target and makes the party
 * follow it. On the controlling peer, Update broadcasts RPCs that add a BattleCharSiege state to
 * the leader when the party is in range and able to act, re-add or drop it once a state finishes,
 * and remove this component once the party stops following the target. OnDestroy drops any siege
 * state and stops the party if it is still following the target.
 */
using UnityEngine;
using JALDADOR;

public class SiegeAttackBehaviour : MonoBehaviour
{
	public OutpostBehaviour target
	{
		get;
		private set;
	}
	PartyBehaviour party;

	BattleCharSiege siegeState;
	public bool isAttacking
	{
		get
		{
			// Unity object truthiness: true while a siege component is assigned and not destroyed.
			return siegeState;
		}
	}
	public float chargedRatio
	{
		get
		{
			return siegeState ? siegeState.chargedRatio : 0;
		}
	}
	public void Disturb(float amount)
	{
		if (siegeState) siegeState.Disturb(amount);
	}
	public void Initialize(OutpostBehaviour target)
	{
		this.target = target;
		party = GetComponent<PartyBehaviour>();
		if (!party.followState || party.followState.target != target) {
			party.Follow(target);
		}
	}
	void OnDestroy()
	{
		if (siegeState) DetachSiegeState();
		if (party.followState && party.followState.target == target) {
			party.Stop();
		}
	}
	void Update()
	{
		// Only the controlling peer decides; other peers just run the RPCs.
		if (!party.isUnderControl) return;

		if (!party.followState || party.followState.target != target) {
			NetworkUtility.RPC(this, RPCMode.All, DestroyRP);
			return;
		}

		if (!party.isAlive) return;

		if (!siegeState) {
			if (party.isControllable && !party.dontMove && party.followState.isInRange) {
				NetworkUtility.RPC(this, RPCMode.All, AttachSiegeState, target.actorID);
			}
		} else if (siegeState.isDone) {
			if (party.isControllable && !party.dontMove && party.followState.isInRange) {
				NetworkUtility.RPC(this, RPCMode.All, AttachSiegeState, target.actorID);
			} else {
				NetworkUtility.RPC(this, RPCMode.All, DetachSiegeState);
			}
		}
	}
	[RPC]
	void DestroyRP()
	{
		Destroy(this);
	}
	[RPC]
	void AttachSiegeState(int actorID)
	{
		var outpost = BattleManager.instance.GetBattleActorByID(actorID) as OutpostBehaviour;
		party.leaderCharRoot.transform.LookAt(outpost.position);
		// Existing siege states are exited before a new one is added, so siegeState tracks only
		// the newest.
		foreach (var ss in party.leaderCharRoot.GetComponents<BattleCharSiege>()) {
			ss.ExitState();
		}
		siegeState = party.leaderCharRoot.AddComponent<BattleCharSiege>();
		siegeState.Initialize(outpost);
	}
	[RPC]
	void DetachSiegeState()
	{
		foreach (var ss in party.leaderCharRoot.GetComponents<BattleCharSiege>()) {
			ss.ExitState();
		}
		siegeState = null;
	}
}
