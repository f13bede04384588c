/*
 * Caches the object's NetworkView; when a BattleManager exists, it puts the view in the Basic
 * group for modes from MultiTest upward, or otherwise disables it.
 */
using UnityEngine;

[RequireComponent(typeof(NetworkView))]
public class NetworkActor : MonoBehaviour {
  private NetworkView _netview;
  public NetworkView netview {
    get { return this._netview; }
    private set { this._netview = value; }
  }

  public bool isUnderControl {
    get {
      // A disabled view counts as controlled, so objects outside networked modes act locally.
      return !netview.enabled || netview.isMine;
    }
  }

  protected virtual void Awake() {
    // cache
    this.netview = this.GetComponent<NetworkView>();

    if (BattleManager.instance == null) return;

    if (BattleManager.instance.battleData.gameMode >= BattleData.GameMode.MultiTest) {
      netview.group = (int)NetworkGroup.Basic;
    }
    else {
      netview.enabled = false;
    }
  }
}
