/*
 * Plays the scripted sequences that open and close a battle: a camera sweep with a title sprite at
 * the start, and victory, defeat or draw presentations at the end. Each coroutine reads shared
 * battle state from BattleManager.instance and drives the camera, sprites and sound through
 * iTween, TweenAlpha and SoundManager, pacing itself with WaitForSeconds. The three end sequences
 * finish the same way: online play hands over to NetworkManager.EndBattle, an offline event battle
 * runs the event manager's win or lose sequence, and an offline single-challenge battle returns to
 * the challenge scene.
 */
using UnityEngine;
using System.Collections;

public class EndGameCutin : MonoBehaviour
{
	public BattleHUD hud;
	public UISprite openBattleSprite;
	public UISprite victorySprite;
	public UISprite loseSprite;
	public UISprite drawGameSprite;
	public UITexture[] paperdolls;
	public UILabel[] teamName;
	public GameObject cinemask;
	public UILabel caption;
	public ParticleSystem victoryParticle;
	public Camera overlayCamera;

	public AudioClip bgmOpenBattle;
	public AudioClip bgmVictory;
	public AudioClip bgmLose;

	public IEnumerator OpenBattleCoroutine()
	{
		BattleManager bm = BattleManager.instance;

		// All three camera tweens use this duration, so they end exactly when the 1 second wait
		// plus the clip-length wait below runs out; a 4 s clip gives 5 s tweens and a 5 s total
		// wait.
		float bgmTime = bgmOpenBattle.length + 1;
		// Moves the camera's first child along local z to the birdview distance while the camera
		// itself moves to the birdview center and pitches to the birdview angle, with the same
		// easing.
		iTween.MoveTo(bm.battleCamera.transform.GetChild(0).gameObject, iTween.Hash(
				"position", new Vector3(0, 0, -bm.battleCamera.birdviewDistance),
				"easetype", iTween.EaseType.easeOutQuart,
				"islocal", true,
				"time", bgmTime));
		iTween.MoveTo(bm.battleCamera.gameObject, iTween.Hash(
				"position", bm.battleCamera.birdviewCenter,
				"easetype", iTween.EaseType.easeOutQuart,
				"time", bgmTime));
		iTween.RotateTo(bm.battleCamera.gameObject, iTween.Hash(
				"x", bm.battleCamera.birdviewAngle,
				"easetype", iTween.EaseType.easeOutQuart,
				"time", bgmTime));
		// Fades the current music out during the 1 second pause before the title appears.
		SoundManager.FadeOut(0.5f);

		yield return new WaitForSeconds(1.0f);

		this.openBattleSprite.alpha = 0;
		this.openBattleSprite.gameObject.SetActive(true);
		TweenAlpha.Begin(this.openBattleSprite.gameObject, 1.0f, 1.0f, 0);
		SoundManager.PlaySE(this.bgmOpenBattle);
		SoundManager.StartDefaultBGM(this.bgmOpenBattle.length);

		yield return new WaitForSeconds(this.bgmOpenBattle.length);
		// By now the sweep has ended, so the saved birdview preference, camera control and the HUD
		// can take over without fighting the tweens.
		bm.battleCamera.Birdview(SaveData.autoBirdview);
		bm.battleCamera.enabled = true;
		this.openBattleSprite.gameObject.SetActive(false);
		bm.hud.Show(true);

		gameObject.SetActive(false);
	}

