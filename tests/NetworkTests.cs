/*
 * Plays networked games between this process and launchers started in other processes, checking
 * the lobby, room, match and RPC encoding end to end. The constructor writes this process's save
 * as player Me with the test's master server and port, and each Peer writes its own save under a
 * separate HOME before starting its launcher, so both sides have a name and a valid party. A
 * Peer's typed script lines drive its launcher, and its printed screen is searched by Saw; this
 * process waits with Live, which runs frames in real time. Dispose quits the launchers first, then
 * shuts down this process's network.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// Network play: this process is one player, a launcher in its own process and home the other.
/// Each test has its own room list (master-server key) and ports.
/// </summary>
public class NetworkTests : IDisposable
{
    static readonly System.Random random = new System.Random();
    /// <summary>
    /// xUnit creates a new instance for every test, so each test draws its own master-server port
    /// and listen port; the listen range stays below the master range.
    /// </summary>
    readonly string master = "203.0.113.10:" + random.Next(30000, 60000);
    readonly int port = random.Next(20000, 29000);
    readonly List<Peer> peers = new List<Peer>();

    public NetworkTests()
    {
        // Runs with a null home, so it prepares this process's own save and does not reload
        // afterwards.
        Prepare(null, "Me", port);
    }

    public void Dispose()
    {
        // Peers quit first, before this process's server goes down.
        peers.ForEach(p => p.Dispose());
        NetworkManager.Shutdown();
        Network.Disconnect();
        Engine.Step();
        Engine.Step();
    }

    /// <summary>A save (this process's, or a launcher's in home) with a name, this test's room list and port, and a valid party.</summary>
    void Prepare(string home, string name, int listenPort, bool validParty = true)
    {
        // The current save is written before HOME changes, so the reload at the end restores it
        // unchanged.
        var mine = Environment.GetEnvironmentVariable("HOME");
        SaveData.Save();
        // SaveData.filePath follows HOME here, so with a peer's home every file operation below
        // works on that peer's save.
        if (home != null) Environment.SetEnvironmentVariable("HOME", home);
        try
        {
            if (File.Exists(SaveData.filePath)) File.Delete(SaveData.filePath);
            SaveData.Load();
            SaveData.playerName = name;
            SaveData.masterServerIP = master;
            SaveData.listenPort = listenPort;
            SaveData.UnlockChapter(1, 4);
            if (validParty)
            {
                var deck = new DeckData();
                // The six cheapest rank-0 characters among types up to 11, so the deck stays
                // inside the trial's first characters; Deck below makes the same pick.
                var cheap = CharDBAsset.Get().db.Where(c => c.charID.rank == 0 && (int)c.charID.type <= 11).OrderBy(c => c.cost).Take(6).ToArray();
                for (int i = 0; i < 6; i++) deck.member[i] = cheap[i].charID;
                SaveData.lastSelectedParty = deck;
            }
            SaveData.Save();
        }
        finally
        {
            // HOME is restored even when preparing fails, so this process never keeps a peer's
            // save path.
            Environment.SetEnvironmentVariable("HOME", mine);
        }
        // Load under the peer's HOME replaced the static state, so this process's own save is
        // loaded back.
        if (home != null) SaveData.Load();
    }

    /// <summary>The other player: the launcher at a scene, fed typed lines, its printed screen kept.</summary>
    sealed class Peer : IDisposable
    {
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        readonly string home;

        public Peer(NetworkTests test, string name, string scene, params string[] lines)
        {
            // The folder is unique to this process and peer name; one left from an earlier run is
            // removed first.
            home = Path.Combine(Path.GetTempPath(), "game-peer-" + Environment.ProcessId + "-" + name);
            if (Directory.Exists(home)) Directory.Delete(home, true);
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            // Peers listen on consecutive ports after this process's: the first peer gets port +
            // 1, which ServerRefusesAnotherVersion connects to directly.
            test.Prepare(home, name, test.port + 1 + test.peers.Count);
            process = Play.Launcher(scene, home);
            // Output arrives on another thread, so it is appended and read under the same lock.
            process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            test.peers.Add(this);
            Send(lines);
        }

        public void Send(params string[] lines)
        {
            foreach (var line in lines) process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        /// <summary>
        /// Waits (stepping this process's frames in real time) until the launcher has printed the text,
        /// asking it to show its screen again every two seconds.
        /// </summary>
        public void Saw(string text, float seconds = 60f)
        {
            var asked = DateTime.Now;
            Assert.True(Play.Until(() =>
            {
                // Every two seconds the launcher is asked to print its screen again, so text that
                // appears later is still seen.
                if ((DateTime.Now - asked).TotalSeconds > 2) { Send("show"); asked = DateTime.Now; }
                lock (output) return output.ToString().Contains(text);
            }, seconds, true), "not seen: " + text + "\n" + output);
        }

        public void Dispose()
        {
            try
            {
                Send("quit");
                // A launcher that hasn't exited after five seconds is killed; any failure here,
                // such as a locked folder, is ignored so that Dispose still finishes.
                if (!process.WaitForExit(5000)) process.Kill();
                Directory.Delete(home, true);
            }
            catch (Exception) { }
        }
    }

    static bool Live(Func<bool> condition, float seconds = 60f)
    {
        // Runs frames in real time for up to 60 seconds, as network replies come from other
        // processes.
        return Play.Until(condition, seconds, true);
    }

    static void Type(string input, string text)
    {
        Play.Find(input).GetComponent<UIInput>().value = text;
    }

    static void Submit(string input)
    {
        Play.Find(input).SendMessage("OnSubmit");
        // One frame is stepped so the submit is handled before the next step of the test.
        Engine.Step();
    }

    static RoomListItem Row(string teamName)
    {
        // Searches every object for a room row with that team name and gives null when none
        // exists; callers use it as a condition through the Unity object's bool conversion.
        return Engine.AllObjects().Select(g => g.GetComponent<RoomListItem>()).FirstOrDefault(r => r && r.teamName.text == teamName);
    }

    /// <summary>A launcher hosting a room from the Lobby.</summary>
    Peer Host(string name, string password = "", int max = 2)
    {
        // Seeing the Room header in the printed screen shows the launcher now hosts the room.
        var host = new Peer(this, name, "Lobby", "wait 1", "click Create", "type \"Max Players\" " + max, "type \"Room Password\" " + password, "click Host", "wait 1", "show");
        host.Saw("== Room");
        return host;
    }

    /// <summary>This process hosting a room, with a launcher joining it.</summary>
    Peer HostAndJoin(string name)
    {
        Play.Start("Lobby");
        Play.Click("Create");
        Type("Max Players", "3");
        Type("Room Password", "");
        Play.Click("Host");
        var guest = new Peer(this, name, "Lobby");
        // A player's team is shown as the name followed by 軍*, so player Me appears as Me軍*.
        guest.Saw("new host found: Me軍*");
        guest.Send("click Connect", "wait 2", "show");
        guest.Saw("== Room");
        Assert.True(Live(() => Row(name + "軍*")));
        return guest;
    }

    [Fact]
    public void LobbyListsTheRoomsAndRefreshes()
    {
        Host("Alice", "pw");
        Play.Start("Lobby");
        Assert.True(Live(() => Play.Shows("Alice軍*")));
        var alice = Play.Find("Room List").GetComponentsInChildren<LobbyListItem>().Single();
        // Alice's room has a password, so its lock shows, and one of two players is connected.
        Assert.True(alice.locked.activeSelf);
        Assert.Equal("1/2", alice.roomConn.text);
        // Within 15 seconds the row either learns a ping or shows that its network state is
        // unknown.
        Assert.True(Live(() => alice.roomData.pingTime >= 0 || alice.netStatUnknown.activeSelf, 15f));

        // Bob's room comes by hand, and the name column sorts both ways.
        Host("Bob");
        // With auto refresh off, Bob's room can only come from the Refresh click.
        Play.Find("Auto Refresh").GetComponent<UIToggle>().value = false;
        Engine.Step();
        Play.Click("Refresh");
        Assert.True(Live(() => Play.Shows("Bob軍*")));
        float Y(string room) => Play.Find("Room List").GetComponentsInChildren<LobbyListItem>().Single(i => i.roomName.text == room).transform.localPosition.y;
        // A higher y is higher in the list, so Alice starts above Bob and Sort Name puts her
        // below.
        Assert.True(Y("Alice軍*") > Y("Bob軍*"));
        Play.Click("Sort Name");
        Assert.True(Y("Alice軍*") < Y("Bob軍*"));

        // Alice's row keeps through a refresh what it has learnt: its ping and the password last typed.
        var ping = alice.roomData.pingTime;
        alice.connectButton.gameObject.SendMessage("OnClick");
        Engine.Step();
        Type("Password", "bad");
        Submit("Password");
        Assert.True(Live(() => Play.Shows("パスワードが正しくありません。")));
        Play.Click("OK");
        Play.Click("Refresh");
        // The Refresh button comes back enabled once the refresh has finished.
        Assert.True(Live(() => Play.Find("Refresh").GetComponent<UIButton>().isEnabled));
        Assert.Equal(ping, alice.roomData.pingTime);
        alice.connectButton.gameObject.SendMessage("OnClick");
        Engine.Step();
        // The password box is refilled with the last password typed for this room.
        Assert.Equal("bad", Play.Find("Password").GetComponent<UIInput>().value);
    }

    [Fact]
    public void HostChecksTheSettingsThenOpensTheRoom()
    {
        Play.Start("Lobby");
        Play.Click("Create");
        Play.Click("Cancel");
        Assert.Null(Play.Find("Host"));
        // A non-number and too small a player count are each refused, with different dialogs.
        foreach (var (max, title) in new[] { ("x", "不明なサーバー設定"), ("1", "不正なサーバー設定") })
        {
            Play.Click("Create");
            Type("Max Players", max);
            Play.Click("Host");
            Assert.True(Play.Shows(title));
            Play.Click("OK");
        }
        Play.Click("Create");
        Type("Max Players", "3");
        Type("Room Password", "pw");
        Play.Click("Host");
        Assert.True(Live(() => Play.Scene == "Room" && Play.Shows("Meの部屋")));
        // Asking the master server directly confirms the room is listed with the settings just
        // typed.
        MasterServer.RequestHostList("GSTL5.0.0");
        var room = Assert.Single(MasterServer.PollHostList());
        Assert.Equal(("Me軍*", 1, 3, true), (room.gameName, room.connectedPlayers, room.playerLimit, room.passwordProtected));
    }

    [Fact]
    public void JoinWithThePasswordUntilTheRoomIsFull()
    {
        var alice = Host("Alice", "pw");
        var carol = new Peer(this, "Carol", "Lobby", "wait 2", "show");
        // Carol's list is fetched while the room holds one of two players, then auto refresh is
        // turned off so it stays that way.
        carol.Saw("\"1/2\"");
        carol.Send("toggle \"Auto Refresh\" off");
        Play.Start("Lobby");
        Assert.True(Live(() => Play.Shows("Alice軍*")));
        Play.Click("Connect");
        Type("Password", "bad");
        Submit("Password");
        Assert.True(Live(() => Play.Shows("パスワードが正しくありません。")));
        Play.Click("OK");
        Assert.True(Live(() => Play.Scene == "Lobby" && Play.Find("Connect")));
        Play.Click("Connect");
        Type("Password", "pw");
        Submit("Password");
        Assert.True(Live(() => Play.Scene == "Room" && Row("Alice軍*") && Row("Me軍*") && Play.Shows("Aliceの部屋")));

        // Carol's list is older than the join.
        carol.Send("click Connect", "type Password pw", "submit Password", "wait 1", "show");
        // The room is full once this process joins, so Carol's stale Connect is refused.
        carol.Saw("サーバーの最大接続数を超えています。");
    }

    [Fact]
    public void ServerRefusesAnotherVersion()
    {
        Host("Alice");
        Play.Start("Lobby");
        // Connects straight to Alice's listen port, past the lobby's version handshake.
        Network.Connect("127.0.0.1", port + 1, "");
        Assert.True(Live(() => Network.isClient));
        var manager = UnityEngine.Object.FindObjectOfType<NetworkManager>();
        manager.gameObject.AddComponent<ClientBehaviour>();
        // The RPC claims version 4.0.0, so the server refuses it and drops the connection.
        manager.netview.RPC("VerifyVersion", RPCMode.Server, "4.0.0", SaveData.playerGUID, "Old", 1);
        Assert.True(Live(() => Play.Shows("サーバーとバージョンが違います。") && !Network.isClient));
    }

    [Fact]
    public void ConnectingToATypedAddressWithNatReachesThatServer()
    {
        Host("Alice");
        Play.Start("Lobby");
        // The true argument asks for the connection with NAT; on success the callback moves to
        // Room.
        Assert.True(NetworkManager.ConnectTo("127.0.0.1:" + (port + 1), "", true, null, () => StageDB.GotoScene("Room"), null));
        Assert.True(Live(() => Play.Scene == "Room" && Row("Alice軍*") && Row("Me軍*"), 20f));
    }

    [Fact]
    public void RoomDeclaresKicksAndChoosesTheStage()
    {
        SaveData.UnlockStage("Koumakan");
        SaveData.UnlockStage("Moon");
        var bob = HostAndJoin("Bob");
        var me = Row("Me軍*");
        // Both rows show green network stats within 15 seconds.
        Assert.True(Live(() => me.netStat[0].color == Color.green && Row("Bob軍*").netStat[2].color == Color.green, 15f));

        // An invalid party is refused; a valid one takes the first side.
        var party = SaveData.lastSelectedParty;
        SaveData.lastSelectedParty = new DeckData();
        Play.Click("Declare");
        Assert.True(Play.Shows("不正なパーティ"));
        Play.Click("OK");
        SaveData.lastSelectedParty = party;
        Play.Click("Declare");
        Assert.Equal(0, NetworkManager.GetTeamID(Network.player));
        Assert.False(Play.Find("Start").GetComponent<UIButton>().isEnabled);
        bob.Send("click Declare");
        // Start is enabled only once both players have declared.
        Assert.True(Live(() => Play.Find("Start").GetComponent<UIButton>().isEnabled));
        Assert.Equal(new Color(150 / 255f, 16 / 255f, 0), Row("Bob軍*").colorOverlay.color);
        // Declaring again withdraws: Start is disabled and Bob's check mark goes away.
        bob.Send("click Declare");
        Assert.True(Live(() => !Play.Find("Start").GetComponent<UIButton>().isEnabled && !Row("Bob軍*").playerCheckMark.activeSelf));
        // ランダム: a declaring player takes a free side at random
        Play.Click("Declare");
        Play.Click("Random Team");
        // Twenty declare-and-withdraw rounds must land on side 1 at least once for Random Team to
        // pass.
        Assert.Contains(1, Enumerable.Range(0, 20).Select(_ => { Play.Click("Declare"); var side = NetworkManager.GetTeamID(Network.player); Play.Click("Declare"); return side; }).ToArray());

        // Unlocked stages within the trial's only.
        Play.Click("Stage");
        Assert.False(Play.Find("Moon").GetComponent<UIButton>().isEnabled);
        Play.Click("Koumakan");
        // Picking a stage records its scene in BattleData.
        Assert.Equal("Koumakan", BattleDataAsset.Get().sceneName);

        Play.Click("Kick");
        bob.Saw("Connection Lost");
        bob.Send("wait 1", "show");
        bob.Saw("\"回線が切断されました。\"");
        Assert.True(Live(() => Row("Bob軍*") == null));
    }

    /// <summary>The party every player here has (Prepare), as BattleData's member indices.</summary>
    static int[] Deck()
    {
        var db = CharDBAsset.Get();
        // The same six characters Prepare puts in every player's party, as database indices.
        return db.db.Where(c => c.charID.rank == 0 && (int)c.charID.type <= 11).OrderBy(c => c.cost).Take(6).Select(c => db.GetCharIndex(c.charID)).ToArray();
    }

    /// <summary>This process hosting, a launcher joining, both declared and the host starting the match.</summary>
    Peer Match()
    {
        var bob = HostAndJoin("Bob");
        Play.Click("Declare");
        bob.Send("click Declare");
        // Both players' decks, the host's first, must be in BattleData before Start is clicked.
        Assert.True(Live(() => NetworkManager.isReady && BattleDataAsset.Get().member.SequenceEqual(Deck().Concat(Deck()))));
        Play.Click("Start");
        Assert.True(Live(() => Play.Scene == "Matching"));
        bob.Send("wait 1", "show");
        bob.Saw("== Matching");
        return bob;
    }

    [Fact]
    public void MatchPlaysOnBothSidesUntilTheGuestAborts()
    {
        var bob = Match();
        var data = BattleDataAsset.Get();
        // Team names are in host-then-guest order. In the loop below, i = 7 expects
        // "partyFrame20/charName1": the second party frame, pair 0, second name.
        Assert.Equal(new[] { "Me軍*", "Bob軍*" }, data.teamName);
        // The guest's VS screen shows the same two parties (two characters a frame).
        for (int i = 0; i < 12; i++)
            bob.Saw("partyFrame" + (1 + i / 6) + (i % 6 / 2) + "/charName" + (i % 2) + " \"" + data.GetCharStatus(i).charName + "\"");
        // The match is under way once all six parties exist here.
        Assert.True(Live(() => BattleManager.exists && UnityEngine.Object.FindObjectsOfType<PartyBehaviour>().Length == 6, 60f));
        bob.Send("wait 3", "show");
        bob.Saw("Team Name 1 \"Me軍*\"");
        bob.Saw("Team Name 2 \"Bob軍*\"");
        // Only the start of the timer text is checked.
        bob.Saw("Time \"24");
        // Each side fields its own three parties; the other's arrive over the network.
        var parties = UnityEngine.Object.FindObjectsOfType<PartyBehaviour>();
        // Three of the six parties belong to this process, and isMine agrees with the owner
        // everywhere.
        Assert.Equal(3, parties.Count(p => p.netview.isMine));
        Assert.All(parties, p => Assert.Equal(p.netview.isMine, p.netview.owner == Network.player));
        Assert.Equal(6, UnityEngine.Object.FindObjectsOfType<OutpostBehaviour>().Length);

        bob.Send("key Menu", "show");
        bob.Saw("Abort [button");
        bob.Send("click Abort");
        // The guest's abort returns the host to Room and clears isReady.
        Assert.True(Live(() => Play.Scene == "Room" && !NetworkManager.isReady, 60f));
        bob.Send("wait 2", "show");
        bob.Saw("== Room");
    }

    [Fact]
    public void DestroyingTheGuestsHomebaseEndsTheMatchOnBothSidesAndBothReturnToTheRoom()
    {
        var bob = Match();
        Assert.True(Live(() => BattleManager.exists && BattleTime.time > 0f && UnityEngine.Object.FindObjectsOfType<PartyBehaviour>().Length == 6, 60f));
        var battle = BattleManager.instance;
        // A huge hit on the guest's outpost at [1, 1] destroys it and ends the match, so the guest
        // shows its defeat screen.
        battle.outposts[1, 1].Damage(battle.parties[0, 1], 100000);
        bob.Saw("敗北");
        Assert.True(Live(() => Play.Scene == "Room", 120f));
        bob.Saw("== Room");
    }

    [Fact]
    public void AGuestLeavingMidMatchEndsItForTheHost()
    {
        var bob = Match();
        // Disposing the peer quits its launcher mid-match.
        bob.Dispose();
        Assert.True(Live(() => Play.Scene == "Room" && Row("Bob軍*") == null && Row("Me軍*"), 60f));
        // The host's team id is 2 once the guest has gone.
        Assert.Equal(2, NetworkManager.GetTeamID(Network.player));
    }

    [Fact]
    public void WaitingDropsAPlayerWhoNeverAnswers()
    {
        var bob = HostAndJoin("Bob");
        // The guest is never asked to answer this wait, so the one-second limit runs out and it is
        // dropped.
        NetworkManager.WaitForOtherPlayers(0f, 1f);
        Assert.True(NetworkManager.isBusy);
        bob.Send("wait 2", "show");
        bob.Saw("同期待ち中にタイムアウトしました。");
        Assert.True(Live(() => !NetworkManager.isBusy && Row("Bob軍*") == null));
    }

    [Fact]
    public void TheHostCancelsWaitingInAMatchWithTheNoticesButton()
    {
        var bob = Match();
        Assert.True(Live(() => Play.Find("Decide") != null && !NetworkManager.isBusy));
        NetworkManager.WaitForOtherPlayers(0f, 60f);
        // The 中断 button is pressed as soon as it appears, within five seconds.
        Assert.True(Live(() => Engine.PressGuiButton("中断"), 5f));
        bob.Saw("同期待ち中にタイムアウトしました。");
        Assert.True(Live(() => Play.Scene == "Room" && !NetworkManager.isBusy && Row("Bob軍*") == null));
    }

    [Fact]
    public void ACancelDuringTheWaitEndsItAndTheRoomKeepsThePlayers()
    {
        Match();
        Assert.True(Live(() => Play.Find("Decide") != null && !NetworkManager.isBusy));
        NetworkManager.WaitForOtherPlayers(0f, 2f);
        NetworkManager.CancelBattle();
        Assert.True(Live(() => Play.Scene == "Room" && !NetworkManager.isBusy, 20f));
        // A condition that is never true simply runs four real seconds, showing that no player
        // drops later.
        Play.Until(() => false, 4f, true);
        Assert.True(Row("Bob軍*") && Row("Me軍*"));
    }

    [Fact]
    public void LeaveGoesBackToLobbyThenTitle()
    {
        Play.Start("Lobby");
        Play.Click("Create");
        Type("Max Players", "2");
        Play.Click("Host");
        Assert.True(Live(() => Play.Scene == "Room"));
        Play.Click("Back");
        Assert.True(Live(() => Play.Scene == "Lobby" && !Network.isServer));
        MasterServer.RequestHostList("GSTL5.0.0");
        // Leaving the room also removes it from the master server's list.
        Assert.Empty(MasterServer.PollHostList());
        Play.Click("Back");
        Assert.True(Live(() => Play.Scene == "Title"));
    }

    [Fact]
    public void RpcArgumentsKeepTheirTypesAndValues()
    {
        var write = typeof(Network).GetMethod("WriteArg", BindingFlags.NonPublic | BindingFlags.Static);
        var read = typeof(Network).GetMethod("ReadArg", BindingFlags.NonPublic | BindingFlags.Static);
        var args = new object[] { -7, 2.5f, "れいむ", new Vector3(1, 2, 3), new Quaternion(0.1f, 0.2f, 0.3f, 0.9f), Network.AllocateViewID(), Network.player };
        var stream = new MemoryStream();
        // Each value is written with a new writer on the same stream, so the reads must take them
        // back in the same order.
        foreach (var arg in args) write.Invoke(null, new object[] { new BinaryWriter(stream), arg });
        stream.Position = 0;
        var reader = new BinaryReader(stream);
        var back = args.Select(_ => read.Invoke(null, new object[] { reader })).ToArray();
        Assert.Equal(args, back);
        // The player's guid is also compared on its own, beyond the equality of the whole values.
        Assert.Equal(Network.player.guid, ((NetworkPlayer)back[6]).guid);
    }
}
