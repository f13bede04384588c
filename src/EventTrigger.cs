/*
 * Holds one scripted story event: its ID, the characters involved, a time window and its trigger
 * conditions. The constructor works out a prime condition, the first special condition present,
 * and the list of event-flag conditions that must also hold. Game code calls the IsHit method for
 * whatever just happened, and each one checks in turn that the event is unused, that its prime
 * condition matches, the time, any target or members, and that every flag condition has just
 * opened in EventData. Used marks a one-shot event as done, and Reset or the copy constructor
 * clears that mark.
 */
using UnityEngine;
using System.Linq;

public class EventTrigger
{
    /// <summary>
    /// Four-part key; scenario and chapter also choose the flag set that CheckPreconditionEvent
    /// reads.
    /// </summary>
    public struct EventID
    {
        public int scenario;
        public int chapter;
        public int category;
        public int index;

        public EventID(int s, int ch, int ca, int i) // 引数と変数名が被るらしい
        {
            scenario = s;
            chapter = ch;
            category = ca;
            index = i;
        }
    }

    /// <summary>
    /// Event01 to Event10 must stay contiguous (12 to 21), since CheckPreconditionEvent subtracts
    /// Event01 to get the flag index.
    /// </summary>
    public enum Condition
    {
        None = 0,           // 他のイベントからのフラグ/直接呼び出し
        // 以下、発動条件
        Auto = 1,           // EventTrigger作成時
        SameParty = 2,      // 「（移動）」を実行した場合(特定部隊からの移動を要する)
        Spellcard = 3,      // 自チームが必殺発動
        ContactFriend = 4,  // 自チームが接敵
        ContactEnemy = 5,   // 敵チームから接敵
        Attack = 6,         // 自チームが本拠地・前線基地を占領
        Defeat = 7,         // 自チームが討伐目標を撃破
        Defeated = 8,       // 敵チームから討伐目標が撃破される
        Win = 9,            // 自チームの勝利
        HomebaseFallWin = 10,    // 自チームが敵本拠地を落として2点先取したときの勝利
        TimeUp = 11,        // 時間切れ時にマップのリザルト表示時
        Event01 = 12,       // イベントフラグ01
        Event02 = 13,
        Event03 = 14,
        Event04 = 15,
        Event05 = 16,
        Event06 = 17,
        Event07 = 18,
        Event08 = 19,
        Event09 = 20,
        Event10 = 21,       // イベントフラグ10
        PreSpellcardEnemy = 22, // 敵チームが必殺詠唱
        Survive = 23,       // スコア決着以外の勝利時、指定チームが生存している
    }

    /// <summary>
    /// Compared for equality against the opponent passed to the IsHit checks, where None accepts
    /// any opponent.
    /// </summary>
    public enum Target
    {
        None = 0,     
        // 以下、参加チーム・ルーム
        EnemyParty1 = 1,
        EnemyParty2 = 2,
        EnemyParty3 = 3,
        EnemyOutpost1 = 4,
        EnemyHomebase = 5,
        EnemyOutpost2 = 6,
    }

    public EventID id;                  // イベントのID
    public CharID[] eventMembers;       // イベント発生に関わるメンバ
    /// <summary>
    /// IsInTime accepts t from timingMin up to, but not including, timingMax + 1.
    /// </summary>
    public float timingMin = 0f;        // イベント発生タイミング 現在時刻[秒]
    public float timingMax = 250f;      // イベント末尾
    
    // 発生に必要な条件(組み合わせ可)
    public Condition[] conditions;

    /// <summary>
    /// Selects which IsHit method can fire this event; None leaves it to IsHitAutoTrigger.
    /// </summary>
    private Condition primeCondition;
    /// <summary>
    /// Order matters: FindPrimeCondition takes the first entry found, so conditions {Defeat,
    /// Spellcard} give Spellcard.
    /// </summary>
    static Condition[] specialConditions = new Condition[] {
        Condition.Spellcard,
        Condition.PreSpellcardEnemy,
        Condition.ContactFriend,
        Condition.ContactEnemy,
        Condition.Attack,
        Condition.Defeat,
        Condition.Defeated,
        Condition.Win,
        Condition.HomebaseFallWin,
        Condition.TimeUp,
        Condition.Survive,
    };
    
    static Condition[] eventConditions = new Condition[] {
        Condition.Event01,
        Condition.Event02,
        Condition.Event03,
        Condition.Event04,
        Condition.Event05,
        Condition.Event06,
        Condition.Event07,
        Condition.Event08,
        Condition.Event09,
        Condition.Event10,
    };
    
    /// <summary>
    /// Every flag condition in this list must pass for any trigger to fire.
    /// </summary>
    private Condition[] preconditionEvents;
    
    public Target target;               // 主対象が敵チーム 一人の場合はCondition.xxxEnemyXに含める StageDataのenmyIDと対応

