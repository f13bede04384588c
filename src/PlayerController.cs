/*
 * Turns keyboard and mouse input into orders for the player's currently selected party, and keeps
 * that party's markers in step with it: the attack range ring, the attack target marker, the move
 * marker and line, and the cursor. Initialize must run first, because it stores the team and looks
 * up the battle manager, camera and HUD that everything else uses. Each frame, Update reads the
 * static targetActor that hovered objects set before ControllerBase clears it in LateUpdate. It
 * places the cursor on that actor or on a ground-plane hit, then issues move, follow, target,
 * siege, spell card and skill commands. currentParty is looked up again from batman.parties on
 * every access.
 */
using System.Linq;
using UnityEngine;
using JALDADOR;

/// <summary>
/// プレイヤーのキーボード・マウス操作クラス。
/// </summary>
public sealed class PlayerController : ControllerBase
{

  public GameObject attackRangeCurcuit;
  public GameObject attackTargetCursor;
  public GameObject moveTargetCursor;
  public LineRenderer moveTargetLine;
  public GameObject cursor;

  int _teamID;
  public int teamID
  {
    get { return _teamID; }
    private set { _teamID = value; }
  }

  BattleManager batman;
  BattleCamera batcam;
  BattleHUD bathud;
  /// <summary>
  /// Column in batman.parties[teamID, ...] for the commanded party; CycleSelectedParty and
  /// SelectParty move it only onto non-null slots.
  /// </summary>
  int currentPartyIndex;
  PartyBehaviour currentParty
  {
    get { return batman.parties[teamID, currentPartyIndex]; }
  }

  /// <summary>
  /// 指揮する（1番目の）隊長を返す。
  /// </summary>
  public override BattleActor focusedActor
  {
    get { return currentParty; }
  }

  public override Vector3 cursorPosition
  {
    get { return cursor.transform.position; }
  }

  static readonly Color CursorColorMove = Utils.ColorRGB(0, 255, 128);
  static readonly Color CursorColorAlly = Utils.ColorRGB(255, 200, 24);
  static readonly Color CursorColorEnemy = Utils.ColorRGB(255, 64, 64);

  public void Initialize(int teamID)
  {
    this.teamID = teamID;

    batman = BattleManager.instance;
    batcam = batman.battleCamera;
    bathud = batman.hud;
    // Starts on slot index 1, and passes false so no leader-swap effect plays.
    currentPartyIndex = 1;
    UpdateCurrentParty(false);

    // 陰陽玉がセットされているか確認
    var onmyoData = batman.battleData.GetOnmyoData(teamID);
    if (onmyoData != null) bathud.SetOnmyoDama(onmyoData.name);

    // PlayerControllerはCamera以下の階層に出現するとカメラワーク
    // が乱れて酔って吐き気がするので、Battleオブジェクト以下の
    // Transformに設定する。
    transform.SetParent(batman.transform, false);
  }

  /// <summary>
  /// 次の部隊へ切り替える
  /// </summary>
  void CycleSelectedParty()
  {
    int oldPartyIndex = currentPartyIndex;

    // Steps forward with wrap-around and skips empty slots. For example, from index 2 with slot 0
    // empty, it goes to 0, then stops at 1. If every other slot is empty, it returns to the start
    // index and the check below skips the refresh.
    do { currentPartyIndex = (currentPartyIndex + 1) % BattleManager.PartySize; }
    while (batman.parties[teamID, currentPartyIndex] == null);

    if (currentPartyIndex != oldPartyIndex)
      UpdateCurrentParty(false);
  }

  /// <summary>
  /// 指定した番号の部隊へ切り替える
  /// </summary>
  void SelectParty(int index)
  {
    // Ignores the current index, out-of-range indices and empty slots, so the camera and spell
    // card display are refreshed only on a real change.
    if (index != currentPartyIndex)
      if (0 <= index && index < BattleManager.PartySize
          && batman.parties[teamID, index] != null) {
        currentPartyIndex = index;
        UpdateCurrentParty(false);
      }
  }

  void ChangeLeader()
  {
    // Parties flagged dontChangeLeader only get the notice sound.
    if (currentParty.dontChangeLeader)
      SoundManager.NoticeSE();
    else
    {
      currentParty.ChangeLeader();
      // Passes true because the leader really changed, so the spell card display can show the swap
      // effect.
      UpdateCurrentParty(true);
    }
  }

