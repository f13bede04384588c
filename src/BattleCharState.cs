/*
 * Base for party behaviour states attached under a PartyBehaviour. It resolves the owning party
 * once and finds the active character on each access. Each subclass implements ExitState.
 */
using UnityEngine;

/// <summary>
/// BattleChar の行動パターンを表すステートクラス.
/// exclusive なステートがあったり、allied なステートがあったり.
/// </summary>
public abstract class BattleCharState
	: MonoBehaviour
{

	protected PartyBehaviour party
	{
		get;
		private set;
	}

	protected BattleChar currentChar
	{
		get
		{
			// Searched in the children on every access; the result may be null, which the states
			// check.
			return GetComponentInChildren<BattleChar>();
		}
	}

	/// <summary>
	/// Degrees per second, used as the RotateTowards step.
	/// </summary>
	protected const float TurnSpeed = 1080f;

	void Awake()
	{
		party = transform.parent.GetComponent<PartyBehaviour>();
	}

	public abstract void ExitState();
}

/// <summary>
/// 排他的な BattleCharState.
/// </summary>
public abstract class ExclusiveBattleCharState
	: BattleCharState
{

}
