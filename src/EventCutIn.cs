/*
 * Plays scripted event cut-ins over a battle or event scene. BeginPlot resets the view and starts
 * the ExecuteCommand coroutine, which walks the plot's commands in order; each command is a string
 * array whose first element names it. Commands register character paperdolls at named horizontal
 * slots, move them, pan the battle camera, show dialogue, change battle actors' stats and power
 * gauges, and unlock save data, and most visible steps yield to the PlotText coroutine that types
 * text into the window. The clicked and skipping flags are shared by those coroutines and the
 * public SkipCurrent, SkipAll and CancelSkip methods, so the player can hurry one line or race
 * through the plot. When the commands run out, EndPlot fades the cast, lowers the window and sets
 * isDone, which callers can poll.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JALDADOR;
using Linq = System.Linq.Enumerable;

public class EventCutIn : MonoBehaviour
{
    public UISprite eventNo;
    public UITweener eventNoTween;
    public GameObject title;
    public GameObject window;
    public UITweener windowTween;
    public UILabel charNameLabel;
    public UILabel content;
    /// <summary>
    /// Seconds between typed characters when a line gives no timing. Punctuation pauses in PlotText
    /// are multiples of it, so 0.05 gives 0.25 s after '。' and 0.5 s after '（'.
    /// </summary>
    public float defaultDelay = 0.05f;
    /// <summary>
    /// Number of lines the content label shows before PlotText scrolls it up by 36 units per extra
    /// line. With 3, a fifth line puts the label 72 units above its resting position.
    /// </summary>
    public int maxLine = 3;
    public GameObject next;
    public GameObject skip;
    public TweenAlpha masterTween;

    /// <summary>
    /// Set false by BeginPlot and true only at the end of EndPlot, so a caller can poll it to learn
    /// when the whole plot, not just one line, has finished.
    /// </summary>
    public bool isDone
    { get; private set; }

    /// <summary>
    /// Set by SkipCurrent and SkipAll, then read and cleared by PlotText. During typing it makes
    /// the rest of the line appear at once, and after typing it dismisses the line.
    /// </summary>
    bool clicked;
    /// <summary>
    /// While true, waits are dropped, moves jump to their end, and lines close after a short pause
    /// without a click. Commands that change game state call CancelSkip so their message is still
    /// seen.
    /// </summary>
    bool skipping;

    /// <summary>
    /// Resting local position of the content label. It is captured in Start and restored by
    /// BeginPlot, and it is the baseline that scroll offsets are added to.
    /// </summary>
    Vector3 contentDefaultPos;

    /// <summary>
    /// Text colours for system messages from the unlock, power gauge and parameter commands, passed
    /// to PlotText in place of the white used for dialogue.
    /// </summary>
    static readonly Color UnlockColor = Utils.ColorRGB(0xFF, 0xC8, 0x00);
    static readonly Color SpecaColor = Utils.ColorRGB(0x50, 0xE6, 0xFF);
    static readonly Color BuffColor = Utils.ColorRGB(0xaa, 0xff, 0x50);
    static readonly Color DebuffColor = Utils.ColorRGB(0xFA, 0x64, 0xFF);

    /// <summary>
    /// Registered cast, keyed by the name used in the script; later move, dialogue and parameter
    /// commands find a paperdoll through it. It is cleared at each BeginPlot.
    /// </summary>
    Dictionary<string, EventCast> casts;

    /// <summary>
    /// Named horizontal slots in local units, symmetric about 中央 at 0, with the entries at ±900
    /// lying furthest out. The キャラ登録 and 移動 commands look positions up here by name.
    /// </summary>
    static readonly Dictionary<string, float> CastPos = new Dictionary<string, float>()
    {
        { "左外", -900f },
        { "左枠", -512f },
        { "左縁", -410f },
        { "左端", -340f },
        { "左", -170f },
        { "中央", 0f },
        { "右", 170f },
        { "右端", 340f },
        { "右縁", 410f },
        { "右枠", 512f },
        { "右外", 900f },
    };

    /// <summary>
    /// Slots per team in the battle member array; CreateEventCast divides a slot index by it to get
    /// the team.
    /// </summary>
    const int TeamMemberSize = 6;

    /// <summary>
    /// Target for the camera glide used when the battle camera is disabled. A later MoveCamera call
    /// overwrites it, so any glide still running follows the newer target.
    /// </summary>
    Vector3 preBattleEventCameraPosition;

    /// <summary>
    /// Hides the dialogue UI and creates the cast dictionary. BeginPlot relies on both, so it must
    /// not be called before Start has run.
    /// </summary>
    void Start()
    {
        title.SetActive(false);
        window.SetActive(false);
        next.SetActive(false);
        skip.SetActive(false);

        casts = new Dictionary<string, EventCast>(6); // max cast count

        contentDefaultPos = content.transform.localPosition;
    }

    /// <summary>
    /// Resets per-plot state, then hands control to ExecuteCommand. It returns at once, and
    /// completion is reported through isDone.
    /// </summary>
    public void BeginPlot(PlotData plot, EventTrigger trigger)
    {
        isDone = false;
        clicked = false;
        skipping = false;

        skip.SetActive(true);

        // EndPlot only faded the previous plot's paperdolls out, so they are destroyed here before
        // the dictionary is emptied.
        foreach (var cast in casts.Values)
            Destroy(cast.paperdoll.gameObject);
        casts.Clear();

        // Only indexes 0 to 9 get a numbered badge: index 0 shows sprite "event no 1" and index 9
        // shows "event no 10". Higher indexes hide the badge.
        var eventNoIndex = trigger.id.index;
        if (eventNoIndex < 10)
        {
            eventNo.gameObject.SetActive(true);
            eventNo.spriteName = "event no " + (eventNoIndex + 1);
            eventNoTween.ResetToBeginning();
            eventNoTween.PlayForward();
        }
        else
        {
            eventNo.gameObject.SetActive(false);
        }

        // Stops any slide-out left over from EndPlot and hides the window, so the first PlotText
        // call slides it back in from its start position.
        iTween.Stop(window);
        window.SetActive(false);

        // Clears any scroll still in progress and returns the text to its resting position,
        // undoing the offset a long line in the previous plot left behind.
        iTween.Stop(content.gameObject);
        content.transform.localPosition = contentDefaultPos;

        StartCoroutine(ExecuteCommand(plot));
    }

    /// <summary>
    /// Fades every paperdoll to transparent over 0.2 s but keeps them, so BeginPlot can destroy
    /// them later. If the window is shown, it drops to y -456 with an easeInBack over 0.5 s.
    /// </summary>
    void EndPlot()
    {
        foreach (var paperdoll in casts.Values.Select(c => c.paperdoll))
        {
            TweenAlpha.Begin(paperdoll.gameObject, 0.2f, 0.0f);
        }

        if (window.activeSelf)
        {
            iTween.MoveTo(window,
                iTween.Hash(
                "y", -456f,
                "islocal", true,
                "time", 0.5f,
                "easetype", iTween.EaseType.easeInBack));
        }

        // Plays the event number badge's tween backward, undoing the PlayForward from BeginPlot.
        eventNoTween.PlayReverse();
        title.SetActive(false);
        next.SetActive(false);
        skip.SetActive(false);

        // Set last, after every exit tween has been started; those tweens may still be running
        // when callers see it.
        isDone = true;
    }

    /// <summary>
    /// Hurries only the current line: PlotText finishes its typing, or closes the line if it is
    /// already fully shown.
    /// </summary>
    public void SkipCurrent()
    {
        clicked = true;
    }

    /// <summary>
    /// Also sets clicked so the line being shown ends at once. Skipping then continues until a
    /// command calls CancelSkip or the next BeginPlot resets it.
    /// </summary>
    public void SkipAll()
    {
        clicked = true;
        skipping = true;
        skip.SetActive(false);
    }

    /// <summary>
    /// Resumes normal pace so the next message is typed out and waits for a click, and brings the
    /// skip button back so the player can skip again.
    /// </summary>
    public void CancelSkip()
    {
        skipping = false;
        skip.SetActive(true);
    }

    /// <summary>
    /// Registers a paperdoll under the script name charName at horizontal position x. It looks for
    /// a character whose name contains charName (rank -1 means any rank), first among the battle
    /// member slots and then among EventManager's event members. The first match supplies the
    /// paperdoll texture and ranked name. If no texture is found, it logs the loaded roster and
    /// leaves the paperdoll invisible, but the cast is still registered so later commands naming it
    /// keep working.
    /// </summary>
    void CreateEventCast(string charName, int rank, float x)
    {
        // Each new cast sits under the earlier ones: the first gets paperdoll depth 10, the second
        // 9, and so on, until a dialogue line reorders them.
        var depth = 9 - casts.Count;

        var paperdoll = NGUITools.AddChild<UITexture>(gameObject);
        paperdoll.pivot = UITexture.Pivot.Bottom;
        // Casts start greyed out; the dialogue command turns the speaker white and greys the rest.
        paperdoll.color = Color.gray;
        paperdoll.depth = depth + 1;
        paperdoll.alpha = 0f;
        // With the bottom pivot this sets where the foot of the image sits; SetPos later changes
        // only x.
        paperdoll.transform.localPosition = Vector3.down * 314f;
        paperdoll.name = charName;

        var actualName = "";
        PartyBehaviour party = null;

        // target runs 6 to 11 and then 0 to 5, so slots 6 to 11, which the roster dump below lists
        // under enemy, are searched before 0 to 5. Slots whose member entry is negative are passed
        // over.
        for (var i = 0; i < 12; ++i)
        {
            var target = (i + 6) % 12;
            if (EventManager.instance.battleData.member[target] < 0)
            {
                continue;
            }
            var battleChar = EventManager.instance.battleData.GetBattleCharPrefab(target);
            // Uses Contains rather than equality, so a short script name matches any character
            // whose name includes it, and the first match in search order wins.
            if (battleChar.status.charName.Contains(charName))
            {
                if (rank < 0 || battleChar.status.charID.rank == rank)
                {
                    if (battleChar.paperdoll)
                    {
                        paperdoll.mainTexture = battleChar.paperdoll;
                        paperdoll.SetDimensions(battleChar.paperdoll.width, battleChar.paperdoll.height);
                    }
                    if (BattleManager.exists)
                    {
                        // Maps the slot onto the battle's party grid. For slot 9, teamPos is 1,
                        // row is (9 - 6) / 2 = 1 and col is 9 % 2 = 1, giving character 1 of
                        // parties[1, 1].
                        var teamPos = target / TeamMemberSize;
                        var row = (target - teamPos * TeamMemberSize) / 2;
                        var col = target % 2;

                        party = BattleManager.instance.parties[teamPos, row];
                        // In battle the name comes from the live party, and the party is kept so
                        // that GetBattleActor and the parameter command can reach this actor.
                        actualName = party.GetCharByIndex(col).status.rankedName;
                    }
                    else
                    {
                        actualName = battleChar.status.rankedName;
                    }
                    break;
                }
            }
        }
        // not found, find from event member
        if (paperdoll.mainTexture == null)
        {
            // This search also runs when a battle slot matched but had no paperdoll texture, and
            // in that case it can replace actualName. It never changes party.
            foreach (var battleChar in EventManager.instance.eventMember)
            {
                if (battleChar.status.charName.Contains(charName))
                {
                    if (rank < 0 || battleChar.status.charID.rank == rank)
                    {
                        if (battleChar.paperdoll)
                        {
                            paperdoll.mainTexture = battleChar.paperdoll;
                            paperdoll.SetDimensions(battleChar.paperdoll.width, battleChar.paperdoll.height);
                        }
                        actualName = battleChar.status.rankedName;
                        break;
                    }
                }
            }
        }
        // still not found, pack infomation
        if (paperdoll.mainTexture == null)
        {
            // Builds an error report: the wanted name with one ★ per rank or "(any)", then the 12
            // battle slots with "- none -" for null statuses and a header after the sixth, then
            // the event members.
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("Unloaded char " + charName + (rank < 0 ? "(any)" : new string('★', rank)));
            sb.AppendLine("==== loaded char list ====");
            sb.AppendLine("---- player ----");
            var count = 0;
            foreach (var cs in Linq.Range(0, 12).Select(i => EventManager.instance.battleData.GetCharStatus(i)))
            {
                if (cs == null)
                {
                    sb.AppendLine("- none -");
                }
                else
                {
                    sb.AppendLine(cs.rankedName);
                }
                if (++count == 6)
                {
                    sb.AppendLine("---- enemy  ----");
                }
            }
            sb.AppendLine("---- event  ----");
            foreach (var cs in EventManager.instance.eventMember.Select(bc => bc.status))
            {
                sb.AppendLine(cs.rankedName);
            }
            Debug.LogError(sb.ToString());
        }
        else
        {
            // Only a paperdoll that received a texture fades in, over 0.5 s; one that did not
            // stays at alpha 0.
            TweenAlpha.Begin(paperdoll.gameObject, 0.5f, 1f);
        }

        var cast = new EventCast(charName, actualName, paperdoll, party);
        cast.SetPos(x);

        casts.Add(charName, cast);
    }

    /// <summary>
    /// Resolves a script name to a battle actor. A registered cast comes first and yields its
    /// party, which is null for casts made outside battle or found only among event members.
    /// Otherwise fixed names map into the party and outpost grids, where the 敵 names use first
    /// index 1 and the 自 names first index 0. Unknown names, and any call outside battle, return
    /// null.
    /// </summary>
    BattleActor GetBattleActor(string targetName)
    {
        if (!BattleManager.exists)
        {
            return null;
        }

        EventCast cast;
        if (casts.TryGetValue(targetName, out cast))
        {
            return cast.party;
        }

        switch (targetName)
        {
            case "敵1":
                var i = (EventManager.instance.scenarioID == 1 && EventManager.instance.chapterID < 3) ? 1 : 0; // skip tutorial special
                return BattleManager.instance.parties[1, i];
            case "敵2":
                return BattleManager.instance.parties[1, 1];
            case "敵3":
                return BattleManager.instance.parties[1, 2];
            case "敵拠点1":
                return BattleManager.instance.outposts[1, 0];
            case "敵拠点2":
                return BattleManager.instance.outposts[1, 2];
            case "敵本陣":
                return BattleManager.instance.outposts[1, 1];
            case "自拠点1":
                return BattleManager.instance.outposts[0, 0];
            case "自拠点2":
                return BattleManager.instance.outposts[0, 2];
            case "自本陣":
                return BattleManager.instance.outposts[0, 1];
            default:
                return null;
        }
    }

    /// <summary>
    /// Runs the plot after a 0.5 s pause in scaled time, one command at a time in order. A command
    /// that yields holds up every later one until it finishes. Bad arguments jump to
    /// InvalidCommand, and EndPlot runs once the list is exhausted.
    /// </summary>
    IEnumerator ExecuteCommand(PlotData plot)
    {
        yield return new WaitForSeconds(0.5f);

        foreach (var command in plot.commands)
        {
            // Blank commands are passed over without any message.
            if (command.param == null || command.param.Length <= 0)
            {
                continue;
            }

            switch (command.param[0])
            {
                case "キャラ登録":
                    if (command.param.Length < 3)
                    {
                        goto InvalidCommand;
                    }
                    var charName = command.param[1];
                    var x = CastPos[command.param[2]];
                    // An optional fourth field picks the rank after lowering its case: ex gives
                    // rank 1, exなし gives rank 0, and anything else means any rank.
                    if (command.param.Length >= 4)
                    {
                        switch (command.param[3].ToLower())
                        {
                            case "ex":
                                CreateEventCast(charName, 1, x);
                                break;
                            case "exなし":
                                CreateEventCast(charName, 0, x);
                                break;
                            default:
                                CreateEventCast(charName, -1, x);
                                break;
                        }
                    }
                    else
                    {
                        CreateEventCast(charName, -1, x);
                    }
                    break;
                case "待機":
                    if (command.param.Length < 2)
                    {
                        goto InvalidCommand;
                    }
                    // Waits are dropped entirely while skipping.
                    if (skipping)
                    {
                        break;
                    }
                    var wait = 0f;
                    // A value that does not parse leaves wait at 0.
                    float.TryParse(command.param[1], out wait);
                    yield return new WaitForSeconds(wait);
                    break;
                case "移動":
                    if (command.param.Length < 4)
                    {
                        goto InvalidCommand;
                    }
                    var cast = casts[command.param[1]];
                    var pos = 0f;
                    if (CastPos.TryGetValue(command.param[2], out pos))
                    {
                        // Animated only when not skipping; while skipping, the paperdoll jumps
                        // straight to the slot so later commands see it in place.
                        if (!skipping)
                        {
                            var time = 1f;
                            // When parsing fails, TryParse stores 0 in time.
                            float.TryParse(command.param[3], out time);
                            // The ease type is passed to iTween by name and defaults to linear.
                            var easetype = command.param.Length >= 5 ? command.param[4] : "linear";
                            cast.MoveTo(pos, time, easetype);
                        }
                        else
                        {
                            cast.SetPos(pos);
                        }
                    }
                    else
                    {
                        goto InvalidCommand;
                    }
                    break;
                case "カメラ位置":
                    if (command.param.Length < 2)
                    {
                        goto InvalidCommand;
                    }
                    // Camera commands are ignored outside battle.
                    if (!BattleManager.exists)
                    {
                        break;
                    }
                    if (command.param[1] == "中央")
                    {
                        // 中央 pans to the world origin. Other names go through GetBattleActor, and
                        // an unknown name leaves the camera where it is. MoveCamera runs on its
                        // own, so the plot does not wait for the pan.
                        StartCoroutine(MoveCamera(Vector3.zero));
                    }
                    else
                    {
                        var target = GetBattleActor(command.param[1]);
                        if (target != null)
                        {
                            StartCoroutine(MoveCamera(target.position));
                        }
                    }
                    break;
                case "セリフ":
                    if (command.param.Length < 3)
                    {
                        goto InvalidCommand;
                    }

                    // The speaker is looked up by script name. A name with no registered cast
                    // still shows its line, but with no name plate.
                    EventCast speakCast = null;
                    var speakChar = "";
                    if (casts.TryGetValue(command.param[1], out speakCast))
                    {
                        speakChar = speakCast.charName;
                        // Puts the speaker on top. With three casts the speaker gets depth 4, and
                        // the others, taken from highest depth down, get 3 and 2, so their
                        // previous stacking order is kept.
                        speakCast.paperdoll.depth = casts.Count + 1;
                        if (skipping)
                        {
                            speakCast.paperdoll.color = Color.white;
                        }
                        else
                        {
                            // The speaker brightens over 0.1 s, or at once when skipping; the
                            // others are greyed immediately.
                            TweenColor.Begin(speakCast.paperdoll.gameObject, 0.1f, Color.white);
                        }
                        var i = 0;
                        foreach (var pd in casts.Values.Where(c => c != speakCast).Select(c => c.paperdoll).OrderByDescending(pd => pd.depth))
                        {
                            pd.depth = casts.Count - i++;
                            pd.color = Color.gray;
                        }
                    }
                    // With four or more fields, param[2] is a total duration if it parses and
                    // param[3] is the text. Otherwise param[2] is the text, shown at the default
                    // speed.
                    if (command.param.Length > 3)
                    {
                        var duration = 0f;
                        if (float.TryParse(command.param[2], out duration))
                        {
                            // fixed duration
                            var delay = (command.param[3].Length > 0) ? (duration / command.param[3].Length) : 0f;
                            // The duration is spread evenly over the characters: 2 s for a
                            // 10-character line gives 0.2 s each. An empty line gets delay 0 and
                            // appears at once.
                            yield return StartCoroutine(PlotText(speakChar, command.param[3], delay));
                        }
                        else
                        {
                            yield return StartCoroutine(PlotText(speakChar, command.param[3]));
                        }
                    }
                    else
                    {
                        // default delay
                        yield return StartCoroutine(PlotText(speakChar, command.param[2]));
                    }
                    break;
                case "パラメータ":
                    // Expects the target, a stat name, an integer amount, a ratio and the message
                    // text, in that order.
                    if (command.param.Length < 6)
                    {
                        goto InvalidCommand;
                    }
                    // Anything that is not a PartyBehaviour, such as an outpost or any name
                    // outside battle, gives null. The stat change is then skipped, but the message
                    // is still shown.
                    var castMember = GetBattleActor(command.param[1]) as PartyBehaviour;
                    var value = 0;
                    if (!int.TryParse(command.param[3], out value))
                    {
                        goto InvalidCommand;
                    }
                    var ratio = 0f;
                    if (!float.TryParse(command.param[4], out ratio))
                    {
                        goto InvalidCommand;
                    }

                    if (castMember != null)
                    {
                        // A dead target is revived and has ExitBase called before the change is
                        // applied.
                        if (castMember.isDead)
                        {
                            castMember.Revive();
                            castMember.ExitBase();
                        }

                        // The sign of value picks buff or debuff, and a debuff receives the
                        // magnitude: -20 applies a debuff of 20, and 0 falls into the debuff
                        // branch with 0. For 回復, the positive branch heals, passing whether ratio
                        // is above 0, and the negative branch deals damage.
                        if (value > 0)
                        {
                            switch (command.param[2])
                            {
                                case "攻撃力":
                                    castMember.AddBuff<BuffATK>(null, value, ratio);
                                    break;
                                case "防御力":
                                    castMember.AddBuff<BuffAbsorb>(null, value, ratio);
                                    break;
                                case "知力":
                                    castMember.AddBuff<BuffINT>(null, value, ratio);
                                    break;
                                case "射程":
                                    castMember.AddBuff<BuffRNG>(null, value, ratio);
                                    break;
                                case "速度":
                                    castMember.AddBuff<BuffSPD>(null, value, ratio);
                                    break;
                                case "回復":
                                    castMember.Heal(null, value, ratio > 0);
                                    break;
                                default:
                                    goto InvalidCommand;
                            }
                        }
                        else
                        {
                            switch (command.param[2])
                            {
                                case "攻撃力":
                                    castMember.AddBuff<DebuffATK>(null, -value, ratio);
                                    break;
                                case "防御力":
                                    castMember.AddBuff<DebuffAbsorb>(null, -value, ratio);
                                    break;
                                case "知力":
                                    castMember.AddBuff<DebuffINT>(null, -value, ratio);
                                    break;
                                case "射程":
                                    castMember.AddBuff<DebuffRNG>(null, -value, ratio);
                                    break;
                                case "速度":
                                    castMember.AddBuff<DebuffSPD>(null, -value, ratio);
                                    break;
                                case "回復":
                                    castMember.Damage(null, -value);
                                    break;
                                default:
                                    goto InvalidCommand;
                            }
                        }
                    }

                    // Stops any skip so the player sees and acknowledges the change. The sound and
                    // the text colour follow the same sign test.
                    CancelSkip();
                    SoundManager.PlaySE(value > 0 ? EventManager.instance.goodSE : EventManager.instance.badSE);
                    yield return StartCoroutine(PlotText(null, command.param[5], 0.01f, value > 0 ? BuffColor : DebuffColor));
                    break;
                case "スペカゲージ":
                    if (command.param.Length < 3)
                    {
                        goto InvalidCommand;
                    }
                    var amount = 0;
                    if (!int.TryParse(command.param[2], out amount))
                    {
                        goto InvalidCommand;
                    }
                    // Applies to team 0 for 味方 and team 1 for 敵, only in battle. The message is
                    // shown either way and quotes the amount as written in the script.
                    CancelSkip();
                    if (command.param[1] == "味方")
                    {
                        if (BattleManager.exists)
                        {
                            BattleManager.instance.AddSpecaPower(0, amount);
                        }
                        SoundManager.PlaySE(EventManager.instance.goodSE);
                        var log = string.Format("自軍のパワーゲージが {0} {1}した！", command.param[2], amount > 0 ? "増加" : "減少");
                        yield return StartCoroutine(PlotText(null, log, 0.01f, SpecaColor));
                    }
                    else if (command.param[1] == "敵")
                    {
                        if (BattleManager.exists)
                        {
                            BattleManager.instance.AddSpecaPower(1, amount);
                        }
                        SoundManager.PlaySE(EventManager.instance.goodSE);
                        var log = string.Format("敵軍のパワーゲージが {0} {1}した！", command.param[2], amount > 0 ? "増加" : "減少");
                        yield return StartCoroutine(PlotText(null, log, 0.01f, SpecaColor));
                    }
                    else
                    {
                        goto InvalidCommand;
                    }
                    break;
                case "アンロック":
                    if (command.param.Length < 2)
                    {
                        goto InvalidCommand;
                    }

                    if (command.param[1] == "シナリオ") // scenario [num(1-10)] [chapter(1-5)]
                    {
                        if (command.param.Length < 4)
                        {
                            goto InvalidCommand;
                        }

                        // Ids that do not parse stay 0 and are rejected by the check below, as is
                        // a chapter already unlocked, so repeating the command shows nothing.
                        var scenarioID = 0;
                        int.TryParse(command.param[2], out scenarioID);

                        var chapterID = 0;
                        int.TryParse(command.param[3], out chapterID);

                        if (scenarioID > 0 && chapterID > 0 && !SaveData.IsChapterUnlocked(scenarioID, chapterID))
                        {
                            // CancelSkip and the sound come before the message, so the message is
                            // typed and waits for a click.
                            CancelSkip();
                            SaveData.UnlockChapter(scenarioID, chapterID);
                            SoundManager.PlaySE(EventManager.instance.unlockSE);

                            // unlock extra or ex chapter
                            if (chapterID == 1)
                            {
                                // extra 05
                                if (scenarioID == 7)
                                {
                                    // For this scenario, unlocking chapter 1 also unlocks chapters
                                    // 2 to 5, marking each obsolete right after unlocking it.
                                    SaveData.UnlockChapter(scenarioID, 2);
                                    SaveData.ObsoleteChapter(scenarioID, 2);
                                    SaveData.UnlockChapter(scenarioID, 3);
                                    SaveData.ObsoleteChapter(scenarioID, 3);
                                    SaveData.UnlockChapter(scenarioID, 4);
                                    SaveData.ObsoleteChapter(scenarioID, 4);
                                    SaveData.UnlockChapter(scenarioID, 5);
                                    SaveData.ObsoleteChapter(scenarioID, 5);
                                }
                                // ex 02
                                if (scenarioID == 9)
                                {
                                    SaveData.UnlockChapter(scenarioID, 2);
                                    SaveData.ObsoleteChapter(scenarioID, 2);
                                    SaveData.UnlockChapter(scenarioID, 3);
                                    SaveData.ObsoleteChapter(scenarioID, 3);
                                    SaveData.UnlockChapter(scenarioID, 4);
                                    SaveData.ObsoleteChapter(scenarioID, 4);
                                    SaveData.UnlockChapter(scenarioID, 5);
                                    SaveData.ObsoleteChapter(scenarioID, 5);
                                }

                                // Chapter 1 announces the scenario by name. Other chapters
                                // announce the chapter, worded according to whether its data marks
                                // it as extra.
                                var scenarioName = EventManager.instance.eventDB.GetScenarioName(scenarioID);
                                yield return StartCoroutine(PlotText(null, string.Format("シナリオ「{0}」がアンロックされました", scenarioName), 0.01f, UnlockColor));
                            }
                            else
                            {
                                var chapterData = EventManager.instance.eventDB.GetChapterData(scenarioID, chapterID);
                                if (chapterData.isExtra)
                                {
                                    yield return StartCoroutine(PlotText(null, string.Format("エクストラチャプター「{1}」が\nアンロックされました", scenarioID, chapterData.chapterName), 0.01f, UnlockColor));
                                }
                                else
                                {
                                    yield return StartCoroutine(PlotText(null, string.Format("チャプター「{1}」が\nアンロックされました", scenarioID, chapterData.chapterName), 0.01f, UnlockColor));
                                }
                            }
                        }
                    }
                    else if (command.param[1].Contains("陰陽玉"))
                    {
                        if (command.param.Length < 3)
                        {
                            goto InvalidCommand;
                        }
                        // The index must parse as an integer. It then selects an entry from the
                        // yin or yang table (side 0 or 1), and entries already unlocked show
                        // nothing.
                        var index = -1;
                        if (!int.TryParse(command.param[2], out index))
                        {
                            goto InvalidCommand;
                        }

                        if (command.param[1] == "陰陽玉_陰")
                        {
                            if (!SaveData.IsOnmyoDamaUnlocked(0, index))
                            {
                                CancelSkip();
                                SaveData.UnlockOnmyoDama(0, index);
                                SoundManager.PlaySE(EventManager.instance.unlockSE);
                                yield return StartCoroutine(PlotText(null, "陰陽玉【陰】" + EventManager.instance.onmyoDB.dbYin[index].name + "が使用可能になりました", 0.01f, UnlockColor));
                            }
                        }
                        else if (command.param[1] == "陰陽玉_陽")
                        {
                            if (!SaveData.IsOnmyoDamaUnlocked(1, index))
                            {
                                CancelSkip();
                                SaveData.UnlockOnmyoDama(1, index);
                                SoundManager.PlaySE(EventManager.instance.unlockSE);
                                yield return StartCoroutine(PlotText(null, "陰陽玉【陽】 " + EventManager.instance.onmyoDB.dbYan[index].name + "が使用可能になりました", 0.01f, UnlockColor));
                            }
                        }
                        else
                        {
                            goto InvalidCommand;
                        }
                    }
                    else
                    {
                        var unlockCharName = command.param[1];
                        var rank = 0;
                        // A missing rank, or one that does not parse, becomes 0.
                        if (command.param.Length > 2) int.TryParse(command.param[2], out rank);

                        // A character the database cannot find by name and rank is reported as an
                        // invalid command.
                        var charStatus = EventManager.instance.battleData.charDB.FindChar(unlockCharName, rank);
                        if (charStatus == null)
                        {
                            goto InvalidCommand;
                        }

                        if (!SaveData.IsCharUnlocked(charStatus.charID))
                        {
                            CancelSkip();
                            SaveData.UnlockChar(charStatus.charID);
                            SoundManager.PlaySE(EventManager.instance.unlockSE);
                            yield return StartCoroutine(PlotText(null, charStatus.rankedName + "が使用可能になりました", 0.01f, UnlockColor));
                        }
                    }
                    break;
                default:
                // Unknown command names land here, and so does every goto InvalidCommand above.
                // Skipping is cancelled, and the fields are joined with | and shown at once in
                // red.
                InvalidCommand:
                    CancelSkip();
                    yield return StartCoroutine(PlotText(null, "不明なコマンド:" + string.Join("|", command.param), 0f, Color.red));
                    break;
            }
        }

        // Reached only after the last command's text and waits have finished.
        EndPlot();
    }

    /// <summary>
    /// Pans the battle camera to position after leaving birdview. An enabled camera is placed
    /// directly. A disabled one glides each frame by Lerp with t = deltaTime × zoomSpeed, covering
    /// that fraction of the remaining gap, until it is within about 0.03 units (squared distance
    /// 0.001) or skipping starts, and then snaps to position.
    /// </summary>
    IEnumerator MoveCamera(Vector3 position)
    {
        var cam = BattleManager.instance.battleCamera;
        cam.Birdview(false);
        if (cam.enabled)
        {
            cam.SetPos(position);
            yield break;
        }
        else
        {
            preBattleEventCameraPosition = position;
        }

        float t;
        while ((cam.transform.position - preBattleEventCameraPosition).sqrMagnitude > 0.001f && !skipping)
        {
            t = Time.deltaTime * cam.zoomSpeed;
            cam.transform.position = Vector3.Lerp(cam.transform.position, preBattleEventCameraPosition, t);
            yield return null;
        }
        cam.transform.position = position;
    }

    /// <summary>
    /// The shorter overloads fill in defaultDelay and white, and all lead to the four-argument
    /// version.
    /// </summary>
    IEnumerator PlotText(string charName, string str)
    {
        return PlotText(charName, str, defaultDelay);
    }

    IEnumerator PlotText(string charName, string str, float delay)
    {
        return PlotText(charName, str, delay, Color.white);
    }

    IEnumerator PlotText(string charName, string str, Color color)
    {
        return PlotText(charName, str, defaultDelay, color);
    }

    /// <summary>
    /// Shows one line in the dialogue window and finishes only after the player dismisses it, or
    /// after defaultDelay when skipping. A null or empty charName hides the name plate. A delay of
    /// 0 shows the text at once; otherwise characters are typed one by one with pauses set by
    /// punctuation, and the label scrolls up as lines pass maxLine.
    /// </summary>
    IEnumerator PlotText(string charName, string str, float delay, Color color)
    {
        content.text = "";
        content.color = color;

        if (string.IsNullOrEmpty(charName))
        {
            charNameLabel.text = "";
            title.SetActive(false);
        }
        else
        {
            charNameLabel.text = charName;
            title.SetActive(true);
        }
        next.SetActive(false);

        // The window slides in only when hidden, starting from y -230, and typing waits 0.5 s for
        // it unless skipping.
        if (!window.activeSelf)
        {
            window.transform.localPosition = new Vector3(0f, -230f, 0f);

            window.SetActive(true);
            windowTween.ResetToBeginning();
            windowTween.PlayForward();

            // The pauses in this method use real time, so they do not follow Time.timeScale.
            var enterTime = Time.realtimeSinceStartup + 0.5f;
            while (!skipping && Time.realtimeSinceStartup < enterTime)
            {
                yield return null;
            }
        }
        if (delay == 0f)
        {
            content.text = str;
        }
        else
        {
            // Cleared so that a click made before typing began does not cut this line short.
            clicked = false;
            var lineCount = maxLine;
            for (var i = 0; i < str.Length; ++i)
            {
                // A click or skip shows the whole line and moves the label straight to its final
                // scroll offset, without the animated scroll.
                if (clicked || skipping)
                {
                    content.text = str;
                    var lines = content.text.ToCharArray().Count(ch => ch == '\n') + 1;
                    if (lines > lineCount)
                    {
                        content.transform.localPosition = contentDefaultPos + 36 * (lines - maxLine) * Vector3.up;
                    }
                    break;
                }

                var c = str[i];
                // n is the next character, or '\0' at the end. It is used to avoid pausing inside
                // runs such as '！？' or before a closing '）'.
                var n = (i < str.Length - 1) ? str[i + 1] : '\0';
                content.text += c;

                switch (c)
                {
                    // After '、' or '，' the pause is a fixed 0.5 s, whatever the delay.
                    case '、':
                    case '，':
                        var jicanTime = Time.realtimeSinceStartup + 0.5f;
                        while (!clicked && !skipping && Time.realtimeSinceStartup < jicanTime)
                        {
                            yield return null;
                        }
                        break;

                    case '。':
                    case '．':
                        // Sentence ends pause for five times the delay: 0.25 s at the default
                        // 0.05.
                        var touTime = Time.realtimeSinceStartup + delay * 5;
                        while (!clicked && !skipping && Time.realtimeSinceStartup < touTime)
                        {
                            yield return null;
                        }
                        break;

                    // A '?' or '!' followed by '！', '？' or '）' gets no pause at all, so '！？'
                    // pauses only after its last mark; otherwise it pauses like '。'.
                    case '?':
                    case '!':
                        if (n == '！' || n == '？' || n == '）')
                        {
                            break;
                        }
                        goto case '。';

                    case '？':
                    case '！':
                        if (n == '！' || n == '？' || n == '）')
                        {
                            break;
                        }
                        goto case '。';

                    case '（':
                        // An opening '（' pauses for ten times the delay.
                        var noteTime = Time.realtimeSinceStartup + delay * 10;
                        while (!clicked && !skipping && Time.realtimeSinceStartup < noteTime)
                        {
                            yield return null;
                        }
                        break;
                    default:
                        var waitTime = Time.realtimeSinceStartup + delay;
                        while (!clicked && !skipping && Time.realtimeSinceStartup < waitTime)
                        {
                            yield return null;
                        }
                        break;
                }

                // Once the text has more lines than lineCount, the label moves up by 36 units per
                // line over maxLine in 0.2 s. lineCount then rises, so each new line scrolls only
                // once.
                if (!skipping)
                {
                    var currentLines = content.text.ToCharArray().Count(ch => ch == '\n') + 1;
                    if (currentLines > lineCount)
                    {
                        // Clearing clicked here drops a click made during this character's pause,
                        // so typing goes on after the scroll.
                        clicked = false;
                        lineCount = currentLines;
                        iTween.Stop(content.gameObject);
                        iTween.MoveTo(
                            content.gameObject,
                            iTween.Hash(
                            "y", contentDefaultPos.y + 36 * (currentLines - maxLine),
                            "islocal", true,
                            "time", 0.2f));
                    }
                }
            }
        }

        if (skipping)
        {
            yield return new WaitForSeconds(defaultDelay);
        }
        else
        {
            // Clearing clicked before waiting means the click that hurried the typing does not
            // also close the line; a second click is needed.
            next.SetActive(true);
            clicked = false;
            while (!clicked)
            {
                yield return null; // wait
            }
            clicked = false;
        }

        // Clears the text and the name plate but leaves the window up for the next line; only
        // EndPlot lowers it.
        content.text = "";
        charNameLabel.text = "";
        title.SetActive(false);
        next.SetActive(false);
    }

    /// <summary>
    /// One registered character: the script name it was registered under, the resolved ranked name,
    /// its paperdoll and, in battle, its party.
    /// </summary>
    class EventCast
    {
        public EventCast(string charName, string actualName, UITexture paperdoll, PartyBehaviour party)
        {
            this.charName = charName;
            this.actualName = actualName;
            this.party = party;
            this.paperdoll = paperdoll;
        }

        public string charName
        { get; private set; }
        public string actualName
        { get; private set; }
        public UITexture paperdoll
        { get; private set; }

        public PartyBehaviour party
        { get; private set; }

        /// <summary>
        /// Jumps to x at once, keeping y and setting z to 0.
        /// </summary>
        public void SetPos(float x)
        {
            paperdoll.transform.localPosition = new Vector3(x, paperdoll.transform.localPosition.y, 0f);
        }

        /// <summary>
        /// Tweens only the local x, over time seconds with the named ease. It returns at once, so
        /// the plot does not wait for the move.
        /// </summary>
        public void MoveTo(float x, float time, string easetype)
        {
            iTween.MoveTo(paperdoll.gameObject,
                            iTween.Hash(
                            "x", x,
                            "islocal", true,
                            "easetype", easetype,
                            "time", time));
        }
    }
}