  void UpdateCurrentParty(bool swapEffect)
  {
    // Each switch of party or leader refreshes the spell card display and points the camera at the
    // party.
    batman.SetSpellCardDisplay(currentParty, swapEffect);

    batcam.SetTarget(currentParty);
  }

  /// <summary>
  /// 指示された移動目標を表示する
  /// </summary>
  /// <param name="position">The position.</param>
  void SetMoveTarget(Vector3 position, Color color)
  {
    moveTargetCursor.SetActive(true);
    moveTargetCursor.transform.position = position;
    moveTargetCursor.transform.GetChild(0).GetComponent<Renderer>().material.color
      = color;

    // Both ends are raised 0.2 so the line sits just above the ground.
    var from = currentParty.position + Vector3.up * 0.2f;
    var to = position + Vector3.up * 0.2f;
    var dist = (from - to).magnitude;
    moveTargetLine.enabled = true;
    // Index 1 is the party end and index 0 is the destination.
    moveTargetLine.SetPosition(1, from);
    moveTargetLine.SetPosition(0, to);
    moveTargetLine.material.mainTextureScale = new Vector2(-dist * 1.5f, 1f);
    moveTargetLine.startColor = moveTargetLine.endColor = color;
  }

  /// <summary>
  /// Hides the minimap and every marker while this controller is disabled.
  /// </summary>
  void OnDisable()
  {
    bathud.ShowMinimap(false);
    attackRangeCurcuit.SetActive(false);
    moveTargetCursor.SetActive(false);
    cursor.SetActive(false);
  }

  /// <summary>
  /// Clears the spell card area previews on both the camera and the HUD.
  /// </summary>
  void OnDestroy()
  {
    batcam.specaAreaRenderer.Clear();
    bathud.specaAreaRenderer.Clear();
  }

