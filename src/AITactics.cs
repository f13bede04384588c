using UnityEngine;
using System.Linq;

/// <summary>
/// Per-party plan between AIStrategy and AIState: a component on the party object that keeps
/// ordering AIStates until its goal is reached, then removes itself.
/// </summary>
public abstract class AITactics : MonoBehaviour
{
	protected AIManager aiman {
		get;
		private set;
	}
	protected BattleManager batman {
		get;
		private set;
	}
	protected PartyBehaviour party {
		get;
		private set;
	}

	/// <summary>
	/// One plan per party: the previous one is removed.
	/// </summary>
	public static T Execute<T>(AIManager aiman, PartyBehaviour party) where T : AITactics
	{
		foreach (var old in party.GetComponents<AITactics>()) {
			Destroy(old);
		}
		T tactics = party.gameObject.AddComponent<T>();
		tactics.aiman = aiman;
		tactics.batman = BattleManager.instance;
		tactics.party = party;
		return tactics;
	}

	// 予約スペカ以外のステートが動いているか
	protected bool isBusy {
		get { return party.GetComponents<AIState>().Any(s => !(s is AIStateSpeca)); }
	}

	/// <summary>
	/// Cancels the running states (reserved spell cards stay) and starts a new one.
	/// </summary>
	protected T Order<T>() where T : AIState
	{
		foreach (var s in party.GetComponents<AIState>().Where(s => !(s is AIStateSpeca))) {
			s.Cancel();
		}
		return AIState.Execute<T>(aiman, party);
	}

	/// <summary>
	/// 交戦を始めるときにスペカを注文する: 自分への強化, 敵への攻撃か弱体化 (撃つかどうかは AIManager が決める).
	/// </summary>
	protected void OrderSpellCard(BattleActor enemy)
	{
		if (!aiman.OrderSpellCard(SpecaBehaviour.EffectType.Buff, party)
			&& !aiman.OrderSpellCard(SpecaBehaviour.EffectType.Damage, enemy))
			aiman.OrderSpellCard(SpecaBehaviour.EffectType.Debuff, enemy);
	}

	protected PartyBehaviour FindEnemyInRange(float sqrRange)
	{
		return party.otherParties.Where(o => o.party.teamID != party.teamID && o.party.IsSelectable(party.teamID) && o.sqrDistance <= sqrRange)
			.Select(o => o.party).FirstOrDefault();
	}

	void OnGameOver()
	{
		Destroy(this);
	}
}