    // 総合コンストラクタ
    public EventTrigger(int scenario, int chapter, int category, int index, PermanentCharID[] memberList, float timingMin, float timingMax, Condition[] conditions, Target target = Target.None)
    {
        this.id = new EventID(scenario, chapter, category, index);
        // memberList is converted to CharDB IDs once, here, and must not be null.
        this.eventMembers = memberList.Select(pcid => pcid.ToCharDBID()).ToArray();
        this.timingMin = timingMin;
        this.timingMax = timingMax;
        this.conditions = conditions;
        this.primeCondition = FindPrimeCondition();
        // Intersect also removes duplicate flag conditions.
        this.preconditionEvents = conditions.Intersect(eventConditions).ToArray();
        this.target = target;
    }

    // イベント頻度制御リセット用
    public EventTrigger(EventTrigger src)
    {
        // The new copy always starts unused; eventMembers is copied ID by ID, while the conditions
        // and preconditionEvents arrays are shared with src.
        Reset();
        this.id = src.id;
        this.eventMembers = src.eventMembers.Select(id => new CharID(id)).ToArray();
        this.timingMin = src.timingMin;
        this.timingMax = src.timingMax;
        this.conditions = src.conditions;
        this.primeCondition = src.primeCondition;
        this.preconditionEvents = src.preconditionEvents;
        this.target = src.target;
    }

    Condition FindPrimeCondition()
    {
        // specialCodnditionsのいずれかが見つからなければノンネ
        foreach (var cond in specialConditions) {
            if (conditions.Contains(cond)) {
                return cond;
            }
        }
        return Condition.None;
    }
    
    // 未使用か(未使用のものだけ処理を走らせるため)
    // 期待される動作
    // ・1回のみ = if(isUsed) return false; Used();
    // ・複数回   Used()しない
    // ・フラグ更新(リセットはされるがそもそも発生しないので)
    // ・発生しないので最初から使用済みで作りたい=スコープ変更したくて1回のみから変えるケース
    public bool isUsed { get; private set; }
    
    public void Used()
    {
        isUsed = true;
    }

    public void Reset()
    {
        isUsed = false;
    }

    // primeCondition = Auto&&時間があっていればtrue
    // Autoの場合はIsJoinMembersはすでに調査済みの故に不要
    public bool IsHitAutoTrigger(float t) 
    {
        // 未使用であること、スペシャルコンディションには含まれないこと、フラグ更新もしているなら、時間があっていればtrue
        if (isUsed) return false;
        // Any event owning a special prime condition is left to its own IsHit method.
        if (primeCondition != Condition.None) return false;
        if (!IsInTime(t)) return false;
        if (!IsHitEventConditions()) return false;
        return true;
    }
    
    public bool IsHitAutoTrigger(float t, CharStatus[] friendSurvivor, Target[] opponentSurvivor) 
    {
        // 未使用であること、スペシャルコンディションには含まれないこと、フラグ更新もしているなら、時間があっていればtrue
        if (isUsed) return false;
        // Survive events are accepted here as well, on top of those with no prime condition.
        if (primeCondition != Condition.None && primeCondition != Condition.Survive) return false;
        if (!IsInTime(t)) return false;
        if (!IsHitEventConditions()) return false;

        // For Survive, all listed members must be among the friendly survivors and a set target
        // must be among the opposing survivors.
        if (primeCondition == Condition.Survive) // 勝利条件はすでに不等号でassertされている
        {
            // Surviveのメンバー特定は全滅確認でよい
            if (eventMembers.Length > 0) // 指定されている場合
                if (!IsJoinAllMembers(friendSurvivor)) return false;
            if (target != Target.None)
            if (opponentSurvivor.Length == 0 || System.Array.IndexOf(opponentSurvivor, target) < 0) return false; // 敵チーム生存メンバーの中に含まれない場合
        }
        return true;
    }

    // 発動条件:必殺発動 && 時間があっている && 参加者のいずれか1人以上が自チーム
    public bool IsHitSpellcard(float t, CharStatus caster)
    {
        if (isUsed) return false;
        if (primeCondition != Condition.Spellcard) return false;
        if (!IsInTime(t)) return false;
        // Only the first listed member is compared against the caster; with no members any caster
        // matches.
        if (eventMembers.Length >= 1 && !IsMatch(eventMembers[0], caster.charID)) return false;
        if (!IsHitEventConditions()) return false;
        return true;
    }
    public bool IsHitSpellcard(float t, CharStatus player, Target opponent)
    {
        return IsHitTarget(t, player, opponent, Condition.Spellcard);
    }

    // 発動条件:必殺発動詠唱中 && 時間があっている && 参加者のいずれか1人以上が自チーム
    public bool IsCastingSpellcardByEnemy(float t, Target opponent)
    {
        if (isUsed) return false;
        if (primeCondition != Condition.PreSpellcardEnemy) return false;
        if (!IsInTime(t)) return false;
        // Unlike the other checks, this one never tests members.
        if (target != Target.None && target != opponent) return false;
        if (!IsHitEventConditions()) return false;
        return true;
    }

