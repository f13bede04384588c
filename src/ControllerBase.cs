using UnityEngine;
using JALDADOR;

/// <summary>
/// バトルにおけるプレイヤーまたは観戦の基底クラス。
/// </summary>
public abstract class ControllerBase : MonoBehaviour
{
  /// <summary>
  /// The ground is the y = 0 plane; mouse rays are intersected with it to find the cursor point.
  /// </summary>
  protected static readonly Plane GroundPlane = new Plane(Vector3.up, 0);

  /// <summary>
  /// 誰かのターゲットになっているアクターがあればそのアクターを指す。<br />
  /// 一瞬しかデータを保持しないので、他のゲームオブジェクトのOnMouseDown()で
  /// 参照してください。
  /// </summary>
  public static BattleActor targetActor;

  /// <summary>
  /// タゲがないときカーソルを出していると邪魔だと思うので、
  /// LateUpdate()でnullを入力してからOnMouseOver()によって
  /// Updateの次に設定されるようにしてみた。
  /// </summary>
  void LateUpdate()
  {
    // Cleared every frame after Update; an OnMouseOver handler sets it again, so it only holds a
    // value while the mouse rests on an actor.
    targetActor = null;
  }

  /// <summary>
  /// Delivered by BattleManager's BroadcastMessage when the battle ends; the controller removes
  /// itself.
  /// </summary>
  void OnGameOver()
  {
    Destroy(this.gameObject);
  }

  public abstract BattleActor focusedActor { get; }
  public abstract Vector3 cursorPosition { get; }
}