	/// <summary>
	/// teamID is the winning team and must be 0 or 1, because the losing home base is looked up at
	/// 1 - teamID.
	/// </summary>
	public IEnumerator VictoryCoroutine(int teamID)
	{
		BattleManager bm = BattleManager.instance;

		//captions
		this.victorySprite.gameObject.SetActive(true);
		this.victorySprite.alpha = 0;
		// Shrinks from 5x to normal size between 1.0 s and 1.5 s, while alpha stays 0 until the
		// fade at 1.2 s.
		iTween.ScaleFrom(this.victorySprite.gameObject, iTween.Hash(
				"scale", Vector3.one * 5.0f,
				"easetype", iTween.EaseType.easeInExpo,
				"delay", 1.0f,
				"time", 0.5f));

		this.teamName[teamID].gameObject.SetActive(true);
		this.teamName[teamID].text = bm.battleData.teamName[teamID];
		this.teamName[teamID].alpha = 0;
		iTween.ScaleFrom(this.teamName[teamID].gameObject, iTween.Hash(
				"scale", Vector3.one * 5.0f,
				"easetype", iTween.EaseType.easeInExpo,
				"delay", 1.0f,
				"time", 0.5f));

		//paredolls
		int partyID = bm.GetLastAttackParty(teamID);
		// Walks the winner's parties starting from the last attacking one, wrapping modulo
		// PartySize. The leader and fellow fill two neighbouring slots: i = 0 gives slots 2 and 3,
		// i = 1 gives 4 and 5, and i = 2 wraps to 0 and 1. A slot is only activated when its
		// character has a paperdoll texture.
		for (int i = 0; i < BattleManager.PartySize; ++i) {
			PartyBehaviour party = bm.parties[teamID, (partyID + i) % BattleManager.PartySize];
			if (!party) continue;

			UITexture paperL = this.paperdolls[(2 + i * 2) % 6];
			Texture2D tL = party.leaderChar.paperdoll;
			if (tL) {
				paperL.gameObject.SetActive(true);
				paperL.mainTexture = tL;
				paperL.SetDimensions(tL.width, tL.height);
			}

			UITexture paperF = this.paperdolls[(2 + i * 2 + 1) % 6];
			Texture2D tF = party.fellowChar.paperdoll;
			if (tF) {
				paperF.gameObject.SetActive(true);
				paperF.mainTexture = tF;
				paperF.SetDimensions(tF.width, tF.height);
			}
		}
		// Team 0 slides in from the left, team 1 from the right, with delays 0.1 s apart. Slot 2,
		// which holds the last attacker's leader, always arrives last at 1.6 s; for team 0, slot 5
		// arrives first at 1.0 s.
		if (teamID == 0) {
			for (int i = 5; i >= 0; --i) {
				iTween.MoveFrom(this.paperdolls[i].gameObject, iTween.Hash(
						"islocal", true,
						"x", -900,
						"easetype", iTween.EaseType.easeOutExpo,
						"delay", (i == 2 ? 1.6f : (1.0f + 0.1f * (5 - i))),
						"time", 0.5f));
			}
		}
		else {
			for (int i = 0; i < 6; ++i) {
				iTween.MoveFrom(this.paperdolls[i].gameObject, iTween.Hash(
						"islocal", true,
						"x", 900,
						"easetype", iTween.EaseType.easeOutExpo,
						"delay", (i == 2 ? 1.6f : (1.0f + 0.1f * i)),
						"time", 0.5f));
			}
		}

		//camera
		BattleCamera camera = bm.battleCamera;
		// The camera frames the losing team's home base, which is then depopulated.
		OutpostBehaviour outpost = bm.outposts[1 - teamID, OutpostBehaviour.HomebaseID];
		// Saves the camera state, then sets a close, non-birdview shot 30 units from the losing
		// home base.
		camera.BackupState();
		camera.Birdview(false);
		camera.SetDistance(30);
		camera.SetPos(outpost.position);
		camera.vignetting.intensity = 0.5f;

		//outpost & particles
		outpost.BeginDepop();
		this.victoryParticle.gameObject.SetActive(true);

		//bgm
		SoundManager.PlayBGM(this.bgmVictory);
		// Measured from now, so the wait loop below ends 0.5 s after the victory music, however
		// long the fixed waits take. A 6 s clip started at t = 10 releases the loop at 16.5.
		float returnTime = Time.time + bgmVictory.length + 0.5f;

		//end wait
		yield return new WaitForSeconds(0.5f);

		bm.hud.Show(false);

		yield return new WaitForSeconds(0.5f);
		// The caption is cleared before the cinemask shows, so no old text is visible until the
		// victory line is set.
		this.caption.text = "";
		this.cinemask.gameObject.SetActive(true);
		yield return new WaitForSeconds(0.2f);

		// Starts at 1.2 s, after the 0.5 + 0.5 + 0.2 s waits, and the 0.3 s fade ends as the 1.5 s
		// shrink finishes.
		TweenAlpha.Begin(this.victorySprite.gameObject, 0.3f, 1.0f, 0);
		TweenAlpha.Begin(this.teamName[teamID].gameObject, 0.3f, 1.0f, 0);

		yield return new WaitForSeconds(0.3f);

		yield return new WaitForSeconds(1.0f);
		this.caption.transform.parent.gameObject.SetActive(true);
		// Taken from the leader of the last attacking party, the same character shown in slot 2.
		this.caption.text = bm.parties[teamID, partyID].leaderChar.victoryText;

		while (Time.time < returnTime) {
			yield return null;
		}

		if (NetworkManager.isOnline) {
			NetworkManager.EndBattle();
		}
		else if (EventManager.exists) {
			// With a win event, the effects are hidden and the paperdolls leave toward the side
			// they entered from. The event coroutine is stepped here, forwarding each yielded
			// value so its waits apply to this coroutine.
			EventManager.EventSequence actionSeq = EventManager.instance.GetWinBattleSequence();
			if (actionSeq != null) {
				this.victoryParticle.Stop();
				this.victorySprite.gameObject.SetActive(false);
				this.teamName[teamID].gameObject.SetActive(false);
				this.caption.transform.parent.gameObject.SetActive(false);
				if (teamID == 0) {
					for (int i = 5; i >= 0; --i) {
						iTween.MoveTo(this.paperdolls[i].gameObject, iTween.Hash(
								"islocal", true,
								"x", -900,
								"easetype", iTween.EaseType.easeInBack,
								"time", 0.75f));
					}
				}
				else {
					for (int i = 0; i < 6; ++i) {
						iTween.MoveTo(this.paperdolls[i].gameObject, iTween.Hash(
								"islocal", true,
								"x", 900,
								"easetype", iTween.EaseType.easeInBack,
								"time", 0.75f));
					}
				}
				yield return new WaitForSeconds(0.75f);

				IEnumerator action = actionSeq.Action();
				while (action.MoveNext()) {
					yield return action.Current;
				}
			}
			StageDB.GotoScene("Scenario");
			// Victory, with or without a Win event, saves progress after the scene change; defeat
			// and draw reload the save instead.
			SaveData.Save();
		}
		else {
			// Without an event manager, only single-challenge mode leaves the battle scene; other
			// modes stay put.
			if (bm.battleData.gameMode == BattleData.GameMode.SingleChallenge) {
				StageDB.GotoScene("Challenge");
			}
		}
	}

