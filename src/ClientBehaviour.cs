/*
 * Connects this client to a server and tracks the session until it ends. Initialize saves the
 * address, sets or clears the NAT facilitator, then runs Network.Connect through Connect, which
 * sends an immediate error to OnFailedToConnect. Once Unity reports the connection, the client
 * becomes a spectator and sends VerifyVersion; server RPCs then register players, report errors or
 * mark readiness. Battle actions are forwarded to the server by RPC, while the matching, start and
 * end hooks do nothing. Each failure or disconnection path raises its event and then destroys this
 * component.
 */
using System.Collections;
using UnityEngine;
using JALDADOR;

// サーバーへの接続を管理する
/// <summary>
/// Client-side network behaviour of network manager.
/// </summary>
public sealed class ClientBehaviour : NetworkBehaviour {
  /// <summary>
  /// Fires when connection is failed.
  /// This only fires while connecting, not after connected.
  /// </summary>
  public event System.Action<NetworkConnectionError> onFailed;

  /// <summary>
  /// Fires when connection is succeeded.
  /// </summary>
  public event System.Action onConnect;

  /// <summary>
  /// Fires when disconnection to server occurred.
  /// This also works while connecting.
  /// </summary>
  public event System.Action<NetworkDisconnection> onDisconnect;

  public bool Initialize(string addr, string password, bool useNAT) {
    // Any existing connection is dropped first, so the new attempt starts from a disconnected
    // state.
    Network.Disconnect();

    // IP アドレスの取得
    string ip;
    int port;

    // The raw address text is saved before parsing, so it is kept even if the attempt then fails.
    SaveData.lastUsedIP = addr;
    SaveData.Save();
    NetworkManager.ParseIPAddress(addr, out ip, out port);

    // A negative port from ParseIPAddress is replaced by the saved listen port; for example, a
    // parsed -1 becomes SaveData.listenPort.
    if (port < 0) {
      port = SaveData.listenPort;
    }

    // When NAT is used, the facilitator is set from its own address; Network.Connect still gets
    // the ip and port parsed from addr.
    if (useNAT) {
      string natIP;
      int natPort;

      NetworkManager.ParseIPAddress(SaveData.natFacilitatorIP, out natIP, out natPort);
      Network.natFacilitatorIP = natIP;
      Network.natFacilitatorPort = natPort;
    }
    else {
      // Clearing the facilitator address stops a value set by an earlier NAT attempt from carrying
      // over to this one.
      Network.natFacilitatorIP = "";
    }

    return Connect(() => Network.Connect(ip, port, password));
  }

  public bool Initialize(HostData hostData, string password) {
    Network.Disconnect();

    if (hostData.useNat) {
      string ip;
      int port;

      NetworkManager.ParseIPAddress(SaveData.natFacilitatorIP, out ip, out port);
      Network.natFacilitatorIP = ip;
      Network.natFacilitatorPort = port;
    }
    else {
      Network.natFacilitatorIP = "";
    }

    // A null or empty password selects the Connect overload that takes no password.
    return Connect(() => string.IsNullOrEmpty(password) ? 
                   Network.Connect(hostData) : Network.Connect(hostData, password));
  }

  // 接続処理
  private bool Connect(System.Func<NetworkConnectionError> method) {
    // Only the immediate return value is checked here; NoError means the attempt has started, and
    // the final outcome arrives later through Unity's OnConnectedToServer or OnFailedToConnect
    // message.
    var result = method.Invoke();
	if (result != NetworkConnectionError.NoError) {
      this.OnFailedToConnect(result);
      return false;
    }
    return true;
  }

  public override void Disconnect() {
    // サーバーにログを残すために切断する前にプレイヤー登録を解除しておく
    if (this.isActivePlayer(Network.player)) {
      this.UnregisterPlayer(Network.player);
    }

    // On a client, Network.connections holds only the server, and passing true notifies the server
    // of the disconnection.
    Network.CloseConnection(Network.connections[0], true);
  }

