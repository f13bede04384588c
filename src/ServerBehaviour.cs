/*
 * Runs the host side of a Unity legacy networking session. Initialize starts the server; Unity
 * callbacks then admit clients after a version check, track departures and broadcast pings every
 * second. A battle moves through request or decline, then StartMatching or StartBattle, which set
 * isInBattle and load levels, then a ready handshake. In that handshake WaitCoroutine collects
 * ImReady from every active player before broadcasting ImReady, or cancels. isInBattle, isWaiting
 * and waitingPlayers are shared by the RPC handlers, the callbacks and the coroutine, and
 * EndBattle resets them and returns to the Room level.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JALDADOR;

public sealed class ServerBehaviour : NetworkBehaviour
{
	/// <summary>
	/// The numeric values 0, 1 and 2 are passed as the level prefix when NetworkManager.LoadLevel
	/// loads the Room, Matching and battle scenes.
	/// </summary>
	private enum LevelPrefix
	{
		Room,
		Matching,
		Battle
	}

	/// <summary>
	/// 通信エラー時に通知する
	/// </summary>
	public event Action<NetworkConnectionError> onFailed;

	/// <summary>
	/// 通信開始時に通知する
	/// </summary>
	public event Action onConnect;

	/// <summary>
	/// サーバーが終了した時に通知する
	/// </summary>
	public event Action<NetworkDisconnection> onDisconnect;

	/// <summary>
	/// Set by StartMatching or StartBattle and cleared by EndBattle; while it is set, new
	/// connections are turned away and a departing player can cancel the battle.
	/// </summary>
	bool isInBattle = false;
	int maxConnection;

	// 待機中のプレイヤー
	List<NetworkPlayer> waitingPlayers = new List<NetworkPlayer>();

	/// <summary>
	/// Returns true only when Network.InitializeServer reports NoError. On any other result it
	/// logs, shows the error for 5 seconds, raises onFailed and destroys this component, so callers
	/// must not use it after a false return.
	/// </summary>
	public bool Initialize (int maxConnection, string password, bool useNAT)
	{
		this.maxConnection = maxConnection;

		// Drops any existing connection before the new server is configured.
		Network.Disconnect ();
		Network.InitializeSecurity ();

		Network.incomingPassword = password;

		if (useNAT) {
			string IP;
			int port;
			NetworkManager.ParseIPAddress (SaveData.natFacilitatorIP, out IP, out port);
			Network.natFacilitatorIP = IP;
			Network.natFacilitatorPort = port;
		} else {
			// An empty facilitator address is set when NAT punch-through is off.
			Network.natFacilitatorIP = "";
		}

		{
			string IP;
			int port;
			NetworkManager.ParseIPAddress (SaveData.masterServerIP, out IP, out port);
			MasterServer.ipAddress = IP;
			MasterServer.port = port;
		}

		MasterServer.dedicatedServer = false;
		MasterServer.updateRate = 10;

		var result = Network.InitializeServer (maxConnection, SaveData.listenPort, useNAT);

		switch (result) {
		case NetworkConnectionError.NoError:
			return true;
		default:
			Debug.LogError (result);
			netman.ShowError (5f, result.ToString ());
			if (onFailed != null)
				onFailed (result);
			Destroy (this);
			return false;
		}
	}

	public override void Disconnect ()
	{
		// The host is removed from the master server listing only in the lobby and random match
		// modes, the same modes in which UpdateMasterServer registers it.
		Network.Disconnect (5);

		switch (netman.battleData.gameMode) {
		case BattleData.GameMode.MultiLobbyMatch:
		case BattleData.GameMode.MultiRandomMatch:
			MasterServer.UnregisterHost ();
			break;
		}
	}

	#region Events regarding networking

	void OnServerInitialized ()
	{
		Utils.Log ("OnServerInitialized");

		netman.battleData.controllerType = BattleData.ControllerType.Spectator;
		// The host registers itself as a player while its controller type is Spectator; the last
		// argument marks whether this is a demo build.
		RegisterPlayer (Network.player, new PlayerData (SaveData.playerGUID, SaveData.playerName), Version.isDemo);

		if (onConnect != null)
			onConnect ();

		UpdateMasterServer (true);
		StartCoroutine (Pinger ());
	}

	// 1秒ごとにpingを送信
	IEnumerator Pinger ()
	{
		while (true) {
			foreach (var player in activePlayerIDs) {
				// 自分以外のpingをサーバーに送信
				int last_ping = (player == Network.player ? 0 : Network.GetLastPing (player));

				// The host's own ping is reported as 0, and every other player's last ping is
				// stored locally and broadcast so that all clients hold the same values.
				UpdatePing (player, last_ping);
				BroadcastRPC ("UpdatePing", player, last_ping);
			}
			yield return new WaitForSeconds (1f);
		}
	}

	void UpdateMasterServer (bool isOpen)
	{
		// While closed, the limit is -1 in place of the maxConnection given to Initialize, and the
		// listing comment is "close" rather than empty.
		Network.maxConnections = isOpen ? maxConnection : -1;

		switch (netman.battleData.gameMode) {
		case BattleData.GameMode.MultiLobbyMatch:
			MasterServer.RegisterHost (NetworkManager.LobbyMatchGameType, SaveData.teamName, isOpen ? "" : "close");
			break;
		case BattleData.GameMode.MultiRandomMatch:
			MasterServer.RegisterHost (NetworkManager.RandomMatchGameType, SaveData.teamName, isOpen ? "" : "close");
			break;
		}
	}

	void OnFailedToConnectToMasterServer (NetworkConnectionError error)
	{
		Debug.LogError ("Failed to connect to the Master Server: " + error);
		// Any failure to reach the master server ends the session.
		Disconnect ();
	}

	void OnMasterServerEvent (MasterServerEvent mse)
	{
		switch (mse) {
		case MasterServerEvent.RegistrationFailedGameName:
		case MasterServerEvent.RegistrationFailedGameType:
		case MasterServerEvent.RegistrationFailedNoServer:
			Debug.LogError (mse);
			Disconnect ();
			break;		
		case MasterServerEvent.RegistrationSucceeded:
			Utils.Log (mse);
			break;
		}
	}

	void OnDisconnectedFromServer (NetworkDisconnection info)
	{
		Utils.Log ("OnDisconnectedFromServer");

		// Restores the Player1 controller type that OnServerInitialized replaced with Spectator.
		netman.battleData.controllerType = BattleData.ControllerType.Player1;

		// 回線が切断された
		if (info == NetworkDisconnection.LostConnection) {
			Debug.LogError ("Connection Lost");
			netman.ShowError (5f, "回線が切断されました。");
		} else {
			netman.ShowNotice (5f, "サーバーを終了しました");
		}

		switch (netman.battleData.gameMode) {
		case BattleData.GameMode.MultiLobbyMatch:
		case BattleData.GameMode.MultiRandomMatch:
			MasterServer.UnregisterHost ();
			break;
		}

		if (onDisconnect != null)
			onDisconnect (info);

		Destroy (this);
	}

	/// <summary>
	/// クライアントが正常に接続できたことを確認（サーバーのみ実行）
	/// </summary>
	void OnPlayerConnected (NetworkPlayer playerID)
	{
		Utils.Log ("OnPlayerConnected " + playerID.guid);

		// バトル開始後に接続してきたプレイヤーの接続を切断する
		// 正確な処理としてはキャンセルを行うか観戦プレイヤーにするのが望ましい
		if (isInBattle) {
			// The late player is told the reason before the connection closes; the true argument
			// sends a disconnect notification.
			netman.netview.RPC ("NotifyConnectionError", playerID, (int)ConnectionError.AlreadyInBattle);
			Network.CloseConnection (playerID, true);
		}

	}

	/// <summary>
	/// ネットワークプレイヤーが離脱した時にサーバーが呼ぶ
	/// </summary>
	/// <param name="playerID">Player I.</param>
	void OnPlayerDisconnected (NetworkPlayer playerID)
	{
		Utils.Log ("OnPlayerDisconnected" + playerID.guid);
		// Only players registered through VerifyVersion, or the host itself, are handled; an
		// unverified connection that leaves changes nothing.
		if (isActivePlayer (playerID)) {
			waitingPlayers.Remove (playerID);
			UnregisterPlayer (playerID);
			ResignBattlePlayer (playerID);

			BroadcastRPC ("PlayerDisconnected", playerID);

			//対戦時にプレイヤーが抜けたらキャンセル
			// While waiting, WaitCoroutine does this once the wait ends, when it also knows who is
			// ready.
			if (isInBattle && !isWaiting) {
				if (!isReady)
					CancelBattle ();
			}
		}
	}

	/// <summary>
	/// 接続確認
	/// 条件を満たしていない場合は切断する
	/// アクティブなプレイヤーを更新
	/// </summary>
	[RPC]
	protected override void VerifyVersion (string version, string guid, string name, int isDemo, NetworkMessageInfo info)
	{
		NetworkPlayer player = info.sender;

		Utils.Log ("VerifyVersion from " + player.guid + " (" + name + ":v" + version + ")");

		// バージョンチェック
		if (string.Compare (version, Version.current) != 0) {
			netman.netview.RPC ("NotifyConnectionError", player, (int)ConnectionError.VersionMismatch);
			Network.CloseConnection (player, true);
			return;
		}

		//各クライアントへに呼び出し、新しいプレイヤー受けいれた事を知らせる。
		BroadcastRPC ("PlayerConnected", player, guid, name, isDemo);

		//新しいプレイヤーをサーバーに登録
		RegisterPlayer (player, new PlayerData (guid, name), isDemo == 1);

		//全プレイヤーをクライアントに転送
		SyncPlayerList (player);
		NetworkManager.SyncStageSelect ();
	}

	#endregion
	#region Battle related

	/// <summary>
	/// サーバーによるサーバー、クライアントへの選択
	/// </summary>
	public override void RequestBattle ()
	{
		Utils.Log ("RequestBattle by myself");

		AssignBattlePlayer (Network.player);
	}

	/// <summary>
	/// 選択をサーバーに通知（クライアントからのRPC通知をサーバーが受け取るとき）
	/// </summary>
	[RPC]
	protected override void RequestBattleRP (NetworkMessageInfo info)
	{
		NetworkPlayer player = info.sender;

		Utils.Log ("RequestBattle from " + player.guid);

		// RPCs from connections that never passed VerifyVersion are ignored.
		if (!isActivePlayer (player)) {
			return;
		}

		AssignBattlePlayer (player);
	}

	/// <summary>
	/// 選択をキャンセルする
	/// </summary>
	public override void DeclineBattle ()
	{
		Utils.Log ("DeclineBattle by myself");
		ResignBattlePlayer (Network.player);
	}

	/// <summary>
	/// 選択のキャンセル（クライアントからのRPC通知をサーバーが受け取るとき）
	/// </summary>
	[RPC]
	protected override void DeclineBattleRP (NetworkMessageInfo info)
	{
		NetworkPlayer player = info.sender;

		Utils.Log ("DeclineBattle from " + player.guid);

		ResignBattlePlayer (player);
	}

	/// <summary>
	/// マッチングを開始する
	/// </summary>
	public override void StartMatching ()
	{
		// Does nothing unless isReady holds; otherwise it marks the battle as started and closes
		// the listing before loading Matching.
		if (!isReady)
			return;
		
		isInBattle = true;

		UpdateMasterServer (false);

		NetworkManager.LoadLevel ("Matching", (int)LevelPrefix.Matching);
	}

	/// <summary>
	/// サーバーによるバトル開始
	/// </summary>
	public override void StartBattle ()
	{
		// Unlike StartMatching, this leaves the master server listing unchanged.
		if (!isReady)
			return;

		isInBattle = true;

		//バトルシーンへ移動
		NetworkManager.LoadLevel (netman.battleData.sceneName, (int)LevelPrefix.Battle);
	}

	/// <summary>
	/// サーバーによる対戦キャンセル
	/// </summary>
	[RPC]
	protected override void CancelBattleRP (NetworkMessageInfo info)
	{
		NetworkPlayer player = info.sender;

		Utils.Log ("CancelBattleRP from" + player.guid);

		CancelBattle ();
	}


	/// <summary>
	/// サーバーによる対戦キャンセル
	/// </summary>
	public override void CancelBattle ()
	{
		// The same ImReady broadcast that ends a successful wait is sent here, ahead of EndBattle
		// loading the Room level.
		BroadcastRPC ("ImReady");

		EndBattle ();
	}

	/// <summary>
	/// サーバーによるバトル終了（サーバー、クライアント用）
	/// 一切の結果を保存せず、対戦関連の登録情報も破棄
	/// </summary>
	public override void EndBattle ()
	{
		// Battle assignments and collected ready players are dropped, so the next round starts
		// empty.
		ClearBattlePlayer ();
		waitingPlayers.Clear ();
		// A running WaitCoroutine ends on its next frame.
		isWaiting = false;

		UpdateMasterServer (true);
		NetworkManager.LoadLevel ("Room", (int)LevelPrefix.Room);

		isInBattle = false;
	}
		
	/// <summary>
	/// サーバーへデータ送信完了を通知する。
	/// </summary>
	public override void WaitForOtherPlayers (float cancelTime, float timeOut)
	{
		// 自分を待機済のプレイヤーとして追加
		waitingPlayers.Add (Network.player);

		// The host counts itself ready first, so the wait can end as soon as every other active
		// player has sent ImReady.
		StartCoroutine (WaitCoroutine (cancelTime, timeOut));
	}

	/// <summary>
	/// 受け取ったプレイヤーを登録する
	/// </summary>
	[RPC]
	protected override void ImReady (NetworkMessageInfo info)
	{
		NetworkPlayer player = info.sender;

		Utils.Log ("ImReady from " + player.guid);

		// Duplicates are logged and ignored, so each player appears at most once in
		// waitingPlayers.
		if (waitingPlayers.Contains (player)) {
			// 既に受け取っていたプレイヤーに通知した場合
			Debug.LogError ("NetworkPlayer " + player + " has been already ready.");
			return;
		}

		waitingPlayers.Add (player);
	}

	/// <summary>
	/// 送信が遅れているプレイヤーがいた場合、切断して対戦を開始する
	/// </summary>
	void CancelWaiting ()
	{
		// 未受信のプレイヤーにError通知を送り切断する
		foreach (var player in activePlayerIDs.Except(waitingPlayers)) {
			// Each active player without an ImReady gets a WaitingTimeOut notice and is
			// disconnected; WaitCoroutine passes this method to the notice it shows after
			// cancelTime.
			netman.netview.RPC ("NotifyConnectionError", player, (int)ConnectionError.WaitingTimeOut);
			Network.CloseConnection (player, true);
		}
	}

	/// <summary>
	/// 指定時間の間、他プレイヤからの準備完了の受信を待ち続ける
	/// </summary>
	IEnumerator WaitCoroutine (float cancelTime, float timeOut)
	{
		Utils.Log ("WaitForOthers Begin");
		isWaiting = true;

		// Elapsed time uses Network.time. For example, with cancelTime 5 and timeOut 10, nothing
		// is shown for 2 seconds, then a plain notice until 5, then a notice carrying
		// CancelWaiting until 10; after that, late players are disconnected on each frame.
		var startTime = Network.time;
		while (true) {
			// The battle was cancelled or ended meanwhile (EndBattle).
			if (!isWaiting) {
				netman.ClearNotice ();
				yield break;
			}

			var time = Network.time - startTime;

			if (time > timeOut) {
				// 未受信のプレイヤーにError通知を送り切断する
				foreach (var player in activePlayerIDs.Except(waitingPlayers)) {
					netman.netview.RPC ("NotifyConnectionError", player, (int)ConnectionError.WaitingTimeOut);
					Network.CloseConnection (player, true);
				}
			} else if (time > 2f) {
				if (time > cancelTime) {
					netman.ShowNotice ("他のプレイヤーを待っています" + Utils.Dots (4), CancelWaiting);
				} else {
					netman.ShowNotice ("他のプレイヤーを待っています" + Utils.Dots (4));
				}
			}

			// The wait ends once at least one player is collected and every active player is in
			// waitingPlayers; for example, active {host, A} with waiting {host} keeps looping.
			if (waitingPlayers.Count > 0)
				if (activePlayerIDs.Except(waitingPlayers).Count () == 0)
					break;
			
			yield return null;
		}

		netman.ClearNotice ();
		waitingPlayers.Clear ();

		// isReady is checked again because players may have left during the wait.
		if (!isReady) {
			CancelBattle ();
		} else {
			// 他のプレイヤーに準備が完了したことを通知し、実際にバトルを開始する
			BroadcastRPC ("ImReady");
		}

		// Cleared only after the outcome is sent, so OnPlayerDisconnected leaves cancellation to
		// this coroutine for the whole wait.
		isWaiting = false;
		Utils.Log ("WaitForOthers End");
	}

	#endregion
}