	/// <summary>
	/// teamID is the losing team; the camera frames its own home base.
	/// </summary>
	public IEnumerator LoseCoroutine(int teamID)
	{
		BattleManager bm = BattleManager.instance;

		//captions
		this.loseSprite.gameObject.SetActive(true);
		// Drops the sprite from 512 units above its resting place with a 1.5 s bounce.
		iTween.MoveFrom(this.loseSprite.gameObject, iTween.Hash(
				"islocal", true,
				"position", this.loseSprite.transform.localPosition + Vector3.up * 512,
				"easetype", iTween.EaseType.easeOutBounce,
				"time", 1.5f));

		//bgm
		SoundManager.PlayBGM(this.bgmLose);

		//camera
		BattleCamera camera = bm.battleCamera;
		OutpostBehaviour outpost = bm.outposts[teamID, OutpostBehaviour.HomebaseID];
		camera.BackupState();
		camera.Birdview(false);
		camera.SetDistance(30);
		camera.SetPos(outpost.position);
		outpost.BeginDepop();
		camera.GrayOut(3);

		// Holds for the whole defeat music plus 0.4 s before handing control on.
		yield return new WaitForSeconds(0.4f);
		yield return new WaitForSeconds(this.bgmLose.length);

		if (NetworkManager.isOnline) {
			NetworkManager.EndBattle();
		}
		else if (EventManager.exists) {
			EventManager.EventSequence actionSeq = EventManager.instance.GetLoseBattleSequence();
			// With a lose event, the scene is not changed here; the event sequence runs after a
			// 0.2 s pause behind the cinemask.
			if (actionSeq != null) {
				bm.hud.Show(false);
				this.cinemask.gameObject.SetActive(true);
				this.loseSprite.gameObject.SetActive(false);
				yield return new WaitForSeconds(0.2f);

				IEnumerator action = actionSeq.Action();
				while (action.MoveNext()) {
					yield return action.Current;
				}
			}
			else {
				StageDB.GotoScene("Scenario");
				SaveData.Load();
			}
		}
		else {
			if (bm.battleData.gameMode == BattleData.GameMode.SingleChallenge) {
				StageDB.GotoScene("Challenge");
			}
		}
	}

	/// <summary>
	/// No team is framed: the camera switches to birdview. The defeat music and the lose event
	/// sequence are reused.
	/// </summary>
	public IEnumerator DrawGameCoroutine()
	{
		BattleManager bm = BattleManager.instance;

		//captions
		this.drawGameSprite.gameObject.SetActive(true);
		this.drawGameSprite.alpha = 0;
		TweenAlpha.Begin(this.drawGameSprite.gameObject, 1.0f, 1.0f, 0);

		//bgm
		SoundManager.PlayBGM(this.bgmLose);

		//camera
		BattleCamera camera = bm.battleCamera;
		camera.BackupState();
		camera.Birdview(true);
		camera.vignetting.intensity = 0.5f;

		yield return new WaitForSeconds(0.4f);
		yield return new WaitForSeconds(this.bgmLose.length);

		if (NetworkManager.isOnline) {
			NetworkManager.EndBattle();
		}
		else if (EventManager.exists) {
			EventManager.EventSequence actionSeq = EventManager.instance.GetLoseBattleSequence();
			if (actionSeq != null) {
				bm.hud.Show(false);
				this.cinemask.gameObject.SetActive(true);
				this.drawGameSprite.gameObject.SetActive(false);
				yield return new WaitForSeconds(0.2f);

				IEnumerator action = actionSeq.Action();
				while (action.MoveNext()) {
					yield return action.Current;
				}
			}
			else {
				StageDB.GotoScene("Scenario");
				SaveData.Load();
			}
		}
		else {
			if (bm.battleData.gameMode == BattleData.GameMode.SingleChallenge) {
				StageDB.GotoScene("Challenge");
			}
		}
	}
}
