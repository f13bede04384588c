/*
 * Controls the camera for a non-player: Initialize switches to bird view, hides the spell card
 * display and re-parents under the battle object. Each frame, Update applies the minimap rule and
 * zoom. A click on a hovered actor makes the camera follow it, a click elsewhere moves the view,
 * and a right-drag pans outside bird view. cursorPosition is worked out again on each read as a
 * clamped ground hit, and it is Vector3.zero on a miss.
 */
using UnityEngine;

/// <summary>
/// プレイヤーでない時に、カメラワークを指定するスクリプト。
/// </summary>
public sealed class SpectatorController : ControllerBase {

  BattleManager batman;
  BattleCamera batcam;
  BattleHUD bathud;
  Vector3 lastClickPos;

  public override BattleActor focusedActor { get { return batcam.target; } }
  public override Vector3 cursorPosition {
    get {
      float d;
      var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
      if (GroundPlane.Raycast(ray, out d)) {
        var vec = ray.GetPoint(d);
        BattleManager.ClampInField(ref vec);
        return vec;
      } else
        return Vector3.zero;
    }
  }

  public void Initialize()
  {
    batman = BattleManager.instance;
    batcam = batman.battleCamera;
    batcam.Birdview(true);
    bathud = batman.hud;
    bathud.HideSpecaDisplay();

    // 指定しないとカメラワークがあやしくなる
    transform.SetParent(batman.transform, false);
  }

  void Update()
  {
    if (BattleTime.isPaused)
      return;

    if (bathud.shown)
    {
      // ミニマップの表示切り替え
      if (SaveData.alwaysShowMiniMap)
      {
        if (!bathud.minimap) bathud.ShowMinimap(true);
      }
      else if (batcam.isBirdviewMode)
      {
        if (bathud.minimap) bathud.ShowMinimap(false);
      }
      else
      {
        if (!bathud.minimap) bathud.ShowMinimap(true);
      }
    }

    // Bird view state and cursor point are captured before the toggle, so that leaving bird view
    // with no target moves the view to where the cursor was.
    bool birdview = batcam.isBirdviewMode;
    var clickPos = cursorPosition;

    // ズーム
    batcam.Zoom(-Input.GetAxis("Camera Zoom"));
    if (Input.GetButtonDown("Birdview"))
      batcam.Birdview(!batcam.isBirdviewMode);

    // 俯瞰視点から球面視点に戻った時は俯瞰した位置へしばらく視点移動する
    if (birdview && !batcam.isBirdviewMode && batcam.target == null)
      batcam.SetPos(clickPos);

    // 左クリックで視点移動できる
    if (Input.GetButtonDown("Move"))
    {
      if (targetActor)
      {
        if (batcam.isBirdviewMode)
        {
          batcam.Birdview(false);
          // Leaving bird view to follow an actor starts at the maximum camera distance.
          batcam.SetDistance(batcam.distanceMax);
        }
        batcam.SetTarget(targetActor);
      }
      else
        batcam.SetPos(clickPos);
    }

    // 右クリックドラッグで視点移動できる
    if (!batcam.isBirdviewMode)
    {
      if (Input.GetButtonDown("Target"))
        lastClickPos = Input.mousePosition;
      if (Input.GetButton("Target"))
      {
        // The offset from the press point, scaled by 0.002 and clamped to ±0.3, is added every
        // held frame, so it pans like a joystick. A 100-pixel drag to the right moves 0.2 per
        // frame.
        var deltaPos = (Input.mousePosition - lastClickPos) * 0.002f;

        var dx = Mathf.Clamp(deltaPos.x, -0.3f, 0.3f);
        var dz = Mathf.Clamp(deltaPos.y, -0.3f, 0.3f);
        var move = new Vector3(dx, 0, dz);

        batcam.SetPos(batcam.GetPos() + move);
      }
    }
  }
}
