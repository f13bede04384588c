using System.Collections;
using Object = UnityEngine.Object;
using UnityEngine;
using JALDADOR;

/// <summary>
/// HostData list observer.
/// </summary>
public class HostListObserver : MonoBehaviour {
  /// <summary>
  /// Game type name.
  /// </summary>
  public string     gameTypeName;

  /// <summary>
  /// Host list update interval.
  /// If this value is lesser than 0,
  /// HostListObserver will request host list and fire callback only one time.
  /// </summary>
  public float      interval;

  /// <summary>
  /// Minimum value of host list Update Interval.
  /// </summary>
  private const float MinimumUpdateInterval = 15.0f;

  /// <summary>
  /// Called when host list updated.
  /// </summary>
  public event System.Action<HostData[]> callback;

  // Last received status.
  private bool received;

  private IEnumerator Start() {
    // Parse IPAddress.
    string ip;
    int port;

    NetworkManager.ParseIPAddress(SaveData.masterServerIP, out ip, out port);
    MasterServer.ipAddress = ip;
    MasterServer.port = port;

    // An interval of zero or less makes a single request. The reply is handled in
    // OnMasterServerEvent, which then destroys this component.
    if (interval <= 0.0f) {
      MasterServer.RequestHostList(gameTypeName);
      yield break;
    }

    while (true) {
      received = false;

      // Host List Request.
      MasterServer.RequestHostList(gameTypeName);

      // Wait for receiving.
      while (!received) {
        yield return null;
      }

      // Wait for next update.
      yield return new WaitForSeconds(Mathf.Max(MinimumUpdateInterval, interval));
    }
  }

  // If an connection error occurred while requesting host list to the master server,
  // fire callback and destroy this object.
  private void OnFailedToConnectToMasterServer(NetworkConnectionError error) {
    Debug.LogError("OnFailedToConnectToMasterServer: " + error);
    // A null argument tells subscribers the request failed. This throws if there are no
    // subscribers.
    callback(null);
    Object.Destroy(this);
  }

  // Master server event handler.
  // Fire callback and update host list or destroy self. 
  private void OnMasterServerEvent(MasterServerEvent mse) {
    switch (mse) {

    // Connection Error.
    // Fire callback and destroy self.
    case MasterServerEvent.RegistrationFailedGameType:
      Debug.LogError("OnMasterServerEvent: " + mse);
      callback(null);
      Object.Destroy(this);
      return;

    // Host list responsed.
    case MasterServerEvent.HostListReceived:
      Utils.Log(mse);
      callback(MasterServer.PollHostList());

      if (interval <= 0.0f) {
        Object.Destroy(this); // End request host list.
      }
      received = true;
      break;
    }
  }
}
