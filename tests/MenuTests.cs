/*
 * Drives the game's menus through the Play and Engine helpers and checks the state they leave in
 * SaveData: building, sorting and validating parties, the trial's limits, saving on quit, and
 * loading broken or old-format save files. The tests share the save file on disk and the static
 * SaveData, so each one starts from NewSave, which deletes the file, loads a fresh save and writes
 * it back before any scene opens. OpenParty must follow NewSave, because the party screen needs
 * the chapter NewSave unlocks. Listed and Text read the open screen's panels and labels by object
 * name.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// A name alone gives rank 0, so "Rumia" is Rumia rank 0 and "Reimu 1" is Reimu rank 1; a name
    /// that is not a CharType throws from Enum.Parse.
    /// </summary>
    static CharID Id(string text)
    {
        var parts = text.Split(' ');
        return new CharID(Enum.Parse<CharType>(parts[0]), parts.Length > 1 ? int.Parse(parts[1]) : 0);
    }

    /// <summary>A new save with the party screen open (chapter 1-4) and these characters besides Reimu and Marisa.</summary>
    static void NewSave(params string[] chars)
    {
        // Deleting the file first makes Load start from a new save, and the final Save writes the
        // unlocks out so that a later SaveData.Load, as several tests do, reads them back.
        File.Delete(SaveData.filePath);
        SaveData.Load();
        SaveData.UnlockChapter(1, 4);
        foreach (var c in chars) SaveData.UnlockChar(Id(c));
        SaveData.Save();
    }

    static void OpenParty()
    {
        Play.Start("Title");
        Play.Click("Party");
        // Reimu's panel is always present on this screen, so its appearance marks the screen as
        // ready; a timeout fails the test here rather than in a later step.
        Assert.True(Play.Until(() => Play.Find("Reimu") != null));
    }

    /// <summary>The panels shown in the grid, left to right.</summary>
    static PartyMemberPanel[] Listed()
    {
        // Inactive panels are skipped, so a filter or a placed member drops out of the list;
        // sorting by x gives left-to-right order whatever the child order is.
        return Play.Find("Member Grid").transform.Cast<Transform>().Where(t => t.gameObject.activeSelf)
            .OrderBy(t => t.localPosition.x).Select(t => t.GetComponent<PartyMemberPanel>()).ToArray();
    }

    /// <summary>The text of a label, or of the label named child under it.</summary>
    static string Text(string name, string child = null)
    {
        var labels = Play.Find(name).GetComponentsInChildren<UILabel>();
        // With no child name the first label anywhere under the object is taken; First throws when
        // no label matches.
        return labels.First(l => child == null || l.name == child).text;
    }

    [Fact]
    public void PartyPlacesSwapsAndRemovesMembersAndDecideSavesTheLastParty()
    {
        NewSave("Rumia", "Cirno", "Meirin", "Sakuya", "Reimu 1");
        OpenParty();
        Assert.Equal(5, Listed().Length); // 7 unlocked, Reimu and Marisa already in slots 3 and 4
        foreach (var (c, slot) in new[] { ("Rumia", "Slot 1"), ("Cirno", "Slot 2"), ("Meirin", "Slot 5"), ("Sakuya", "Slot 6"), ("Reimu 1", "Slot 3") })
            Play.Drag(c, slot);
        Assert.Contains(Listed(), p => p.name == "Reimu"); // one of each character: Reimu★0 went back
        Play.Drag("Rumia", "Cirno"); // two slotted panels swap
        Play.Click("Sakuya", -2); // right click sends it back
        // The total goes from 84 without Sakuya to 106 with her back in Slot 6, so Sakuya's cost
        // here is 22.
        Assert.Equal("84", Text("Total Cost"));
        Play.Drag("Sakuya", "Slot 6");
        Assert.Equal("24", Text("Party 1 Status", "COST"));
        Assert.Equal("106", Text("Total Cost"));
        Play.Click("Decide");
        Assert.True(Play.Until(() => Play.Scene == "Title"));
        SaveData.Load();
        // Slots 1 to 6 in order: Rumia and Cirno traded places in the swap, so Cirno now leads and
        // Rumia is second.
        Assert.Equal(new[] { "Cirno 0", "Rumia 0", "Reimu 1", "Marisa 0", "Meirin 0", "Sakuya 0" },
            SaveData.lastSelectedParty.member.Select(m => m.ToString()));
    }

    [Fact]
    public void DecideRefusesAShortOrCostlyDeckWithItsDialog()
    {
        // These four high-rank characters plus Reimu and Marisa total 154, above the 120 that the
        // validation theory below still accepts.
        NewSave("Remilia 2", "Frandre 1", "Sakuya 2", "Patchouli 1");
        OpenParty();
        // With only Reimu and Marisa slotted, Decide shows the member-shortage dialog rather than
        // saving.
        Play.Click("Decide");
        Assert.True(Play.Shows("メンバー不足"));
        Play.Click("OK");
        foreach (var (c, slot) in new[] { ("Remilia 2", "Slot 1"), ("Frandre 1", "Slot 2"), ("Sakuya 2", "Slot 5"), ("Patchouli 1", "Slot 6") })
            Play.Drag(c, slot);
        Assert.Equal("154", Text("Total Cost"));
        // The total is drawn in a colour other than white once the cost goes over.
        Assert.NotEqual(Color.white, Play.Find("Total Cost").GetComponent<UILabel>().color);
        Play.Click("Decide");
        Assert.True(Play.Shows("コストオーバー"));
        // After a second of frames the scene is still Party: a refused deck never moves on.
        Engine.Run(1f);
        Assert.Equal("Party", Play.Scene);
    }

    [Theory]
    [InlineData("Remilia 2,Frandre,Sakuya,Patchouli,Daiyousei,Koakuma", DeckError.NoError)] // exactly 120
    [InlineData("Remilia 2,Frandre 1,Sakuya,Patchouli,Daiyousei,Koakuma", DeckError.CostOver)]
    [InlineData("Remilia 2,Frandre,Sakuya,Patchouli,Daiyousei,None", DeckError.NotEnough)]
    [InlineData("Remilia 2,Frandre,Sakuya,Patchouli,Daiyousei,Rumia 1", DeckError.NotEnough)] // no such rank
    public void DeckValidationCountsCostAndMembers(string members, DeckError expected)
    {
        var deck = new DeckData();
        var ids = members.Split(',').Select(Id).ToArray();
        // Exactly six ids are needed, or ids[i] throws; None leaves a slot empty, and a rank the
        // database lacks, as Rumia 1 in the last row, also counts as a missing member, while
        // Frandre 1 in place of Frandre pushes the exact 120 over.
        for (int i = 0; i < 6; i++) deck.member[i].Apply(ids[i]);
        Assert.Equal(expected, deck.Validate(CharDBAsset.Get()));
    }

    [Fact]
    public void GridSortsFiltersAndShowsTheDetail()
    {
        NewSave("Rumia", "Daiyousei", "Cirno", "Patchouli", "Koakuma");
        OpenParty();
        Play.Click("Sort Cost");
        // The first click sorts by cost ascending and a second click on the same button reverses
        // it.
        Assert.Equal(new[] { 10, 10, 12, 12, 22 }, Listed().Select(p => p.status.cost));
        Play.Click("Sort Cost");
        Assert.Equal(new[] { 22, 12, 12, 10, 10 }, Listed().Select(p => p.status.cost));
        Play.Click("Sort Stat"); // back to the stat sort (HP), then on to attack
        Play.Click("Sort Stat");
        Assert.Equal("攻撃", Text("Sort Stat"));
        // Attack values of the five panels, highest first.
        Assert.Equal(new[] { "9", "8", "7", "6", "5" }, Listed().Select(p => p.listStatLabel.text));
        Play.Click("Sort Name"); // series order
        Play.Click("Sort Name"); // name order, by reading
        Assert.Equal(new[] { "Koakuma", "Daiyousei", "Cirno", "Patchouli", "Rumia" }, Listed().Select(p => p.name));
        Play.Find("Skill Filter").GetComponent<UIPopupList>().value = "格闘";
        // Only Cirno has a skill of that type; setting the popup to 指定なし clears the filter and all
        // five come back.
        Assert.Equal(new[] { "Cirno" }, Listed().Select(p => p.name));
        Play.Find("Skill Filter").GetComponent<UIPopupList>().value = "指定なし";
        Assert.Equal(5, Listed().Length);

        var detail = Play.Find("Detail").GetComponent<UITexture>();
        Engine.Run(1f);
        Assert.True(detail.transform.localPosition.x < 0f && !detail.GetComponent<Collider2D>().enabled); // idle, out of sight
        // A double click on a panel fills the detail and slides it in until it reaches x 0, within
        // two seconds.
        Play.Click("Patchouli", -1, "OnDoubleClick");
        Assert.True(Play.Until(() => detail.transform.localPosition.x == 0f, 2f));
        Assert.Equal("火水木金土符「賢者の石」", Text("Detail", "Speca"));
        Assert.True(detail.mainTexture && detail.GetComponent<Collider2D>().enabled);
        Play.Click("Detail");
        Assert.True(Play.Until(() => !detail.mainTexture, 2f)); // slid away, then its texture unloaded
        Assert.True(detail.transform.localPosition.x < 0f);
    }

    [Fact]
    public void TheTrialRefusesSavedPartiesOnmyoAndChallenge()
    {
        NewSave("Rumia", "Cirno", "Meirin", "Sakuya");
        OpenParty();
        // Each of the three buttons gives the same trial dialog, which must be closed before the
        // next click.
        foreach (var button in new[] { "Save", "Load", "Onmyo" })
        {
            Play.Click(button);
            Assert.True(Play.Shows("体験版では使用できません"));
            Play.Click("OK");
        }
        // No party was stored, so the refused Save really did nothing.
        Assert.Equal(0, SaveData.savedPartyCount);
        Play.Click("Back");
        Assert.True(Play.Until(() => Play.Scene == "Title"));
        // Chapter 6-5 is set directly, as the unlock test below does, and Challenge is still
        // refused in the trial.
        SaveData.UnlockChapter(6, 5);
        Play.Click("Challenge");
        Assert.True(Play.Shows("選択不可能"));
        Engine.Run(1f);
        Assert.Equal("Title", Play.Scene);
    }

    [Fact]
    public void HoveringASkillIconInTheLauncherShowsItsTooltip()
    {
        // The Party scene runs in a launcher from these script lines; the returned screen is what
        // its show line printed.
        var screen = Play.Launch("Party", "wait 1", "hover \"Party 2 Status/Skill 2\"", "show");
        Assert.Contains("Skill 2 [tooltip \"■[b]レーザー[/b]\\n力を溜めて", screen);
    }

    [Fact]
    public void ALauncherDropOnAFilledSlotLandsOnTheMemberLyingThere()
    {
        // Reimu sits in Slot 3: Marisa dropped there lands on Reimu's panel, and the two swap.
        var screen = Play.Launch("Party", "wait 1", "drag Marisa \"Slot 3\"", "show");
        // The screen dump lists each panel under the path of its slot, so these two lines prove
        // the swap.
        Assert.Contains("Slot 3/Marisa/", screen);
        Assert.Contains("Slot 4/Reimu/", screen);
    }

    [Fact]
    public void QuitSavesAndASecondStartReadsBackNameOptionsPartyAndUnlocks()
    {
        NewSave();
        Play.Start("Title");
        // These values are set without a Save, so only Quit can have written them to the file that
        // the second Load reads.
        SaveData.playerName = "ようむ";
        SaveData.volumeBGM = 0.7f;
        SaveData.alwaysShowMiniMap = true;
        SaveData.UnlockChar(Id("Rumia"));
        var deck = SaveData.lastSelectedParty;
        deck.member[0].Apply(Id("Rumia"));
        SaveData.lastSelectedParty = deck;
        Play.Click("Quit");
        // Quit asks the engine to end the program after saving.
        Assert.True(Engine.quitRequested);

        SaveData.Load();
        Assert.Equal(("ようむ", 0.7f, true), (SaveData.playerName, SaveData.volumeBGM, SaveData.alwaysShowMiniMap));
        OpenParty();
        // The second start shows the carried deck: Rumia's panel is the first child of Slot 1.
        Assert.Equal("Rumia", Play.Find("Slot 1").transform.GetChild(0).name);
    }

    [Fact]
    public void UnlockFlagsKeepTheirBitsAndTheTrialLimits()
    {
        NewSave();
        Assert.True(SaveData.IsPartyBuildUnlocked());
        SaveData.UnlockChapter(1, 32); // bit 31
        Assert.True(SaveData.IsChapterUnlocked(1, 32));
        // Setting the top bit leaves its neighbour clear, so chapter numbers map to separate bits
        // with no spill.
        Assert.False(SaveData.IsChapterUnlocked(1, 31));
        // The false third argument clears chapter 1-4, and party building locks with it.
        SaveData.UnlockChapter(1, 4, false);
        Assert.False(SaveData.IsPartyBuildUnlocked());
        SaveData.OpenAchivement(1, 2, 3, true);
        Assert.True(SaveData.IsAchivementOpen(1, 2, 3));
        // Only the first index differs, yet the flag is not open there: each index counts.
        Assert.False(SaveData.IsAchivementOpen(2, 2, 3));

        // The trial: scenarios past the first, characters past the 11th and stages past the 4th stay
        // locked even when their flags are set; the onmyo editor and challenge mode never open.
        SaveData.UnlockChapter(2, 1);
        SaveData.UnlockChapter(4, 2);
        SaveData.UnlockChapter(6, 5);
        Assert.False(SaveData.IsScenarioUnlocked(2) || SaveData.IsOnmyoBuildUnlocked() || SaveData.IsChallengeModeUnlocked());
        SaveData.UnlockChar(Id("Letty"));
        SaveData.UnlockChar(Id("Frandre"));
        SaveData.UnlockChar(new CharID(CharType.Zako, 0));
        // IsCharUnlocked checks the trial limit as well as the flag, so Letty and Zako stay locked
        // though both were unlocked just above.
        Assert.Equal(new[] { false, true, false }, new[] { "Letty", "Frandre", "Zako" }.Select(c => SaveData.IsCharUnlocked(Id(c))));
        Assert.False(SaveData.IsStageSelectable("FoggyLake"));
        SaveData.UnlockStage("Koumakan Hall");
        SaveData.UnlockStage("Alice House");
        // Random is always selectable; Koumakan Hall opens once unlocked, Alice House stays shut
        // past the trial, and FoggyLake above was never unlocked.
        Assert.Equal(new[] { true, true, false }, new[] { "Random", "Koumakan Hall", "Alice House" }.Select(SaveData.IsStageSelectable));
    }

    [Fact]
    public void ReplayingAnUnlockKeepsEarlierUnsavedProgressToSave()
    {
        NewSave();
        SaveData.OpenAchivement(1, 1, 2, true); // a new achievement in a replayed chapter
        SaveData.UnlockChapter(1, 4); // the next chapter, open since the first play
        SaveData.Save();
        SaveData.Load();
        // The earlier unsaved achievement survived the repeated chapter unlock and the Save.
        Assert.True(SaveData.IsAchivementOpen(1, 1, 2));
    }

    [Fact]
    public void ABrokenSaveFileFallsBackToANewSave()
    {
        NewSave("Rumia");
        SaveData.playerName = "ちぇん";
        SaveData.Save();
        var bytes = File.ReadAllBytes(SaveData.filePath);
        File.WriteAllBytes(SaveData.filePath, bytes.Take(bytes.Length / 2).ToArray());
        // Half a file fails to load, and Load returns false and falls back to a new save: no name,
        // no unlocks, and isDirty set so that it is written out again.
        Assert.False(SaveData.Load());
        Assert.Equal("", SaveData.playerName);
        Assert.False(SaveData.IsPartyBuildUnlocked() || SaveData.IsCharUnlocked(Id("Rumia")));
        Assert.True(SaveData.isDirty);
        // one that holds an object that is no part of a save
        using (var file = new CryptoStream(File.Create(SaveData.filePath), DES.Create().CreateEncryptor(Encoding.ASCII.GetBytes("SAVE_KEY"), Encoding.ASCII.GetBytes("SAVE_IV_")), CryptoStreamMode.Write))
            new BinaryFormatter().Serialize(file, new Hashtable());
        // A file that decrypts and deserializes but holds a Hashtable rather than a save is
        // refused the same way.
        Assert.False(SaveData.Load());
        Assert.Equal("", SaveData.playerName);
    }

    [Fact]
    public void AnOldSaveIsCarriedOverWhenThereIsNoNewOne()
    {
        // The old format's file lives under the roaming application-data folder, outside
        // SaveData.filePath, and is deleted in the finally below.
        var path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/JALDADOR/thbsave.dat";
        var game = typeof(SaveData).Assembly;
        object Make(string type) => Activator.CreateInstance(game.GetType(type), true);
        void Set(object o, string field, object value) => o.GetType().GetField(field, (System.Reflection.BindingFlags)52).SetValue(o, value);
        var old = Make("SaveFile");
        Set(old, "playerName", "あや");
        Set(old, "volumeBGM", 0.33f);
        Set(old, "startWithBirdview", true);
        var unlocked = new BitArray(256);
        unlocked[6] = unlocked[41] = true; // Cirno★0; Wriggle, past the trial
        Set(old, "charUnlock", unlocked);
        var parties = Array.CreateInstance(game.GetType("DeckSaveData"), 10);
        for (int i = 0; i < 10; i++)
        {
            var party = Make("DeckSaveData");
            Set(party, "isEmpty", false); // each was filled once
            // Old member indices 1, 2, 4, 5, 6 and 64 are expected to map to Reimu 1, Marisa 0,
            // Rumia 0, Daiyousei 0, Cirno 0 and Sakuya 2; the nine parties of all -1 count as
            // empty though isEmpty is false, leaving one saved party.
            Set(party, "member", i == 3 ? new[] { 1, 2, 4, 5, 6, 64 } : Enumerable.Repeat(-1, 6).ToArray());
            parties.SetValue(party, i);
        }
        Set(old, "partyData", parties);
        var flags = old.GetType().GetField("chapterFlags", (System.Reflection.BindingFlags)36).GetValue(old);
        // This single chapter flag is what makes IsPartyBuildUnlocked true after the carry-over.
        flags.GetType().GetProperty("Item").SetValue(flags, true, new object[] { (short)0, 3 });
        var orbs = Enumerable.Range(0, 11).Select(_ => new OnmyoDama.Settings()).ToArray();
        orbs[1].YIN = 2; // old slot 1 is the new slot 0
        orbs[1].YAN = 3;
        Set(old, "onmyoSaveData", orbs);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        try
        {
            using (var stream = new CryptoStream(File.Create(path), DES.Create().CreateEncryptor(Encoding.ASCII.GetBytes("YOUR_KEY"), Encoding.ASCII.GetBytes("YOUR_IV_")), CryptoStreamMode.Write))
                new BinaryFormatter().Serialize(stream, old);
            File.Delete(SaveData.filePath);
            SaveData.Load();
            Assert.True(SaveData.isOverrided);
            // The volume 0.33 comes back as 0.4, not as stored, and the old startWithBirdview
            // arrives as autoBirdview.
            Assert.Equal(("あや", 0.4f, true), (SaveData.playerName, SaveData.volumeBGM, SaveData.autoBirdview));
            Assert.Equal(1, SaveData.savedPartyCount);
            var party = SaveData.GetSavedParty(0);
            // The carried party gets a generated name.
            Assert.Equal("パーティ 1", party.name);
            Assert.Equal(new[] { "Reimu 1", "Marisa 0", "Rumia 0", "Daiyousei 0", "Cirno 0", "Sakuya 2" }, party.member.Select(m => m.ToString()));
            Assert.Equal(CharType.None, SaveData.lastSelectedParty.member[0].type); // the trial preselects none
            Assert.True(SaveData.IsCharUnlocked(Id("Cirno")) && SaveData.IsPartyBuildUnlocked());
            // Wriggle's bit was set, but the trial's character limit still applies to carried
            // unlocks.
            Assert.False(SaveData.IsCharUnlocked(Id("Wriggle")));
            // The values from old slot 1 land in slot 0, and slot 0 is also the one selected.
            Assert.Equal((2, 3, 0), (SaveData.GetOnmyoDama(0).yin, SaveData.GetOnmyoDama(0).yan, SaveData.lastSelectedOnmyoSlot));
            // The first start after the carry-over takes its unlocks, saves, and goes on to Title without the name prompt.
            Play.Start("Logo");
            Assert.True(Play.Until(() => Play.Scene == "Title", 10f, realTime: true));
            Assert.False(SaveData.isOverrided || SaveData.isDirty);
        }
        finally
        {
            // Removing the old file and clearing isOverrided keep later tests from carrying it
            // over again.
            File.Delete(path);
            SaveData.isOverrided = false;
        }
    }
}
