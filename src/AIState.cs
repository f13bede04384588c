/*
 * Base for per-party AI orders. Execute attaches a subclass to the party's object and fills the
 * shared references; Unity runs Start later, so fields the caller sets after Execute are ready.
 * FindNearest returns the first matching entry in otherParties order.
 */
using UnityEngine;
using System.Linq;

public abstract class AIState : MonoBehaviour
{
	protected AIManager aiman {
		get;
		private set;
	}
	protected BattleManager batman{
		get;
		private set;
	}
	protected PartyBehaviour party{
		get;
		private set;
	}

	public static T Execute<T>(AIManager aiman, PartyBehaviour party) where T : AIState
	{
		T state = party.gameObject.AddComponent<T>();
		state.aiman = aiman;
		state.batman = BattleManager.instance;
		state.party = party;
		return state;
	}

	public void Cancel()
	{
		Destroy(this);
	}

	void OnGameOver() {
		Destroy(this);
	}

	public BattleActor.OtherParty FindNearest(int teamID)
	{
		return party.otherParties.FirstOrDefault(o =>
			o.party.IsSelectable(teamID) && o.party.teamID == teamID);
	}
}
