/*
 * Runs one battle as a networked singleton. It spawns each team's parties and outposts from the
 * battle data and keeps every battle actor in an ID table. Each frame it advances the battle
 * clock, regenerates each team's spell-card power and checks for a winner. Actions that change the
 * game (spell cards, counters, onmyo use, power changes) travel as RPCs: a client asks the server,
 * and the server checks the request and broadcasts it to all peers. Cutscenes are IEventSequence
 * objects that LateUpdate queues and runs one at a time, with battle time paused while any are
 * pending. Awake must run first: it sets the instance, allocates the tables and queues the opening
 * sequence that spawns the actors.
 */
using UnityEngine;
using JALDADOR;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public sealed class BattleManager : NetworkActor
{
	/// <summary>
	/// Half-extents of the field: x bounds the X axis and y bounds the Z axis, so positions range
	/// over -21..21 on X and -18..18 on Z.
	/// </summary>
	public static readonly Vector2 FieldSize = new Vector2(21.0f, 18.0f);

	public static BattleManager instance { get; private set; }

	public static bool exists
	{
		get
		{
			return instance != null;
		}
	}

	/// <summary>
	/// Pins a position inside the field and flattens it onto the ground plane.
	/// </summary>
	public static void ClampInField(ref Vector3 orig)
	{
		orig.x = Mathf.Clamp(orig.x, -FieldSize.x, FieldSize.x);
		orig.y = 0.0f;
		orig.z = Mathf.Clamp(orig.z, -FieldSize.y, FieldSize.y);
	}

	/// <summary>
	/// Shortens velocity so that orig + velocity stays inside the field, and reports which wall was
	/// hit. For example, orig.x = 20 and velocity (4,0,0) gives 24, which is 3 over the bound.
	/// blockedRatio is 3/4, so velocity becomes (1,0,0) and lands exactly on 21, returning XAxis.
	/// The whole vector is scaled, so the Z part shrinks too. When both axes overflow, ZAxis is
	/// returned.
	/// </summary>
	public static ReflectDir ClampInField(Vector3 orig, ref Vector3 velocity)
	{
		ReflectDir ret = ReflectDir.None;
		// A purely vertical or zero velocity returns None and keeps its y; otherwise the caller's
		// velocity.y is zeroed.
		if (velocity.x == 0.0f && velocity.z == 0.0f) return ret;
		orig.y = velocity.y = 0.0f;
		Vector3 astrayStart = orig + velocity;
		if (Mathf.Abs(astrayStart.x) > FieldSize.x) {
			// x軸方向ではみ出したぶんを計算
			float blockedRatio = (Mathf.Abs(astrayStart.x) - FieldSize.x) / Mathf.Abs(velocity.x);
			velocity *= (1 - blockedRatio);
			ret = ReflectDir.XAxis;
		}
		//はみ出た分をリセットしたので、ベクトルを再計算しなおす
		astrayStart = orig + velocity;
		if (Mathf.Abs(astrayStart.z) > FieldSize.y) {
			// 一緒。y座標とz座標ごっちゃにするな
			float blockedRatio = (Mathf.Abs(astrayStart.z) - FieldSize.y) / Mathf.Abs(velocity.z);
			velocity *= (1 - blockedRatio);
			ret = ReflectDir.ZAxis;
		}
		return ret;
	}

	/// <summary>
	/// 旧データのフレーム数 (60fps) を秒に換算する.
	/// </summary>
	public static float CALC_TIME(int frames)
	{
		// For example, 90 frames become 1.5 seconds.
		return frames / 60f;
	}

	/// <summary>
	/// Team 0 is blue-tinted, team 1 red-tinted and any other ID gray. brightness scales every
	/// channel, so team 0 at 1 gives (0.3125, 0.3125, 1).
	/// </summary>
	public static Color GetTeamColor(int teamID, float brightness = 1f)
	{
		switch (teamID) {
		case 0:
			var b0 = 0.3125f * brightness;
			return new Color(b0, b0, brightness);
		case 1:
			var b1 = 0.25f * brightness;
			return new Color(brightness, b1, b1);
		default:
			var c = 0.5f * brightness;
			return new Color(c, c, c);
		}
	}

	/// <summary>
	/// Group passed to NetworkUtility.Instantiate for every party and outpost spawned in the
	/// opening.
	/// </summary>
	public const int NetworkGroupID = 1;

	public BattleHUD hud { get; private set; }

	/// <summary>
	/// Battle length in seconds; timeRemain counts down from it as BattleTime advances.
	/// </summary>
	public int time;
	public BattleData battleData;
	public BattleCamera battleCamera;
	/// <summary>
	/// Indexed PartySize * teamID + partyID. All spawn points are destroyed once the opening has
	/// spawned the actors.
	/// </summary>
	public Transform[] spawnPoint;
	public Transform[] teamRoot;
	public GameObject partyPrefab;
	public GameObject outpostPrefab;
	public GameObject powerSpotPrefab;
	public GameObject battleHUDPrefab;
	public GameObject playerController;
	public GameObject spectatorController;
	public GameObject aiManager;
	public GameObject uberFxPrefab;
	public GameObject blobShadowPrefab;
	public const int TeamSize = 2;
	public const int PartySize = 3;

	/// <summary>
	/// Both arrays are indexed [teamID, partyID] and filled by RegisterBattleActor. Slots for
	/// parties the opening skipped stay null.
	/// </summary>
	public PartyBehaviour[,] parties;
	public OutpostBehaviour[,] outposts;
	/// <summary>
	/// Per team: the party ID of the last attacker, and the battle time until which that record
	/// counts.
	/// </summary>
	private int[] lastAttackParty = new int[TeamSize];
	private float[] lastAttackTimer = new float[TeamSize];

	public PowerSpotBehaviour powerSpot { get; private set; }

	public void CreatePowerSpot()
	{
		powerSpot = Utils.Instantiate<PowerSpotBehaviour>(powerSpotPrefab);
	}

	public void SetLastAttackParty(PartyBehaviour party)
	{
		if (party) {
			lastAttackParty[party.teamID] = party.partyID;
			// The attacker is remembered for 20 seconds of battle time.
			lastAttackTimer[party.teamID] = BattleTime.time + 20.0f;
		}
	}

	public int GetLastAttackParty(int teamID)
	{
		Debug.Assert(0 <= teamID && teamID < TeamSize);
		// Once the window has passed, party ID 1 is returned.
		return BattleTime.time <= lastAttackTimer[teamID] ? lastAttackParty[teamID] : 1;
	}

	public float timeRemain { get; private set; }

	public int GetTeamHP(int teamID)
	{
		Debug.Assert(0 <= teamID && teamID < TeamSize);
		// A team's HP is its homebase outpost's HP.
		return outposts[teamID, OutpostBehaviour.HomebaseID].currentHP;
	}

	public bool IsOnmyoUsed(int teamID)
	{
		Debug.Assert(0 <= teamID && teamID < TeamSize);
		return isOnmyoUsed[teamID];
	}

	public IEnumerable<BattleActor> allActors
	{
		get
		{
			// Live view of the table; registering or unregistering during enumeration throws.
			return actorTable.Values;
		}
	}

	public IEnumerable<PartyBehaviour> allParties
	{
		get
		{
			for (int i = 0; i < TeamSize; ++i) {
				for (int j = 0; j < PartySize; ++j) {
					// Empty or destroyed slots are skipped through Unity's bool conversion.
					if (parties[i, j]) yield return parties[i, j];
				}
			}
		}
	}

	public IEnumerable<PartyBehaviour> AllParties(int teamID)
	{
		// An out-of-range team yields nothing.
		if (0 <= teamID && teamID < TeamSize) {
			for (int i = 0; i < PartySize; ++i) {
				if (parties[teamID, i]) yield return parties[teamID, i];
			}
		}
	}

	public IEnumerable<OutpostBehaviour> allOutposts
	{
		get
		{
			for (int i = 0; i < TeamSize; ++i) {
				for (int j = 0; j < PartySize; ++j) {
					if (outposts[i, j]) yield return outposts[i, j];
				}
			}
		}
	}

	/// <summary>
	/// Yields the team's outposts in partyID order, skipping empty slots.
	/// </summary>
	public IEnumerable<OutpostBehaviour> AllOutposts(int teamID)
	{
		for (int j = 0; j < PartySize; ++j) {
			if (outposts[teamID, j]) yield return outposts[teamID, j];
		}
	}

	/// <summary>
	/// OpenBattle means the battle is still running, and it also selects the opening cutin.
	/// Team1Won is team 0 winning and Team2Won is team 1.
	/// </summary>
	public enum EndGameType
	{
		OpenBattle = 0,
		Team1Won = 1,
		Team2Won = 2,
		DrawGame = 3,
	}

	private Dictionary<int,BattleActor> actorTable;
	private EndGameType endGameType;

	public BattleActor GetBattleActorByID(int actorID)
	{
		// InvalidActorID gives null; any other unregistered ID throws KeyNotFoundException from
		// the dictionary indexer.
		return actorID == BattleActor.InvalidActorID ? null : actorTable[actorID];
	}

	/// <summary>
	/// IDs for other actors start at 0x20, above the party range 0x00–0x0F and the outpost range
	/// 0x10–0x1F.
	/// </summary>
	private int extraID = 0x20;

	public int RegisterBattleActor(BattleActor actor)
	{
		var actorID = 0;
		if (actor is PartyBehaviour) {
			parties[actor.teamID, actor.partyID] = actor as PartyBehaviour;
			// The ID is teamID in bit 3 plus partyID, so team 1 party 2 is 8 | 2 = 10, and its
			// outpost is 0x10 | 10 = 26. The spell packets carry actor IDs in 4 bits, which is
			// enough only for party IDs.
			actorID =
				0x00 |
				actor.teamID << 3 |
				actor.partyID;
		}
		else if (actor is OutpostBehaviour) {
			outposts[actor.teamID, actor.partyID] = actor as OutpostBehaviour;
			actorID =
				0x10 |
				actor.teamID << 3 |
				actor.partyID;
		}
		else {
			actorID = extraID++;
		}
		// Dictionary.Add throws on a duplicate ID, for example a second party registered to the
		// same team and party slot.
		actorTable.Add(actorID, actor);
		return actorID;
	}

	public void UnregisterBattleActor(BattleActor actor)
	{
		// Only the table entry goes; the parties and outposts arrays keep their reference.
		actorTable.Remove(actor.actorID);
	}

	#region Event Handling

	/// <summary>
	/// LateUpdate starts Action as a coroutine and moves to the next event only once isDone is
	/// true, so an Action that never sets it blocks every later event.
	/// </summary>
	public interface IEventSequence
	{
		bool isDone { get; }
		IEnumerator Action();
	}

	/// <summary>
	/// Sequence now running, or null when none is.
	/// </summary>
	private IEventSequence currentEvent;
	private Queue<IEventSequence> eventQueue;

	public bool isGameOver
	{
		get
		{
			// Becomes true once the result is set; the RPC handlers check it to drop changes that
			// arrive after the end.
			return endGameType != EndGameType.OpenBattle;
		}
	}

	public void QueueEvent(IEventSequence sequence)
	{
		eventQueue.Enqueue(sequence);
	}

	#region Opening Sequence

	/// <summary>
	/// Waits for loading, spawns the actors, sets up controllers, then queues the OpenBattle cutin.
	/// </summary>
	class OpeningSequence : IEventSequence
	{
		public bool isDone { get; private set; }

		public IEnumerator Action()
		{
			var battle = instance;
			var bdata = battle.battleData;

			battle.battleCamera.enabled = false;

			while (true) {
				// Polls every frame until the event data and battle data are loaded and the
				// network is idle.
				if ((EventManager.exists && !EventManager.instance.isLoaded) || !bdata.isLoaded || NetworkManager.isBusy) {
					yield return null;
					continue;
				}

				if (bdata.overrideBGM) SoundManager.OverrideDefaultBGM(bdata.overrideIntro, bdata.overrideBGM);

				for (int i = 0; i < TeamSize; ++i) {
					// In modes from MultiTest up, each peer spawns only the teams it owns; the
					// other teams arrive over the network.
					if (bdata.gameMode >= BattleData.GameMode.MultiTest && !bdata.IsOwnerTeam(i)) continue;
					for (int j = 0; j < PartySize; ++j) {
						// member holds two characters per party and six per team, so ichar = 6i +
						// 2j. Team 1 party 2 uses members 10 and 11, and the party is skipped
						// unless both are valid.
						var ichar = TeamSize * PartySize * i + TeamSize * j;
						if (!bdata.charDB.isValid(bdata.member[ichar]) || !bdata.charDB.isValid(bdata.member[ichar + 1])) continue;
						var root = battle.spawnPoint[PartySize * i + j];
						var outpost = NetworkUtility.Instantiate<OutpostBehaviour>(
							battle.outpostPrefab, root.position, root.rotation, NetworkGroupID);
						outpost.Initialize(i, j);
						var party = NetworkUtility.Instantiate<PartyBehaviour>(
							battle.partyPrefab, Vector3.zero, Quaternion.identity, NetworkGroupID);
						party.Initialize(i, j);
					}
				}
				// Every spawn point is destroyed, used or not, so nothing can be spawned from them
				// again.
				foreach (var o in battle.spawnPoint)
					Destroy(o.gameObject);

				switch (bdata.controllerType) {
				case BattleData.ControllerType.Player1:
				case BattleData.ControllerType.Player2:
					var playerController = Utils.Instantiate<PlayerController>(battle.playerController);
					playerController.Initialize(bdata.controllerTeamID);
					// In single-player modes the AI takes the other team, 1 - controllerTeamID.
					if (bdata.gameMode < BattleData.GameMode.MultiTest) {
						var aiManager = Utils.Instantiate<AIManager>(battle.aiManager);
						aiManager.Initialize(1 - bdata.controllerTeamID);
					}
					break;
				case BattleData.ControllerType.Spectator:
					var spectatorController = Utils.Instantiate<SpectatorController>(battle.spectatorController);
					spectatorController.Initialize();
					break;
				}

				if (EventManager.exists) {
					// In a scenario battle the event manager receives both teams' parties and team
					// 1's outposts. The scenario's opening sequence is queued ahead of the
					// OpenBattle cutin, because the queue is first-in, first-out.
					EventManager.instance.BeginBattle(battle.AllParties(0).ToArray(), battle.AllParties(1).ToArray(), battle.AllOutposts(1).ToArray());

					var evt = EventManager.instance.GetOpenBattleSequence();
					if (evt != null) battle.QueueEvent(evt);

					// For this scenario and chapter pair, the OutpostSelector components are
					// removed from team 1's outposts; the same pair makes a time-out count as a
					// team 0 win in LateUpdate.
					if (EventManager.instance.scenarioID == 8 && EventManager.instance.chapterID == 5) {
						foreach (var o in battle.AllOutposts(1)) {
							Destroy(o.GetComponentInChildren<OutpostSelector>());
						}
					}
				}
				else {
					// Only non-scenario battles get a power spot. Online, the opening waits up to
					// 10 seconds for the other players before it continues.
					battle.CreatePowerSpot();

					if (NetworkManager.isOnline) {
						NetworkManager.WaitForOtherPlayers(10.0f);
						while (NetworkManager.isBusy) {
							yield return null;
						}
					}
				}

				for (int i = 0; i < TeamSize; ++i) {
					// The concert gauge is shown only for teams that have a party with the 奏者
					// skill above level 0.
					if (battle.AllParties(i).Any(p => p.GetCurrentSkillLevel(SkillType.奏者) > 0))
						battle.hud.concertGauge[i].gameObject.SetActive(true);
				}
				// Queued after any scenario opening event, so the battle cutin plays last.
				battle.QueueEvent(new EndGameSequence(battle.hud.endGameCutin, EndGameType.OpenBattle));
				// Fades out of the white that Awake set instantly.
				FadeManager.Fade(Color.clear, 1.0f);
				isDone = true;
				break;
			}
		}
	}
	#endregion

	#region End Game Sequence

	/// <summary>
	/// Plays either the opening cutin or the result cutin, depending on type.
	/// </summary>
	class EndGameSequence : IEventSequence
	{
		private EndGameCutin cutin;
		private EndGameType type;

		public bool isDone { get; private set; }

		public EndGameSequence(EndGameCutin cutin, EndGameType type)
		{
			this.cutin = cutin;
			this.type = type;
		}

		public IEnumerator Action()
		{
			var battle = instance;
			var bdata = battle.battleData;

			// Only at the real end: this stops battle time and sends OnGameOver to this object and
			// its children.
			if (battle.isGameOver) {
				BattleTime.isPaused = false;
				BattleTime.Stop();
				battle.BroadcastMessage("OnGameOver", SendMessageOptions.DontRequireReceiver);
			}
			cutin.gameObject.SetActive(true);

			// The player whose team lost sees the loss cutin for that team. Everyone else,
			// spectators included, sees the winner's victory.
			switch (type) {
			case EndGameType.OpenBattle:
				cutin.StartCoroutine(cutin.OpenBattleCoroutine());
				break;
			case EndGameType.Team1Won:
				if (bdata.controllerType == BattleData.ControllerType.Player2)
					cutin.StartCoroutine(cutin.LoseCoroutine(1));
				else
					cutin.StartCoroutine(cutin.VictoryCoroutine(0));
				break;
			case EndGameType.Team2Won:
				if (bdata.controllerType == BattleData.ControllerType.Player1)
					cutin.StartCoroutine(cutin.LoseCoroutine(0));
				else
					cutin.StartCoroutine(cutin.VictoryCoroutine(1));
				break;
			case EndGameType.DrawGame:
				cutin.StartCoroutine(cutin.DrawGameCoroutine());
				break;
			}

			// The sequence finishes when the cutin deactivates itself.
			while (cutin.gameObject.activeSelf) {
				yield return null;
			}
			isDone = true;
		}
	}
	#endregion

	#region Retreat Sequence

	/// <summary>
	/// Shows an actor's retreat cutin and waits for it to close.
	/// </summary>
	class RetreatSequence : IEventSequence
	{
		private RetreatCutin cutin;
		private BattleActor actor;
		public bool isDone { get; private set; }

		public RetreatSequence(RetreatCutin cutin, BattleActor actor)
		{
			this.cutin = cutin;
			this.actor = actor;
		}

		public IEnumerator Action()
		{
			cutin.gameObject.SetActive(true);
			cutin.StartCoroutine(cutin.ActionCoroutine(actor));

			while (cutin.gameObject.activeSelf) {
				yield return null;
			}
			isDone = true;
		}
	}
	public void QueueRetreatEvent(BattleActor actor)
	{
		QueueEvent(new RetreatSequence(hud.retreatCutin, actor));
	}
	#endregion

	#region Speca Sequence

	/// <summary>
	/// Plays the spell-card cutin and hands it the card's action enumerator. counterChar is null
	/// for a normal cast.
	/// </summary>
	class SpecaSequence : IEventSequence
	{
		private SpecaCutin cutin;
		private BattleChar battleChar;
		private BattleChar counterChar;
		private IEnumerator action;
		public bool isDone { get; private set; }

		public SpecaSequence(SpecaCutin cutin, BattleChar battleChar, BattleChar counterChar, IEnumerator action)
		{
			this.cutin = cutin;
			this.battleChar = battleChar;
			this.counterChar = counterChar;
			this.action = action;
		}

		public IEnumerator Action()
		{
			cutin.gameObject.SetActive(true);
			cutin.StartCoroutine(cutin.ActionCoroutine(battleChar, counterChar, action));

			while (cutin.gameObject.activeSelf) {
				yield return null;
			}
			isDone = true;
		}
	}

	/// <summary>
	/// Per-team power is a float capped by specaPowerMax, an integer from 0 to 12. Boost raises the
	/// regeneration rate.
	/// </summary>
	private float[] specaPower;
	private const int MaxSpecaPower = 12;
	private int[] specaPowerMax;
	private bool[] specaPowerBoost;

	/// <summary>
	/// Set when FireSpellCard sends a cast and cleared when CastSpellCardRP or SpellCounter runs
	/// here; while it is set, further casts are ignored.
	/// </summary>
	private bool isCastingSpellCard;

	public void ChangeSpecaPowerMax(int teamID, int amount)
	{
		Debug.Assert(0 <= teamID && teamID < TeamSize);
		if (amount == 0) return;
		var value = specaPowerMax[teamID];
		// Requests that cannot change anything are dropped before sending, for example raising a
		// maximum that is already 12.
		if (value <= 0 && amount < 0 || MaxSpecaPower <= value && amount > 0) return;
		NetworkUtility.RPC<int,int>(this, RPCMode.All, ChangeSpecaPowerMaxRP, teamID, amount);
	}

	[RPC]
	private void ChangeSpecaPowerMaxRP(int teamID, int amount)
	{
		if (isGameOver) return;
		if (teamID < 0 || teamID >= TeamSize) return;
		// Lowering the maximum also trims current power: max 12 with amount -5 gives 7, and power
		// 10 becomes 7.
		specaPowerMax[teamID] = Mathf.Clamp(specaPowerMax[teamID] + amount, 0, MaxSpecaPower);
		specaPower[teamID] = Mathf.Min(specaPowerMax[teamID], specaPower[teamID]);
		// Only the HUD of the team's owner shows the change.
		if (battleData.IsOwnerTeam(teamID)) {
			if (amount > 0) hud.IncreaseSpecaPowerMaxTo(specaPowerMax[teamID]);
			else hud.DecreaseSpecaPowerMaxTo(specaPowerMax[teamID]);
			hud.SetSpecaPowerValue(specaPower[teamID]);
		}
	}

	public float GetSpecaPower(int teamID)
	{
		Debug.Assert(0 <= teamID && teamID < TeamSize);
		return specaPower[teamID];
	}

	public float GetSpecaPowerMax(int teamID)
	{
		Debug.Assert(0 <= teamID && teamID < TeamSize);
		return specaPowerMax[teamID];
	}

	public float GetSpecaPowerGain(int teamID)
	{
		Debug.Assert(0 <= teamID && teamID < TeamSize);
		// Gain for this frame: 0.15 per second, or 0.25 with boost. From empty to 12 takes 80
		// seconds unboosted and 48 boosted.
		return (specaPowerBoost[teamID] ? 0.25f : 0.15f) * BattleTime.deltaTime;
	}

	public void AddSpecaPower(int teamID, float amount)
	{
		Debug.Assert(0 <= teamID && teamID < TeamSize);
		if (amount == 0) return;
		// Every peer applies the amount; negative amounts spend power.
		NetworkUtility.RPC<int,float>(this, RPCMode.All, AddSpecaPowerRP, teamID, amount);
	}

	[RPC]
	private void AddSpecaPowerRP(int teamID, float amount)
	{
		if (isGameOver) return;
		if (teamID < 0 || teamID >= TeamSize) return;
		// Kept within 0 and the team's current maximum.
		specaPower[teamID] = Mathf.Clamp(specaPower[teamID] + amount, 0.0f, specaPowerMax[teamID]);
		if (battleData.IsOwnerTeam(teamID)) {
			hud.SetSpecaPowerValue(specaPower[teamID]);
		}
	}

	public bool GetSpecaPowerBoost(int teamID)
	{
		Debug.Assert(0 <= teamID && teamID < TeamSize);
		return specaPowerBoost[teamID];
	}

	public void SetSpecaPowerBoost(int teamID, bool active)
	{
		Debug.Assert(0 <= teamID && teamID < TeamSize);
		// Sends only real changes, encoding the bool as 1 or 0.
		if (specaPowerBoost[teamID] != active)
			NetworkUtility.RPC<int,int>(this, RPCMode.All, SetSpecaPowerBoostRP, teamID, active ? 1 : 0);
	}

	[RPC]
	private void SetSpecaPowerBoostRP(int teamID, int active)
	{
		if (isGameOver) return;
		if (teamID < 0 || teamID >= TeamSize) return;
		specaPowerBoost[teamID] = active != 0;
	}

	public void SetSpellCardDisplay(PartyBehaviour caster, bool swapEffect)
	{
		hud.SetSpellCard(caster.leaderChar.speca.specaName, caster.fellowChar.speca.specaName, swapEffect);
		hud.SetSpecaCost(caster.leaderChar.specaCost);
	}

	/// <summary>
	/// Casts the current leader's card and needs isSpecaReady. It returns true even if
	/// FireSpellCard then drops the cast.
	/// </summary>
	public bool CastSpellCard(PartyBehaviour caster, BattleActor[] targets, Vector3 direction, float distance)
	{
		if (!caster.isAlive || caster.isFreezing || !caster.isSpecaReady) return false;
		if (string.IsNullOrEmpty(caster.leaderChar.speca.specaEffect)) return false;
		FireSpellCard(caster, caster.currentLeaderIndex, targets, direction, distance);
		return true;
	}

	public void FireSpellCard(PartyBehaviour caster, int charIndex, BattleActor[] targets, Vector3 direction, float distance)
	{
		if (!caster.isAlive || caster.isFreezing || isCastingSpellCard) return;
		var cchar = caster.GetCharByIndex(charIndex);
		var speca = cchar.speca;
		if (speca == null || string.IsNullOrEmpty(speca.specaEffect)) return;
		isCastingSpellCard = true;

		if (targets == null) targets = new BattleActor[0];
		// Packet layout: bit 0 is the character index, bits 1–4 the caster actor ID and bits 5–8
		// the counter party ID. Caster 9 with character 1 gives 19; counter party 2 adds 64,
		// giving 83.
		var packet = caster.actorID << 1 | charIndex;
		// The direction is flat, so its y slot carries the distance.
		var dirdis = new Vector3(direction.x, distance, direction.z);
		// Targets are sent as IDs joined by ':', such as "16:8", or an empty string for none.
		var targetIDs = string.Join(":", targets.Select(o => o.actorID.ToString()).ToArray());

		// The first living, unfrozen enemy party whose BuffSpecaCounter accepts the card counters
		// it, and the normal cast is not sent.
		foreach (var otherCaster in
			caster.otherParties.Where(o => o.party.teamID != caster.teamID && o.party.isAlive && !o.party.isFreezing)) {
			var buffCounter = otherCaster.party.GetComponent<BuffSpecaCounter>();
			if (buffCounter && buffCounter.Invoke(speca, caster, otherCaster.sqrDistance)) {
				packet |= otherCaster.party.actorID << 5;
				// A client asks the server; the server or an offline game broadcasts directly.
				if (Network.isClient) {
					NetworkUtility.RPC<int,Vector3,string>(this, RPCMode.Server, RequestSpellCounter, packet, dirdis, targetIDs);
				}
				else {
					NetworkUtility.RPC<int,Vector3,string>(this, RPCMode.All, SpellCounter, packet, dirdis, targetIDs);
				}
				return;
			}
		}
		if (Network.isClient) {
			NetworkUtility.RPC<int,Vector3,string>(this, RPCMode.Server, RequestSpellCard, packet, dirdis, targetIDs);
		}
		else {
			// In scenario battles, cast and hit events for this caster are queued around the
			// broadcast.
			if (EventManager.exists) {
				var castEvent = EventManager.instance.GetCastSpellcardSequence(BattleTime.time, caster);
				if (castEvent != null) QueueEvent(castEvent);
			}
			NetworkUtility.RPC<int,Vector3,string>(this, RPCMode.All, CastSpellCardRP, packet, dirdis, targetIDs);
			if (EventManager.exists) {
				var hitEvent = EventManager.instance.GetHitSpellcardSequence(BattleTime.time, caster, targets);
				if (hitEvent != null) QueueEvent(hitEvent);
			}
		}
	}

	/// <summary>
	/// True only for an actor that is registered, not destroyed and alive.
	/// </summary>
	private bool IsLiveActor(int actorID)
	{
		BattleActor actor;
		return actorTable.TryGetValue(actorID, out actor) && actor && actor.isAlive;
	}

	/// <summary>
	/// An empty list passes. Any ID that fails to parse or is not registered rejects the whole
	/// list.
	/// </summary>
	private bool AreKnownActors(string targetIDs)
	{
		if (string.IsNullOrEmpty(targetIDs)) return true;
		foreach (var s in targetIDs.Split(':')) {
			int id;
			if (!int.TryParse(s, out id) || !actorTable.ContainsKey(id)) return false;
		}
		return true;
	}

	[RPC]
	private void RequestSpellCounter(int packet, Vector3 dirdis, string targetIDs)
	{
		if (isGameOver) return;
		var ccID = (packet >> 5) & 0xf;
		if (!IsLiveActor(ccID) || !(actorTable[ccID] is PartyBehaviour)) return;
		if (!actorTable[ccID].GetComponent<BuffSpecaCounter>()) return;
		var causerID = (packet >> 1) & 0xf;
		if (!IsLiveActor(causerID) || !(actorTable[causerID] is PartyBehaviour)) return;
		if (!AreKnownActors(targetIDs)) return;
		NetworkUtility.RPC<int,Vector3,string>(this, RPCMode.All, SpellCounter, packet, dirdis, targetIDs);
	}

	[RPC]
	private void SpellCounter(int packet, Vector3 dirdis, string targetIDs)
	{
		// Decodes the packet as laid out in FireSpellCard.
		var ccID = (packet >> 5) & 0xf;
		var causerID = (packet >> 1) & 0xf;
		var ccharID = packet & 1;
		var ccPart = actorTable[ccID] as PartyBehaviour;
		var ccBuff = ccPart.GetComponent<BuffSpecaCounter>();

		var causer = actorTable[causerID] as PartyBehaviour;
		var causerChar = causer.charRoot[ccharID];
		causerChar.LookAt(causer.position);
		var cchar = causer.GetCharByIndex(ccharID);
		var speca = cchar.speca;
		var param = new SpecaEffects.Params {
			caster = causer,
			casterChar = cchar,
			direction = new Vector3(dirdis.x, 0.0f, dirdis.z),
			distance = dirdis.y,
			targets = string.IsNullOrEmpty(targetIDs) ? new BattleActor[0] :
				targetIDs.Split(':').Select(s => actorTable[int.Parse(s)]).ToArray()
		};

		// The caster's card action plays, with the counter buff's caster character shown against
		// it.
		QueueEvent(new SpecaSequence(hud.specaCutin, cchar, ccBuff.casterChar, speca.GetAction(param)));

		// The caster faces the cast direction and the countering leader faces the caster.
		causer.leaderCharRoot.transform.rotation = Quaternion.LookRotation(param.direction);
		ccPart.leaderCharRoot.transform.LookAt(causer.position);
		isCastingSpellCard = false;
	}

	[RPC]
	private void RequestSpellCard(int packet, Vector3 dirdis, string targetIDs)
	{
		// Same checks as RequestSpellCounter, without the counter party.
		if (isGameOver) return;
		var causerID = (packet >> 1) & 0xf;
		if (!IsLiveActor(causerID) || !(actorTable[causerID] is PartyBehaviour)) return;
		if (!AreKnownActors(targetIDs)) return;
		NetworkUtility.RPC<int,Vector3,string>(this, RPCMode.All, CastSpellCardRP, packet, dirdis, targetIDs);
	}

	[RPC]
	private void CastSpellCardRP(int packet, Vector3 dirdis, string targetIDs)
	{
		var causerID = (packet >> 1) & 0xf;
		var ccharID = packet & 1;
		var causer = actorTable[causerID] as PartyBehaviour;
		var cchar = causer.GetCharByIndex(ccharID);
		var speca = cchar.speca;
		var param = new SpecaEffects.Params {
			caster = causer,
			casterChar = cchar,
			direction = new Vector3(dirdis.x, 0.0f, dirdis.z),
			distance = dirdis.y,
			targets = string.IsNullOrEmpty(targetIDs) ? new BattleActor[0] :
				targetIDs.Split(':').Select(s => actorTable[int.Parse(s)]).ToArray()
		};

		QueueEvent(new SpecaSequence(hud.specaCutin, cchar, null, speca.GetAction(param)));

		// Every living party with BuffGensokyoEngi whose caster character is not the casting
		// character gets a leech event for the caster leader's cost. It is skipped for the two
		// named effects when the caster holds the matching buff.
		foreach (var opart in allParties.Where(p => p.isAlive)) {
			var buff = opart.GetComponent<BuffGensokyoEngi>();
			if (buff && buff.casterChar != cchar) {
				// 客星の明るすぎる夜へのスペカ吸い付け対策
				if (cchar.speca.specaEffect == "客星の明るすぎる夜") {
					if (causer.GetComponent<BuffSanaMeteor>()) continue;
				}
				// 三歩必殺へのスペカ吸い付け対策
				if (cchar.speca.specaEffect == "三歩必殺") {
					if (causer.GetComponent<BuffSampoHissatsu>()) continue;
				}
				QueueEvent(new SpecaLeechSequence(opart, causer.leaderChar.specaCost));
			}
		}

		causer.leaderCharRoot.transform.rotation = Quaternion.LookRotation(param.direction);
		isCastingSpellCard = false;
	}

	/// <summary>
	/// Finishes on its first step: if the party is still alive, its BuffGensokyoEngi is invoked
	/// with the cost.
	/// </summary>
	class SpecaLeechSequence : IEventSequence
	{
		private BattleActor caster;
		private int specaCost;
		public bool isDone { get; private set; }

		public SpecaLeechSequence(BattleActor caster, int specaCost)
		{
			this.caster = caster;
			this.specaCost = specaCost;
		}

		public IEnumerator Action()
		{
			if (caster && caster.isAlive) {
				var buff = caster.GetComponent<BuffGensokyoEngi>();
				if (buff) buff.Invoke(specaCost);
			}
			isDone = true;
			yield break;
		}
	}

	#endregion

	#region AccessToNitori Sequence

	/// <summary>
	/// Set on every peer: 0 by ReadyExtraSpecaAction, and 1 or 2 by SetExtraSpecaAction(true or
	/// false).
	/// </summary>
	public ExtraSpecaAction extraSpecaAction { get; private set; }

	public void ReadyExtraSpecaAction()
	{
		NetworkUtility.RPC<int>(this, RPCMode.All, SetExtraSpecaActionRP, 0);
	}

	public void SetExtraSpecaAction(bool value)
	{
		NetworkUtility.RPC<int>(this, RPCMode.All, SetExtraSpecaActionRP, value ? 1 : 2);
	}

	[RPC]
	private void SetExtraSpecaActionRP(int value)
	{
		extraSpecaAction = (ExtraSpecaAction)value;
	}

	#endregion

	#region Uber FX

	/// <summary>
	/// Reference count: the effect is created on the first BeginUberFx and destroyed when the count
	/// falls to zero.
	/// </summary>
	private int currentUberFxCount = 0;
	private GameObject currentUberFx;

	public void BeginUberFx()
	{
		++currentUberFxCount;
		if (!currentUberFx) {
			currentUberFx = Instantiate(uberFxPrefab);
		}
	}

	public void EndUberFx()
	{
		--currentUberFxCount;
		if (currentUberFxCount <= 0 && currentUberFx) {
			Destroy(currentUberFx);
			currentUberFx = null;
		}
	}

	#endregion

	#region Onmyo Sequence

	/// <summary>
	/// Shows a team's onmyo cutin running the given action, and waits for it to close.
	/// </summary>
	class OnmyoSequence : IEventSequence
	{
		private OnmyoCutin cutin;
		private int teamID;
		private IEnumerator action;
		public bool isDone { get; private set; }

		public OnmyoSequence(OnmyoCutin cutin, int teamID, IEnumerator action)
		{
			this.cutin = cutin;
			this.teamID = teamID;
			this.action = action;
		}

		public IEnumerator Action()
		{
			cutin.gameObject.SetActive(true);
			cutin.StartCoroutine(cutin.ActionCoroutine(teamID, action));

			while (cutin.gameObject.activeSelf) {
				yield return null;
			}
			isDone = true;
		}
	}

	/// <summary>
	/// One use per team per battle; Awake marks teams without onmyo data as already used.
	/// </summary>
	private bool[] isOnmyoUsed = new bool[TeamSize];

	/// <summary>
	/// Returns true once the request is sent, even if the server later refuses it.
	/// </summary>
	public bool UseOnmyoDama(int teamID)
	{
		if (teamID < 0 || teamID >= TeamSize) return false;
		if (isOnmyoUsed[teamID]) return false;
		if (Network.isClient) NetworkUtility.RPC<int>(this, RPCMode.Server, RequestOnmyoDama, teamID);
		else NetworkUtility.RPC<int>(this, RPCMode.All, UseOnmyoDamaRP, teamID);
		return true;
	}

	[RPC]
	private void RequestOnmyoDama(int teamID)
	{
		if (teamID < 0 || teamID >= TeamSize) return;
		if (isOnmyoUsed[teamID]) return;
		NetworkUtility.RPC<int>(this, RPCMode.All, UseOnmyoDamaRP, teamID);
	}

	[RPC]
	private void UseOnmyoDamaRP(int teamID)
	{
		if (teamID < 0 || teamID >= TeamSize) return;
		// Marked on every peer, which then queues the team's onmyo action.
		isOnmyoUsed[teamID] = true;
		QueueEvent(new OnmyoSequence(hud.onmyoCutin, teamID, battleData.GetOnmyoAction(teamID)));
	}

	#endregion

	#region Misc

	/// <summary>
	/// Honoured only in modes below MultiTest, where it also sets Time.timeScale to 0.
	/// </summary>
	public bool isPaused { get; private set; }

	public void Pause(bool paused)
	{
		isPaused = paused;
	}

	#endregion

	#endregion

	/// <summary>
	/// Clears the singleton, resets the clock and unloads either the event data or the character
	/// data, whichever Awake loaded.
	/// </summary>
	void OnDestroy()
	{
		instance = null;
		BattleTime.Reset();
		if (EventManager.exists)
			EventManager.instance.UnloadEvent();
		else
			battleData.UnloadChar();
	}

	protected override void Awake()
	{
		instance = this;
		base.Awake();
		BattleTime.Reset();
		// Starts on white so the opening can fade in once spawning is done.
		FadeManager.Fade(Color.white, 0.0f);
		for (int i = 0; i < TeamSize; ++i)
			if (battleData.GetOnmyoData(i) == null)
				isOnmyoUsed[i] = true;
		if (EventManager.exists) {
			if (!EventManager.instance.isLoaded)
				EventManager.instance.LoadEvent();
			SaveData.UnlockStage(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, true);
		}
		else if (!battleData.isLoaded) {
			battleData.LoadChar(this);
		}
		if (battleCamera == null) battleCamera = FindObjectOfType<BattleCamera>();
		AliceDollTurretBehaviour.ResetCount();
		hud = Utils.Instantiate<BattleHUD>(battleHUDPrefab);
		hud.transform.SetParent(transform, false);
		hud.SetTeamName(battleData.teamName[0], battleData.teamName[1]);
		outposts = new OutpostBehaviour[TeamSize, PartySize];
		parties = new PartyBehaviour[TeamSize, PartySize];
		actorTable = new Dictionary<int, BattleActor>();
		timeRemain = time;
		specaPower = new float[TeamSize];
		// Both teams start with the full maximum of 12 and zero power.
		specaPowerMax = new int[]{MaxSpecaPower, MaxSpecaPower};
		specaPowerBoost = new bool[TeamSize];
		eventQueue = new Queue<IEventSequence>();
		// The opening runs first because the queue is empty at this point.
		QueueEvent(new OpeningSequence());
	}

	/// <summary>
	/// Sequence number for time-sync packets; readers keep only newer ones.
	/// </summary>
	private int frameCount = 0;

	/// <summary>
	/// Each frame: show ping, wait for the running event, start the next queued one, stop if the
	/// game is over, check scenario triggers, honour pause, advance the clock, decide the result,
	/// regenerate power and clear each actor's per-frame list.
	/// </summary>
	void LateUpdate()
	{
		if (NetworkManager.isOnline)
			hud.SetNetStat(NetworkManager.GetLastPing(0), NetworkManager.GetLastPing(1));

		if (currentEvent != null) {
			if (!currentEvent.isDone) return;
			currentEvent = null;
		}

		// Battle time stays paused while events play. It resumes further down, only when the queue
		// is empty and the user has not paused.
		if (eventQueue.Count > 0) {
			if (!BattleTime.isPaused)
				BattleTime.isPaused = true;
			currentEvent = eventQueue.Dequeue();
			StartCoroutine(currentEvent.Action());
			return;
		}

		if (isGameOver) return;

		// Scenario auto-triggers are checked only after battle time has started.
		if (EventManager.exists && BattleTime.time > 0) {
			var evt = EventManager.instance.GetAutoTrigger(BattleTime.time);
			if (evt != null) {
				QueueEvent(evt);
				return;
			}
		}

		if (isPaused && battleData.gameMode < BattleData.GameMode.MultiTest) {
			if (!BattleTime.isPaused) {
				Time.timeScale = 0.0f;
				BattleTime.isPaused = true;
			}
			return;
		}
		if (BattleTime.isPaused) {
			Time.timeScale = 1.0f;
			BattleTime.isPaused = false;
		}

		BattleTime.Update();
		timeRemain = time - BattleTime.time;
		hud.SetTime(Mathf.CeilToInt(timeRemain));
		// Only the server or an offline game decides the result; clients receive it through
		// EndGame. On time-out the higher homebase HP wins, so 40 against 55 gives Team2Won, and a
		// tie is a draw. Before time-out, both homebases at 0 or below is a draw.
		if (!Network.isClient) {
			var hp0 = outposts[0,OutpostBehaviour.HomebaseID].currentHP;
			var hp1 = outposts[1,OutpostBehaviour.HomebaseID].currentHP;
			if (timeRemain <= 0.0f) {
				if (EventManager.exists && EventManager.instance.scenarioID == 8 && EventManager.instance.chapterID == 5)
					endGameType = EndGameType.Team1Won;
				else if (hp0 == hp1) endGameType = EndGameType.DrawGame;
				else if (hp0 > hp1) endGameType = EndGameType.Team1Won;
				else if (hp1 > hp0) endGameType = EndGameType.Team2Won;
			}
			else if (hp0 <= 0 && hp1 <= 0) {
				endGameType = EndGameType.DrawGame;
			}
			else if (hp1 <= 0) {
				endGameType = EndGameType.Team1Won;
			}
			else if (hp0 <= 0) {
				endGameType = EndGameType.Team2Won;
			}
			if (isGameOver) {
				NetworkUtility.RPC<int>(this, RPCMode.All, EndGame, (int)endGameType);
				return;
			}
		}
		// Each peer regenerates locally without an RPC; discrete changes go through AddSpecaPower.
		for (int i = 0; i < TeamSize; ++i) {
			var gain = GetSpecaPowerGain(i);
			specaPower[i] = Mathf.Min(specaPowerMax[i], specaPower[i] + gain);
		}
		// Players see their own team's power; Spectator and above skip this.
		if (battleData.controllerType < BattleData.ControllerType.Spectator) {
			hud.SetSpecaPowerValue(specaPower[battleData.controllerTeamID]);
		}
		// Every actor's list of other actors is cleared once per frame.
		foreach (var actor in actorTable) {
			actor.Value.ClearOtherActors();
		}
	}

	[RPC]
	private void EndGame(int type)
	{
		// Sets the result on every peer and queues the result cutin, which then stops battle time.
		endGameType = (EndGameType)type;
		QueueEvent(new EndGameSequence(hud.endGameCutin, endGameType));
	}

	/// <summary>
	/// The writer increments and sends frameCount and the battle time. A reader accepts only a
	/// higher count and syncs to the sent time plus transit delay, never less than zero: 30.0
	/// arriving 0.05 seconds later gives 30.05.
	/// </summary>
	void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
	{
		var time = BattleTime.time;
		if (stream.isWriting) {
			++frameCount;
			stream.Serialize(ref frameCount);
			stream.Serialize(ref time);
		} else {
			var syncFrameCount = frameCount;
			stream.Serialize(ref syncFrameCount);
			stream.Serialize(ref time);
			if (frameCount < syncFrameCount) {
				frameCount = syncFrameCount;
				BattleTime.Sync(time + Math.Max(0.0, Network.time - info.timestamp));
			}
		}
	}
}
