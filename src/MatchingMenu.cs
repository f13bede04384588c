/*
 * Drives the pre-battle matchup screen. Start waits for battleData to load, fills the team names
 * and six party frames, and sets up onmyoDama selection for the locally controlled team, then
 * plays the versus animations and sounds. Offline it just shows the decide button; online it waits
 * for the other players, runs a 30 second countdown and calls Decide if it runs out, while
 * spectators go straight to Exit. Decide locks the selection UI and starts Exit, which syncs the
 * choice online, shows the opponent's onmyoDama, plays the closing animation and starts the
 * battle. The chosen values live in battleData.onmyoDama, written by the selection callbacks and
 * read in Exit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JALDADOR;

public class MatchingMenu : MonoBehaviour
{
  public BattleData battleData;
  public UICamera uiCamera;
  public UILabel[] teamName;
  public MatchingPartyFrame[] partyFrame1;
  public MatchingPartyFrame[] partyFrame2;
  public AudioClip tweenSE;
  public UISprite vsMark;
  public UITexture vsFx;
  public ParticleSystem vsParticle;
  public AudioClip vsSE;
  public AutoRotator taikyokuRotator;
  public UITweener taikyokuTweener;
  public Texture2D unknownFaceIcon;
  public GameObject onmyoSelectGuide;
  public OnmyoSelectButton[] onmyoSelectButton;
  public GameObject[] onmyoSelectPulldown;
  public UITweener[] onmyoSelectFlash;
  public GameObject onmyoSelectPanel;
  public OnmyoSelectButton[] savedOnmyoDama;
  public AudioClip[] selectSE;
  public GameObject decideButton;
  public AudioClip decideSE;
  public UILabel timerLabel;
  /// <summary>
  /// Remaining seconds of the online countdown; Exit also uses it to size its wait for the other
  /// players, so an early decision leads to a longer allowed wait.
  /// </summary>
  private float timer;

  void Setup()
  {
    // The width is read before the text changes so both team names are fitted to the first label's
    // original width.
    int labelWidth = teamName[0].width;
    teamName[0].text = battleData.teamName[0];
    teamName[1].text = battleData.teamName[1];
    Utils.AdjustLabelWidth(teamName[0], labelWidth);
    Utils.AdjustLabelWidth(teamName[1], labelWidth);
    // Each frame takes two consecutive character slots: 0 to 5 fill the first team's frames, 6 to
    // 11 the second's.
    partyFrame1[0].Setup(battleData.GetCharStatus(0), battleData.GetCharStatus(1));
    partyFrame1[1].Setup(battleData.GetCharStatus(2), battleData.GetCharStatus(3));
    partyFrame1[2].Setup(battleData.GetCharStatus(4), battleData.GetCharStatus(5));
    partyFrame2[0].Setup(battleData.GetCharStatus(6), battleData.GetCharStatus(7));
    partyFrame2[1].Setup(battleData.GetCharStatus(8), battleData.GetCharStatus(9));
    partyFrame2[2].Setup(battleData.GetCharStatus(10), battleData.GetCharStatus(11));
    if (EventManager.exists)
    {
      var evm = EventManager.instance;
      if (evm.scenarioID == 6 && 1 <= evm.chapterID && evm.chapterID <= 3)
      {
        // 沙羅は永花のバトルロイヤル参戦まで伏せる
        partyFrame2[2].facePanel[1].mainTexture = unknownFaceIcon;
        partyFrame2[2].charName[1].text = "？？？";
      }
    }
    // Values below Spectator mean a human controls one team; otherwise both charm buttons are display
    // only.
    if (battleData.controllerType < BattleData.ControllerType.Spectator)
    {
      // otherTeam mirrors ownerTeam, e.g. owner 1 gives other 0.
      int ownerTeam = battleData.controllerTeamID;
      int otherTeam = 1 - ownerTeam;
      int index = SaveData.lastSelectedOnmyoSlot;
      // With no saved slot or in a demo build the local selector is hidden and both values are set
      // to -1, so no selection callbacks are set up.
      if (index < 0 || Version.isDemo)
      {
        onmyoSelectButton[ownerTeam].gameObject.SetActive(false);
        onmyoSelectPulldown[ownerTeam].SetActive(false);
        battleData.onmyoDama[ownerTeam].yin = -1;
        battleData.onmyoDama[ownerTeam].yan = -1;
      }
      else
      {
        OnmyoDama dama = SaveData.GetOnmyoDama(index);
        battleData.onmyoDama[ownerTeam].yin = dama.yin;
        battleData.onmyoDama[ownerTeam].yan = dama.yan;
        // For team 1 the panel is mirrored through the origin by negating its whole position,
        // while the guide flips only horizontally, e.g. x 3, y 2 becomes x -3, y 2.
        if (ownerTeam > 0)
        {
          onmyoSelectPanel.transform.position = onmyoSelectPanel.transform.position * -1;
          onmyoSelectGuide.transform.position = new Vector3(-onmyoSelectGuide.transform.position.x, onmyoSelectGuide.transform.position.y);
        }
        onmyoSelectGuide.SetActive(true);
        // The main button toggles the selection panel, with different sounds for opening and
        // closing.
        onmyoSelectButton[ownerTeam].Setup(dama, index, (caller) => {
          if (onmyoSelectPanel.activeSelf)
          {
            onmyoSelectPanel.SetActive(false);
            SoundManager.PlaySE(selectSE[1]);
          }
          else
          {
            onmyoSelectPanel.SetActive(true);
            SoundManager.PlaySE(selectSE[0]);
          }
        });
        onmyoSelectButton[ownerTeam].hoverSE = null;
        // Non-empty slots are packed into the first buttons while each keeps its real slot index
        // i; e.g. with three slots and slot 1 empty, buttons 0 and 1 show slots 0 and 2 and button
        // 2 is hidden.
        int counter = 0;
        for (int i = 0; i < SaveData.OnmyoDamaCount; i++)
        {
          dama = SaveData.GetOnmyoDama(i);
          if (dama != null)
          {
            // Picking a saved onmyoDama remembers its slot, copies its values into battleData,
            // updates the main button and closes the panel.
            savedOnmyoDama[counter].Setup(dama, i, (caller) => {
              SaveData.lastSelectedOnmyoSlot = caller.index;
              battleData.onmyoDama[ownerTeam].yin = caller.onmyoDama.yin;
              battleData.onmyoDama[ownerTeam].yan = caller.onmyoDama.yan;
              onmyoSelectButton[ownerTeam].Setup(caller.onmyoDama, caller.index);
              onmyoSelectPanel.SetActive(false);
              SoundManager.PlaySE(selectSE[2]);
            });
            counter++;
          }
        }
        for (int i = counter; i < SaveData.OnmyoDamaCount; i++)
        {
          savedOnmyoDama[i].gameObject.SetActive(false);
        }
      }
      // The opponent's button is hidden when either value is negative and otherwise stays only as
      // a disabled display without its pulldown.
      if (battleData.onmyoDama[otherTeam].yin < 0 ||
          battleData.onmyoDama[otherTeam].yan < 0)
      {
        onmyoSelectButton[otherTeam].gameObject.SetActive(false);
      }
      onmyoSelectPulldown[otherTeam].SetActive(false);
      onmyoSelectButton[otherTeam].Disable();
    }
    else
    {
      onmyoSelectButton[0].Disable();
      onmyoSelectButton[1].Disable();
      onmyoSelectPulldown[0].SetActive(false);
      onmyoSelectPulldown[1].SetActive(false);
    }
    // The decide button, panel and timer stay hidden until the intro in Start finishes.
    decideButton.SetActive(false);
    onmyoSelectPanel.SetActive(false);
    timerLabel.gameObject.SetActive(false);
  }

  IEnumerator Start()
  {
    SoundManager.StartDefaultBGM();
    // LoadChar is started only if needed; the loop then polls until loading completes either way.
    if (!battleData.isLoaded)
    {
      battleData.LoadChar(this);
    }
    while (!battleData.isLoaded)
    {
      yield return null;
    }
    Setup();
    FadeManager.Fade(Color.clear);
    if (NetworkManager.isOnline)
    {
      NetworkManager.WaitForOtherPlayers(10);
      while (NetworkManager.isBusy)
      {
        yield return null;
      }
    }
    yield return null;
    UITweener[] tweeners = vsMark.GetComponents<UITweener>();
    for (int i = 0; i < tweeners.Length; i++)
    {
      tweeners[i].PlayForward();
    }
    tweeners = vsFx.GetComponents<UITweener>();
    for (int i = 0; i < tweeners.Length; i++)
    {
      tweeners[i].PlayForward();
    }
    var frames = partyFrame1;
    for (int i = 0; i < frames.Length; i++)
    {
      frames[i].tweener.PlayForward();
    }
    frames = partyFrame2;
    for (int i = 0; i < frames.Length; i++)
    {
      frames[i].tweener.PlayForward();
    }
    // The sounds follow the frames' tween timing: the first row's sound plays only if one of its
    // frames is active, then the versus sound with the middle row, then the last row
    // conditionally.
    yield return new WaitForSeconds(1);
    if (partyFrame1[0].gameObject.activeSelf || partyFrame2[0].gameObject.activeSelf)
    {
      SoundManager.PlaySE(tweenSE);
    }
    yield return new WaitForSeconds(0.1f);
    SoundManager.PlaySE(vsSE);
    SoundManager.PlaySE(tweenSE);
    yield return new WaitForSeconds(0.1f);
    if (partyFrame1[2].gameObject.activeSelf || partyFrame2[2].gameObject.activeSelf)
    {
      SoundManager.PlaySE(tweenSE);
    }
    yield return new WaitForSeconds(0.2f);
    // A render queue of 5000 draws the particles after materials with lower queue values, so they
    // appear over the UI.
    vsParticle.GetComponent<Renderer>().material.renderQueue = 5000;
    vsParticle.Play();
    if (NetworkManager.isOnline)
    {
      timer = 30;
      if (battleData.controllerType < BattleData.ControllerType.Spectator)
      {
        decideButton.SetActive(true);
      }
      else
      {
        // Online spectators skip the countdown and go to Exit with timer at 30, so Exit waits up
        // to 31 for the others.
        StartCoroutine(Exit());
        yield break;
      }
      timerLabel.text = Mathf.CeilToInt(timer).ToString();
      timerLabel.gameObject.SetActive(true);
      // Exit hides the timer label, so after a manual Decide this loop ends and the decide button
      // is already hidden, which stops a second Decide call.
      while (timer > 0 && timerLabel.gameObject.activeSelf)
      {
        timer -= Time.deltaTime;
        timerLabel.text = Mathf.CeilToInt(timer).ToString();
        yield return null;
      }
      if (decideButton.activeSelf)
      {
        Decide();
      }
    }
    else
    {
      decideButton.SetActive(true);
    }
  }

  /// <summary>
  /// Hides and disables every selection control so the choice cannot change while Exit syncs and
  /// animates.
  /// </summary>
  public void Decide()
  {
    decideButton.SetActive(false);
    onmyoSelectGuide.SetActive(false);
    onmyoSelectPanel.SetActive(false);
    onmyoSelectButton[0].Disable();
    onmyoSelectButton[1].Disable();
    onmyoSelectPulldown[0].SetActive(false);
    onmyoSelectPulldown[1].SetActive(false);
    StartCoroutine(Exit());
  }

  IEnumerator Exit()
  {
    if (NetworkManager.isOnline)
    {
      if (battleData.controllerType < BattleData.ControllerType.Spectator)
      {
        // Spectators have no choice of their own to send and only wait for the others.
        NetworkManager.SyncOnmyoDama();
      }
      NetworkManager.WaitForOtherPlayers(timer + 1); // +1が送信する前にタイマーが切れることを防ぐ
      while (NetworkManager.isBusy)
      {
        yield return null;
      }
    }
    timerLabel.gameObject.SetActive(false);
    // The local team's button already shows its own choice, so only the remote team's is refreshed
    // from battleData, which the sync may have changed; spectators refresh both.
    if (battleData.controllerType < BattleData.ControllerType.Spectator)
    {
      int remote = 1 - battleData.controllerTeamID;
      onmyoSelectButton[remote].Setup(battleData.onmyoDama[remote]);
    }
    else
    {
      onmyoSelectButton[0].Setup(battleData.onmyoDama[0]);
      onmyoSelectButton[1].Setup(battleData.onmyoDama[1]);
    }
    for (int i = 0; i < 2; i++)
    {
      if (onmyoSelectButton[i].gameObject.activeSelf)
      {
        onmyoSelectFlash[i].PlayForward();
      }
    }
    SoundManager.PlaySE(decideSE);
    // The rotator slows by 100 per second for 1.5 seconds, a drop of about 150, then by 300 per
    // second for one more second, about 300 more.
    float time = Time.time + 1.5f;
    while (Time.time < time)
    {
      taikyokuRotator.speed -= Time.deltaTime * 100;
      yield return null;
    }
    taikyokuTweener.PlayForward();
    UITweener[] tweeners = vsMark.GetComponents<UITweener>();
    for (int i = 0; i < tweeners.Length; i++)
    {
      tweeners[i].PlayReverse();
    }
    tweeners = uiCamera.GetComponents<UITweener>();
    for (int i = 0; i < tweeners.Length; i++)
    {
      tweeners[i].PlayForward();
    }
    time = Time.time + 1;
    while (Time.time < time)
    {
      taikyokuRotator.speed -= Time.deltaTime * 300;
      yield return null;
    }
    // Online, NetworkManager starts the battle right away; offline the scene change waits until
    // the white fade finishes.
    FadeManager.Fade(Color.white);
    if (NetworkManager.isOnline)
    {
      NetworkManager.StartBattle();
    }
    else
    {
      while (FadeManager.isFading)
      {
        yield return null;
      }
      StageDB.GotoScene(battleData.sceneName);
    }
  }
}
