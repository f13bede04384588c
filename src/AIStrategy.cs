/*
 * Base component for team-wide AI strategies; Execute keeps one per AIManager. Execute removes
 * every existing strategy, adds a new T, and fills its aiman, batman and tactics. Because the
 * setters are private, a strategy added any other way sees these as null. OnGameOver removes the
 * strategy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class AIStrategy : MonoBehaviour
{
	[NonSerialized]
	AIManager m_aiman;
	[NonSerialized]
	BattleManager m_batman;
	[NonSerialized]
	Dictionary<PartyBehaviour, AITactics> m_tactics;

    public static T Execute<T>(AIManager aiman)
        where T : AIStrategy
	{
		var strategies = aiman.GetComponents<AIStrategy>();
		foreach (var s in strategies){
			// Unity's Destroy takes effect at the end of the frame, so old strategies still exist
			// until then.
			Destroy(s);
		}

		JALDADOR.Utils.Log("Execute strategy: " + typeof(T));

		var result = aiman.gameObject.AddComponent<T>();
		result.aiman = aiman;
		result.batman = BattleManager.instance;
		result.tactics = new Dictionary<PartyBehaviour, AITactics>(aiman.allies.Length);
		foreach (var ally in aiman.allies){
			result.tactics[ally] = ally.GetComponent<AITactics>();
		}
		return result;
	}

	protected AIManager aiman {
		get { return m_aiman; }
		private set { m_aiman = value; }
	}

	protected BattleManager batman {
		get { return m_batman; }
		private set { m_batman = value; }
	}

	protected Dictionary<PartyBehaviour, AITactics> tactics {
		get { return m_tactics; }
		private set { m_tactics = value; }
	}

	void OnDestroy()
	{
	}

	void OnGameOver()
	{
		Destroy(this);
	}
}
