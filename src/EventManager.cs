/*
 * Sets up a story chapter's battle from saved party and chapter data, then turns battle happenings
 * into queued cut-in event sequences. LoadEvent fills battleData, starts loading extra event
 * characters and picks the chapter's triggers. BeginBattle then hooks damage and death callbacks
 * on parties and outposts, and these feed QueueEventIfMatch. The Get…Sequence methods build
 * EventSequence objects for pre-match, opening, win, lose, timed and spellcard moments, returning
 * null when nothing matches. UnloadEvent must follow each LoadEvent, since LoadEvent refuses to
 * run twice, and EventSequence.Action plays each matched plot as a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public class EventManager : MonoBehaviour
{
    /// <summary>
    /// Holds the most recently awakened component, which DontDestroyOnLoad keeps across scene
    /// changes until OnDestroy clears it.
    /// </summary>
    static public EventManager instance {
        get; private set;
    }
    /// <summary>
    /// Callers check this first because instance is null before Awake and after OnDestroy.
    /// </summary>
    static public bool exists {
        get { return instance != null; }
    }
    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }
    void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// Requires instance to be set, since its gameObject is dereferenced directly.
    /// </summary>
    static public void Shutdown()
    {
        Destroy(instance.gameObject);
    }

    /// <summary>
    /// Passed unchanged to eventDB but reduced by one for every EventData call, so scenario 2,
    /// chapter 3 reaches EventData as 1, 2.
    /// </summary>
    public int scenarioID = 1;
    public int chapterID = 0;

    public BattleData battleData;
    public EventDB eventDB;
    public OnmyoDB onmyoDB;

    /// <summary>
    /// Null means no event is loaded, and LoadEvent and UnloadEvent use it with battleData.isLoaded
    /// as the loaded state. Its slots stay null until each asset bundle callback fills them.
    /// </summary>
    [NonSerialized]
    BattleChar[] eventMember_;
    public IEnumerable<BattleChar> eventMember
    {
        get { return eventMember_; }
    }
    /// <summary>
    /// allyStatus and battleTriggers are built by LoadEvent; the three arrays below come from
    /// BeginBattle and are cleared by UnloadEvent.
    /// </summary>
    CharStatus[] allyStatus;
    EventTrigger[] battleTriggers;
    PartyBehaviour[] allies;
    PartyBehaviour[] enemies;
    OutpostBehaviour[] enemyOutposts;

    public EventCutIn eventCutIn;

    public AudioClip goodSE;
    public AudioClip badSE;
    public AudioClip unlockSE;


    /// <summary>
    /// A null party maps to None. In scenario 1 before chapter 3 every enemy party maps to
    /// EnemyParty1. Otherwise partyID is added to EnemyParty1, so partyID 2 gives the value two
    /// past it.
    /// </summary>
    EventTrigger.Target PartyToTriggerTarget(PartyBehaviour party)
    {
        if (party == null)
            return EventTrigger.Target.None;
        else if (scenarioID == 1 && chapterID < 3)
            return EventTrigger.Target.EnemyParty1;
        else
            return EventTrigger.Target.EnemyParty1 + party.partyID;

    }

    /// <summary>
    /// Offsets EnemyOutpost1 by the outpost's partyID, so outpost must not be null.
    /// </summary>
    EventTrigger.Target OutpostToTriggerTarget(OutpostBehaviour outpost)
    {
        return EventTrigger.Target.EnemyOutpost1 + outpost.partyID;

    }




    /// <summary>
    /// Skips the party-building scene until SaveData reports it unlocked.
    /// </summary>
    public void Begin()
    {
        if (SaveData.IsPartyBuildUnlocked())
            StageDB.GotoScene("Party");
        else
            StageDB.GotoScene("PreMatch");
    }


    /// <summary>
    /// With no event loaded this reduces to battleData.isLoaded; otherwise every requested event
    /// character must have finished loading.
    /// </summary>
    public bool isLoaded {
        get {
            if (!battleData.isLoaded)
                return false;
            if (eventMember_ != null && eventMember_.Any(o => o == null))
                return false;
            return true;
        }
    }
    public void LoadEvent()
    {
        // Guards against a second load without UnloadEvent in between.
        if (battleData.isLoaded || eventMember_ != null)
        {
            Debug.LogError("EventManager has been already loaded!");
            return;
        }

        ChapterData chapterData = eventDB.GetChapterData(scenarioID, chapterID);

        // Before party building unlocks, the first two deck slots are forced: scenario 1 chapter 3
        // gets two fixed characters, other chapters get default CharIDs. The result is stored back
        // through the lastSelectedParty setter.
        if (!SaveData.IsPartyBuildUnlocked())
        {
            var deck = SaveData.lastSelectedParty;
            if (scenarioID == 1 && chapterID == 3) // Cirno & Daiyousei
            {
                deck.member[0].Apply(new CharID(CharType.Cirno, 0));
                deck.member[1].Apply(new CharID(CharType.Daiyousei, 0));
            }
            else
            {
                deck.member[0].Apply(new CharID());
                deck.member[1].Apply(new CharID());
            }
            SaveData.lastSelectedParty = deck;
        }


        // Slots 0–5 hold the player's party and slots 6–11 the chapter's enemies, both as charDB
        // indices.
        for (int i = 0; i < 6; i++)
            battleData.member[i] = battleData.charDB.GetCharIndex(SaveData.lastSelectedParty.member[i]);
        for (int i = 0; i < 6; i++)
            battleData.member[6+i] = battleData.charDB.GetCharIndex(chapterData.enemy.member[i]);

        // Only the second onmyoDama entry is set: scenarios below 4 get (-1, -1), later ones (5,
        // 0).
        if (scenarioID < 4)
            battleData.onmyoDama[1].Apply(new OnmyoDama(-1, -1));
        else
            battleData.onmyoDama[1].Apply(new OnmyoDama(5, 0));


        // Scenario 3 chapter 2 gives 3 + 4 = 7, and scenario 5 chapter 2 gives 5. Any other
        // scenario uses floor(scenario + chapter × 0.4), so scenario 2 chapter 3 gives floor(3.2)
        // = 3.
        if (scenarioID == 3)
            battleData.AIDifficulty = 3 + chapterID * 2;
        else if (scenarioID == 5)
            battleData.AIDifficulty = 3 + chapterID;
        else
            battleData.AIDifficulty = Mathf.FloorToInt(scenarioID + chapterID * 0.4f);

        battleData.LoadChar(this);
        battleData.sceneName = chapterData.sceneName;
        battleData.teamName[0] = SaveData.teamName;
        battleData.teamName[1] = chapterData.enemy.name;




        // Empty ally slots return null and are skipped, so allyStatus can hold fewer than six
        // entries.
        var _allyStatus = new List<CharStatus>();
        for (int i = 0; i < 6; i++)
        {
            var s = battleData.GetCharStatus(i);
            if (s == null)
                continue;

            _allyStatus.Add(s);
        }
        allyStatus = _allyStatus.ToArray();

        // Except removes characters already in the roster and also drops duplicates. For example,
        // event indices {4, 9, 9} with 4 on the roster leave only {9} to load separately.
        var eventChars = chapterData.eventChar.Select(id => battleData.charDB.GetCharIndex(id)).ToArray();
        int[] eventCharIndex = eventChars.Except(battleData.member).ToArray();

        eventMember_ = new BattleChar[eventCharIndex.Length];
        // A load that ends after UnloadEvent writes to this battle's array, not to the next one.
        var members = eventMember_;
        for (int i = 0; i < eventCharIndex.Length; i++)
        {
            // Copying i gives each callback its own slot index instead of the loop's final value.
            var mid = i;
            CharStatus status = battleData.charDB[eventCharIndex[i]];
            StartCoroutine(AssetBundleLoader.Load(status.assetName,
                o =>
                {
                    members[mid] = o.GetComponent<BattleChar>();
                    members[mid].SetCharStatus(status);
                }));
        }


        // Flags are cleared before aggregation. Sorting by descending index makes higher-numbered
        // triggers come first in every sequence built from battleTriggers.
        EventData.ClearFlags();
        battleTriggers = EventData.AggregateForBattle(scenarioID - 1, chapterID - 1, allyStatus).OrderByDescending(t => t.id.index).ToArray();
        var sb = new StringBuilder();
        sb.AppendLine("Selected Triggers...");
        // The log shows one-based numbers, adding one back to each zero-based id part.
        foreach (var trigger in battleTriggers)
            sb.AppendLine($"{trigger.id.scenario + 1}-{trigger.id.chapter + 1}:{trigger.id.index + 1}");
        JALDADOR.Utils.Log(sb.ToString());
    }

    public void BeginBattle(
        PartyBehaviour[] allies,
        PartyBehaviour[] enemies,
        OutpostBehaviour[] enemyOutposts)
    {
        // No power spot is created in scenario 1 chapters 0 to 4.
        if (!(scenarioID == 1 && chapterID <= 4))
            BattleManager.instance.CreatePowerSpot();

        var chapterData = eventDB.GetChapterData(scenarioID, chapterID);
        if (chapterData.bgmLoop)
            SoundManager.OverrideDefaultBGM(chapterData.bgmIntro, chapterData.bgmLoop);

        this.allies = allies;
        // When an ally dies, the ally is passed as the trigger party and the attacker's mapped
        // target as the target. This selects attack and "defeated" checks. A null or non-party
        // attacker maps to None.
        foreach (var ally in allies)
        {
            var party = ally;
            ally.onDead += attacker =>
            {
                if (attacker != null && (attacker.teamID == party.teamID))
                    return;
        
                QueueEventIfMatch(BattleTime.time, party, PartyToTriggerTarget(attacker as PartyBehaviour), true, false);
            };
        }

        this.enemies = enemies;
        foreach (var enemy in enemies)
        {
            // The copy keeps each handler bound to its own enemy.
            var party = enemy;
            // when party damaged
            enemy.onDamage += (attacker, damage, actualDamage, isCritical) =>
            {
                // filter avoiding self-change
                if (attacker != null && (attacker.teamID == party.teamID))
                    return;
                
                // Damage from anything but a party is ignored. Because isDead is false, only
                // attack checks run.
                var att = attacker as PartyBehaviour; 
                if (att == null)
                    return;

                QueueEventIfMatch(BattleTime.time, att, PartyToTriggerTarget(party), false, true);
            };

            // when party dead
            enemy.onDead += attacker =>
            {
                // filter avoiding self-change
                if (attacker != null && (attacker.teamID == party.teamID))
                    return;

                var att = attacker as PartyBehaviour;
                if (att == null)
                    return;

                // An enemy party's death runs the attack checks and the "defeat" checks.
                QueueEventIfMatch(BattleTime.time, att, PartyToTriggerTarget(party), true, true);
            };
        }

        this.enemyOutposts = enemyOutposts;
        foreach (var outpost in enemyOutposts)
        {

            // add initial buffs
            if (scenarioID == 1)
            {
                if (chapterID < 3)
                {
                    outpost.AddBuff<BuffAbsorb>(null, -300, 0f);
                }
                else if (chapterID == 3)
                {
                    outpost.AddBuff<BuffAbsorb>(null, -150, 0f);
                }
            }


            // when outpost damaged
            outpost.onDamage += (attacker, damage, actualDamage, isCritical) =>
            {
                // filter avoiding self-change
                if (attacker != null && (attacker.teamID == outpost.teamID))
                    return;

                var att = attacker as PartyBehaviour;
                if (att == null)
                    return;

                QueueEventIfMatch(BattleTime.time, att, OutpostToTriggerTarget(outpost), false, true);
            };

            // when outpost dead
            outpost.onDead += attacker =>
            {
                // filter avoiding self-change
                if (attacker != null && (attacker.teamID == outpost.teamID))
                    return;

                var att = attacker as PartyBehaviour;
                if (att == null)
                    return;

                QueueEventIfMatch(BattleTime.time, att, OutpostToTriggerTarget(outpost), true, true);
            };
        }
    }

    /// <summary>
    /// Each trigger is tested against both the leader's and the fellow's status. A trigger that
    /// passes an attack check and a defeat check is added twice. At most one EventSequence is
    /// queued per call, and only if something matched.
    /// </summary>
    void QueueEventIfMatch(float time, PartyBehaviour triggerParty, EventTrigger.Target targetParty, bool isDead, bool defeat)
    {
        var triggers = new List<EventTrigger>();
        foreach (var t in battleTriggers)
        {
            if (t.IsHitAttack(time, triggerParty.leaderChar.status, targetParty)
                || t.IsHitAttack(time, triggerParty.fellowChar.status, targetParty))
                triggers.Add(t);
        }

        // isDead with defeat selects IsHitDefeat (the trigger party won); isDead without defeat
        // selects IsHitDefeated (the trigger party fell).
        if (isDead)
        {
            if (defeat)
            {
                foreach (var t in battleTriggers)
                {
                    if (t.IsHitDefeat(time, triggerParty.leaderChar.status, targetParty)
                        || t.IsHitDefeat(time, triggerParty.fellowChar.status, targetParty))
                        triggers.Add(t);
                }

            }
            else
            {
                foreach (var t in battleTriggers)
                {
                    if (t.IsHitDefeated(time, triggerParty.leaderChar.status, targetParty)
                        || t.IsHitDefeated(time, triggerParty.fellowChar.status, targetParty))
                        triggers.Add(t);
                }
            }
        }

        if (triggers.Count > 0)
            BattleManager.instance.QueueEvent(new EventSequence(triggers.ToArray()));
    }


    public void UnloadEvent()
    {
        // Mirrors LoadEvent's guard, so unload only runs after a matching load.
        if (!battleData.isLoaded || eventMember_ == null)
        {
            Debug.LogError("EventChar has been already unloaded.");
            return;
        }

        allies = null;
        enemies = null;
        enemyOutposts = null;


        battleData.UnloadChar();
        battleTriggers = null;
        // Slots still loading are null and skipped. A callback that finishes later writes into the
        // array LoadEvent captured, not into the cleared field.
        for (int i = 0; i < eventMember_.Length; i++)
        {
            if(eventMember_[i])
                DestroyImmediate(eventMember_[i].gameObject);
            eventMember_[i] = null;
        }
        // Nulling the field lets LoadEvent run again.
        eventMember_ = null;
        AssetBundleLoader.UnloadAll();
    }

    /// <summary>
    /// Returns timingMin of the first PreSpellcardEnemy trigger aimed at this party, in descending
    /// index order, or -1 if none. Needs battleTriggers from LoadEvent.
    /// </summary>
    public float GetEnemySpecaEventTime(PartyBehaviour party)
    {
        foreach (var trigger in battleTriggers.Where(trigger => trigger.conditions.Contains(
            EventTrigger.Condition.PreSpellcardEnemy)))
        {
            if (trigger.target == PartyToTriggerTarget(party))
                return trigger.timingMin;
        }

        return -1;
    }

    /// <summary>
    /// Bundles triggers that fire together. isDone turns true only when Action finishes or gives
    /// up.
    /// </summary>
    public class EventSequence : BattleManager.IEventSequence
    {
        private EventTrigger[] triggers;
        public EventSequence(EventTrigger[] triggers)
        {
            this.triggers = triggers;
        }

        public bool isDone { get; private set; }
        /// <summary>
        /// Sets a fixed non-birdview distance of 20 and centers on the trigger's target in row 1 of
        /// the battle manager's tables.
        /// </summary>
        void SetCameraPos(EventTrigger trigger)
        {
            // ignore if there is no target or the camera already captures enemy party
            if (trigger.target == EventTrigger.Target.None ||
                trigger.conditions.Any(c =>
                    c == EventTrigger.Condition.Defeat ||
                    c == EventTrigger.Condition.Defeated ||
                    c == EventTrigger.Condition.PreSpellcardEnemy))
                return;

            var manager = BattleManager.instance;
            var camera = manager.battleCamera;
            camera.Birdview(false);
            camera.SetDistance(20);

            switch (trigger.target)
            {
                case EventTrigger.Target.EnemyParty1:
                    // This matches PartyToTriggerTarget, which maps every enemy party to
                    // EnemyParty1 here, so the camera uses the second party entry.
                    if(EventManager.instance.scenarioID == 1  && EventManager.instance.chapterID < 3)
                        camera.SetPos(manager.parties[1, 1].position);
                    else
                        camera.SetPos(manager.parties[1, 0].position);
                    break;
                case EventTrigger.Target.EnemyParty2:
                    camera.SetPos(manager.parties[1, 1].position);
                    break;
                case EventTrigger.Target.EnemyParty3:
                    camera.SetPos(manager.parties[1, 2].position);
                    break;
                case EventTrigger.Target.EnemyOutpost1:
                    camera.SetPos(manager.outposts[1, 0].position);
                    break;
                case EventTrigger.Target.EnemyHomebase:
                    camera.SetPos(manager.outposts[1, 1].position);
                    break;
                case EventTrigger.Target.EnemyOutpost2:
                    camera.SetPos(manager.outposts[1, 2].position);
                    break;
            }
        }

        bool needFadeInOut
        {
            get {
                var scene = SceneManager.GetActiveScene();
                // No fades in the PreMatch scene or once the battle is over.
                return scene.name != "PreMatch" && (!BattleManager.exists || !BattleManager.instance.isGameOver);
            }
        }

        public IEnumerator Action()
        {
            var manager = EventManager.instance;

            EventCutIn cutIn;
            // The cut-in is parented to the battle HUD when a battle runs, otherwise to the
            // scene's UIRoot. Without a UIRoot the sequence ends at once.
            if (BattleManager.exists)
            {
                BattleManager.instance.hud.Show(false);
                cutIn = NGUITools.AddChild(BattleManager.instance.hud.gameObject, manager.eventCutIn.gameObject).GetComponent<EventCutIn>();
            }
            else
            {
                var root = FindObjectOfType<UIRoot>();
                if(root == null)
                {
                    Debug.LogError("Could not found UIRoot in the scene.");
                    isDone = true;
                    yield break;
                }
                cutIn = NGUITools.AddChild(root.gameObject, manager.eventCutIn.gameObject).GetComponent<EventCutIn>();

            }

            // When no fade will play, or at battle time zero, the tween is reset to its start.
            if (!needFadeInOut || BattleTime.time == 0)
                cutIn.masterTween.ResetToBeginning();

            // wait until restore of previous fade
            while (FadeManager.isFaded || FadeManager.isFading)
                yield return null;

            for (int i = 0; i < triggers.Length; i++)
            {
                var trigger = triggers[i];
                JALDADOR.Utils.Log($"Start Event {manager.scenarioID}-{manager.chapterID}:{trigger.id.index + 1}");

                var plot = manager.eventDB.GetPlotData(trigger);
                // A trigger without plot data is skipped, and its flag stays closed.
                if (plot == null)
                    continue;

                EventData.OpenFlag(trigger);

                if (BattleManager.exists)
                {
                    BattleManager.instance.battleCamera.specaAreaRenderer.Clear();
                    BattleManager.instance.battleCamera.BackupState();

                    SetCameraPos(trigger);
                }

                if (needFadeInOut)
                {
                    // Each tween direction blocks until it disables itself, which keeps the camera
                    // change hidden behind the transition.
                    cutIn.masterTween.PlayReverse();
                    while (cutIn.masterTween.enabled)
                        yield return null;
                }

                yield return new WaitForSeconds(0.5f);

                cutIn.BeginPlot(plot, trigger);
                while (!cutIn.isDone)
                    yield return null;

                // Restoring here undoes both BackupState and the SetCameraPos change before the
                // next trigger.
                if (BattleManager.exists)
                    BattleManager.instance.battleCamera.RestoreState();
                if (needFadeInOut)
                {
                    cutIn.masterTween.PlayForward();
                    while (cutIn.masterTween.enabled)
                        yield return null;

                }
            }

            // The HUD returns only after battle time has started. The cut-in object is destroyed
            // only when fades are in use.
            if (needFadeInOut)
            {
                if (BattleManager.exists && BattleTime.time != 0)
                    BattleManager.instance.hud.Show(true);
                NGUITools.Destroy(cutIn.gameObject);
            }

            isDone = true;
        }
    }
    public EventSequence GetPreMatchSequence()
    {
        // Relies on allyStatus from LoadEvent and wraps at most one trigger.
        var trigger = EventData.FindForMatching(scenarioID -1, chapterID -1, allyStatus);
        if (trigger != null)
            return new EventSequence(new[] { trigger });

        return null;
    }

    public EventSequence GetOpenBattleSequence()
    {
        // Uses battleTriggers, so it keeps their descending index order.
        var triggers = battleTriggers.Where(t => t.IsHitAutoTrigger(0)).ToArray();
        if(triggers.Length > 0)
            return new EventSequence(triggers);
        return null;
    }

    public EventSequence GetWinBattleSequence()
    {
        // Win and lose triggers are aggregated fresh from EventData instead of taken from
        // battleTriggers.
        var triggers = EventData.AggregateForWin(scenarioID -1, chapterID -1, allyStatus);
        if (triggers.Length > 0)
            return new EventSequence(triggers);
        return null;
    }

    public EventSequence GetLoseBattleSequence()
    {
        var triggers = EventData.AggregateForLose(scenarioID - 1, chapterID - 1, allyStatus);
        if (triggers.Length > 0)
            return new EventSequence(triggers);
        return null;
    }

    /// <summary>
    /// Requires BeginBattle. The local list shadows the allyStatus field and holds the leader and
    /// fellow statuses of living allies. Targets are living enemy parties and outposts.
    /// </summary>
    public EventSequence GetAutoTrigger(float time)
    {
        var allyStatus = new List<CharStatus>(6);
        foreach (var ally in allies.Where(a => a.isAlive))
        {
            allyStatus.Add(ally.leaderChar.status);
            allyStatus.Add(ally.fellowChar.status);
        }

        var targeted = new List<EventTrigger.Target>(6);
        foreach(var enemy in enemies.Where(a => a.isAlive))
            targeted.Add(PartyToTriggerTarget(enemy));
        foreach (var outpost in enemyOutposts.Where(a => a.isAlive))
            targeted.Add(OutpostToTriggerTarget(outpost));

        var triggerList = new List<EventTrigger>();
        foreach(var t in battleTriggers)
        {
            if (t.IsHitAutoTrigger(time, allyStatus.ToArray(), targeted.ToArray()))
                triggerList.Add(t);
        }

        if (triggerList.Count > 0)
            return new EventManager.EventSequence(triggerList.ToArray());

        return null;
    }
    public EventSequence GetCastSpellcardSequence(float time, PartyBehaviour caster)
    {
        // Only enemy casters can trigger these events.
        if (caster.teamID != (int)PartyBehaviour.Team.Enemy)
            return null;

        var triggerList = new List<EventTrigger>();

        var target = PartyToTriggerTarget(caster);
        foreach (var t in battleTriggers)
        {
            if (t.IsCastingSpellcardByEnemy(time, target))
                triggerList.Add(t);
        }

        if (triggerList.Count > 0)
            return new EventManager.EventSequence(triggerList.ToArray());

        return null;
    }

    public EventSequence GetHitSpellcardSequence(float time, PartyBehaviour caster, BattleActor[] targets)
    {
        // Only ally casters count, and targets that are not parties, such as outposts, are
        // ignored. A trigger is added once for each matching target.
        if (caster.teamID != (int)PartyBehaviour.Team.Ally)
            return null;

        var triggerList = new List<EventTrigger>();

        foreach(var t in battleTriggers)
        {
            foreach(var targ in targets.Where(a => a is PartyBehaviour).Select(a => PartyToTriggerTarget(a as PartyBehaviour)))
            { 
                if (t.IsHitSpellcard(time, caster.leaderChar.status, targ))
                    triggerList.Add(t);
            }
        }

        if (triggerList.Count > 0)
            return new EventManager.EventSequence(triggerList.ToArray());

        return null;
    }
}
/// <summary>
/// Wraps a CharID fixed at construction; ToCharDBID returns that same value.
/// </summary>
public class PermanentCharID
{
    CharID id;

    public PermanentCharID(CharType type, int rank)
    {
        id = new CharID(type, rank);
    }

    public CharID ToCharDBID()
    {
        return id;
    }
}
