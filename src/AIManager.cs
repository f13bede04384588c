/*
 * Runs one team's battle AI. Initialize must be called first to bind the team, difficulty and
 * party lists. The Start coroutine then hooks death cleanup, queues scripted spell cards and,
 * every few seconds, switches between an offensive and a defensive AIStrategy. Per-party orders
 * are AIState components on the parties, and Update keeps specaPowerRemain current for spell-card
 * orders.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class AIManager : MonoBehaviour
{
	public const int
		DifficultyMax = 10;

	public int
		teamID { get; private set; }
	public int
		difficulty { get; private set; }
	public PartyBehaviour[]
		allies { get; private set; }
	public PartyBehaviour[]
		enemies { get; private set; }
	public float
		specaPowerRemain;
	public PowerSpotBehaviour
		powerSpot { get; private set; }

	BattleManager
		batman;
	BattleData
		battleData;
	AIStrategy
		currentStrategy;

	// 基本戦闘AI
	// 1. 戦況を判断して思考
	// 2. 攻勢思考 or 守勢思考
	// 3. 攻勢
	// → 4. 最寄の拠点を攻撃
	// 3. 守勢
	// → 4. 最寄の拠点へ移動

	public static float GetOffenseLine(int teamID, float xPos)
	{
		// Mathf.Sign(0) is 1, so team 0 keeps x and team 1 gets -x; larger values lie further
		// toward the enemy.
		return xPos * Mathf.Sign(-teamID);
	}

	public bool IsDanger(PartyBehaviour party)
	{
		// 取り囲まれている
		int threat = party.otherParties.Count(o => o.party.isAlive && o.party.teamID != party.teamID &&
										 o.sqrDistance < Mathf.Pow(o.party.status.attackRange * 0.8f, 2f));
		// Each nearby enemy adds 0.3 and each difficulty step below 10 subtracts 0.1, clamped to
		// 0.5..2; difficulty 10 with two threats gives 1.6, so a big party deep in enemy ground
		// retreats below 1120 HP.
		float threatOffset = Mathf.Clamp(1f + threat * 0.3f - (DifficultyMax - difficulty) * 0.1f, 0.5f, 2f);
		float offenseLine = GetOffenseLine(party.teamID, party.position.x);
		if (offenseLine > 7)
			// 敵陣深く
			return party.maxHP > 1700 ? party.currentHP < 700f * threatOffset :
				   party.maxHP > 1300 ? party.currentHP < 600f * threatOffset :
				   party.currentHP < 500f * threatOffset;
		else if (offenseLine > -7)
			// グレー
			return party.regeneration < 0 ? party.currentHP < 1000 :
				   party.maxHP > 1700 ? party.currentHP < 600f * threatOffset :
				   party.maxHP > 1300 ? party.currentHP < 500f * threatOffset :
				   party.currentHP < 400f * threatOffset;
		else
			// 自陣
			return party.regeneration < 0 ? true :
				   party.maxHP > 1700 ? party.currentHP < 400f * threatOffset :
				   party.maxHP > 1300 ? party.currentHP < 300f * threatOffset :
				   party.currentHP < 200f * threatOffset;
	}

	public bool OrderSpellCard(SpecaBehaviour.EffectType type, BattleActor target)
	{
		JALDADOR.Utils.Log(string.Format("OrderSpellCard: {0} {1}", target ? target.name : "null", type.ToString()));
		if (!target)
			return false;
		// Only one spell card order at a time
		if (allies.Any(p => p.GetComponent<AIStateSpeca>()))
			return false;
		// Refusal odds fall with difficulty: difficulty 1 draws 0..9 and refuses half the time,
		// difficulty 10 refuses 5%; difficulty 0 always draws 0 and refuses.
		if (Random.Range(0, DifficultyMax * difficulty) < 5)
			return false;
		// Living allies within 10 units of the target may cast, leader before fellow, and the
		// first success wins.
		foreach (PartyBehaviour party in allies.Where(p => p.isAlive && (p.position - target.position).sqrMagnitude < 100f))
		{
			if (OrderSpellCardImpl(party, party.leaderChar, type, target))
				return true;
			if (OrderSpellCardImpl(party, party.fellowChar, type, target))
				return true;
		}
		return false;
	}

	bool OrderSpellCardImpl(PartyBehaviour party, BattleChar casterChar, SpecaBehaviour.EffectType type, BattleActor target)
	{
		if (casterChar.speca.effectType == type &&
			casterChar.specaCost < specaPowerRemain)
		{
			AIStateSpeca specaState = AIState.Execute<AIStateSpeca>(this, party);
			specaState.speca = casterChar.speca;
			specaState.casterIndex = party.GetCharIndex(casterChar);
			specaState.target = target;
			return true;
		}
		return false;
	}

	void Awake()
	{
	}

	public void Initialize(int teamID)
	{
		this.teamID = teamID;
		this.batman = BattleManager.instance;
		this.battleData = batman.battleData;
		// Only SingleChallenge keeps the difficulty unclamped; other modes clamp it to 1..10.
		if (battleData.gameMode == BattleData.GameMode.SingleChallenge)
			this.difficulty = battleData.AIDifficulty; // AI対戦
		else
			this.difficulty = Mathf.Clamp(battleData.AIDifficulty, 1, DifficultyMax);
		this.allies = batman.AllParties(teamID).ToArray();
		this.enemies = batman.AllParties(1 - teamID).ToArray();
		transform.SetParent(batman.transform, false);
	}

	IEnumerator Start()
	{
		while (BattleTime.isPaused)
			yield return null;
		// The power spot is created after the AI in the opening, so it is looked up here.
		this.powerSpot = FindObjectOfType<PowerSpotBehaviour>();

		foreach (PartyBehaviour party in batman.AllParties(teamID))
		{
			party.onDead += attacker => CleanupStates(party);
			if (EventManager.exists)
			{
				float delay = EventManager.instance.GetEnemySpecaEventTime(party);
				if (delay >= 0)
				{
					AIStateSpeca specaState = AIState.Execute<AIStateSpeca>(this, party);
					// A non-negative event time queues a scripted leader spell card, delayed at
					// least 0.5 s, which death cleanup spares.
					specaState.delay = Mathf.Max(0.5f, delay);
					specaState.casterIndex = 0; // leaderChar
					specaState.speca = party.leaderChar.speca;
					specaState.isEventSpeca = true;
				}
			}
		}
		yield return new WaitForSeconds(0.5f);

		currentStrategy = AIStrategy.Execute<AIStrategyDiffense>(this);
		// Waits 11 - difficulty seconds, at least 1: difficulty 10 waits 1 s, difficulty 1 waits
		// 10 s.
		while (true)
		{
			// re-evaluate more often when difficulty is high
			yield return new WaitForSeconds(Mathf.Max(1, 1 + (DifficultyMax - difficulty)));

			// decide next strategy
			float HPState = (batman.GetTeamHP(teamID) - batman.GetTeamHP(1 - teamID)) * (batman.timeRemain / batman.time);
			// HPState is the team HP lead scaled by the fraction of time left; trailing by 500 at
			// half time gives -250.
			int orderableCount = allies.Count(p => !p.isDead && !IsDanger(p));
			// IsDanger here judges enemy parties with this team's difficulty.
			int holdableCount = enemies.Count(p => p.isInBase && p.isExiting || p.isAlive && !IsDanger(p));
			bool isPowerSpotOpen = powerSpot ? powerSpot.isOpen && powerSpot.balance * Mathf.Sign(-teamID) > 0.5f : false;
			// && binds before ||: attack when outnumbering, when level with an open power spot
			// leaning this team's way, or when HPState exceeds -difficulty; otherwise defend.
			if (orderableCount > holdableCount ||
				(orderableCount >= holdableCount && isPowerSpotOpen || HPState > -difficulty))
			{
				// A strategy is replaced only on a type change, so a running one is not restarted.
				if (currentStrategy as AIStrategyOffense == null)
					currentStrategy = AIStrategy.Execute<AIStrategyOffense>(this);
			}
			else
			{
				if (currentStrategy as AIStrategyDiffense == null)
					currentStrategy = AIStrategy.Execute<AIStrategyDiffense>(this);
			}
		}
	}

	void CleanupStates(PartyBehaviour party)
	{
		foreach (AIState state in party.GetComponents<AIState>().Where(s =>
			!(s is AIStateSpeca) || !(s as AIStateSpeca).isEventSpeca))
			Destroy(state);
	}

	void OnGameOver()
	{
		Destroy(this);
	}

	void Update()
	{
		// Refreshed every frame so OrderSpellCardImpl compares costs with current power.
		specaPowerRemain = batman.GetSpecaPower(teamID);
	}
}