    // 発動条件:被接敵時 && 時間があっている
    public bool IsHitContactFriend(float t, CharStatus player1, CharStatus player2)
    {
        if (isUsed) return false;
        if (primeCondition != Condition.ContactFriend) return false;
        if (!IsInTime(t)) return false;
        if (eventMembers.Length >= 2) {
            if (!IsMatch(eventMembers[0], player1.charID) || !IsMatch(eventMembers[1], player2.charID)) // どちらも違った
                if (!IsMatch(eventMembers[0], player2.charID) || !IsMatch(eventMembers[1], player1.charID))
                    return false;
        } else if (eventMembers.Length >= 1) {
            if (!IsMatch(eventMembers[0], player1.charID) && !IsMatch(eventMembers[0], player2.charID))
                return false;
        }
        if (!IsHitEventConditions()) return false;
        return true;
    }  
    
    public bool IsHitContactEnemy(float t, CharStatus player, Target opponent) 
    {
        return IsHitTarget(t, player, opponent, Condition.ContactEnemy);
    }

    public bool IsHitAttack(float t, CharStatus player, Target opponent) 
    {
        return IsHitTarget(t, player, opponent, Condition.Attack);
    }

    public bool IsHitDefeat(float t, CharStatus player, Target opponent) 
    {
        return IsHitTarget(t, player, opponent, Condition.Defeat);
    }
    public bool IsHitDefeated(float t, CharStatus player, Target opponent) 
    {
        return IsHitTarget(t, player, opponent, Condition.Defeated);
    }

    /// <summary>
    /// Shared by the target-based checks: a set target must equal the opponent, and a first member,
    /// if listed, must equal the player.
    /// </summary>
    bool IsHitTarget(float t, CharStatus player, Target opponent, Condition cond)
    {
        if (isUsed) return false;
        if (primeCondition != cond) return false;
        if (!IsInTime(t)) return false;
        if (target != Target.None && target != opponent) return false; // 対象が一致しなかった(チーム対象のイベントは初期化されているのでこれでチーム参加者も含め対象外になる)
        if (eventMembers.Length >= 1 && !IsMatch(eventMembers[0], player.charID)) return false; // 指定2名組合せが存在する && 参加者が一致しなかった
        if (!IsHitEventConditions()) return false;
        return true;
    }
    bool IsHitEventConditions()
    {
        // 事前イベント条件チェック
        if (preconditionEvents.Length > 0) { 
            return preconditionEvents.All(cond => CheckPreconditionEvent(cond));
        }
        // No flag conditions means this step always passes.
        return true; // 条件事前イベントが不要
    }
    
    public bool IsJoinAllMembers(CharStatus[] partyMembers) 
    {
        // Empty eventMembers always returns true, since All over nothing is true.
        return eventMembers.All(m => partyMembers.Select(s => s.charID).Contains(m));
    }

    public bool IsSameParty(CharStatus[] partyMembers)
    {
        if (eventMembers.Length < 2) return false; // 2名でなければ2隊判定は不要
        var idx1 = System.Array.FindIndex(partyMembers, p => IsMatch(eventMembers[0], p));
        var idx2 = System.Array.FindIndex(partyMembers, p => IsMatch(eventMembers[1], p));
        // Party slots pair up by index / 2, e.g. 2 and 3 both give 1 (same) while 1 and 2 give 0
        // and 1 (different).
        return (idx1 >= 0 && idx2 >= 0 && idx1 / 2 == idx2 / 2); // partyMembersの参加順ではなく(村の位置索引)の一致
    }

    public bool IsDifferenceParty(CharStatus[] partyMembers)
    {
        if (eventMembers.Length < 2) return false; // 2名でなければ2隊判定は不要
        var idx1 = System.Array.FindIndex(partyMembers, p => IsMatch(eventMembers[0], p));
        var idx2 = System.Array.FindIndex(partyMembers, p => IsMatch(eventMembers[1], p));
        // A missing member makes both this and IsSameParty return false, so neither is simply the
        // negation of the other.
        return (idx1 >= 0 && idx2 >= 0 && idx1 / 2 != idx2 / 2); // partyMembersの参加順ではなく(村の位置索引)の相違
    }

    bool IsMatch(CharID id1, CharStatus cs)
    {
        // A null status never matches.
        return cs != null && IsMatch(id1, cs.charID);
    }
    bool IsMatch(CharID id1, CharID id2)
    {
        return id1.Equals(id2);
    }
    
    bool IsInTime(float t) 
    {
        // e.g. timingMin 0, timingMax 250: t = 250.9 passes, t = 251 does not.
        return timingMin <= t && t < timingMax + 1f;
    }

    bool CheckPreconditionEvent(Condition cond)
    {
        if (Condition.Event01 <= cond && cond <= Condition.Event10) {
            // e.g. Event03 (14) minus Event01 (12) gives flag index 2.
            int flagIndex = (int)cond - (int)Condition.Event01; // 位置索引(0始まり)
            return EventData.IsFlagJustOpened(id.scenario, id.chapter, flagIndex);
        }
        return false;
    }
}
