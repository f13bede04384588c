/*
 * Drives scenario mode end to end through the Play helpers. Each test resets the save file,
 * unlocks what it needs, clicks through screens, fights or replays plots, and then checks both
 * what is shown and what SaveData holds. RunPlot feeds raw pipe-separated commands to a fresh
 * cut-in, so command parsing can be checked without a battle. The last tests call EventData and
 * EventTrigger directly to pin down which triggers fire for a given party, time, target and flag
 * state. All tests share the static SaveData and the save file on disk, which is why most begin
 * with NewSave.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using T = CharType;
using Target = EventTrigger.Target;

public class ScenarioTests
{
    /// <summary>
    /// The tests rely on Load of a missing file to give a fresh save, so unlocks and achievements
    /// from earlier tests cannot leak in.
    /// </summary>
    static void NewSave()
    {
        File.Delete(SaveData.filePath);
        SaveData.Load();
    }

    /// <summary>
    /// Every member gets rank 0, so Party(T.Marisa) stands for the base-rank character only.
    /// </summary>
    static CharStatus[] Party(params T[] types)
    {
        return types.Select(t => new CharStatus { charID = new CharID(t, 0) }).ToArray();
    }

    /// <summary>
    /// Rank defaults to 0; passing 1 builds the ranked variant that a rank-0 trigger must not
    /// match.
    /// </summary>
    static CharStatus Char(T type, int rank = 0)
    {
        return new CharStatus { charID = new CharID(type, rank) };
    }

    /// <summary>The plot's lines as the cut-in shows them, each one clicked on; the scene is the Scenario screen (no battle).</summary>
    static List<string> RunPlot(params string[] commands)
    {
        // Each string is split on '|' into its params, so "アンロック|チルノ|1" becomes three params.
        var plot = new PlotData { commands = commands.Select(c => new PlotCommand { param = c.Split('|') }).ToArray() };
        // Clones the event manager's cut-in template under the UI root; the Step below gives the
        // clone a frame before BeginPlot is called on it.
        var cutIn = NGUITools.AddChild(Object.FindObjectOfType<UIRoot>().gameObject, EventManager.instance.eventCutIn.gameObject).GetComponent<EventCutIn>();
        Engine.Step();
        cutIn.BeginPlot(plot, EventData.FindTrigger(0, 0, 10));
        var lines = new List<string>();
        // Talk clicks through each shown line until the cut-in reports done, collecting the text
        // in order.
        Assert.True(Play.Talk(() => cutIn.isDone, lines));
        return lines;
    }

    [Fact]
    public void ScenarioScreenOpensScenarioOneShowsChapterInfoAndShakesLockedScenarios()
    {
        NewSave();
        // Only chapter 1-2 is unlocked and only flag 3 of chapter 1-1 is open, which the chapter
        // list and the flag buttons below must reflect.
        SaveData.UnlockChapter(1, 2);
        SaveData.OpenAchivement(1, 1, 3, true);
        Play.Start("Scenario");
        // Scenario 2 is still locked, so clicking it twice only starts an iTween shake on its
        // parent and opens no chapter list.
        Play.Click("Scenario 2");
        Play.Click("Scenario 2");
        Assert.NotNull(Play.Find("Scenario 2").transform.parent.GetComponent<iTween>());
        Assert.Null(Play.Find("Chapter 2-1"));
        Play.Click("Scenario 1");
        Play.Click("Scenario 1");
        Assert.NotNull(Play.Find("Chapter 1-2"));
        // Chapter 1-3 was never unlocked, so the list stops at 1-2.
        Assert.Null(Play.Find("Chapter 1-3"));
        Assert.True(Play.Until(() => Play.Shows("本陣を攻撃すれば勝利だ。")));
        Assert.Equal("Stage Hakurei", Play.Find("Stage Name").GetComponent<UISprite>().spriteName);
        // One of the chapter's five flags is open: 1 / 5 = 20 percent.
        Assert.Equal("20", Play.Find("Progress").GetComponent<UILabel>().text);
        Assert.Equal(new[] { "flag off", "flag off", "flag on", "flag off", "flag off" },
            Enumerable.Range(1, 5).Select(i => Play.Find(i.ToString()).GetComponent<UIButton>().normalSprite));
        // The chapter has five achievements, so there is no sixth flag button.
        Assert.Null(Play.Find("6"));
        Play.Click("5");
        Assert.NotNull(Play.Find("Face 2"));
        Assert.Equal(BattleDataAsset.Get().charDB.GetCharStatus(new CharID(T.Marisa, 0)).faceIcon, Play.Find("Face 2").GetComponentInChildren<UITexture>().mainTexture);
        Play.Click("Back");
        Play.Click("Back");
        Assert.Equal("Title", Play.Scene);
        // Leaving through Back twice must also tear down the EventManager.
        Assert.False(EventManager.exists);
    }

    [Fact]
    public void ChapterWonOpensItsFlagsSavesAndMarksTheNextChapterNew()
    {
        NewSave();
        Play.Start("Scenario");
        Play.Click("Scenario 1");
        Play.Click("Decide");
        Assert.True(Play.Until(() => Play.Scene == "PreMatch" && Play.Shows("今日は部隊")));
        Play.Click("Talk Window");
        Assert.True(Play.Shows("今日は部隊の動かし方を確かめるわ。"));
        Play.Click("Next");
        Assert.True(Play.Until(() => Play.Shows("相手も同じ")));
        Play.Click("Skip");
        Assert.True(Play.Until(() => Play.Scene == "Matching" && Play.Find("Decide") != null));
        Play.Click("Decide");
        // With skip on, Talk runs through the pre-battle lines until the battle clock has started.
        Assert.True(Play.Talk(() => BattleManager.exists && BattleTime.time > 0f, skip: true));
        var battle = BattleManager.instance;
        Assert.Equal("Hakurei", Play.Scene);
        Assert.Equal("練習相手", BattleDataAsset.Get().teamName[1]);
        // the chapter's outposts keep their weakness (absorb -300 given for 0 s) the whole battle
        Play.Skip(100f);
        // The enemy outposts still absorb -300 after 100 s of skipped time.
        Assert.Equal(-300, battle.outposts[1, 1].status.damageAbsorb);
        var ally = battle.parties[0, 1];
        var enemy = battle.parties[1, 1];
        // A 1-point hit opens flag 2, a killing blow opens flag 3, and hitting and then destroying
        // the enemy outpost opens flag 4 and wins the chapter.
        enemy.Damage(ally, 1);
        Assert.True(Play.Talk(() => SaveData.IsAchivementOpen(1, 1, 2), skip: true));
        enemy.Damage(ally, 100000);
        Assert.True(Play.Talk(() => SaveData.IsAchivementOpen(1, 1, 3), skip: true));
        battle.outposts[1, 1].Damage(ally, 1);
        Assert.True(Play.Talk(() => SaveData.IsAchivementOpen(1, 1, 4), skip: true));
        battle.outposts[1, 1].Damage(ally, 100000);
        Assert.True(Play.Talk(() => Play.Scene == "Scenario" && Play.Find("Scenario Menu") != null, skip: true, seconds: 120f));

        Assert.Contains(Play.Find("Chapter 1-2").transform.Cast<Transform>(), t => t.name == "New Sign(Clone)");
        // Reloading from disk makes the checks below test what was saved, not what stayed in
        // memory.
        SaveData.Load();
        Assert.True(SaveData.IsChapterUnlocked(1, 2));
        Assert.All(Enumerable.Range(1, 5), i => Assert.True(SaveData.IsAchivementOpen(1, 1, i)));
    }

    [Fact]
    public void ChapterLostRevertsWhatTheBattleOpened()
    {
        NewSave();
        // Saving right after NewSave puts a fresh save on disk before the battle opens anything.
        SaveData.Save();
        var battle = Play.Chapter(1);
        battle.parties[1, 1].Damage(battle.parties[0, 1], 1);
        Assert.True(Play.Talk(() => SaveData.IsAchivementOpen(1, 1, 2), skip: true));
        // The enemy destroys the player's own outpost [0, 1], so the chapter is lost.
        battle.outposts[0, 1].Damage(battle.parties[1, 1], 100000);
        Assert.True(Play.Talk(() => Play.Scene == "Scenario" && Play.Find("Scenario Menu") != null, skip: true, seconds: 120f));
        // The flag opened during the lost battle and the next chapter's unlock are both gone
        // afterwards.
        Assert.False(SaveData.IsAchivementOpen(1, 1, 2));
        Assert.False(SaveData.IsChapterUnlocked(1, 2));
    }

    [Fact]
    public void ScriptedEnemySpellCardIsCastByTheAIWithItsTalk()
    {
        NewSave();
        SaveData.UnlockChapter(1, 2);
        var battle = Play.Chapter(2);
        // Side 1 is the enemy; it gets 20 power so it can cast its spell card.
        battle.AddSpecaPower(1, 20);
        // the player's party goes out into the reach of the enemy's マスタースパーク (the walk there skipped)
        var party = (PartyBehaviour)battle.battleCamera.target;
        Play.Mouse(5f, 0f);
        Play.Key("Move");
        Play.Skip(5f);
        Assert.True(Play.Until(() => !party.isInBase));
        party.JumpTo(new Vector3(5f, 0f, 0f));
        var lines = new List<string>();
        // Steps at most 6000 frames of 1/60 s, which is 100 s of game time. Each frame collects
        // any talk until no Next button is left, and the loop stops as soon as the warning line
        // has been seen.
        for (int i = 0; i < 6000 && !lines.Contains("相手も撃ってくるぞ。範囲から逃げろ！"); i++)
        {
            Play.Skip(1 / 60f);
            Play.Talk(() => Play.Find("Next") == null, lines);
        }
        Assert.Contains("相手も撃ってくるぞ。範囲から逃げろ！", lines);
    }

    [Theory]
    [InlineData(1, T.None, T.None)]
    [InlineData(3, T.Cirno, T.Daiyousei)]
    public void BeforePartyBuildingTheFirstPartyIsForced(int chapter, T first, T second)
    {
        NewSave();
        SaveData.UnlockChapter(1, 2);
        SaveData.UnlockChapter(1, 3);
        Play.Chapter(chapter, battle: false);
        var data = EventManager.instance.battleData;
        // An empty slot has no status, so ?. and ?? map it to T.None. Chapter 1 leaves slots 0 and
        // 1 empty, while chapter 3 forces Cirno and Daiyousei into them; slots 2 and 3 are always
        // Reimu and Marisa.
        Assert.Equal(new[] { first, second, T.Reimu, T.Marisa }, Enumerable.Range(0, 4).Select(i => data.GetCharStatus(i)?.charID.type ?? T.None));
        Assert.Equal(chapter == 1 ? "練習相手" : "湖の妖精たち", data.teamName[1]);
        // Unloading keeps the event from staying loaded into later tests.
        EventManager.instance.UnloadEvent();
    }

    [Fact]
    public void WinningChapterThreeOpensChapterFourPartyBuildingAndNetworkPlay()
    {
        NewSave();
        SaveData.UnlockChapter(1, 2);
        SaveData.UnlockChapter(1, 3);
        Play.Start("Title");
        Play.Click("Party");
        // Party building is refused before chapter 3 has been won.
        Assert.True(Play.Shows("選択不可能"));
        Play.Chapter(3, battle: false);
        // Runs the sequence of trigger (0, 2, 2) directly instead of fighting the battle.
        var seq = new EventManager.EventSequence(new[] { EventData.FindTrigger(0, 2, 2) });
        EventManager.instance.StartCoroutine(seq.Action());
        var lines = new List<string>();
        Assert.True(Play.Talk(() => seq.isDone, lines));
        EventManager.instance.UnloadEvent();
        Assert.Contains("チャプター「門の前」が\nアンロックされました", lines);
        Assert.True(SaveData.IsPartyBuildUnlocked());
        Assert.True(SaveData.IsCharUnlocked(new CharID(T.Cirno, 0)));
        Assert.True(SaveData.IsAchivementOpen(1, 3, 3));
        Play.Start("Scenario");
        Play.Click("Scenario 1");
        Play.Click("Chapter 1-4");
        Play.Click("Decide");
        // With party building unlocked, deciding on chapter 1-4 leads to the Party scene.
        Assert.Equal("Party", Play.Scene);
        Play.Start("Title");
        Play.Click("Network");
        Assert.Equal("Lobby", Play.Scene);
    }

    [Fact]
    public void UnlockGaugeAndUnknownCommandsShowTheirMessages()
    {
        NewSave();
        Play.Start("Scenario");
        var lines = RunPlot(
            "アンロック|チルノ|1",
            "アンロック|ルーミア",
            "アンロック|シナリオ|2|1",
            "アンロック|誰か|0",
            "スペカゲージ|味方|30",
            "パラメータ|霊夢|攻撃力|強い|5|上がった",
            "パラメータ|霊夢|攻撃力|10|5|攻撃力が上がった！",
            "踊る|霊夢");
        Assert.Equal(new[] {
            "チルノ★が使用可能になりました",
            "ルーミアが使用可能になりました",
            "シナリオ「シナリオ2」がアンロックされました",
            "不明なコマンド:アンロック|誰か|0",
            "自軍のパワーゲージが 30 増加した！",
            "不明なコマンド:パラメータ|霊夢|攻撃力|強い|5|上がった",
            "攻撃力が上がった！",
            "不明なコマンド:踊る|霊夢" }, lines);
        Assert.True(SaveData.IsCharUnlocked(new CharID(T.Cirno, 1)));
        // The scenario unlock shows its message but leaves scenario 2 locked.
        Assert.False(SaveData.IsScenarioUnlocked(2));
        // Cirno rank 1 is already unlocked, so the same command shows nothing at all.
        Assert.Empty(RunPlot("アンロック|チルノ|1"));
    }

    [Fact]
    public void ParameterCommandsReviveTheirTargetAndChangeIt()
    {
        NewSave();
        var battle = Play.Chapter(1);
        var enemy = battle.parties[1, 1];
        // The enemy is killed first so the parameter command has a dead target to revive.
        enemy.Damage(null, 100000);
        Assert.True(enemy.isDead);
        var cutIn = NGUITools.AddChild(battle.hud.gameObject, EventManager.instance.eventCutIn.gameObject).GetComponent<EventCutIn>();
        Engine.Step();
        var power = battle.GetSpecaPower(0);
        cutIn.BeginPlot(new PlotData { commands = new[] { "パラメータ|敵1|攻撃力|-5|30|下がった", "スペカゲージ|味方|2" }.Select(c => new PlotCommand { param = c.Split('|') }).ToArray() }, EventData.FindTrigger(0, 0, 10));
        Assert.True(Play.Talk(() => cutIn.isDone));
        Assert.True(enemy.isAlive);
        Assert.NotNull(enemy.GetComponent<DebuffATK>());
        // The gauge command's 2 must raise side 0's power above the value read before the plot
        // ran.
        Assert.True(battle.GetSpecaPower(0) > power);
    }

    [Fact]
    public void BattleTriggersAreThoseWhoseMembersAreAllInTheParty()
    {
        // Returns the index of each trigger that matches the given party in the given chapter.
        int[] Indices(int chapter, params T[] party) => EventData.AggregateForBattle(0, chapter, Party(party)).Select(t => t.id.index).ToArray();
        Assert.Equal(new[] { 0, 1, 2, 3 }, Indices(0, T.Reimu, T.Marisa));
        // Chapter 0's triggers match Reimu and Marisa but do not match once Cirno and Daiyousei
        // join.
        Assert.Empty(Indices(0, T.Reimu, T.Cirno, T.Marisa, T.Daiyousei));
        Assert.Equal(new[] { 1, 50 }, Indices(2, T.Reimu, T.Marisa));
        // With Cirno and Daiyousei added, chapter 2 also yields trigger 0.
        Assert.Equal(new[] { 0, 1, 50 }, Indices(2, T.Cirno, T.Daiyousei, T.Reimu, T.Marisa));
        Assert.Equal(new[] { 6 }, EventData.AggregateForWin(0, 5, Party(T.Cirno)).Select(t => t.id.index));
        Assert.Empty(EventData.AggregateForWin(0, 3, Party(T.Marisa)));
        // Five achievements, the same count shown as flag buttons in the Scenario screen.
        Assert.Equal(5, EventData.GetAchivementNum(0, 0));
    }

    [Fact]
    public void TriggersHitOnlyInTheirWindowOnTheirTargetForTheirMember()
    {
        var survive = EventData.FindTrigger(0, 3, 3);
        var friends = Party(T.Reimu, T.Meirin);
        // The window is 80 ≤ t < 161: 79 and 161 miss, 80 and 160.9 hit.
        Assert.Equal(new[] { false, true, true, false }, new[] { 79f, 80f, 160.9f, 161f }.Select(t => survive.IsHitAutoTrigger(t, friends, new Target[0])));
        // The trigger needs both members, so Reimu alone does not match, and neither does no
        // party.
        Assert.False(survive.IsHitAutoTrigger(100f, Party(T.Reimu), new Target[0]));
        Assert.False(survive.IsHitAutoTrigger(100f));

        var defeat = EventData.FindTrigger(0, 3, 4);
        Assert.True(defeat.IsHitDefeat(130f, Char(T.Reimu), Target.EnemyParty2));
        Assert.False(defeat.IsHitDefeat(130f, Char(T.Reimu), Target.EnemyParty1));
        Assert.False(defeat.IsHitDefeat(130f, Char(T.Marisa), Target.EnemyParty2));
        // At 100 s the defeat trigger is outside its window; the next line shows it ignores
        // attacks.
        Assert.False(defeat.IsHitDefeat(100f, Char(T.Reimu), Target.EnemyParty2));
        Assert.False(defeat.IsHitAttack(130f, Char(T.Reimu), Target.EnemyParty2));

        var spell = EventData.FindTrigger(0, 1, 1);
        Assert.True(spell.IsHitSpellcard(10f, Char(T.Marisa), Target.EnemyParty1));
        // A rank-1 Marisa does not match a trigger written for rank 0.
        Assert.False(spell.IsHitSpellcard(10f, Char(T.Marisa, 1), Target.EnemyParty1));
        Assert.False(spell.IsHitSpellcard(10f, Char(T.Marisa), Target.EnemyParty2));

        var cast = EventData.FindTrigger(0, 2, 50);
        Assert.True(cast.IsCastingSpellcardByEnemy(0f, Target.EnemyParty2));
        Assert.False(cast.IsCastingSpellcardByEnemy(0f, Target.EnemyParty1));

        var attack = EventData.FindTrigger(0, 3, 2);
        Assert.True(attack.IsHitAttack(5f, Char(T.Reimu), Target.EnemyHomebase));
        // After Used, the same attack no longer hits.
        attack.Used();
        Assert.False(attack.IsHitAttack(5f, Char(T.Reimu), Target.EnemyHomebase));
    }

    [Fact]
    public void EventFlagPreconditionsNeedAFlagOpenedInThisChapter()
    {
        NewSave();
        var homebase = EventData.FindTrigger(0, 0, 3);
        // Starts from no open flags, so the homebase attack trigger fails its precondition.
        EventData.ClearFlags();
        Assert.False(homebase.IsHitAttack(5f, Char(T.Reimu), Target.EnemyHomebase));
        EventData.OpenFlag(EventData.FindTrigger(0, 0, 2));
        Assert.True(homebase.IsHitAttack(5f, Char(T.Reimu), Target.EnemyHomebase));
        // Opening trigger (0, 0, 2) also opens achievement (1, 1, 3) in the save.
        Assert.True(SaveData.IsAchivementOpen(1, 1, 3));
        // A flag opened in chapter 1 makes the chapter-0 precondition fail again.
        EventData.OpenFlag(EventData.FindTrigger(0, 1, 0));
        Assert.False(homebase.IsHitAttack(5f, Char(T.Reimu), Target.EnemyHomebase));
        // A trigger built here with a flag condition; it casts only once (0, 0, 2) has been
        // reopened.
        var cast = new EventTrigger(0, 0, 0, 60, new PermanentCharID[0], 0f, 250f, new[] { EventTrigger.Condition.PreSpellcardEnemy, EventTrigger.Condition.Event03 });
        Assert.False(cast.IsCastingSpellcardByEnemy(5f, Target.EnemyParty2));
        EventData.OpenFlag(EventData.FindTrigger(0, 0, 2));
        Assert.True(cast.IsCastingSpellcardByEnemy(5f, Target.EnemyParty2));
    }
}
