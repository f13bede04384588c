/*
 * Each peer keeps its own copy of the session: the registry in join order, and two slots that
 * count only where isAssigned is set. The server changes slots through AssignBattlePlayer,
 * ResignBattlePlayer and ClearBattlePlayer. All three end in SetBattlePlayer, which runs
 * SetBattlePlayerRP here and sends the same call to every other peer, so all copies follow one
 * code path. Subclasses supply the host or client side of the session calls and the RPC receivers
 * only one side uses.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Session logic shared by host and client, living next to NetworkManager: the registry of
/// verified players, the two battle-player slots (slot = team ID), pings and RPC broadcast. The
/// server owns the slots and sends every slot change to the clients.
/// </summary>
public abstract class NetworkBehaviour : MonoBehaviour
{
	class Player
	{
		public PlayerData data;
		public bool isDemo;
		/// <summary>
		/// Stays -1 until the first UpdatePing. GetLastPing also returns -1 for unknown players.
		/// </summary>
		public int ping = -1;
	}

	// 登録順を保つ
	readonly List<NetworkPlayer> order = new List<NetworkPlayer>();
	readonly Dictionary<NetworkPlayer, Player> players = new Dictionary<NetworkPlayer, Player>();
	/// <summary>
	/// An entry only counts where isAssigned is true; a resigned slot keeps its last player here.
	/// </summary>
	readonly NetworkPlayer[] battlePlayers = new NetworkPlayer[2];
	readonly bool[] isAssigned = new bool[2];

	NetworkManager netman_;
	protected NetworkManager netman
	{
		// Caches the sibling NetworkManager. Unity's null test on a destroyed component makes it
		// look the component up again.
		get { return netman_ ? netman_ : (netman_ = GetComponent<NetworkManager>()); }
	}

	public bool isWaiting { get; protected set; }

	/// <summary>ホストの選んだランダム: 出陣表明した人は空いている側に無作為に入る (サーバーだけが使う).</summary>
	public bool isRandomTeam;

	/// <summary>
	/// Returns a copy, so callers may keep iterating while players join or leave.
	/// </summary>
	public IEnumerable<NetworkPlayer> activePlayerIDs { get { return order.ToArray(); } }

	/// <summary>
	/// Both slots are taken and no registered player is left outside them.
	/// </summary>
	public bool isReady
	{
		// Example: three registered players with both slots filled gives false, since the third
		// player has team ID 2.
		get { return isAssigned[0] && isAssigned[1] && order.All(p => GetTeamID(p) < 2); }
	}

	public string serverName
	{
		get {
			// On a client the first connection is taken as the host, and with no connection the
			// local player stands in. A host that is not registered gives an empty name.
			var host = Network.isServer ? Network.player
				: Network.connections.Length > 0 ? Network.connections[0] : Network.player;
			Player p;
			return players.TryGetValue(host, out p) ? p.data.name : "";
		}
	}

	public bool isActivePlayer(NetworkPlayer player)
	{
		return players.ContainsKey(player);
	}

	/// <summary>SaveData.teamName と同じく体験版のプレイヤーには "*" が付く.</summary>
	public string GetTeamName(NetworkPlayer player)
	{
		Player p;
		return players.TryGetValue(player, out p) ? p.data.teamName + (p.isDemo ? "*" : "") : null;
	}

	/// <summary>0 or 1 for a battle player, 2 for anyone else.</summary>
	public int GetTeamID(NetworkPlayer player)
	{
		for (int i = 0; i < 2; ++i) {
			// Checks isAssigned first, so a stale battlePlayers entry never matches.
			if (isAssigned[i] && battlePlayers[i] == player) return i;
		}
		return 2;
	}

	public int GetLastPing(NetworkPlayer player)
	{
		Player p;
		return players.TryGetValue(player, out p) ? p.ping : -1;
	}

	public int GetLastPing(int teamID)
	{
		return 0 <= teamID && teamID < 2 && isAssigned[teamID] ? GetLastPing(battlePlayers[teamID]) : -1;
	}

	protected void RegisterPlayer(NetworkPlayer player, PlayerData data, bool isDemo)
	{
		// Registering the same player again keeps its place in order, but replaces its data and
		// resets its ping to -1.
		if (!players.ContainsKey(player)) order.Add(player);
		players[player] = new Player { data = data, isDemo = isDemo };
		SoundManager.PlaySE(netman.playerConnectingSE);
	}

	public void UnregisterPlayer(NetworkPlayer player)
	{
		if (!players.Remove(player)) return;
		order.Remove(player);
		// GetTeamID reads only the slot arrays, so it still finds the slot after the registry
		// entry is gone. The slot is cleared on this peer only, and no RPC is sent.
		int slot = GetTeamID(player);
		if (slot < 2) isAssigned[slot] = false;
		SoundManager.PlaySE(netman.playerDisconnectSE);
	}

	/// <summary>Sends the whole registry and the slots to a newly verified player (server only).</summary>
	protected void SyncPlayerList(NetworkPlayer newPlayer)
	{
		// Players are sent first so that, once the receiver has registered them, the slot calls
		// below can look up their team names.
		foreach (var id in order.Where(id => id != newPlayer)) {
			var p = players[id];
			netman.netview.RPC("PlayerConnected", newPlayer, id, p.data.guid, p.data.name, p.isDemo ? 1 : 0);
		}
		for (int i = 0; i < 2; ++i) {
			// Sent with assign 1 to the new player alone, which then runs the same slot logic the
			// other peers ran.
			if (isAssigned[i]) netman.netview.RPC("SetBattlePlayerRP", newPlayer, battlePlayers[i], i, 1);
		}
	}

	// 以下三つはサーバーだけが呼び、結果をクライアントへ送る
	protected void AssignBattlePlayer(NetworkPlayer player)
	{
		// Takes the first free slot, or -1 when both are taken. With random teams and both slots
		// free, 0 or 1 is drawn instead, because the int overload of Random.Range excludes its
		// upper bound.
		int slot = System.Array.IndexOf(isAssigned, false);
		if (isRandomTeam && slot == 0 && !isAssigned[1]) slot = Random.Range(0, 2);
		// A player who is already seated keeps their slot.
		if (GetTeamID(player) < 2 || slot < 0) return;
		SetBattlePlayer(player, slot, true);
	}

	protected void ResignBattlePlayer(NetworkPlayer player)
	{
		int slot = GetTeamID(player);
		if (slot < 2) SetBattlePlayer(player, slot, false);
	}

	protected void ClearBattlePlayer()
	{
		for (int i = 0; i < 2; ++i) {
			if (isAssigned[i]) SetBattlePlayer(battlePlayers[i], i, false);
		}
	}

	void SetBattlePlayer(NetworkPlayer player, int slot, bool assign)
	{
		// Applied here before broadcasting, because BroadcastRPC reaches only the other peers.
		SetBattlePlayerRP(player, slot, assign ? 1 : 0);
		BroadcastRPC("SetBattlePlayerRP", player, slot, assign ? 1 : 0);
	}

	// スロットの出し入れ。入った人のチーム名を対戦の表示に使い、自分が入ったら操作チームもそれに合わせる。
	// 誰かが入るたびに席にいる人は自分の編成を全員へ送る (後から入った人にも届く)
	[RPC]
	void SetBattlePlayerRP(NetworkPlayer player, int slot, int assign)
	{
		isAssigned[slot] = assign != 0;
		battlePlayers[slot] = player;
		// The team name is written only on assign; a resign leaves the last name in battleData.
		if (assign != 0) netman.battleData.teamName[slot] = GetTeamName(player);
		SoundManager.PlaySE(assign != 0 ? netman.assignBattlePlayerSE : netman.resignBattlePlayerSE);
		if (player == Network.player) {
			// Slot 0 or 1 is cast straight to ControllerType.
			netman.battleData.controllerType = assign != 0 ? (BattleData.ControllerType)slot : BattleData.ControllerType.Spectator;
		}
		if (assign != 0 && GetTeamID(Network.player) < 2) NetworkManager.SyncTeamMember();
	}

	[RPC]
	protected void UpdatePing(NetworkPlayer player, int ping)
	{
		Player p;
		if (players.TryGetValue(player, out p)) p.ping = ping;
	}

	/// <summary>Calls the RPC on every other peer (the caller runs its own part directly).</summary>
	protected void BroadcastRPC(string method, params object[] args)
	{
		netman.netview.RPC(method, RPCMode.Others, args);
	}

	public abstract void Disconnect();
	public abstract void RequestBattle();
	public abstract void DeclineBattle();
	public abstract void StartMatching();
	public abstract void StartBattle();
	public abstract void CancelBattle();
	public abstract void EndBattle();
	public abstract void WaitForOtherPlayers(float cancelTime, float timeOut);

	[RPC]
	protected abstract void ImReady(NetworkMessageInfo info);

	// RPC の受け口。片方の側だけが実装する
	[RPC]
	protected virtual void PlayerConnected(NetworkPlayer player, string guid, string name, int isDemo) {}
	[RPC]
	protected virtual void PlayerDisconnected(NetworkPlayer player) {}
	[RPC]
	protected virtual void NotifyConnectionError(int connectionError) {}
	[RPC]
	protected virtual void VerifyVersion(string version, string guid, string name, int isDemo, NetworkMessageInfo info) {}
	[RPC]
	protected virtual void RequestBattleRP(NetworkMessageInfo info) {}
	[RPC]
	protected virtual void DeclineBattleRP(NetworkMessageInfo info) {}
	[RPC]
	protected virtual void CancelBattleRP(NetworkMessageInfo info) {}
}