  // 接続エラー処理
  private void OnFailedToConnect(NetworkConnectionError error) {

    // NoError and any code not listed show no message, but every path still logs the error, raises
    // onFailed and destroys this component.
    switch (error) {
    case NetworkConnectionError.NoError:
    break;
    case NetworkConnectionError.InvalidPassword:
      netman.ShowError(5.0f, "パスワードが正しくありません。");
    break;
    case NetworkConnectionError.ConnectionFailed:
      netman.ShowError(5.0f, "指定されたIPにサーバーが見つかりません。");
    break;
    case NetworkConnectionError.TooManyConnectedPlayers:
      netman.ShowError(5.0f, "サーバーの最大接続数を超えています。");
    break;
    case NetworkConnectionError.ConnectionBanned:
      netman.ShowError(5.0f, "サーバーから接続を拒否されました。");
    break;
    case NetworkConnectionError.AlreadyConnectedToServer:
      netman.ShowError(5.0f, "既に指定されたサーバーに接続しています。");
    break;
    case NetworkConnectionError.AlreadyConnectedToAnotherServer:
      netman.ShowError(5.0f, "既に他のサーバーに接続しています。");
    break;
    case NetworkConnectionError.EmptyConnectTarget:
    case NetworkConnectionError.IncorrectParameters:
      netman.ShowError(5.0f, "接続先の情報が正しくありません。");
    break;
    case NetworkConnectionError.RSAPublicKeyMismatch:
    case NetworkConnectionError.InternalDirectConnectFailed:
    case NetworkConnectionError.CreateSocketOrThreadFailure:
    case NetworkConnectionError.NATTargetNotConnected:
    case NetworkConnectionError.NATTargetConnectionLost:
    case NetworkConnectionError.NATPunchthroughFailed:
      netman.ShowError(5.0f, "接続できませんでした。");
    break;
    default:
    break;
    }
    Debug.LogError(error);

    if (onFailed != null) {
      onFailed(error);
    }

    // Destroy(this) removes only this component, not its GameObject.
    Destroy(this);
  }

  // 接続完了時
  private void OnConnectedToServer() {
    Utils.Log("OnConnectedToServer");

    // 接続完了を通知
    netman.battleData.controllerType = BattleData.ControllerType.Spectator;
    // The demo flag is sent as an int, 1 or 0, matching the int isDemo that PlayerConnected
    // compares with 1.
    netman.netview.RPC("VerifyVersion", RPCMode.Server, Version.current, SaveData.playerGUID, SaveData.playerName,
        Version.isDemo ? 1 : 0);
  }

  // 接続解除
  private void OnDisconnectedFromServer(NetworkDisconnection info) {
    Utils.Log("OnDisconnectedFromServer");
    // Resets the controller type from Spectator, which was set on connect, back to Player1.
    netman.battleData.controllerType = BattleData.ControllerType.Player1;

    // A deliberate leave shows no error, because Disconnect unregisters this player before
    // closing; a lost connection, or closing while still registered, shows the message.
    if (info == NetworkDisconnection.LostConnection || isActivePlayer(Network.player)) {
      Debug.LogError("Connection Lost: " + info);
      netman.ShowError(5f, "回線が切断されました。");
    }
    if (onDisconnect != null) {
      onDisconnect(info);
    }
    Destroy(this);
  }

  //*******************
  //プレーヤー処理系
  //*******************
  // プレイヤーが接続してきたらプレーヤー登録する
  [RPC]
  protected override void PlayerConnected(
    NetworkPlayer playerID,
    string guid,
    string name,
    int isDemo) {
    Utils.Log("PlayerConnected");

    // サーバーの処理を模倣する
    RegisterPlayer(playerID, new PlayerData(guid, name), isDemo == 1);

    // 自分の場合の処理
    if (playerID == Network.player) {
      // The notice and onConnect fire only for this client's own registration, so onConnect waits
      // for the server's PlayerConnected RPC rather than the raw connection.
      netman.ShowNotice(5f, "サーバーに接続しました");

      // 接続時イベントを発火
      if(onConnect != null) {
        onConnect();
      }
    }
  }

