/*
 * Keeps one persistent component that owns the game's single NetworkView and fronts a server or
 * client NetworkBehaviour through static members. Awake registers the first instance and destroys
 * any later copy. BeginServer or ConnectTo attach exactly one behaviour component and store it in
 * activeBehaviour; every status query and battle wrapper forwards to it and returns offline
 * defaults when none exists. Battle setup (stage, team members, onmyo values) is pushed to peers
 * through RPCs that write into the shared BattleData. Level changes run through a coroutine that
 * pauses the message queue and traffic around the scene load, and OnGUI draws a timed notice
 * window.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using JALDADOR;

// NOTE: prefab setup for this script as follows:
//  * add a NetworkView component
//  * fill BattleData
//  * fill audio clips

/// <summary>
/// This script handles multi-play network.
/// 
/// You need NetworkView terminal. We pass NetworkView.group = 0.
/// Therefore, do not use no-group RPC functions in other scripts.
/// </summary>
[RequireComponent(typeof(NetworkView))]
public class NetworkManager : MonoBehaviour
{
#region Injected_audio_clips
    /// <summary>
    /// Shared battle setup that the sync RPCs write into and that charDB reads; every static
    /// accessor dereferences it, so it must be assigned on the prefab.
    /// </summary>
    public BattleData battleData;
    public AudioClip playerConnectingSE;
    public AudioClip playerDisconnectSE;
    public AudioClip assignBattlePlayerSE;
    public AudioClip resignBattlePlayerSE;
#endregion
#region Fields
    /// <summary>
    /// Cached in Awake and given the common group there before any RPC is sent through it.
    /// </summary>
    private NetworkView _netview;
    public NetworkView netview
    {
        get { return _netview; } private set { _netview = value; }
    }
    /// <summary>
    /// Awake assigns this group to the NetworkView, so every RPC sent through netview travels in
    /// group 0.
    /// </summary>
    public const int NetworkGroupID = 0;            // common group id
#endregion
#region Parameters
    public const int    DefaultPort                 = 10800;
    public const float  DefaultTimeOut              = 30.0f;
    public const string DefaultMasterServerIP       = "203.0.113.10";
    public const int    DefaultMasterServerPort     = 25263;
    public const string DefaultNATFacilitatorIP     = "203.0.113.10";
    public const int    DefaultNATFacilitatorPort   = 25264;
    public const string LobbyMatchGameType          = "GSTL5.0.0";
    public const string RandomMatchGameType         = "GSTR5.0.0";
#endregion
#region Helpers
    /// <summary>
    /// parse [1.2.3.4:20000] into [1.2.3.4] [20000]
    /// </summary>
    public static void ParseIPAddress(string addr, out string ip, out int port)
    {
        if (addr.Contains(":")) {
            var segments = addr.Split(':');
            ip = segments[0];
            if (!int.TryParse(segments[1], out port)) {
                port = -1;
            }
        } else {
            ip = addr;
            port = -1;
        }
    }
#endregion
#region MonoBehaviour_functions
    void Awake()
    {
        // The first instance becomes the singleton. Any later copy is destroyed at once and
        // returns before DontDestroyOnLoad or the group setup can run on it.
        if (instance == null) {
            instance = this;
            netview = GetComponent<NetworkView>();  // cache for subsequent use
        } else if (instance != null) {
            DestroyImmediate(gameObject);
            return;
        }
        // Keeps the singleton and its NetworkView alive across the SceneManager.LoadScene calls
        // made in LoadLevelCoroutine.
        DontDestroyOnLoad(gameObject);              // don't destroy when level is loaded

        // register NetworkView to common group
        netview.group = NetworkGroupID;             // NOTE: this is required to use netview.RPC()
    }

    /// <summary>
    /// Clears the static reference only when the singleton itself goes away, so a duplicate removed
    /// in Awake leaves the live instance registered.
    /// </summary>
    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }
#endregion
#region Public_functions
    /// <summary>
    /// Disconnects the active session before destroying the object. Once OnDestroy nulls instance,
    /// isOnline and the other queries return their offline defaults.
    /// </summary>
    public static void Shutdown()
    {
        if (instance) {
            if (instance.activeBehaviour)
                instance.activeBehaviour.Disconnect();  // finalize network session
            Destroy(instance.gameObject);       // discard myself at the end of frame
        }
    }

    public static CharDB charDB
    {
        get { return instance ? instance.battleData.charDB : null; }
    }

    /// <summary>
    /// Online means a singleton exists and a server or client behaviour is attached. Unity's bool
    /// conversion also treats a destroyed component as false.
    /// </summary>
    public static bool isOnline
    {
        get { return instance && instance.activeBehaviour; }
    }

    /// <summary>
    /// Reports whether players are ready to start match, that is,
    /// all players are accepted the battle and no player stays in lobby.
    /// 
    /// If we have only one client, this flag will never set.
    /// If we have two or more players but has at least one spectator, this flag will never set.
    /// If a player doesn't respond for the challenge in 30 seconds, the flag will be reset.
    /// 
    /// To avoid problem caused by stray presenters, caller should clear this flag and complete
    /// battle preparation by calling StartBattle when players are ready.
    /// </summary>
    public static bool isReady
    {
        get { return isOnline ? instance.activeBehaviour.isReady : false; }
    }

    /// <summary>
    /// True while a networked level load is running or while the active behaviour reports it is
    /// waiting; false when no singleton exists.
    /// </summary>
    public static bool isBusy
    {
        get
        {
            return instance == null ? false :
                instance.isLoadingLevel ||
                (instance.activeBehaviour && instance.activeBehaviour.isWaiting);
        }
    }

    public static string serverName
    {
        get { return isOnline ? instance.activeBehaviour.serverName : "OFFLINE"; }
    }

    /// <summary>
    /// Only one observer may exist. If one is already attached, the call returns without changing
    /// its settings or adding the new callback, so StopHostListObserver must run before restarting
    /// with other values.
    /// </summary>
    public static void StartHostListObserver(string gameTypeName, float interval, Action<HostData[]> callback)
    {
        if (instance == null || instance.GetComponent<HostListObserver>())
            return;

        var observer = instance.gameObject.AddComponent<HostListObserver>();
        observer.gameTypeName = gameTypeName;
        observer.interval = interval;
        observer.callback += callback;       // XXX I don't know whether multi-cast works or not when NetworkManager.Connect is re-begun
    }

    public static void StopHostListObserver()
    {
        if (instance == null)
            return;

        // Removes every attached observer, not just the first one.
        foreach (var observer in instance.GetComponents<HostListObserver>())
            Destroy(observer);               // destroy at end of frame
    }

    public static bool BeginServer(int maxConnection, string password, bool useNAT,
        Action<NetworkConnectionError> onFailed, Action onConnect, Action<NetworkDisconnection> onDisconnect)
    {
        // Returns false with no side effects when there is no singleton or a session is already
        // active.
        if (instance == null || instance.activeBehaviour != null)
            return false;

        // create server behaviour and set callback functions
        var server = instance.gameObject.AddComponent<ServerBehaviour>();
        server.onFailed += onFailed;       // this results i.e. event listener to OnFailure event
        server.onConnect += onConnect;     // " OnConnect
        server.onDisconnect += onDisconnect;   // " OnDisconnect

        // Stored before Initialize runs, so the behaviour stays referenced even when Initialize
        // returns false. While that component exists, further BeginServer or ConnectTo calls
        // return false.
        instance.activeBehaviour = server;     // remember to invoke Disconnect later
        return server.Initialize(maxConnection, password, useNAT);
    }

    public static bool ConnectTo(string addr, string password, bool useNAT,
        Action<NetworkConnectionError> onFailed, Action onConnect, Action<NetworkDisconnection> onDisconnect)
    {
        // Same guard and setup as BeginServer, but attaches a ClientBehaviour that connects to
        // addr.
        if (instance == null || instance.activeBehaviour != null)
            return false;

        // create client behaviour and set callback functions
        var client = instance.gameObject.AddComponent<ClientBehaviour>();
        client.onFailed += onFailed;       // this results i.e. event listener to OnFailure event
        client.onConnect += onConnect;     // " OnConnect
        client.onDisconnect += onDisconnect;   // " OnDisconnect

        instance.activeBehaviour = client;     // remember to invoke Disconnect later
        return client.Initialize(addr, password, useNAT);
    }

    /// <summary>
    /// Overload for an entry taken from a host list; only hostData and password reach Initialize,
    /// with no NAT flag.
    /// </summary>
    public static bool ConnectTo(HostData hostData, string password,
        Action<NetworkConnectionError> onFailed, Action onConnect, Action<NetworkDisconnection> onDisconnect)
    {
        if (instance == null || instance.activeBehaviour != null)
            return false;

        // create client behaviour and set callback functions
        var client = instance.gameObject.AddComponent<ClientBehaviour>();
        client.onFailed += onFailed;       // this results i.e. event listener to OnFailure event
        client.onConnect += onConnect;     // " OnConnect
        client.onDisconnect += onDisconnect;   // " OnDisconnect

        instance.activeBehaviour = client;     // remember to invoke Disconnect later
        return client.Initialize(hostData, password);
    }

    public static void Disconnect()
    {
        if (isOnline)
            instance.activeBehaviour.Disconnect();
    }

    public static void CloseConnection(NetworkPlayer playerID)
    {
        // Only the server may drop a peer. The membership check skips unknown players, and the
        // true argument sends a disconnection notification to the dropped peer.
        if (Network.isServer) {
            if (Network.connections.Contains(playerID))
                Network.CloseConnection(playerID, true);
            else
                Debug.LogError("NetworkManager.CloseConnection was called but no such player found");
        } else if (Network.isClient) {
            Debug.LogError("NetworkManager.CloseConnection was called by a client");
        } else {
            Debug.LogError("NetworkManager.CloseConnection was called while off-line");
        }
    }

    public static IEnumerable<NetworkPlayer> activePlayerIDs
    {
        // Offline returns an empty array rather than null, so callers can always iterate.
        get { return isOnline ? instance.activeBehaviour.activePlayerIDs : new NetworkPlayer[]{}; }
    }

    public static string GetTeamName(NetworkPlayer playerID)
    {
        return isOnline ? instance.activeBehaviour.GetTeamName(playerID) : null;
    }

    public static int GetLastPing(NetworkPlayer playerID)
    {
        return isOnline ? instance.activeBehaviour.GetLastPing(playerID) : -1;
    }

    public static int GetLastPing(int teamID)
    {
        return isOnline ? instance.activeBehaviour.GetLastPing(teamID) : -1;
    }

    /// <summary>
    /// Maps a ping value to a level from 0 to 3. A negative value, such as the -1 GetLastPing
    /// returns offline, gives 0; 160 or more gives 1; 80 to 159 gives 2; below 80 gives 3. For
    /// example, 100 returns 2.
    /// </summary>
    public static int GetNetStatLevel(int pingTime)
    {
        if (pingTime < 0)
            return 0;
        else if (pingTime >= 160)
            return 1;
        else if (pingTime >= 80)
            return 2;
        else
            return 3;
    }

    public static int GetTeamID(NetworkPlayer playerID)
    {
        // Offline returns 2, the same value SyncTeamMember and SyncOnmyoDama reject as
        // non-playable; only teams 0 and 1 play.
        return !isOnline ? 2 : instance.activeBehaviour.GetTeamID(playerID);
    }

    public static void RandomTeam(bool isRandom)
    {
        if (isOnline) {
            instance.activeBehaviour.isRandomTeam = isRandom;
        }
    }
#endregion
#region Battle_direct_synchronize
    /// <summary>
    /// Only the server pushes its selected scene name. RPCMode.Others leaves the server's own
    /// battleData untouched, and clients overwrite theirs in SyncStageSelectRP.
    /// </summary>
    public static void SyncStageSelect()
    {
        if (!isOnline)
            Debug.LogError("NetworkManager.SyncStageSelect was called but off-line");
        else if (!Network.isServer)
            Debug.LogError("NetworkManager.SyncStageSelect was called by a client");
        else
            instance.netview.RPC("SyncStageSelectRP", RPCMode.Others, instance.battleData.sceneName);
    }

    [RPC]
    private void SyncStageSelectRP(string sceneName)
    {
        instance.battleData.sceneName = sceneName;
    }

    public static void SyncTeamMember()
    {
        if (!isOnline) {
            Debug.LogError("NetworkManager.SyncTeamMember was called but off-line");
            return;
        }

        // Only players on team 0 or 1 may send members.
        int teamID = GetTeamID(Network.player);
        if (teamID >= 2) {
            Debug.LogError("NetworkManager.SyncTeamMember was called by non-playable player");
            return;
        }

        // write current team
        var deck = SaveData.lastSelectedParty;
        // The party must validate before packing, so that all six member slots hold entries for
        // GetCharIndex to look up.
        if (deck.Validate(instance.battleData.charDB) != DeckError.NoError) {
            Debug.LogError("NetworkManager.SyncTeamMember was called but the selected party is invalid");
            return;
        }
        int[] idx = new int[]{
            instance.battleData.charDB.GetCharIndex(deck.member[0]),
            instance.battleData.charDB.GetCharIndex(deck.member[1]),
            instance.battleData.charDB.GetCharIndex(deck.member[2]),
            instance.battleData.charDB.GetCharIndex(deck.member[3]),
            instance.battleData.charDB.GetCharIndex(deck.member[4]),
            instance.battleData.charDB.GetCharIndex(deck.member[5]),
        };
        // Packs three character indices into one int at 10 bits each, so each index must lie in
        // 0..1023. Indices 5, 17 and 300 give 5242880 + 17408 + 300 = 5260588.
        int packet1 = (idx[0] << 20) | (idx[1] << 10) | (idx[2] << 0);
        int packet2 = (idx[3] << 20) | (idx[4] << 10) | (idx[5] << 0);

        // RPCMode.All makes the sender unpack through the same code as its peers. The method name
        // string must match the RPC method exactly.
        instance.netview.RPC("SyncTeamMeberRP", RPCMode.All, teamID, packet1, packet2, SaveData.lastSelectedOnmyoSlot);
    }

    [RPC]
    private void SyncTeamMeberRP(int teamID, int packet1, int packet2, int onmyoSlot)
    {
        // Only teams 0 and 1 are accepted, because each team owns six member slots and one
        // onmyoDama entry.
        if (teamID < 0 || teamID >= 2) {
            Debug.LogError("NetworkManager.SyncTeamMeberRP received an invalid team id");
            return;
        }

        // Team 0 fills member[0..5] and team 1 fills member[6..11]. Masking with 0x3ff recovers
        // each 10-bit index: 5260588 >> 10 = 5137, and 5137 & 0x3ff = 17.
        int i = 6 * teamID;
        instance.battleData.member[i + 0] = (packet1 >> 20) & 0x3ff;
        instance.battleData.member[i + 1] = (packet1 >> 10) & 0x3ff;
        instance.battleData.member[i + 2] = (packet1 >>  0) & 0x3ff;
        instance.battleData.member[i + 3] = (packet2 >> 20) & 0x3ff;
        instance.battleData.member[i + 4] = (packet2 >> 10) & 0x3ff;
        instance.battleData.member[i + 5] = (packet2 >>  0) & 0x3ff;

        // A negative slot applies (-1, -1). A peer's team gets a (0, 0) placeholder, because the
        // slot number refers to the sender's own SaveData. Only the sender loads real values from
        // its saved slot.
        if (onmyoSlot < 0)
            instance.battleData.onmyoDama[teamID].Apply(new OnmyoDama(-1, -1));
        else if (teamID != GetTeamID(Network.player))
            instance.battleData.onmyoDama[teamID].Apply(new OnmyoDama(0, 0));
        else
            instance.battleData.onmyoDama[teamID].Apply(SaveData.GetOnmyoDama(onmyoSlot));
    }

    /// <summary>
    /// Sends this player's own onmyo values, as loaded by SyncTeamMeberRP, to the others. It should
    /// follow SyncTeamMember so that the peers' (0, 0) placeholder is replaced rather than sent in
    /// place of real values.
    /// </summary>
    public static void SyncOnmyoDama()
    {
        if (!isOnline) {
            Debug.LogError("NetworkManager.SyncOnmyoDama was called but off-line");
            return;
        }

        int teamID = GetTeamID(Network.player);
        if (teamID >= 2) {
            Debug.LogError("NetworkManager.SyncOnmyoDama was called by non-playable player");
            return;
        }

        var dama = instance.battleData.onmyoDama[teamID];
        instance.netview.RPC("SyncOnmyoDamaRP", RPCMode.Others, teamID, dama.yin, dama.yan);
    }

    [RPC]
    private void SyncOnmyoDamaRP(int teamID, int yin, int yan)
    {
        if (teamID < 0 || teamID >= 2) {
            Debug.LogError("NetworkManager.SyncOnmyoDamaRP received an invalid team id");
            return;
        }

        // Writes yin and yan into the existing entry directly instead of going through Apply.
        var dama = instance.battleData.onmyoDama[teamID];
        dama.yin = yin;
        dama.yan = yan;
    }
#endregion
#region Wrapped_functions
    /// <summary>
    /// Send a battle request to every other player.
    /// When all players are responded with Accept, NetworkManager state will be reset to ready.
    /// This flag can be confirmed by checking NetworkManager.ready property.
    /// </summary>
    public static void RequestBattle()
    {
        if (isOnline)
            instance.activeBehaviour.RequestBattle();
    }

    public static void DeclineBattle()
    {
        if (isOnline)
            instance.activeBehaviour.DeclineBattle();
    }

    /// <summary>
    /// Should be caled by client.
    /// </summary>
    public static void StartMatching()
    {
        if (isOnline)
            instance.activeBehaviour.StartMatching();
    }

    /// <summary>
    /// Should be caled by server.
    /// </summary>
    public static void StartBattle()
    {
        if (isOnline)
            instance.activeBehaviour.StartBattle();
    }

    public static void CancelBattle()
    {
        if (isOnline)
            instance.activeBehaviour.CancelBattle();
    }

    public static void EndBattle()
    {
        if (isOnline)
            instance.activeBehaviour.EndBattle();
    }

    /// <summary>
    /// For firstly called by server
    /// </summary>
    public static void WaitForOtherPlayers()
    {
        if (!isOnline)
            return;

        // Zero cancel time, with the deadline at the default timeout of 30.
        instance.activeBehaviour.WaitForOtherPlayers(0.0f, NetworkManager.DefaultTimeOut);
    }

    public static void WaitForOtherPlayers(float cancelTime)
    {
        if (!isOnline)
            return;

        // The deadline counts from cancelTime: a cancelTime of 5 passes 35 as the second argument.
        instance.activeBehaviour.WaitForOtherPlayers(cancelTime, cancelTime + NetworkManager.DefaultTimeOut);
    }

    public static void WaitForOtherPlayers(float cancelTime, float timeOut)
    {
        if (!isOnline)
            return;

        instance.activeBehaviour.WaitForOtherPlayers(cancelTime, cancelTime + timeOut);
    }
#endregion
#region Scene_transition
    public static void LoadLevel(int index, int levelPrefix)
    {
        // Only the server may start a level change. Any other caller logs an error and drops its
        // connection if it has one.
        if (instance == null || !Network.isServer) {
            Debug.LogError("NetworkManager.LoadLevel failed");
            if (Network.peerType != NetworkPeerType.Disconnected)
                Network.Disconnect();
        } else {
            // Set before the RPC goes out, so isBusy reports true at once on the server.
            instance.isLoadingLevel = true;
            // RPCMode.All makes the server load through the same coroutine as its clients.
            instance.netview.RPC("LoadLevelByIndex", RPCMode.All, index, levelPrefix);
        }
    }

    public static void LoadLevel(string levelName, int levelPrefix)
    {
        if (instance == null || !Network.isServer) {
            Debug.LogError("NetworkManager.LoadLevel failed");
            if (Network.peerType != NetworkPeerType.Disconnected)
                Network.Disconnect();
        } else {
            instance.isLoadingLevel = true;
            instance.netview.RPC("LoadLevelByName", RPCMode.All, levelName, levelPrefix);
        }
    }

    [RPC]
    private void LoadLevelByIndex(int index, int levelPrefix)
    {
        // The scene load is wrapped in a closure, so one coroutine serves both the index and the
        // name overloads.
        StartCoroutine(LoadLevelCoroutine(() => SceneManager.LoadScene(index), levelPrefix));
    }

    [RPC]
    private void LoadLevelByName(string levelName, int levelPrefix)
    {
        StartCoroutine(LoadLevelCoroutine(() => SceneManager.LoadScene(levelName), levelPrefix));
    }

    private IEnumerator LoadLevelCoroutine(Action loadMethod, int levelPrefix)
    {
        Utils.Log("NetworkManager.LoadLevel Begin");
        // Also set on clients, which never ran LoadLevel, so isBusy holds there for the whole
        // load.
        isLoadingLevel = true;

        // Disable all RPCs
        Network.isMessageQueueRunning = false;
        // With the queue stopped, incoming messages are held until the new scene exists. Buffered
        // RPCs in the Basic group are removed so they are not replayed after the load.
        Network.RemoveRPCsInGroup((int)NetworkGroup.Basic);

        // Disable network interface
        Network.SetSendingEnabled((int)NetworkGroup.Basic, false);
        // Sending and per-connection receiving on the Basic group stay off during the load and are
        // turned back on in reverse order afterwards.
        foreach (var p in Network.connections) {
            Network.SetReceivingEnabled(p, (int)NetworkGroup.Basic, false);
        }

        // Fade out
        if (!FadeManager.isFaded)
            FadeManager.Fade(Color.black);
        // The scene change waits until the fade to black has finished.
        while (FadeManager.isFading)
            yield return null;

        // Load new level
        Network.SetLevelPrefix(levelPrefix);
        loadMethod();
        // Polls until the active scene reports loaded. One more frame then lets its objects
        // initialise before traffic resumes.
        while (!SceneManager.GetActiveScene().isLoaded)
            yield return null;

        // Wait drawing one frame
        yield return null;

        // Enable network interface
        foreach (var p in Network.connections) {
            Network.SetReceivingEnabled(p, (int)NetworkGroup.Basic, true);
        }
        Network.SetSendingEnabled((int)NetworkGroup.Basic, true);

        // Enable RPCs
        Network.isMessageQueueRunning = true;

        isLoadingLevel = false;
        Utils.Log("NetworkManager.LoadLevel End");
    }
#endregion
#region Debug_GUI
    /// <summary>
    /// Emptying noticeMessage is what hides the window, since OnGUI draws only while it is
    /// non-empty.
    /// </summary>
    public void ClearNotice()
    {
        noticeTimer = 0.0f;
        noticeMessage = "";
        onCancel = null;
    }

    public void ShowNotice(float time, string msg)
    {
        SystemMenu.Notify(msg);
    }

    public void ShowError(float time, string msg)
    {
        // In the Lobby scene the error dialog is shown at once with a notice sound; in any other
        // scene it goes through DelayedDialog.
        if (SceneManager.GetActiveScene().name == "Lobby") {
            SoundManager.NoticeSE();
            SystemMenu.ShowDialog("通信エラー", msg);
        } else {
            SystemMenu.DelayedDialog("通信エラー", msg);
        }
    }

    public void ShowNotice(string msg, Action callbackWhenCanceled = null)
    {
        // Gives a one-second display time. Calling again restarts the timer and replaces both the
        // message and the cancel callback.
        noticeTimer = 1.0f;
        noticeMessage = msg;
        onCancel = callbackWhenCanceled;
    }

    void OnGUI()
    {
        if (noticeMessage != "") {
            // Draws a 360 by 50 window centred horizontally near the bottom of the screen. The
            // countdown uses unscaled time, so a notice expires even while the time scale is 0.
            GUILayout.Window(1, new Rect((Screen.width - 360) / 2, Screen.height - 42, 360, 50), NoticeWindow, "");
            if ((noticeTimer -= Time.unscaledDeltaTime) <= 0.0f)
                ClearNotice();
        }
    }
#endregion
#region Private_methods
    private void NoticeWindow(int id)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(noticeMessage, GUILayout.Width(280));
        // The cancel button appears only when a callback was given. Pressing it runs the callback
        // first and then clears the notice.
        if (onCancel != null)
            if (GUILayout.Button("中断")) {
                onCancel();
                ClearNotice();
            }
        GUILayout.EndHorizontal();
    }
#endregion
#region Fields_(independent)
    /// <summary>
    /// Set by LoadLevel on the server and by the coroutine on every peer, and cleared when the
    /// coroutine finishes.
    /// </summary>
    private bool                    isLoadingLevel;
    private float                   noticeTimer = 0.0f;
    private string                  noticeMessage = "";
    private Action                  onCancel = null;
    /// <summary>
    /// The one server or client behaviour attached by BeginServer or ConnectTo. Every forwarding
    /// method checks isOnline before using it.
    /// </summary>
    private NetworkBehaviour        activeBehaviour;
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; static members return offline defaults while it is
    /// null.
    /// </summary>
    private static NetworkManager   instance;
#endregion
}
