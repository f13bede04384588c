/*
 * Runs the logo scene's startup as a coroutine. It keeps itself and the backdrop camera alive
 * across scene changes, checks a remote version text when the network is reachable, and offers to
 * open the download page and quit if that version is deprecated. It then takes exactly one
 * save-data branch: grants after a save data transfer, a player-name prompt, or a single further
 * chapter unlock, each shown through a dialog it waits on. Finally it loads Title additively,
 * plays the tween and removes the logo scene. SubmitPlayerName is the name dialog's submit
 * handler, and hiding that dialog is what releases Start's wait loop.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using JALDADOR;

public class LogoMenu : MonoBehaviour
{
  public GameObject backdropCamera;
  public GameObject dialog;
  public UIInput playerNameInput;

  public TweenAlpha tween;
  public string versionTextURL;
  public string downloadPageURL;

  /// <summary>
  /// An invalid name plays a notice sound and shows an error dialog while leaving the name dialog
  /// open; a valid name is stored and saved, and hiding the dialog ends the loop in Start that
  /// polls dialog.activeSelf.
  /// </summary>
  public void SubmitPlayerName()
  {
    string name = playerNameInput.value;
    if (!SaveData.ValidatePlayerName(name))
    {
      SoundManager.NoticeSE();
      SystemMenu.ShowDialog("不正なプレイヤー名", "プレイヤー名を空白にすることは\nできません。");
    }
    else
    {
      SoundManager.DecideSE();
      SaveData.playerName = name;
      SaveData.Save();
      dialog.SetActive(false);
    }
  }

  IEnumerator Start()
  {
    // Both objects are moved out of the Logo scene, so unloading it at the end does not destroy
    // them; this object is instead destroyed explicitly, while the backdrop camera survives.
    DontDestroyOnLoad(gameObject);
    DontDestroyOnLoad(backdropCamera);
    FadeManager.Fade(Color.clear, 0);
    SoundManager.FadeOut(0.01f);
    yield return null;
    // check for update
    bool wantUpdate = false;
    WWW www = null;
    // Without reachability www stays null and the whole update block below is skipped.
    if (Application.internetReachability > NetworkReachability.NotReachable)
    {
      Utils.Log("checking for update...");
      www = new WWW(versionTextURL);
    }
    if (www != null)
    {
      yield return www;
      // A request error is only logged and does not stop startup; the deprecation check below
      // still runs.
      if (!string.IsNullOrEmpty(www.error))
      {
        Debug.LogWarning(www.error);
      }
      if (www.isDone && Version.IsDeprecated(www.text))
      {
        SoundManager.SelectSE();
        wantUpdate = false;
        // wantUpdate turns true only from the first button's callback; the other button leaves it
        // false, so the value is read only after the wait loop below sees the dialog close.
        SystemMenu.ShowYesNoDialog("バージョンアップ！", "新しいバージョンが公開されています。ゲームを\n終了して、ダウンロードページを開きますか？", "今すぐに", () => { wantUpdate = true; }, "また後で");
      }
      www.Dispose();
      while (SystemMenu.isDialogBusy)
      {
        yield return null;
      }
      if (wantUpdate)
      {
        // yield break here means the save-data branches and the Title scene are never reached once
        // the player chooses to update.
        Application.OpenURL(downloadPageURL);
        Application.Quit();
        yield break;
      }
    }
    // The branches are mutually exclusive, so only one runs per startup; the chapter 8 check is
    // reached only when chapter 6 is already unlocked.
    if (SaveData.isOverrided)
    {
      // The flag is cleared in memory first and persisted together with all the grants by the
      // single Save at the end of this branch.
      SaveData.isOverrided = false;
      // Each unlock is followed by a dialog, a wait until isDialogBusy clears and a 0.2 second
      // pause, so the dialogs appear one after another instead of overlapping.
      if (SaveData.IsAchivementOpen(2, 7, 10))
      {
        SaveData.UnlockChapter(3, 1);
        SoundManager.SelectSE();
        SystemMenu.ShowDialog("セーブデータ引き継ぎ", "シナリオ「萃夢の章」がアンロックされました。");
        while (SystemMenu.isDialogBusy)
        {
          yield return null;
        }
        yield return new WaitForSeconds(0.2f);
        SaveData.UnlockChapter(4, 1);
        SoundManager.SelectSE();
        SystemMenu.ShowDialog("セーブデータ引き継ぎ", "シナリオ「永花の章」がアンロックされました。");
        while (SystemMenu.isDialogBusy)
        {
          yield return null;
        }
        yield return new WaitForSeconds(0.2f);
      }
      if (SaveData.IsAchivementOpen(3, 2, 1))
      {
        SaveData.UnlockChar(new CharID(CharType.Reimu, 2));
        SoundManager.SelectSE();
        SystemMenu.ShowDialog("セーブデータ引き継ぎ", "博麗霊夢★★が使用可能になりました。");
        while (SystemMenu.isDialogBusy)
        {
          yield return null;
        }
        yield return new WaitForSeconds(0.2f);
        SaveData.UnlockChar(new CharID(CharType.Marisa, 2));
        SoundManager.SelectSE();
        SystemMenu.ShowDialog("セーブデータ引き継ぎ", "霧雨魔理沙★★が使用可能になりました。");
        while (SystemMenu.isDialogBusy)
        {
          yield return null;
        }
        yield return new WaitForSeconds(0.2f);
      }
      if (SaveData.IsAchivementOpen(4, 11, 8))
      {
        SaveData.UnlockChar(new CharID(CharType.Udonge, 2));
        SoundManager.SelectSE();
        SystemMenu.ShowDialog("セーブデータ引き継ぎ", "鈴仙・優曇華院・イナバ★★が使用可能に\nなりました。");
        while (SystemMenu.isDialogBusy)
        {
          yield return null;
        }
        yield return new WaitForSeconds(0.2f);
      }
      if (SaveData.IsAchivementOpen(4, 11, 10))
      {
        SaveData.UnlockChapter(5, 1);
        SoundManager.SelectSE();
        SystemMenu.ShowDialog("セーブデータ引き継ぎ", "シナリオ「緋風の章」がアンロックされました。");
        while (SystemMenu.isDialogBusy)
        {
          yield return null;
        }
        yield return new WaitForSeconds(0.2f);
      }
      // Stage unlocks are granted silently, with no dialog.
      if (SaveData.IsAchivementOpen(1, 2, 1)) SaveData.UnlockStage("FoggyLake");
      if (SaveData.IsAchivementOpen(1, 3, 1)) SaveData.UnlockStage("Koumakan");
      if (SaveData.IsAchivementOpen(1, 5, 1)) SaveData.UnlockStage("Koumakan Hall");
      if (SaveData.IsAchivementOpen(2, 2, 1)) SaveData.UnlockStage("Alice House");
      if (SaveData.IsAchivementOpen(2, 3, 1)) SaveData.UnlockStage("Hakugyoku Stair");
      if (SaveData.IsAchivementOpen(2, 6, 1)) SaveData.UnlockStage("Hakugyoku Ro");
      if (SaveData.IsAchivementOpen(4, 3, 1)) SaveData.UnlockStage("Bamboo");
      if (SaveData.IsAchivementOpen(4, 6, 1)) SaveData.UnlockStage("Sunflower");
      if (SaveData.IsAchivementOpen(4, 7, 1)) SaveData.UnlockStage("Eientei");
      if (SaveData.IsAchivementOpen(4, 11, 1)) SaveData.UnlockStage("Moon");
      SaveData.Save();
    }
    else if (!SaveData.ValidatePlayerName(SaveData.playerName))
    {
      // Start polls dialog.activeSelf every frame, so only a successful SubmitPlayerName that
      // hides the dialog lets startup continue.
      SoundManager.SelectSE();
      dialog.SetActive(true);
      while (dialog.activeSelf)
      {
        yield return null;
      }
    }
    else if (!SaveData.IsChapterUnlocked(6, 1))
    {
      // Reached only when no transfer happened and the stored name is valid.
      if (SaveData.IsAchivementOpen(5, 5, 10))
      {
        SaveData.UnlockChapter(6, 1);
        SoundManager.SelectSE();
        SystemMenu.ShowDialog("セーブデータ引き継ぎ", "シナリオ「地霊の章」がアンロックされました。");
        while (SystemMenu.isDialogBusy)
        {
          yield return null;
        }
        yield return new WaitForSeconds(0.2f);
      }
    }
    else if (!SaveData.IsChapterUnlocked(8, 1))
    {
      // A save meeting both conditions unlocks chapter 6 on one startup and chapter 8 on a later
      // one, since this branch needs chapter 6 already unlocked.
      if (SaveData.IsAchivementOpen(6, 5, 8))
      {
        SaveData.UnlockChapter(8, 1);
        SoundManager.SelectSE();
        SystemMenu.ShowDialog("セーブデータ引き継ぎ", "シナリオ「星蓮の章」がアンロックされました。");
        while (SystemMenu.isDialogBusy)
        {
          yield return null;
        }
        yield return new WaitForSeconds(0.2f);
      }
    }
    // Loading additively keeps the Logo scene and its tween alive during the fade; SetActiveScene
    // then makes Title the scene new objects go into.
    yield return SceneManager.LoadSceneAsync("Title", LoadSceneMode.Additive);
    SceneManager.SetActiveScene(SceneManager.GetSceneByName("Title"));
    tween.PlayForward();
    // Waiting the tween's duration lets the fade finish before this object is destroyed and the
    // Logo scene unloaded.
    yield return new WaitForSeconds(tween.duration);
    Destroy(gameObject);
    SceneManager.UnloadSceneAsync("Logo");
  }
}
