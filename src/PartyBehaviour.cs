/*
 * Runs one two-character party in a networked battle: movement, following, attacks, sieges, going
 * into and out of base, death and repop, visibility and skills. Public order methods return early
 * unless isUnderControl holds, then broadcast an RPC to all peers. Each RPC handler applies the
 * change on every peer, mostly by adding a state component to the leader root (charRoot[0]) or the
 * fellow root (charRoot[1]). Base exit, base entry and repop are coroutines on the controlling
 * peer that push countdowns to the HP widget through SetRepopCount. Update clears the per-frame
 * overlay, applies regeneration and toggles renderers for hiding and cloaking.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public sealed partial class PartyBehaviour : BattleActor {

	/// <summary>
	/// Index 0 is the leader's root and index 1 the fellow's. ChangeLeaderRP moves the characters
	/// between these roots rather than moving the roots.
	/// </summary>
	public Transform[] charRoot;

	public GameObject partyHpPrefab;
	public GameObject damageDisplay;
	public GameObject[] bulletPrefab;
	public GameObject[] meleePrefab;
	public GameObject[] laserPrefab;
	public GameObject dashPrefab;

	public Transform fixedFxRoot;
	public ParticleSystem bindFx;
	public ParticleSystem stunFx;
	public ParticleSystem fearFx;
	public ParticleSystem buffFx;
	public ParticleSystem uberFx;
	public ParticleSystem debuffFx;
	public ParticleSystem regeneFx;
	public ParticleSystem poisonFx;

	/// <summary>
	/// Position, rotation and facing all come from the leader root.
	/// </summary>
	public override Vector3 position {get{return charRoot[0].position;}}
	public override Quaternion rotation {get{return charRoot[0].rotation;}}
	public override Vector3 forward {get{return charRoot[0].forward;}}
	/// <summary>
	/// A party sitting in base counts as not alive, so it cannot be selected, attacked or moved
	/// like a field unit.
	/// </summary>
	public override bool isAlive { get { return !isDead && !isInBase; } }
	public bool isInBase {get; private set;}
	public bool isControllable {get{return !isFreezing && !isTaunted;}}
	public bool isMovable {get{return isAlive && !dontMove && !exclusiveState;}}
	/// <summary>
	/// A follow order only counts as movement while the follow target is out of range.
	/// </summary>
	public bool isMoving {get{return moveState || (followState && !followState.isInRange);}}
	public bool isAttackable {get{return isAlive && !isFreezing && !isAttacking && !exclusiveState;}}
	public bool isAttacking {get{return isSieging || attackState;}}

	/// <summary>
	/// Set from outside while an exclusive state runs. While it is non-null the party can neither
	/// move nor attack.
	/// </summary>
	ExclusiveBattleCharState exclusiveState;
	public void AssignExclusiveState(ExclusiveBattleCharState state) {
		exclusiveState = state;
	}

	SiegeAttackBehaviour siegeAttack;
	public bool isSieging {get{return siegeAttack && siegeAttack.isAttacking;}}
	public float siegeChargeRatio {get{return siegeAttack ? siegeAttack.chargedRatio : 0;}}
	public int siegeSpeedBonus;

	public bool isTaunted {get{return tauntTarget != null;}}
	public BattleActor tauntTarget {get; private set;}
	/// <summary>
	/// Forces auto attack on and follows the taunting actor. A party taunted by itself keeps the
	/// taunt but gets no follow order.
	/// </summary>
	public void BeginTaunt(BattleActor target) {
		tauntTarget = target;
			
		autoAttack.isActive = true;
		if (tauntTarget != this) {
			FollowRP(target.actorID);
		}
	}
	public void EndTaunt() {
		// Only a follow order aimed at the taunter is cancelled, so a follow the player issued to
		// some other target survives.
		if (followState && followState.target == tauntTarget) {
			followState.ExitState();
		}
		tauntTarget = null;
	}

	public bool isHiding {get; private set;}
	public void BeginHide() {isHiding = true;}
	public void EndHide() {isHiding = false;}

	bool isCloaking_ = false;
	float revealTimer = 0;
	public event Action onReveal;
	const float RevealTime = 1.5f;
	/// <summary>
	/// Cloaking counts only while no reveal window is running. Reveal opens a 1.5 second window in
	/// which the party can be seen and selected.
	/// </summary>
	public bool isCloaking {get {
		return isCloaking_ && revealTimer <= 0;
	}}
	public void BeginCloak() {
		revealTimer = 0;
		isCloaking_ = true;
		Show(false);
	}
	public void EndCloak() {
		revealTimer = 0;
		isCloaking_ = false;
	}
	public void Reveal() {
		if (isCloaking_) {
			// onReveal fires on every Reveal of a cloaked party, even when a reveal window is
			// already open.
			if (onReveal != null) onReveal();
			revealTimer = RevealTime;
			Show(true);
		}
	}

	public bool IsVisible() {
		return IsVisible(batman.battleData.controllerTeamID);
	}
	private bool IsVisible(int observerTeamID) {
		// The observer's own team always sees the party. Other teams see it only when it is
		// neither hiding nor cloaked.
		return teamID == observerTeamID || !isHiding && !isCloaking;
	}
	public override bool IsSelectable(int selectorTeamID) {
		return isAlive && IsVisible(selectorTeamID);
	}

	public override void SetOverlayColor(Color color) {
		charRenderers[0].material.SetColor("_Overlay", color);
		charRenderers[1].material.SetColor("_Overlay", color);
	}
	public void SetOutlineColor(Color color) {
		charRenderers[0].material.SetColor("_OutlineColor", color);
		charRenderers[1].material.SetColor("_OutlineColor", color);
	}
	/// <summary>
	/// Converts a translucent highlight into an opaque marker colour. Each non-zero red or green
	/// channel becomes alpha + 0.5; for example (1, 0, 0, 0.3) gives a marker of (0.8, 0, 0, 1).
	/// The blue channel is left unchanged.
	/// </summary>
	public override void SetSpecaTargetColor(Color color) {
		SetOverlayColor(color);
		
		if (color.r > 0) color.r = color.a + 0.5f;
		if (color.g > 0) color.g = color.a + 0.5f;
		color.a = 1;
		
		partyHP.specaTarget.gameObject.SetActive(true);
		partyHP.specaTarget.color = color;
	}

	public override void NotifyStatusUpdate() {
		partyHP.SetStat(status);
	}

	/// <summary>
	/// Returns the damage this party takes, rounded up and never negative. Only party and outpost
	/// attackers deal damage; any other attacker type yields 0.
	/// </summary>
	public override int CalcDamage(BattleActor attacker, ref bool isCritical) {
		float damage = 0;
		if (attacker is PartyBehaviour) {
			// A graze cancels a party attack entirely, yet it still flags the hit as critical.
			if (status.isGraze) {
				isCritical = true;
				return 0;
			}

			// The multiplier is 1.20 to 1.50 and the flat bonus is 15 to 29, since the int Range
			// excludes its upper bound. With ATK 100, a roll of 1.3 and a slip of 20, the damage
			// is 300 * 1.3 + 20 = 410.
			var rand = UnityEngine.Random.Range(120,151) * 0.01f;
			var slip = UnityEngine.Random.Range(15,30);
			damage = attacker.status.ATK*3 * rand + slip;
			// While this party's dash or laser skill is rampaging, incoming hits are never
			// critical. Otherwise, dashing or charging a laser makes every hit critical, and a
			// critical hit deals 1.25 times damage (410 becomes 512.5).
			if (dashSkill && dashSkill.isRampage || laserSkill && laserSkill.isRampage) {
				isCritical = false;
			} else {
				isCritical |= dashSkill && dashSkill.isDashing || laserSkill && laserSkill.isCharging;
				if (isCritical) damage *= 1.25f;
			}
			// Absorption runs after the critical bonus, so it reduces the boosted value.
			damage = status.ApplyDamageAbsorb(damage);
		} else if (attacker is OutpostBehaviour) {
			// Outpost ATK is a percentage of the target's maximum HP, e.g. ATK 20 on 1000 max HP
			// deals 200. With the enemy BuffDaikekkai it is multiplied by 1.5, giving
			// 300.
			damage = maxHP * (attacker.status.ATK*0.01f);
			if (attacker.teamID != teamID && attacker.GetComponent<BuffDaikekkai>()) damage *= 1.5f;
		}
		return Mathf.CeilToInt(Mathf.Max(0, damage));
	}

	public AutoAttackBehaviour autoAttack {get; private set;}

	public bool dontChangeLeader {get; private set;}

	public int currentLeaderIndex {get; private set;}

	public int meleeDamageBonus;

	/// <summary>
	/// Returns -1 when the character belongs to neither slot.
	/// </summary>
	public int GetCharIndex(BattleChar target) {
		if (battleChar[0] == target) return 0;
		else if (battleChar[1] == target) return 1;
		else {
			return -1;
		}
	}

	UnityEngine.SkinnedMeshRenderer[] charRenderers;

	BattleChar[] battleChar;
	public BattleChar GetCharByIndex(int index) {
		return battleChar[index];
	}
	public BattleChar leaderChar {get{return battleChar[currentLeaderIndex];}}
	public BattleChar fellowChar {get{return battleChar[1-currentLeaderIndex];}}
	public GameObject leaderCharRoot {get{return charRoot[0].gameObject;}}
	public GameObject fellowCharRoot {get{return charRoot[1].gameObject;}}

	public SkillMelee meleeSkill {get; private set;}
	public SkillDash dashSkill {get; private set;}
	public SkillLaser laserSkill {get; private set;}

	/// <summary>
	/// Levels are capped at 2. If the skill already has level 1 and newLevel is 2, SetLevel
	/// receives 2. A skill at level 0 is added as a new component, and the matching skill property
	/// is stored only for the melee, dash and laser types.
	/// </summary>
	public void AddSkill<T>(int newLevel) where T : SkillBase {
		var skillType = ((SkillTypeAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(SkillTypeAttribute))).type;
		int currentLevel = GetCurrentSkillLevel(skillType);
		if (currentLevel > 0) {
			var skill = gameObject.GetComponent<T>();
			if (skill) {
				skill.SetLevel(Mathf.Min(2, currentLevel + newLevel));
			} else {
				// A level above zero with no component on the object is logged, and a fresh
				// component is then added at newLevel alone.
				Debug.LogError("Party "+teamID+"-"+partyID+" has perm skill but no component");
				skill = gameObject.AddComponent<T>();
				skill.Initialize(Mathf.Min(2, newLevel));
			}
		} else {
			var skill = gameObject.AddComponent<T>();
			skill.Initialize(Mathf.Min(2, newLevel));
			if (typeof(T) == typeof(SkillMelee)) {
				meleeSkill = skill as SkillMelee;
			} else if (typeof(T) == typeof(SkillDash)) {
				dashSkill = skill as SkillDash;
			} else if (typeof(T) == typeof(SkillLaser)) {
				laserSkill = skill as SkillLaser;
			}
		}
		// The skill gauge is shown only on the field, because entering base hides it.
		if (!isInBase) {
			partyHP.ShowSkillGauge(true);
		}
	}

	/// <summary>
	/// Lowers the level by one. When the level would drop to zero or below, the component is
	/// destroyed immediately, so any later GetComponent call in the same frame no longer finds it.
	/// </summary>
	public void RemoveSkill<T>() where T : SkillBase {
		var skillType = ((SkillTypeAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(SkillTypeAttribute))).type;
		int level = GetCurrentSkillLevel(skillType) - 1;

		T skill = gameObject.GetComponent<T>();
		if (skill) {
			if (level > 0) {
				skill.SetLevel(level);
			} else {
				DestroyImmediate(skill);
			}
		}
		if (!isInBase) {
			partyHP.ShowSkillGauge(true);
		}
	}

	/// <summary>
	/// The dash, laser and melee types read the live skill component. Every other type comes from
	/// the base level in status.
	/// </summary>
	public int GetCurrentSkillLevel(SkillType type) {
		switch (type) {
		case SkillType.ダッシュ:
			return dashSkill ? dashSkill.level : 0;
		case SkillType.レーザー:
			return laserSkill ? laserSkill.level : 0;
		case SkillType.格闘:
			return meleeSkill ? meleeSkill.level : 0;
		default:
			return status.GetBaseSkillLevel(type);
		}
	}


	/// <summary>
	/// The base exit countdown is 5 seconds plus the penalty, so a penalty of -2 gives 3 seconds.
	/// </summary>
	public int exitTime {get{
		return 5 + exitTimePenalty;
	}}
	public int repopTime {get{
		return baseRepopTime + repopTimePenalty;
	}}
	public int exitTimePenalty;

	public int repopTimeRemain {get; private set;}

	int baseRepopTime;
	int repopTimePenalty;

	public int regeneration;

	/// <summary>
	/// Speca is blocked when the current leader has been replaced by DebuffSpecaReplace, when the
	/// leader's speca is not ready, or when the team lacks the power for the leader's cost.
	/// </summary>
	public bool isSpecaReady {get{
		DebuffSpecaReplace replace = GetComponent<DebuffSpecaReplace>();
		if (replace && currentLeaderIndex == replace.replacedCharIndex) return false;
		if (!leaderChar.speca.isReady) return false;
		if (batman.GetSpecaPower(teamID) < leaderChar.specaCost) return false;
		// These two named effects add extra conditions. The first needs a living opposing outpost
		// that has this party in range. The second needs outpost 0 or outpost 2 of the own team to
		// be alive.
		if (leaderChar.speca.specaEffect == "夜霧の幻影殺人鬼") {
			return (batman.AllOutposts(1-teamID)).Any(o => o.isAlive && o.IsInRange(this));
		}
		if (leaderChar.speca.specaEffect == "天地開闢プレス") {
			return batman.outposts[teamID,0].isAlive || batman.outposts[teamID,2].isAlive;
		}
		return true;
	}}

	List<Projector> projectors = new List<Projector>();
	List<Renderer> renderers = new List<Renderer>();

	/// <summary>
	/// Effects that must not turn with the leader attach to fixedFxRoot. The effect's renderers are
	/// recorded so that Show toggles them along with the party.
	/// </summary>
	public void AddFx(GameObject fx, bool dontRotate) {
		fx.transform.SetParent(dontRotate ? fixedFxRoot : leaderCharRoot.transform, false);
		renderers.AddRange(fx.GetComponents<Renderer>().Concat(fx.GetComponentsInChildren<Renderer>()));
	}
	public void RemoveFx(GameObject fx) {
		fx.transform.SetParent(null);
		foreach (var rd in fx.GetComponents<Renderer>().Concat(fx.GetComponentsInChildren<Renderer>())) {
			renderers.Remove(rd);
		}
	}

	public PartyHP partyHP {get; private set;}

	ParticleSystem[] turrets;

	public BattleCharMove moveState {get; private set;}
	public BattleCharFollow followState {get; private set;}
	public BattleCharAttack attackState {get; private set;}

	uint frameCount = 0;
	float regenTimer = 0;

	/// <summary>
	/// Reparents the character without keeping world position, so it takes on the local pose of its
	/// new root.
	/// </summary>
	void PlaceBattleChar(int charIndex, int rootIndex) {
		battleChar[charIndex].transform.SetParent(charRoot[rootIndex], false);
	}

	/// <summary>
	/// Places both roots beside the chosen outpost, facing into the field: team 0 shifts right and
	/// faces 90 degrees, team 1 shifts left and faces -90 degrees. The leader stands 2 units out
	/// and the fellow 1 unit out.
	/// </summary>
	[RPC]
	void JumpToBase(int outpostID) {
		var outpost = batman.outposts[teamID, outpostID];
		Vector3 shift = (teamID == 0) ? Vector3.right : Vector3.left;
		charRoot[0].position = outpost.position + shift*2;
		charRoot[1].position = outpost.position + shift;
		charRoot[0].rotation = charRoot[1].rotation = Quaternion.Euler(0, teamID == 0 ? 90 : -90, 0);
	}

	/// <summary>
	/// Renderers destroyed elsewhere are skipped, then pruned from the list after the loop, because
	/// removing them inside the foreach would break the iteration.
	/// </summary>
	public void Show(bool shown) {
		bool hasDestroyedObject = false;
		foreach (var rd in renderers) {
			if (rd) rd.enabled = shown;
			else hasDestroyedObject = true;
		}
		if (hasDestroyedObject) {
			renderers.RemoveAll(x => !x);
		}
		
		foreach (var p in projectors) {
			p.enabled = shown;
		}
	}

	Vector3 lastFellowPos;

	/// <summary>
	/// Hiding the fellow also locks leader changes. It exits every state on the fellow and
	/// remembers the fellow's offset from the leader. Unhiding puts the fellow back at that offset
	/// and starts it following the party, but only while the party is alive.
	/// </summary>
	public void HideFellow(bool hidden) {
		dontChangeLeader = hidden;
		if (hidden) {
			foreach (var state in fellowCharRoot.GetComponents<BattleCharState>()) {
				state.ExitState();
			}
			
			lastFellowPos = fellowCharRoot.transform.position - leaderCharRoot.transform.position;
		}
		
		foreach (Transform child in charRoot[1]) {
			child.gameObject.SetActive(!hidden);
		}
		
		if (!hidden && isAlive) {
			fellowCharRoot.transform.position = leaderCharRoot.transform.position + lastFellowPos;
			fellowCharRoot.AddComponent<BattleCharFollow>().Initialize(this);
		}
	}

	public void Initialize(int teamID, int partyID) {
		// The team goes in the high bits and the party in the low two bits, so team 1 party 2
		// encodes as 6. partyID must be 0 to 3.
		var encoded = (teamID << 2) | partyID;
		JALDADOR.NetworkUtility.RPC(this, RPCMode.All, InitializeRP, encoded);
	}

	public void ChangeLeader() {
		if (dontChangeLeader) return;
		JALDADOR.NetworkUtility.RPC(this, RPCMode.All, ChangeLeaderRP);
	}

	[RPC]
	void ChangeLeaderRP() {
		currentLeaderIndex = 1 - currentLeaderIndex;
		PlaceBattleChar(currentLeaderIndex, 0);
		PlaceBattleChar(1-currentLeaderIndex, 1);
		partyHP.SwapMember();
		// A dead party skips the animator swap, since nothing is visibly moving.
		if (isDead) return;
		var mainAnim = leaderChar.mainAnimator;
		bool moving = mainAnim.GetBool("moving");
		float charge = mainAnim.GetFloat("charge");
		var animeInfo = mainAnim.GetCurrentAnimatorStateInfo(0);

		var fellowAnim = fellowChar.mainAnimator;
		bool fellowMovingSwap = fellowAnim.GetBool("moving");
		float fellowChargeSwap = fellowAnim.GetFloat("charge");
		var fellowAnimeInfoSwap = fellowAnim.GetCurrentAnimatorStateInfo(0);

		// The new leader takes over the animator state the old leader showed at root 0, and the
		// reverse, so the pose at each root carries on across the swap. This covers the moving
		// flag, the charge value and the current state with its normalized time.
		mainAnim.SetBool("moving", fellowMovingSwap);
		mainAnim.SetFloat("charge", fellowChargeSwap);
		mainAnim.Play(fellowAnimeInfoSwap.fullPathHash, 0, fellowAnimeInfoSwap.normalizedTime);

		fellowAnim.SetBool("moving", moving);
		fellowAnim.SetFloat("charge", charge);
		fellowAnim.Play(animeInfo.fullPathHash, 0, animeInfo.normalizedTime);
	}

	public void JumpTo(Vector3 destination) {
		if (!isUnderControl) return;
		JALDADOR.NetworkUtility.RPC(this, RPCMode.All, JumpToRP, destination.x, destination.z);
	}
	[RPC]
	void JumpToRP(float x, float z) {
		CancelSiege();
		foreach (var ctrl in charRoot[0].GetComponents<ExclusiveBattleCharState>()) ctrl.ExitState();
		foreach (var ctrl in charRoot[1].GetComponents<ExclusiveBattleCharState>()) ctrl.ExitState();
		var vec = new Vector3(x, 0, z);
		var shift = vec - charRoot[0].position;
		charRoot[0].position += shift;
		charRoot[1].position += shift;
	}

	/// <summary>
	/// From base, this first starts the exit countdown at the nearest outpost and then still sends
	/// the move. An order within 0.1 units of the current destination (squared distance under 0.01)
	/// is dropped. Under DebuffModoribashi the destination is clamped into its target's range
	/// before it is broadcast.
	/// </summary>
	public void MoveTo(Vector3 destination) {
		if (!isUnderControl) return;
		if (isInBase) {
			BeginExitBase(destination);
		}
		if (moveState) {
			if ((moveState.destination - destination).sqrMagnitude < 0.01f) return;
		}

		var modoribashi = GetComponent<DebuffModoribashi>();
		if (modoribashi) modoribashi.target.ClampInRange(ref destination);
	
		JALDADOR.NetworkUtility.RPC(this, RPCMode.All, MoveToRP, destination.x, destination.z);
	}
	/// <summary>
	/// A new move component is added for every order. The move property then refers to the newest
	/// one.
	/// </summary>
	[RPC]
	void MoveToRP(float x, float z) {
		moveState = charRoot[0].gameObject.AddComponent<BattleCharMove>();
		moveState.Initialize(new Vector3(x, 0, z));
	}

	/// <summary>
	/// The party cannot follow itself or an actor it cannot select. From base, following one of the
	/// own team's outposts is ignored. Repeated orders for the same target are dropped, and under
	/// DebuffModoribashi the only target accepted is the debuff's target.
	/// </summary>
	public void Follow(BattleActor target) {
		if (!isUnderControl) return;
		if (target != this && target.IsSelectable(teamID)) {
			if (isInBase) {
				if (target.teamID == teamID && target is OutpostBehaviour) return;
				BeginExitBase(target.position);
			}
			if (followState && followState.target == target) return;
			var modoribashi = GetComponent<DebuffModoribashi>();
			if (modoribashi && target != modoribashi.target) return;

			JALDADOR.NetworkUtility.RPC(this, RPCMode.All, FollowRP, target.actorID);
		}
	}
	[RPC]
	void FollowRP(int actorID) {
		var target = batman.GetBattleActorByID(actorID);
		followState = charRoot[0].gameObject.AddComponent<BattleCharFollow>();
		followState.Initialize(target);
	}

	public void Stop() {
		if (!isUnderControl) return;
		JALDADOR.NetworkUtility.RPC(this, RPCMode.All, StopRP);
	}

	[RPC]
	void StopRP() {
		if (isInBase || isDead) CancelExitBase();
		if (moveState) moveState.ExitState();
		if (followState) followState.ExitState();
	}

	/// <summary>
	/// The knockback vector is clamped to the field before it is sent, so every peer receives a
	/// destination inside the field.
	/// </summary>
	public void KnockBack(Vector3 velocity) {
		if (!isAlive || dontMove || isFreezing) return;
		BattleManager.ClampInField(position, ref velocity);
		var destination = position + velocity;
		JALDADOR.NetworkUtility.RPC(this, RPCMode.All, KnockBackRP, destination.x, destination.z);
	}

	[RPC]
	void KnockBackRP(float x, float z) {
		CancelSiege();
		foreach (var ctrl in charRoot[0].GetComponents<ExclusiveBattleCharState>()) ctrl.ExitState();
		foreach (var ctrl in charRoot[1].GetComponents<ExclusiveBattleCharState>()) ctrl.ExitState();
		var vec = new Vector3(x, 0, z);
		// The fellow is pushed by the same offset as the leader. It is not pushed while hidden,
		// that is, while leader changes are locked.
		var fellowDestination = fellowCharRoot.transform.position + (vec - position);
		charRoot[0].gameObject.AddComponent<BattleCharKnockBack>().Initialize(vec);
		if (!dontChangeLeader) charRoot[1].gameObject.AddComponent<BattleCharKnockBack>().Initialize(fellowDestination);
	}

	/// <summary>
	/// The position picks an outpost by z: above 7.5 gives 0, below -7.5 gives 2, and anything else
	/// gives 1. For example z = 10 gives 0. If that outpost is missing or dead, the result falls
	/// back to 1.
	/// </summary>
	public int FindNearestOutpostID(Vector3 targetPos, int targetTeamID) {
		int outpostID = 1; // defaults to outpost 1
		if (targetPos.z > 7.5f) outpostID = 0;
		else if (targetPos.z < -7.5f) outpostID = 2;

		var dstOutpost = batman.outposts[targetTeamID, outpostID];
		if (!dstOutpost || dstOutpost.isDead) outpostID = 1;
		return outpostID;
	}

	IEnumerator activeEnterBaseCoroutine;

	void CancelEnterBase() {
		if (activeEnterBaseCoroutine != null) {
			StopCoroutine(activeEnterBaseCoroutine);
			activeEnterBaseCoroutine = null;
		}
	}

	public bool dontEnterBase;

	/// <summary>
	/// Makes sure a follow order to the outpost exists, then waits in a coroutine until the party
	/// can enter. If Follow refused the order, the coroutine receives a null or stale state and
	/// ends on its first check.
	/// </summary>
	public void BeginEnterBase(OutpostBehaviour target) {
		if (!isUnderControl) return;
		if (isInBase) return;
		if (!target.isAlive) return;

		CancelSiege();
		CancelEnterBase();

		if (!(followState && followState.target == target)) {
			Follow(target);
		}

		activeEnterBaseCoroutine = EnterBaseCoroutine(followState);
		StartCoroutine(activeEnterBaseCoroutine);
	}

	/// <summary>
	/// Ends when the party is already in base or the follow state is gone. While the party is not
	/// controllable, it keeps waiting unless it is being taunted by this same outpost. It also
	/// waits while base entry is blocked, while the party cannot move, or while the outpost is out
	/// of range.
	/// </summary>
	IEnumerator EnterBaseCoroutine(BattleCharFollow state) {
		while (true) {
			if (isInBase || !state) {
				CancelEnterBase();
				break;
			}
			if (!(isControllable || tauntTarget == state.target)) {
				yield return null;
				continue;
			}
			if (dontEnterBase || !isMovable || !state.isInRange) {
				yield return null;
				continue;
			}

			// The handle is cleared before the RPC so that the CancelEnterBase calls made during
			// the entry cannot stop this finished coroutine.
			activeEnterBaseCoroutine = null;
			JALDADOR.NetworkUtility.RPC(this, RPCMode.All, EnterBase);
			break;
		}
	}

	public event Action onEnterBase;

	[RPC]
	public void EnterBase() {
		foreach (var state in charRoot[0].GetComponents<BattleCharState>()) {
			state.ExitState();
		}
		
		foreach (var state in charRoot[1].GetComponents<BattleCharState>()) {
			state.ExitState();
		}
		
		CancelSiege();
		
		isInBase = true;
		partyHP.ShowSkillGauge(false);
		Show(false);

		if (onEnterBase != null)
			onEnterBase();
	}

	public bool isExiting {get{
		return activeExitCoroutine != null;
	}}

	/// <summary>
	/// Always exits every state on both roots. The countdown display is reset only when an exit was
	/// actually running.
	/// </summary>
	void CancelExitBase() {
		foreach (var state in charRoot[0].GetComponents<BattleCharState>()) {
			state.ExitState();
		}
		foreach (var state in charRoot[1].GetComponents<BattleCharState>()) {
			state.ExitState();
		}

		if (activeExitCoroutine != null) {
			StopCoroutine(activeExitCoroutine);
			activeExitCoroutine = null;
			exitTimerStart = 0;
			SetRepopCount(0);
		}
	}

	IEnumerator activeExitCoroutine;
	float exitTimerStart;

	/// <summary>
	/// Always teleports to the nearest outpost. A new countdown starts only if none is running; a
	/// later call restarts the coroutine but keeps the original start time, so the remaining time
	/// carries over. Dead or frozen parties teleport without starting the exit.
	/// </summary>
	public void BeginExitBase(Vector3 position) {
		if (!isUnderControl) return;
		var outpostID = FindNearestOutpostID(position, teamID);
		JALDADOR.NetworkUtility.RPC(this, RPCMode.All, JumpToBase, outpostID);

		if (!isDead && !isFreezing) {
			if (exitTimerStart <= 0) {
				exitTimerStart = BattleTime.time;
				JALDADOR.NetworkUtility.RPC(this, RPCMode.All, SetRepopCount, exitTime);
			}

			if (activeExitCoroutine != null) StopCoroutine(activeExitCoroutine);
			activeExitCoroutine = ExitBaseCoroutine(outpostID);
			StartCoroutine(activeExitCoroutine);
		}
	}

	IEnumerator ExitBaseCoroutine(int outpostID) {
		// Whole seconds are left. With exitTime 5 and 2.7 seconds elapsed, remain is 3.
		var remain = Mathf.Max(0, exitTime - Mathf.FloorToInt(BattleTime.time - exitTimerStart));
		// MoveTo and Follow send their order after starting the exit, so the first check waits a frame.
		yield return null;
		while (true) {
			// The exit is abandoned when neither a move order nor a follow order is left.
			if (!moveState && !followState) {
				Stop();
				break;
			}

			// If the waiting outpost dies, the party moves to outpost 1, unless the dead one is
			// the home base; in that case the exit stops.
			if (!batman.outposts[teamID, outpostID].isAlive) {
				if (outpostID == OutpostBehaviour.HomebaseID) {
					Stop();
					break;
				} else {
					JALDADOR.NetworkUtility.RPC(this, RPCMode.All, JumpToBase, 1);
					outpostID = 1;
				}
			}

			// The display is not refreshed while frozen, but the timer still counts real elapsed
			// time. As a result the countdown can jump ahead once the freeze ends.
			if (!isFreezing) {
				var newRemain = Mathf.Max(0, exitTime - Mathf.FloorToInt(BattleTime.time - exitTimerStart));
				if (newRemain != remain) {
					remain = newRemain;
					JALDADOR.NetworkUtility.RPC(this, RPCMode.All, SetRepopCount, newRemain);
				}
			}

			if (remain <= 0) {
				activeExitCoroutine = null;
				exitTimerStart = 0;

				JALDADOR.NetworkUtility.RPC(this, RPCMode.All, ExitBase);
				break;
			}
			yield return null;
		}
	}

	public event Action onExitBase;

	[RPC]
	public void ExitBase() {
		isInBase = false;

		partyHP.ShowSkillGauge(true);

		SetRepopCount(0);
		Show(true);
		if (!dontChangeLeader) {
			fellowCharRoot.AddComponent<BattleCharFollow>().Initialize(this);
		}
		autoAttack.isActive = true;
		autoAttack.Reset();

		foreach (var skill in GetComponents<ActiveSkill>()) {
			skill.Exhaust();
		}

		if (onExitBase != null)
			onExitBase();
	}

	public void BeginAttack(PartyBehaviour target) {
		if (!isUnderControl) return;
		// The critical roll is made once on the sending peer and sent along, so that every peer
		// agrees on it.
		JALDADOR.NetworkUtility.RPC(this, RPCMode.All, AttackRP, target.actorID, status.isCritical ? 1 : 0);
	}

	[RPC]
	void AttackRP(int actorID, int critical) {
		var target = batman.GetBattleActorByID(actorID) as PartyBehaviour;
		bool isCritical = critical == 1;
		// Both characters shoot through their own turret. The leader's attack component gets true
		// as its last argument and the fellow's gets false. The fellow does not shoot while
		// hidden.
		attackState = leaderCharRoot.AddComponent<BattleCharAttack>();
		attackState.Initialize(target, turrets[0], isCritical, true);
		if (!dontChangeLeader) {
			fellowCharRoot.AddComponent<BattleCharAttack>().Initialize(target, turrets[1], isCritical, false);
		}
	}

	public event Action<PartyBehaviour, PartyBehaviour, int, bool> onAttack;

	/// <summary>
	/// BuffZombieFairy on the target takes the hit, so neither damage nor siege disruption is
	/// applied. Otherwise the siege is disrupted by 0.4 on a critical hit when the attacker's 狙撃
	/// skill is at least level 2, and by 0.2 in every other case. onAttack fires in both branches.
	/// </summary>
	public void Attack(PartyBehaviour target, int damage, bool isCritical) {
		if (!isUnderControl) return;

		var fairy = target.GetComponent<BuffZombieFairy>();
		if (fairy) {
			fairy.Invoke(this);
		} else {
			if (isCritical && GetCurrentSkillLevel(SkillType.狙撃) >= 2) {
				target.DisturbSiege(0.4f);
			} else {
				target.DisturbSiege(0.2f);
			}
		
			target.Damage(this, damage, isCritical);
		}

		if (onAttack != null) onAttack(this, target, damage, isCritical);
	}

	public void BeginSiege(OutpostBehaviour target) {
		if (!isUnderControl) return;
		if (!target.IsSelectable(teamID)) return;
		if (siegeAttack && siegeAttack.target == target) return;

		// The party cannot start a siege while it has any of the three listed uber buffs. In one
		// single-player scenario chapter, team 0 cannot siege at all.
		if (GetComponents<UberBuff>().Any(b => b is BuffSuperByakuren || b is BuffBitenNoDeshi || b is BuffTenkaMusou)) return;
		if (batman.battleData.gameMode == BattleData.GameMode.SingleScenario && teamID == 0 &&
			EventManager.exists && EventManager.instance.scenarioID == 8 && EventManager.instance.chapterID == 5) return;

		JALDADOR.NetworkUtility.RPC(this, RPCMode.All, BeginSiegeRP, target.actorID);
	}

	[RPC]
	void BeginSiegeRP(int actorID) {
		var target = batman.GetBattleActorByID(actorID) as OutpostBehaviour;

		if (siegeAttack) {
			if (siegeAttack.target == target) return;
			DestroyImmediate(siegeAttack);
		}

		siegeAttack = gameObject.AddComponent<SiegeAttackBehaviour>();
		siegeAttack.Initialize(target);
	}

	/// <summary>
	/// DestroyImmediate makes isSieging false in the same frame, before callers go on to exit
	/// states or move.
	/// </summary>
	void CancelSiege() {
		if (siegeAttack) {
			DestroyImmediate(siegeAttack);
			siegeAttack = null;
		}
	}

	public void DisturbSiege(float amount) {
		if (!isSieging) return;

		JALDADOR.NetworkUtility.RPC(this, RPCMode.All, DisturbSiegeRP, amount);
	}

	[RPC]
	void DisturbSiegeRP(float amount) {
		if (siegeAttack) {
			siegeAttack.Disturb(amount);
		}
	}

	/// <summary>
	/// Lowering the penalty shortens the next repop. A party that is already dead only gets its
	/// displayed count lowered by the amount.
	/// </summary>
	public void DecreaseRepopTime(int amount) {
		repopTimePenalty -= amount;
		if (isUnderControl && isDead) {
			JALDADOR.NetworkUtility.RPC(this, RPCMode.All, SetRepopCount, repopTimeRemain - amount);
		}
	}
	
	public event Action<PartyBehaviour> onDepop;

	/// <summary>
	/// A party that dies in base only has its repop count set. A party that dies on the field
	/// spawns death particles at both roots and is sent to base. The repop countdown runs only on
	/// the controlling peer.
	/// </summary>
	public override void BeginDepop() {
		SoundManager.PlaySE(seDepop);
		if (isInBase) {
			SetRepopCount(repopTime);
		} else {
			Instantiate(deadParticlePrefab, charRoot[0].position, Quaternion.identity);
			Instantiate(deadParticlePrefab, charRoot[1].position, Quaternion.identity);
			EnterBase();
		}

		if (onDepop != null) onDepop(this);

		if (isUnderControl) StartCoroutine(RepopCoroutine());
	}

	IEnumerator RepopCoroutine() {
		repopTimeRemain = repopTime;
		var timerStart = BattleTime.time;

		// The count is frozen while battle time is paused. When it reaches zero the party revives
		// at full HP, which ends the loop.
		while (isDead) {
			if (BattleTime.isPaused) {
				yield return null;
				continue;
			}

			// repopTime is read on every frame, so a penalty change during the countdown moves the
			// remaining time.
			var newRemain = Mathf.Max(0, repopTime - Mathf.FloorToInt(BattleTime.time - timerStart));
			if (newRemain != repopTimeRemain) {
				repopTimeRemain = newRemain;
				JALDADOR.NetworkUtility.RPC(this, RPCMode.All, SetRepopCount, newRemain);
			}

			if (repopTimeRemain <= 0) {
				Revive(maxHP);
				break;
			}
			yield return null;
		}
	}

	[RPC]
	void SetRepopCount(int value) {
		partyHP.SetRepopCount(value);
	}

	/// <summary>
	/// Zero damage still shows a 0 popup, but only when the party is visible. Nonzero damage from a
	/// real attacker reveals a cloak and always shows a popup. The white flash lasts until Update
	/// clears the overlay.
	/// </summary>
	void OnDamage(BattleActor attacker, int amount, int actualAmount, bool critical) {
		partyHP.SetHP(currentHP);
		
		if (isInBase) return;

		if (amount == 0) {
			if (IsVisible())
				NGUITools.AddChild(batman.hud.gameObject, damageDisplay).GetComponent<DamageDisplay>().Initialize(this, 0, critical);
			return;
		}

		if (attacker) {
			Reveal();
			
			NGUITools.AddChild(batman.hud.gameObject, damageDisplay).GetComponent<DamageDisplay>().Initialize(this, amount, critical);
		}
		
		SetOverlayColor(Color.white);
	}

	void OnHeal(BattleActor healer, int amount, int actualAmount, bool overdose) {
		partyHP.SetHP(currentHP);
		
		if (isInBase) return;

		if (amount == 0) return;

		// Heals with no healer, such as regeneration, show no popup but still flash green.
		if (healer && IsVisible()) {
			NGUITools.AddChild(batman.hud.gameObject, damageDisplay).GetComponent<DamageDisplay>().Initialize(this, -amount, overdose);
		}
		
		SetOverlayColor(Color.green);
	}

	/// <summary>
	/// Clears every order, siege, taunt, stealth and coroutine, so the party goes into the repop
	/// cycle with a clean state. A hidden fellow is restored first. An attacker with
	/// BuffSuperByakuren shortens the repop time by 15 seconds.
	/// </summary>
	void OnDead(BattleActor attacker) {
		foreach (var state in charRoot[0].GetComponents<BattleCharState>()) {
			state.ExitState();
		}
		
		foreach (var state in charRoot[1].GetComponents<BattleCharState>()) {
			state.ExitState();
		}

		CancelSiege();
		
		if (dontChangeLeader) {
			HideFellow(false);
		}

		if (leaderChar.isMusician || fellowChar.isMusician) {
			MusicTimer.Find(teamID).CancelPlay(this);
		}
		
		if (attacker && attacker.GetComponent<BuffSuperByakuren>()) {
			repopTimePenalty -= 15;
		}

		siegeSpeedBonus = 0;
		tauntTarget = null;
		isHiding = false;
		isCloaking_ = false;
		revealTimer = 0;
		autoAttack.target = null;

		StopAllCoroutines();
		activeEnterBaseCoroutine = null;
		activeExitCoroutine = null;
		exitTimerStart = 0;
		isHealing = false;
		
		batman.QueueRetreatEvent(this);
	}
	/// <summary>
	/// The penalty resets for the next death. If a move or follow order is still present, the party
	/// begins leaving base toward that destination; otherwise the countdown display is cleared.
	/// </summary>
	void OnRevive(int reviveHP) {
		repopTimeRemain = 0;
		repopTimePenalty = 0;

		partyHP.SetHP(reviveHP);

		if (!batman.IsOnmyoUsed(teamID)) {
			batman.battleData.ApplyOnmyoBuff(this);
		}
		
		if (moveState) {
			BeginExitBase(moveState.destination);
		} else if (followState) {
			BeginExitBase(followState.target.position);
		} else {
			SetRepopCount(0);
		}
	}

	/// <summary>
	/// When disabled, the renderers are left shown only for a field party that is visible, and the
	/// speca marker is hidden.
	/// </summary>
	void OnDisable() {
		if (batman) {
			Show(!isInBase && IsVisible());
		}
		if (partyHP) {
			partyHP.specaTarget.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Stops timers on the controlling peer before all coroutines are killed, then removes the HP
	/// widget.
	/// </summary>
	void OnGameOver() {
		ClearBuff();
		foreach (var state in charRoot[0].GetComponents<BattleCharState>()) {
			state.ExitState();
		}
		
		foreach (var state in charRoot[1].GetComponents<BattleCharState>()) {
			state.ExitState();
		}
		
		if (isUnderControl) {
			CancelEnterBase();
			CancelExitBase();
		}
		
		StopAllCoroutines();
		NGUITools.Destroy(partyHP.gameObject);
	}
	
	public bool isHealing {get; private set;}

	/// <summary>
	/// Overlay and outline are reset every unpaused frame, so damage, heal and speca highlights
	/// last only until the next frame. After game over the early return leaves those defaults in
	/// place.
	/// </summary>
	void Update() {
		if (BattleTime.isPaused) {
			return;
		}

		isHealing = false;
		SetOverlayColor(JALDADOR.Utils.clearWhite);
		SetOutlineColor(Color.black);

		if (batman.isGameOver) return;

		partyHP.specaTarget.gameObject.SetActive(false);

		if (isInBase) {
			// Under DebuffSukima the base shows the debuff's remaining time, rounded up, in place
			// of healing.
			var sukima = GetComponent<DebuffSukima>();
			if (sukima) {
				if (isUnderControl) {
					JALDADOR.NetworkUtility.RPC(this, RPCMode.All, SetRepopCount, Mathf.CeilToInt(sukima.timeRemain));
				}
			} else {
				// In base the party heals every 0.5 seconds by 35 plus a third of regeneration
				// (integer division). Regeneration 10 heals 38 per tick.
				if (!isDead && currentHP < maxHP) {
					isHealing = true;
					if (isUnderControl) {
						regenTimer += BattleTime.deltaTime;
						if (regenTimer >= 0.5f) {
							regenTimer -= 0.5f;
							Heal(null, 35 + regeneration/3, false);
						}
					}
				}
			}
		} else {
			if (!isDead) {
				if (isUnderControl && !isFreezing) {
					// The field rate per 1.5 second tick starts from regeneration. Healing skill
					// level 2 adds 8. Any healing level adds 16 while the party is standing still,
					// outside an exclusive state, and has no enemy within its own attack range.
					// Regeneration 0 at level 2 heals 24. A negative total deals damage, even at
					// full HP.
					int diff = regeneration;
					int healLevel = GetCurrentSkillLevel(SkillType.治癒);
					if (healLevel > 1) diff += 8;
					if (healLevel > 0 && !isMoving && !exclusiveState) {
						float sqrAttackRange = Mathf.Pow(status.attackRange, 2);
						bool inRange = otherParties.Any(o => o.party.teamID != teamID && o.sqrDistance <= sqrAttackRange);
						if (!inRange) diff += 16;
					}
					if (diff < 0 || diff > 0 && currentHP < maxHP) {
						regenTimer += BattleTime.deltaTime;
						if (regenTimer >= 1.5f) {
							regenTimer -= 1.5f;
							if (diff < 0) {
								Damage(null, -diff, false);
							} else {
								Heal(null, diff, false);
							}
						}
					} else {
						// Without a tick the timer resets, so partial progress is lost whenever
						// regeneration stops.
						regenTimer = 0;
					}
				}

				// The counter advances only while the party is alive on the field, so blinkFrame
				// flips on each such frame.
				bool blinkFrame = ++frameCount % 2 == 1;
				if (isHiding) {
					// The own team sees a hiding party blink on alternate frames. Other teams
					// never see it.
					if (batman.battleData.IsOwnerTeam(teamID)) {
						Show(blinkFrame);
					} else {
						Show(false);
					}
				} else if (isCloaking_) {
					// Cloaked parties blink for their owner outside a reveal. Other teams see them
					// only during a reveal window, and then only on alternate frames.
					revealTimer = Mathf.Max(0, revealTimer - BattleTime.deltaTime);
					if (batman.battleData.IsOwnerTeam(teamID)) {
						Show(revealTimer > 0 || blinkFrame);
					} else {
						Show(revealTimer > 0 && blinkFrame);
					}
				} else {
					Show(true);
				}
			}
		}
	}

	// Network synchronized methods can only accept basic types as arguments,
	// use int or NetworkViewID and do conversion in implementation.
	
	public void InstantiateCreatureOverNetwork(int charIndex, int fxID, Vector3 pos, Quaternion rot, float time) {
		// A view ID is allocated on the sending peer and sent along, so that the spawned object
		// has the same network identity on every peer.
		JALDADOR.NetworkUtility.RPC(this, RPCMode.All, InstantiateCreatureRP, Network.AllocateViewID(), charIndex, fxID, pos, rot, time);
	}
	[RPC]
	void InstantiateCreatureRP(NetworkViewID viewID, int charIndex, int fxID, Vector3 pos, Quaternion rot, float time) {
		// The prefab is chosen by fxID from the given character's speca effect list.
		var fxPrefab = GetCharByIndex(charIndex).specaFx[fxID];
		var creature = JALDADOR.Utils.Instantiate<CreatureBehaviour>(fxPrefab, pos, rot);
		creature.netview.viewID = viewID;
		creature.Initialize(this, charIndex, time);
	}

	public void InstantiateTrapObjectOverNetwork(int charIndex, int fxID, Vector3 pos, Quaternion rot, float time) {
		JALDADOR.NetworkUtility.RPC(this, RPCMode.All, InstantiateTrapObjectRP, Network.AllocateViewID(), charIndex, fxID, pos, rot, time);
	}
	[RPC]
	void InstantiateTrapObjectRP(NetworkViewID viewID, int charIndex, int fxID, Vector3 pos, Quaternion rot, float time) {
		var fxPrefab = GetCharByIndex(charIndex).specaFx[fxID];
		var trap = JALDADOR.Utils.Instantiate<TrapObjectBehaviour>(fxPrefab, pos, rot);
		trap.netview.viewID = viewID;
		trap.Initialize(this, charIndex, time);
	}

	public void InstantiateSpecaFxOverNetwork(int charIndex, int fxID, Vector3 pos, Quaternion rot, bool playSE) {
		// Bit 0 holds charIndex, bit 1 the sound flag, and the remaining bits fxID. charIndex 1
		// with sound and fxID 3 encodes as 1 | 2 | 12 = 15, so charIndex must be 0 or 1.
		var encoded = charIndex | (playSE ? 2 : 0) | (fxID << 2);
		JALDADOR.NetworkUtility.RPC(this, RPCMode.All, InstantiateSpecaFxRP, encoded, pos, rot);
	}
}