  // プレイヤーの切断処理
  [RPC]
  protected override void PlayerDisconnected(
    NetworkPlayer playerID) {
    Utils.Log("PlayerDisconnected");

    UnregisterPlayer(playerID);
  }

  // エラー処理にはserverからnetwork.errorがやってくる
  [RPC]
  protected override void NotifyConnectionError(int connectionError) {
    // The int from the RPC is cast back to ConnectionError; codes other than the three handled are
    // only logged, and the connection is left open here.
    var error = (ConnectionError)connectionError;
    Debug.LogError("Connection Error: " + error);

    switch (error) {
    case ConnectionError.VersionMismatch:
      netman.ShowError(5.0f, "サーバーとバージョンが違います。");
      break;
    case ConnectionError.AlreadyInBattle:
      netman.ShowError(5.0f, "バトル中のサーバーには接続できません。");
      break;
    case ConnectionError.WaitingTimeOut:
      netman.ShowError(5.0f, "同期待ち中にタイムアウトしました。");
      break;
    default:
      break;
    }
  }

  // サーバーにバトルリクエストを送る
  public override void RequestBattle() {
    netman.netview.RPC("RequestBattleRP", RPCMode.Server);
  }

  // サーバーにバトルキャンセル要求を送る
  public override void DeclineBattle() {
    netman.netview.RPC("DeclineBattleRP", RPCMode.Server);
  }

  // クライアントはマッチング時に何も処理をしない
  public override void StartMatching() { }

  // クライアントはバトル開始時に何も処理をしない
  public override void StartBattle() { }

  // サーバーにキャンセル要求を送る
  public override void CancelBattle() {
    netman.netview.RPC("CancelBattleRP", RPCMode.Server);
  }

  // クライアントはバトル終了時に何も処理をしない
  public override void EndBattle() {
  }

  // サーバーの準備完了まで中継しながら待つ
  // 回線切断などのエラーが発生した場合は切断する
  public override void WaitForOtherPlayers(float cancelTime, float timeOut) {
    // isWaiting is set before ImReady is sent, so the coroutine keeps looping until the server's
    // ImReady RPC clears it.
    isWaiting = true;
    netman.netview.RPC("ImReady", RPCMode.Server);
    StartCoroutine(WaitCoroutine(cancelTime, timeOut));
  }

  [RPC]
  protected override void ImReady(NetworkMessageInfo info) {
    Utils.Log("Server is ready");
    isWaiting = false;
  }

  /// <summary>
  /// Polls every frame until ImReady clears isWaiting. With elapsed time over timeOut, Disconnect
  /// is called once and the wait ends. The notice appears only after 2 seconds; past
  /// cancelTime it also offers Disconnect as the cancel action.
  /// </summary>
  private IEnumerator WaitCoroutine(float cancelTime, float timeOut) {
    Utils.Log("WaitForOthers Begin");
    var startTime = Network.time;
    while (true) {
      var elapsedTime = Network.time - startTime;
      // With timeOut 30, at 30.1 seconds Disconnect runs and isWaiting goes false, so the check
      // below ends the loop in the same frame.
      if (elapsedTime > timeOut) {
        this.Disconnect();
        isWaiting = false;
      }
      else if (elapsedTime > 2.0) {
        // With cancelTime 10, the notice has no action from 2 to 10 seconds and offers Disconnect
        // after that; a cancelTime under 2 still shows nothing before 2 seconds.
        if (elapsedTime > cancelTime) {
          this.netman.ShowNotice("他のプレイヤーを待っています" + Utils.Dots(4), this.Disconnect);
        }
        else {
          this.netman.ShowNotice("他のプレイヤーを待っています" + Utils.Dots(4), null);
        }
      }

      if (!isWaiting) {
        // The notice is cleared on both exits, whether the server signals readiness or the timeout
        // is reached.
        netman.ClearNotice();
        break;
      }

      yield return null;
    }
    Utils.Log("WaitForOthers End");
  }
}