  void Update()
  {
    // While paused, no input is read and no markers are updated.
    if (BattleTime.isPaused)
      return;

    // 【キーボード＆マウス系】

    // カメラワーク
    batcam.Zoom(-Input.GetAxis("Camera Zoom"));
    if (Input.GetButtonDown("Birdview"))
      batcam.Birdview(!batcam.isBirdviewMode);

    // 切り換え系
    if (Input.GetButtonDown("Change Leader"))
      ChangeLeader();
    // The else-if chain lets only one party selection act per frame, and Change Party wins over
    // the number keys.
    if (Input.GetButtonDown("Change Party"))
      CycleSelectedParty();
    else if (Input.GetButtonDown("Party 1"))
      SelectParty(0);
    else if (Input.GetButtonDown("Party 2"))
      SelectParty(1);
    else if (Input.GetButtonDown("Party 3"))
      SelectParty(2);

    // 陰陽系（全体必殺技）
    if (Input.GetButtonDown("OnmyoDama"))
      batman.UseOnmyoDama(teamID);

    // スペルカードからスペシャルパワー（スペカ用の霊力）の使用率を取得
    var specaPower = batman.GetSpecaPower(teamID);
    // Slot 0 shows the leader's spell card and slot 1 the fellow's. The flag tells whether the
    // team's current power covers that card's cost.
    bathud.SetSpellCardCooldown(0, currentParty.leaderChar.speca.cooldownRatio, currentParty.leaderChar.specaCost <= specaPower);
    bathud.SetSpellCardCooldown(1, currentParty.fellowChar.speca.cooldownRatio, currentParty.fellowChar.specaCost <= specaPower);


    // 攻撃範囲や移動目標などUI要素
    if (!bathud.shown)
    {
      // While the HUD is hidden, every field marker is hidden as well.
      attackRangeCurcuit.SetActive(false);
      attackTargetCursor.SetActive(false);
      moveTargetCursor.SetActive(false);
      cursor.SetActive(false);
    }
    else
    {
      // ミニマップの表示切り替え
      if (SaveData.alwaysShowMiniMap)
      { if (!bathud.minimap) bathud.ShowMinimap(true); }
      else if (batcam.isBirdviewMode)
      {
        // The minimap always shows if the option is set. Otherwise it is hidden in bird view and
        // shown outside it. The checks call ShowMinimap only on a change.
        if (bathud.minimap) bathud.ShowMinimap(false);
      }
      else
      { if (!bathud.minimap) bathud.ShowMinimap(true); }

      // 微調整系
      if (currentParty.isDead
          || currentParty.isInBase
          || currentParty.dontAttack)
      {
        // No attack ring or target marker for a party that is dead, in base, or flagged
        // dontAttack.
        attackRangeCurcuit.SetActive(false);
        attackTargetCursor.SetActive(false);
      }
      else
      {
        attackRangeCurcuit.SetActive(currentParty.autoAttack.isActive);
        attackRangeCurcuit.transform.position = currentParty.position;
        // attackRange is a radius, so it is doubled to get the ring's diameter: a range of 3 gives
        // a scale of 6.
        var scale = currentParty.status.attackRange * 2;
        attackRangeCurcuit.transform.localScale
          = new Vector3(scale, 1f, scale);

        if (currentParty.autoAttack.target != null)
        {
          attackTargetCursor.SetActive(true);
          attackTargetCursor.transform.position = currentParty.autoAttack.target.position;
        }
        else attackTargetCursor.SetActive(false);
      }

      // A move order shows its destination in the move colour. A follow order tracks the followed
      // actor and uses the ally or enemy colour by team.
      if (currentParty.moveState)
        SetMoveTarget(currentParty.moveState.destination, CursorColorMove);
      else if (currentParty.followState)
      {
        Color color = currentParty.followState.target.teamID == teamID
                      ? CursorColorAlly : CursorColorEnemy;
        SetMoveTarget(currentParty.followState.target.position, color);
      }
      else moveTargetCursor.SetActive(false);

      cursor.SetActive(true);
    }



    // カーソル（味方に重なっている場合はそちらの座標を優先した上
    // で、友好か敵対かで色分けするなどの調整を行う）
    Vector3 cursorTarget = Vector3.zero;
    // The cursor snaps onto a hovered party other than the commanded one, if it is selectable for
    // this team. Otherwise it falls back to the ground hit under the mouse.
    if (targetActor is PartyBehaviour
        && targetActor != currentParty
        && targetActor.IsSelectable(teamID))
    {
      cursorTarget = targetActor.position;

      if (targetActor.teamID == teamID)
        cursor.transform.GetChild(0).GetComponent<Renderer>().material.color
          = CursorColorAlly;
      else
        cursor.transform.GetChild(0).GetComponent<Renderer>().material.color
          = CursorColorEnemy;
    }
    else
    {
      float rayDist;
      var ray = batcam.mainCamera.ScreenPointToRay(Input.mousePosition);
      // If the ray misses the ground plane, cursorTarget stays at Vector3.zero.
      if (GroundPlane.Raycast(ray, out rayDist))
      {
        cursorTarget = ray.GetPoint(rayDist);
        BattleManager.ClampInField(ref cursorTarget);
      }

      cursor.transform.GetChild(0).GetComponent<Renderer>().material.color
        = CursorColorMove;
    }

    cursor.transform.position = cursorTarget;



    // 【マウス＆キーボード(2)系】

    if (!currentParty.isTaunted)
    {

      // 指示系
      if (Input.GetButtonDown("Move"))
      {
        // 指示カーソルの下にいるのが部隊なら追従、自分なら停止、
        // それ以外は移動
        if (targetActor is PartyBehaviour)
        {
          // Clicking your own party stops it, clicking another party follows it, and anything else
          // becomes a move to the cursor point.
          if (targetActor == currentParty) currentParty.Stop();
          else currentParty.Follow(targetActor);
        }
        else currentParty.MoveTo(cursorTarget);
      }

      if (Input.GetButtonDown("Stop"))
        currentParty.Stop();

      if (Input.GetButtonDown("Target"))
      {
        // The target is cleared first, so a Target click on an ally or on no party leaves no
        // attack target.
        currentParty.autoAttack.target = null;

        if (targetActor is PartyBehaviour)
        {
          var party = targetActor as PartyBehaviour;
          if (party.teamID != teamID)
            currentParty.autoAttack.target = party;

          // A clicked party inside one of your own outposts' range makes the commanded party head
          // into that base. Otherwise, one inside an enemy outpost's range starts a siege. 1 -
          // teamID picks the other team.
          var ownOutpost = batman.AllOutposts(teamID).FirstOrDefault(o => o.IsInRange(party));
          if (ownOutpost)
            currentParty.BeginEnterBase(ownOutpost);
          else
          {
            var enemyOutpost = batman.AllOutposts(1 - teamID).FirstOrDefault(o => o.IsInRange(party));
            if (enemyOutpost)
              currentParty.BeginSiege(enemyOutpost);
          }
        }
        else if (targetActor is OutpostBehaviour)
        {
          var outpost = targetActor as OutpostBehaviour;
          // A clicked outpost is entered if it belongs to the party's team and besieged otherwise.
          if (currentParty.teamID == outpost.teamID)
            currentParty.BeginEnterBase(outpost);
          else
            currentParty.BeginSiege(outpost);
        }
      }

      if (currentParty.isAlive && Input.GetButtonDown("Attack Mode"))
        currentParty.autoAttack.isActive = !currentParty.autoAttack.isActive;
    }

    // For a dead party, the area previews are cleared and the rest of Update is skipped, so no
    // spell cards or skills can be used.
    if (!currentParty.isAlive)
    {
      batcam.specaAreaRenderer.Clear();
      bathud.specaAreaRenderer.Clear();
      return;
    }

    // エリア表示
    var speca = currentParty.leaderChar.speca;
    var dir = cursorTarget - currentParty.position;
    var dist = dir.magnitude;
    // When the cursor sits on the party, the direction is close to zero, so the party's facing is
    // used instead. dir also feeds LookRotation below.
    if (dist < 0.001f)
      dir = currentParty.forward;
    var curdir = speca.GetCurrentDir(teamID, currentParty.rotation, dir, dist);
    var currange = speca.GetCurrentRange(dist);
    var affected = speca.FilterSpecaTargets(currentParty, batman.allActors,
      curdir, currange);

    batcam.specaAreaRenderer.SetSpeca(speca, currentParty, curdir, currange);
    bathud.specaAreaRenderer.SetSpeca(speca, currentParty, curdir, currange);

    if (!currentParty.isFreezing
        && Input.GetButtonDown("SpellCard"))
    {
      // curdir is a rotation, so curdir * Vector3.forward gives the cast direction. A refused cast
      // shakes the spell card display.
      if (!batman.CastSpellCard(currentParty, affected, curdir * Vector3.forward, currange))
        bathud.ShakeSpellCards();
    }

    if (affected.Length > 0)
    {
      if (currentParty.isSpecaReady
          || currentParty.GetComponent<BuffSampoHissatsu>())
      {
        // 0.2 - 0.5 で脈動
        var targetMark = Color.black;
        // The alpha is 0.2 + |sin(5t)| * 0.3, so it pulses between 0.2 and 0.5.
        targetMark.a = 0.2f + Mathf.Abs(Mathf.Sin(BattleTime.time * 5f) * 0.3f);

        // Ally filters tint targets green and enemy filters red. The All filter leaves the colour
        // to be chosen per target below.
        switch (speca.filter)
        {
          case SpecaBehaviour.FilterType.Self:
          case SpecaBehaviour.FilterType.AllyParty:
          case SpecaBehaviour.FilterType.AllyInBase:
          case SpecaBehaviour.FilterType.AllyOutpost:
          case SpecaBehaviour.FilterType.AllyPartyAndSummon:
          case SpecaBehaviour.FilterType.AllyPartyAndOutpost:
          case SpecaBehaviour.FilterType.DeadAlly:
            targetMark.g = 1;
            break;
          case SpecaBehaviour.FilterType.EnemyParty:
          case SpecaBehaviour.FilterType.EnemyInBase:
          case SpecaBehaviour.FilterType.EnemyOutpost:
          case SpecaBehaviour.FilterType.EnemyPartyAndSummon:
          case SpecaBehaviour.FilterType.EnemyPartyAndOutpost:
          case SpecaBehaviour.FilterType.DeadEnemy:
            targetMark.r = 1;
            break;
          case SpecaBehaviour.FilterType.All:
          default:
            break;
        }

        foreach (var target in affected)
        {
          // With the All filter, each target is coloured by its own team: green for allies, red
          // for others.
          if (speca.filter == SpecaBehaviour.FilterType.All)
          {
            if (target.teamID == teamID)
            {
              targetMark.r = 0;
              targetMark.g = 1;
            }
            else
            {
              targetMark.r = 1;
              targetMark.g = 0;
            }
          }

          target.SetSpecaTargetColor(targetMark);
        }
      }
    }

    // 必殺技
    if (currentParty.isControllable)
    {
      // The press frame triggers the dash. On later frames while the button is held, the laser
      // charges toward dir.
      if (Input.GetButtonDown("Use Skill"))
      {
        if (currentParty.dashSkill)
          currentParty.dashSkill.Dash();
      }
      else if (Input.GetButton("Use Skill"))
      {
        if (currentParty.laserSkill)
          currentParty.laserSkill.Charge(Quaternion.LookRotation(dir));
      }
    }
  }
}
