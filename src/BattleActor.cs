/*
 * Base class for a networked combat unit that keeps its team identity, a Status block of stats,
 * and its current HP. Every change to HP, buffs, death and revival goes through one public method
 * and then an RPC to all peers; the matching [RPC] handler on each peer sets the state and raises
 * onDamage, onHeal, onDead or onRevive. Awake must cache the BattleManager before a subclass calls
 * Initialize, which registers the actor, assigns actorID and fills HP. otherParties lazily caches
 * the other parties sorted by distance until ClearOtherActors empties it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using JALDADOR;

[SelectionBase]
public abstract class BattleActor : NetworkActor {

    public AudioClip seDepop;
    public GameObject deadParticlePrefab;

    /// <summary>
    /// 個人ステータス
    /// </summary>
    public class Status {
        /// <summary>
        /// Party cost, floored at 5 by the CharStatus constructors and fixed at 10 by the numeric
        /// one.
        /// </summary>
        int cost;

        int maxHP = 0;

        int baseATK = 1;

        int baseINT = 1;

        int baseRNG = 0;

        int baseSPD = 0;

        /// <summary>
        /// Bitmask of skills held at level 2; only the two-character constructor sets it.
        /// </summary>
        int exSkill = 0;

        /// <summary>
        /// Bitmask of skills held at level 1.
        /// </summary>
        int normalSkill = 0;

        float baseFireInterval;

        int baseCriticalChance = 0;

        int baseGrazeChance = 0;

        /// <summary>
        /// The extra* fields are temporary modifiers added on top of the base values; Reset returns
        /// them all to zero.
        /// </summary>
        public int extraATK = 0;

        public int extraINT = 0;

        public int extraRNG = 0;

        public int extraSPD = 0;

        public int extraCriticalChance = 0;

        public int extraGrazeChance = 0;

        /// <summary>
        /// Percentage of incoming damage removed by ApplyDamageAbsorb.
        /// </summary>
        public int damageAbsorb = 0;

        /// <summary>
        /// Multiplier on the computed fire interval; Reset restores it to 1.
        /// </summary>
        public float fireIntervalRate;

        /// <summary>
        /// パラメータ指定による初期化
        /// </summary>
        /// <param name="HP">生命力</param>
        /// <param name="ATK">攻撃力</param>
        /// <param name="INT">知力</param>
        /// <param name="RNG">攻撃範囲</param>
        /// <param name="SPD">移動速度</param>
        public Status(int HP, int ATK, int INT, int RNG, int SPD) {
            cost = 10;
            maxHP = Mathf.Max(1, HP);
            baseATK = Mathf.Max(1, ATK);
            baseINT = Mathf.Max(1, INT);
            baseRNG = Mathf.Max(0, RNG);
            baseSPD = Mathf.Max(0, SPD);
            baseFireInterval = 5f;
            fireIntervalRate = 1f;
        }

        /// <summary>
        /// 構造体からのパラメータ集計
        /// </summary>
        /// <param name="source"></param>
        public Status(CharStatus source) {
            cost = Mathf.Max(5, source.cost);
            maxHP = Mathf.Max(1, source.HP);
            baseATK = Mathf.Max(1, source.ATK);
            baseINT = Mathf.Max(1, source.INT);
            baseRNG = Mathf.Max(0, source.RNG);
            baseSPD = Mathf.Max(0, source.SPD);
            normalSkill = source.skill;
            baseFireInterval = 5f;
            fireIntervalRate = 1f;
        }

        /// <summary>
        /// 構造体からのパラメータ集計
        /// </summary>
        /// <param name="leaderStatus"></param>
        /// <param name="fellowStatus"></param>
        public Status(CharStatus leaderStatus, CharStatus fellowStatus) {
            // Leader and fellow stats are summed, then floored the same way as the single-source
            // constructor.
            cost = Mathf.Max(5, leaderStatus.cost + fellowStatus.cost);
            maxHP = Mathf.Max(1, leaderStatus.HP + fellowStatus.HP);
            baseATK = Mathf.Max(1, leaderStatus.ATK + fellowStatus.ATK);
            baseINT = Mathf.Max(1, leaderStatus.INT + fellowStatus.INT);
            baseRNG = Mathf.Max(0, leaderStatus.RNG + fellowStatus.RNG);
            baseSPD = Mathf.Max(0, leaderStatus.SPD + fellowStatus.SPD);
            // A skill both characters share lands in exSkill (AND), and a skill only one has lands
            // in normalSkill (XOR); for example, masks 0b0110 and 0b0011 give exSkill 0b0010 and
            // normalSkill 0b0101.
            exSkill = leaderStatus.skill & fellowStatus.skill;
            normalSkill = leaderStatus.skill ^ fellowStatus.skill;
            baseFireInterval = 5f;

            // This must come after exSkill and normalSkill are set, because GetBaseSkillLevel
            // reads them; level 2 gives 40, level 1 gives 25.
            int snipeSkill = GetBaseSkillLevel(SkillType.狙撃);
            if (snipeSkill > 1) {
                baseCriticalChance = 40;
            }
            else if (snipeSkill == 1) {
                baseCriticalChance = 25;
            }
            else {
                baseCriticalChance = 0;
            }

            // Graze chance follows the same level table with values 20, 10 and 0.
            int dodgeSkill = GetBaseSkillLevel(SkillType.回避);
            if (dodgeSkill > 1) {
                baseGrazeChance = 20;
            }
            else if (dodgeSkill == 1) {
                baseGrazeChance = 10;
            }
            else {
                baseGrazeChance = 0;
            }
            
            fireIntervalRate = 1f;
        }

        public int COST {
            get {
                return cost;
            }
        }

        // 最大生命値
        public int MaxHP {
            get {
                return maxHP;
            }
        }

        // 攻撃力
        public int ATK {
            get {
                // All effective stat getters add the extra modifier and floor the result; ATK and
                // INT never drop below 1, RNG and SPD never below 0.
                return Mathf.Max(1, baseATK + extraATK);
            }
        }

        // 知力
        public int INT {
            get {
                return Mathf.Max(1, baseINT + extraINT);
            }
        }

        // 攻撃範囲
        public int RNG {
            get {
                return Mathf.Max(0, baseRNG + extraRNG);
            }
        }

        // 基礎移動速度
        public int SPD {
            get {
                return Mathf.Max(0, baseSPD + extraSPD);
            }
        }

        // 攻撃範囲
        // SPDが上がることで移動をしながらの攻撃が以下に優位になる．
        // 0.5ずつではバランスが取りずらいので，最終的な攻撃範囲はRNGパラメーターに依存してしまうことを許容し，
        // 実質的な攻撃側の優位性は移動速度で語ってもらうことにする．
        public float attackRange {
            get {
                // This uses the raw base+extra sum instead of RNG, so a negative total can shrink
                // the range below 3, down to the floor of 1; RNG 4 gives 3 + 2 = 5, and RNG 18 or
                // more hits the cap of 12.
                return Mathf.Clamp(3f + (baseRNG + extraRNG) * 0.5f, 1f, 12f);
            }
        }

        // 移動速度
        public float moveSpeed {
            get {
                // Base SPD counts 0.25 per point and extra SPD 0.5 per point; base 4 with extra 2
                // gives 2 + 1 + 1 = 4.
                return Mathf.Clamp(2f + baseSPD * 0.25f + extraSPD * 0.5f, 1f, 15f);
            }
        }

        // 連射間隔
        public float fireInterval {
            get {
                float result = baseFireInterval;
                // Only effective RNG of 8 or more shortens the interval; RNG 9 gives 5 - 0.6 = 4.4
                // before the rate is applied.
                if (RNG >= 10) {
                    result -= 0.9f;
                }
                else if (RNG >= 9) {
                    result -= 0.6f;
                }
                else if (RNG >= 8) {
                    result -= 0.3f;
                }
                // The result never goes below 2.5; for example, 4.4 at rate 0.5 is 2.2, which is
                // raised to 2.5.
                return Mathf.Max(2.5f, result * fireIntervalRate);
            }
        }

        public int ApplyDamageAbsorb(float damage) {
            // The result is floored and never negative; 37 damage with absorb 20 gives 37 * 80 /
            // 100 = 29.6, which becomes 29.
            return Mathf.Max(0, Mathf.FloorToInt(damage * (100 - damageAbsorb) / 100f));
        }

        // クリティカル判定
        private int criticalRate {
            get {
                return Mathf.Clamp(baseCriticalChance + extraCriticalChance, 0, 100);
            }
        }

        public bool isCritical {
            get {
                // The integer Range(0, 100) yields 0 to 99, so a rate of 25 hits 25 times in 100,
                // a rate of 100 always hits and a rate of 0 never does; each read rolls again.
                return UnityEngine.Random.Range(0, 100)  < criticalRate;
            }
        }

        // ギリギリ避け判定
        private int grazeRate {
            get {
                return Mathf.Clamp(baseGrazeChance + extraGrazeChance, 0, 100);
            }
        }

        public bool isGraze {
            get {
                return UnityEngine.Random.Range(0, 100) < grazeRate;
            }
        }

        public int GetBaseSkillLevel(SkillType type) {
            // Level 2 is checked first, so a skill present in both masks reports 2.
            int mask = SkillBase.SkillMask(type);
            if ((mask & exSkill) != 0) {
                return 2;
            }
            else if ((mask & normalSkill) != 0) {
                return 1;
            }
            return 0;
        }

        public void Reset() {
            extraATK = 0;
            extraINT = 0;
            extraRNG = 0;
            extraSPD = 0;
            extraCriticalChance = 0;
            extraGrazeChance = 0;
            damageAbsorb = 0;
            fireIntervalRate = 1f;
        }
    }

    public abstract Vector3 position { get; }
    public abstract Quaternion rotation { get; }
    public abstract Vector3 forward { get; }

    public abstract bool isAlive { get; }
    public abstract bool IsSelectable(int selectorTeamID);

    public abstract void SetOverlayColor(Color color);
    public abstract void NotifyStatusUpdate();
    public abstract void BeginDepop();

    /// <summary>
    /// 指定したアクターが行う通常攻撃のダメージ計算
    /// </summary>
    /// <param name="attacker"></param>
    /// <returns></returns>
    public abstract int CalcDamage(BattleActor attacker, ref bool isCritical);

    // ステータス
    public Status status {
        get;
        protected set;
    }

    public int teamID {
        get;
        private set;
    }

    public int partyID {
        get;
        private set;
    }

    public int actorID {
        get;
        private set;
    }

    // チームカラー
    public Color teamColor {
        get;
        private set;
    }

    // 選択可能フラグ（自動攻撃の対象になりうるフラグ）
    public bool IsSelectable() {
        // Checks selectability from the point of view of the team the local controller belongs to.
        return IsSelectable(batman.battleData.controllerTeamID);
    }

    /// <summary>
    /// スペシャルモード時の覚醒色
    /// </summary>
    /// <param name="color"></param>
    public virtual void SetSpecaTargetColor(Color color) {
        // By default this just reuses the overlay color; subclasses may override it.
        SetOverlayColor(color);
    }

    public const int InvalidActorID = -1;

    // 移動不可フラグ（粘着カーラーが適用される）
    public bool dontMove = false;
    // 攻撃不可フラグ
    public bool dontAttack = false;
    // 攻撃準備，移動不可フラグ（特殊効果によらない冷気）
    public bool isFreezing = false;

    //
    // 体力管理
    //

    // 現在の生命力
    public int currentHP {
        get;
        private set;
    }

    // 最大生命力（デフォルト）
    public int maxHP {
        get {
            return status.MaxHP;
        }
    }

    // 生命力割合
    public float hpRatio {
        get {
            // This divides by MaxHP, which the Status constructors keep at 1 or more; an overdosed
            // heal can make it exceed 1.
            return (float)currentHP / status.MaxHP;
        }
    }

    // 死亡判定
    public bool isDead {
        get {
            return currentHP <= 0;
        }
    }

    public event Action<BattleActor, int, int, bool> onDamage;
    public event Action<BattleActor, int, int, bool> onHeal;

    protected override void Awake() {
        base.Awake();
        // batman must be set here, before Initialize and before any RPC handler runs, since all of
        // them read it.
        batman = BattleManager.instance;
    }

    protected void Initialize(int teamID, int partyID, Status status) {
        this.teamID = teamID;
        this.partyID = partyID;
        // The ID returned by registration is what the RPCs send to identify attackers, healers and
        // casters.
        this.actorID = batman.RegisterBattleActor(this);
        this.status = status;
        // HP starts full, so the status must be assigned before this line.
        currentHP = maxHP;

        teamColor = BattleManager.GetTeamColor(teamID, 1f);
        transform.SetParent(batman.teamRoot[teamID], false);

        // Team index 0 maps to layer "Team1", index 1 to "Team2", and so on.
        var battleActorLayer = LayerMask.NameToLayer("Team" + (teamID + 1).ToString());
        gameObject.layer = battleActorLayer;
        foreach (var child in GetComponentsInChildren<Transform>()) {
            // Children already on layer 13 keep their layer and get the team color tint instead.
            if (child.gameObject.layer == 13) {
                // アルファ君とかはTeamレイヤーにしない
                child.gameObject.GetComponent<Renderer>().material.color = teamColor;
            }
            else {
                child.gameObject.layer = battleActorLayer;
            }
        }
    }

    void OnDestroy() {
        // The Unity object check skips unregistering when the manager has already been destroyed.
        if (batman)
            batman.UnregisterBattleActor(this);
    }

    ///
    /// バフ・デバフ
    /// 

    public void AddBuff<T>(PartyBehaviour caster, int amount = 0, float duration = -1) where T : BuffEffect {
        if (caster) {
            // Packs the caster's actor ID into the upper bits and the leader index into bit 0;
            // actor 5 with index 1 gives 11, and 11 >> 1 = 5, 11 & 1 = 1. The index must be 0 or
            // 1.
            var packet = caster.actorID << 1 | caster.currentLeaderIndex;
            NetworkUtility.RPC(this, RPCMode.All, AddBuffRP, typeof(T).Name, packet, amount, duration);
        }
        else {
            // With no caster, InvalidActorID << 1 is -2; the arithmetic shift in the handler turns
            // it back into -1.
            NetworkUtility.RPC(this, RPCMode.All, AddBuffRP, typeof(T).Name, InvalidActorID << 1, amount, duration);
        }
    }

    static Type GetBuffType(string className) {
        // The name sent carries no namespace, so resolution relies on Type.GetType finding the
        // short name. Names that resolve to abstract or non-BuffEffect types are rejected, so a
        // received string cannot add an arbitrary component.
        var type = Type.GetType(className);
        if (type == null || type.IsAbstract || !typeof(BuffEffect).IsAssignableFrom(type)) {
            return null;
        }
        return type;
    }

    [RPC]
    void AddBuffRP(string className, int packet, int amount, float duration) {
        var buffType = GetBuffType(className);
        if (buffType == null)
            return;
        var casterID = packet >> 1;
        var charIndex = packet & 1;
        // Every peer adds its own component instance and initializes it with the same caster,
        // character, amount and duration.
        var comp = gameObject.AddComponent(buffType) as BuffEffect;
        if (casterID != BattleActor.InvalidActorID) {
            var caster = batman.GetBattleActorByID(casterID) as PartyBehaviour;
            var casterChar = caster.GetCharByIndex(charIndex);
            comp.Initialize(caster, casterChar, amount, duration);
        }
        else {
            comp.Initialize(null, null, amount, duration);
        }
    }

    public void DismissBuff<T>(T buff) where T : BuffEffect {
        // The packet is built the same way as in AddBuff, so the handler can rebuild the caster
        // pair.
        var casterCharIndex = buff.caster ? buff.caster.GetCharIndex(buff.casterChar) : 0;
        var packet = buff.caster ? buff.caster.actorID << 1 | casterCharIndex : InvalidActorID << 1;
        NetworkUtility.RPC(this, RPCMode.All, DismissBuffRP, typeof(T).Name, packet);
    }

    [RPC]
    void DismissBuffRP(string className, int packet) {
        var buffType = GetBuffType(className);
        if (buffType == null)
            return;
        var casterID = packet >> 1;
        var charIndex = packet & 1;
        // When the lookup gives no PartyBehaviour, caster and casterChar are both null, so only
        // buffs without a caster match.
        var caster = batman.GetBattleActorByID(casterID) as PartyBehaviour;
        var casterChar = caster ? caster.GetCharByIndex(charIndex) : null;
        // Only buffs of the named type from the same caster character are dismissed, so matching
        // buffs from other casters stay.
        foreach (var buff in gameObject.GetComponents(buffType).Cast<BuffEffect>().Where(b => b.caster == caster && b.casterChar == casterChar)) {
            buff.Dismiss();
        }
    }

    /// <summary>
    /// Dismisses every BuffBase component and returns how many there were; Purify does the same for
    /// DebuffBase.
    /// </summary>
    public int Dispel() {
        var dismissCount = 0;
        foreach (var buff in GetComponents<BuffBase>()) {
            buff.Dismiss();
            dismissCount += 1;
        }
        return dismissCount;
    }

    public int Purify() {
        var dismissCount = 0;
        foreach (var debuff in GetComponents<DebuffBase>()) {
            debuff.Dismiss();
            dismissCount += 1;
        }
        return dismissCount;
    }

    /// <summary>
    /// Runs on death and removes every BuffEffect, both buffs and debuffs.
    /// </summary>
    protected void ClearBuff() {
        foreach (var buff in GetComponents<BuffEffect>()) {
            buff.Dismiss();
        }
    }

    //
    // 通信
    //

    int MergeSmallIntAndBool(int amount, bool flag) {
        // Stores the flag in bit 27 (0x8000000) of the amount; the amount must stay below that bit
        // for both parts to come back intact.
        return flag ? amount | 0x8000000 : amount;
    }

    void UnmergeSmallIntAndBool(int value, out int amount, out bool flag) {
        // Keeps the low 27 bits as the amount and reads bit 27 as the flag.
        amount = value & 0x7ffffff;
        flag = (value & 0x8000000) != 0;
    }

    // ダメージ
    public void Damage(BattleActor attacker, int amount, bool critical = false) {
        if (isDead)
            return;

        amount = Mathf.Max(0, amount);
        // Absorbing buffs run in a fixed order, each reducing what the next one sees; if the
        // damage is fully absorbed, the critical flag is cleared.
        var buffOyajiJidai = GetComponent<BuffOyajiJidai>();
        if (buffOyajiJidai) {
            amount = buffOyajiJidai.AbsorbDamage(amount);
            critical &= amount > 0;
        }
        var buffSuperByakuren = GetComponent<BuffSuperByakuren>();
        if (buffSuperByakuren) {
            amount = buffSuperByakuren.AbsorbDamage(amount);
            critical &= amount > 0;
        }
        // The sender's own currentHP is sent along, so every peer computes the new HP from the
        // same starting value rather than its local one.
        NetworkUtility.RPC(this, RPCMode.All, DamageRP,
            attacker ? attacker.actorID : InvalidActorID,
            currentHP,
            MergeSmallIntAndBool(amount, critical));
    }

    [RPC]
    void DamageRP(int actorID, int hp, int value) {
        var attacker = batman.GetBattleActorByID(actorID);
        int amount;
        bool critical;
        UnmergeSmallIntAndBool(value, out amount, out critical);

        // 0ダメージは無視
        if (amount == 0) {
            // Zero damage still raises onDamage with zeros and the critical flag, but it changes
            // no HP and cannot kill.
            if (onDamage != null) {
                onDamage.Invoke(attacker, 0, 0, critical);
            }
            return;
        }

        currentHP = Mathf.Max(0, hp - amount);
        if (onDamage != null) {
            // The third argument is the HP actually lost; hp 30 with amount 50 sets currentHP to 0
            // and reports 50 and 30.
            onDamage.Invoke(attacker, amount, Mathf.Min(hp, amount), critical);
        }
        if (currentHP <= 0) {
            // This is called directly, not through an RPC, because every peer already runs this
            // handler.
            DieRP(actorID);
        }
    }

    // 回復
    public void Heal(BattleActor healer, int amount, bool overdose = false) {
        if (isDead)
            return;

        amount = Mathf.Max(0, amount);
        NetworkUtility.RPC(this, RPCMode.All, HealRP,
            healer ? healer.actorID : InvalidActorID,
            currentHP,
            MergeSmallIntAndBool(amount, overdose));
    }

    [RPC]
    void HealRP(int actorID, int hp, int value) {
        var healer = batman.GetBattleActorByID(actorID);
        int amount;
        bool overdose;
        UnmergeSmallIntAndBool(value, out amount, out overdose);

        // 0回復は無視
        if (amount == 0) {
            if (onHeal != null) {
                // A zero heal always reports true as its last argument, whatever overdose was
                // sent.
                onHeal.Invoke(healer, 0, 0, true);
            }
            return;
        }

        if (overdose) {
            // An overdose is not capped, so HP may exceed maxHP.
            currentHP = hp + amount;
            if (onHeal != null) {
                onHeal.Invoke(healer, amount, amount, true);
            }
        }
        else if (currentHP < maxHP) {
            var oldHP = hp;
            currentHP = Mathf.Min(maxHP, hp + amount);
            if (onHeal != null) {
                // Reports the requested amount and the HP actually gained; maxHP 100, hp 90 and
                // amount 25 set HP to 100 and report 25 and 10.
                onHeal.Invoke(healer, amount, (currentHP - oldHP), false);
            }
        }
    }

    // 死亡
    public void Die(BattleActor attacker = null) {
        if (isDead)
            return;

        NetworkUtility.RPC(this, RPCMode.All, DieRP,
            attacker ? attacker.actorID : InvalidActorID);
    }

    public event Action<BattleActor> onDead;
    [RPC]
    void DieRP(int actorID) {
        var attacker = batman.GetBattleActorByID(actorID);
        // When death arrives through Die rather than damage, the remaining HP is reported as one
        // final onDamage so listeners still see HP reach zero.
        if (currentHP > 0) {
            int amount = currentHP;
            currentHP = 0;
            if (onDamage != null) {
                onDamage.Invoke(attacker, amount, amount, false);
            }
        }
        // 状態初期化
        dontMove = false;
        dontAttack = false;
        isFreezing = false;
        ClearBuff();
        // Clearing buffs, resetting the status modifiers and then notifying keeps the displayed
        // stats matching the base values.
        status.Reset();
        NotifyStatusUpdate();
        SetOverlayColor(Utils.clearWhite);
        if (onDead != null) {
            onDead.Invoke(attacker);
        }
    }

    public event Action<int> onRevive;

    public void Revive() {
        Revive(maxHP);
    }

    public void Revive(int reviveHP) {
        if (!isDead)
            return;

        // The revive HP is raised to at least 1, so a revived actor is never still dead; it is not
        // capped at maxHP.
        NetworkUtility.RPC(this, RPCMode.All, ReviveRP, Mathf.Max(1, reviveHP));
    }

    [RPC]
    void ReviveRP(int reviveHP) {
        currentHP = reviveHP;
        if (onRevive != null) {
            onRevive.Invoke(reviveHP);
        }
    }

    protected BattleManager batman {
        get;
        private set;
    }

    public struct OtherParty {
        public readonly PartyBehaviour party;
        public readonly float sqrDistance;

        public OtherParty(PartyBehaviour party, float sqrDistance) {
            this.party = party;
            this.sqrDistance = sqrDistance;
        }
    }

    readonly List<OtherParty> others = new List<OtherParty>(12);

    public void ClearOtherActors() {
        others.Clear();
    }

    public List<OtherParty> otherParties {
        get {
            // The list is filled only when it is empty and the battle clock is non-zero; otherwise
            // the cached contents are returned as they are until ClearOtherActors is called.
            if (others.Count <= 0 && BattleTime.time != 0) {
                // This excludes the actor itself and sorts parties nearest first by squared
                // distance, which avoids square roots and keeps the same order.
                others.AddRange(batman.allParties.Where(p => p != this).Select(p => new{ p = p, d = (p.position - position).sqrMagnitude}).OrderBy(a => a.d).Select(a => new OtherParty(a.p, a.d)));
            }
            return others;
        }
    }
}
