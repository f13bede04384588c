/*
 * Plays the full-screen cut-in for a special move, then runs its effect. ActionCoroutine backs up
 * the battle camera, plays the caster's attack motion briefly and freezes it, and shows three
 * cut-in images with team-coloured particles. It then branches: a counter swaps the visuals to the
 * countering character, a musician starts or joins the team concert through MusicTimer, and any
 * other caster just waits. Afterwards it may play a movie, deducts the cost, and runs either the
 * counter effect or the given action. It then waits for online peers and restores the animator.
 * The early exit and the normal end both restore the camera and re-enable the overlay camera
 * before deactivating this object.
 */
using UnityEngine;
using System.Collections;

public class SpecaCutin : MonoBehaviour {
	public AudioClip cutinSE;
	public UITexture overlay;
	public UITexture[] texture;
	public UITexture movieTexture;
	public GameObject specaPanel;
	public UILabel specaName;
	public UILabel specaDesc;
	public GameObject concertGauge;
	public TweenColor[] flashTween;
	public GameObject[] musicNotes;
	public AudioClip[] concertSE;
	public AudioClip counterSE;
	public Camera overlayCamera;
	public ParticleSystem[] particles;

	/// <summary>
	/// Only particles[3] and its child systems get the +3000 render queue, once each, so that set
	/// draws in front of the cut-in UI; running Awake twice would add the offset twice.
	/// </summary>
	void Awake()
	{
		// カットインのパーティクルを前面にするための調整
		particles[3].GetComponent<ParticleSystem>().GetComponent<Renderer>().material.renderQueue += 3000;
		foreach (var ps in particles[3].GetComponentsInChildren<ParticleSystem>())
			if (ps != particles[3])
				ps.GetComponent<Renderer>().material.renderQueue += 3000;
	}

	/// <summary>
	/// counterChar is null for a normal cast; action may be null, and a one second wait then
	/// replaces the effect.
	/// </summary>
	public IEnumerator ActionCoroutine(BattleChar casterChar, BattleChar counterChar, IEnumerator action)
	{
		// カットイン中はオーバーレイカメラを無効化
		overlayCamera.enabled = false;

		SpecaBehaviour speca = casterChar.speca;
		// The cost is read once here, before any concert starts, and this value is what gets
		// deducted later.
		int cost = casterChar.specaCost;

		PartyBehaviour casterParty = casterChar.GetComponentInParent<PartyBehaviour>();
		if (casterParty)
			casterParty.Reveal();

		PartyBehaviour counterParty = counterChar ? counterChar.GetComponentInParent<PartyBehaviour>() : null;
		if (counterParty)
			counterParty.Reveal();

		// 必殺技の名前を表示していたら非表示化しておく（カットイン演出が終了してから表示する）
		specaPanel.SetActive(false);

		if (counterChar != null)
		{
			// 反撃時は反撃時SPECAの名前ほか
			specaName.text = counterChar.speca.specaName;
			specaDesc.text = counterChar.speca.specaDesc;
		}
		else
		{
			// 必殺技を使った側の名前とか
			specaName.text = speca.specaName;
			specaDesc.text = speca.specaDesc;
		}

		movieTexture.gameObject.SetActive(false);

		// Needs at least three entries in both texture and the caster's specaCutin.
		for (int i = 0; i < 3; ++i)
		{
			texture[i].gameObject.SetActive(false);
			texture[i].mainTexture = casterChar.specaCutin[i];

			// 表示アニメーションをリセット
			foreach (var tw in texture[i].GetComponents<UITweener>())
				tw.ResetToBeginning();
		}

		concertGauge.SetActive(false);

		foreach (var o in musicNotes)
			o.SetActive(false);

		foreach (var o in flashTween)
			o.gameObject.SetActive(false);

		// 裏でいろいろやる
		var hud = BattleManager.instance ? BattleManager.instance.hud : FindObjectOfType<BattleHUD>();
		var batcam = BattleManager.instance ? BattleManager.instance.battleCamera : FindObjectOfType<BattleCamera>();
		batcam.BackupState();
		batcam.Birdview(false);
		batcam.SetDistance(20f);
		batcam.SetPos(casterChar.transform.position);
		batcam.vignetting.intensity = 0.3f;
		overlay.color = Color.black;
		overlay.gameObject.SetActive(true);
		TweenColor.Begin(overlay.gameObject, 0.5f, BattleManager.GetTeamColor(casterChar.teamID, 0.3f));

		// Zero means no animator state was saved, so the final restore is skipped when the caster
		// has no party.
		int baseState = 0;
		float baseStateTime = 0f;
		ParticleSystem partEffect;
		ParticleSystem.MainModule partEffectMain;
		ParticleSystem ps;

		{
			// まず攻撃モーションを始める
			if (casterParty)
			{
				var aniStateInfo = casterChar.mainAnimator.GetCurrentAnimatorStateInfo(0);
				baseState = aniStateInfo.shortNameHash;
				baseStateTime = aniStateInfo.normalizedTime;
				// The attack motion runs at 2.25x speed for 0.3 s and is then frozen at speed 0,
				// holding the pose during the cut-in.
				casterChar.mainAnimator.speed = 2.25f;
				casterChar.mainAnimator.Play("attack", 0, 0f);
				yield return new WaitForSeconds(0.3f);
				casterChar.mainAnimator.speed = 0f;
			}
			else
				yield return new WaitForSeconds(0.3f);

			// If the caster's party died during that wait, the camera and overlay camera are
			// restored and the cut-in stops with no cost or effect.
			if (casterParty && !casterParty.isAlive)
			{
				batcam.RestoreState();
				overlayCamera.enabled = true;
				gameObject.SetActive(false);
				yield break;
			}

			SoundManager.PlaySE(cutinSE);

			// くるくる回しとく。時間いっぱいにやると動きがぎこちなく終わる
			for (int i = 0; i < 3; ++i)
			{
				texture[i].gameObject.SetActive(true);
				foreach (var tw in texture[i].GetComponents<UITweener>())
					tw.PlayForward();
			}

			// 攻撃側
			partEffect = particles[2];
			partEffectMain = partEffect.main;
			partEffectMain.startColor = BattleManager.GetTeamColor(casterChar.teamID, 1f);
			partEffect.Play();

			// 攻撃側のカラー
			ps = particles[casterChar.teamID];
			ps.Play();

			if (counterChar != null)
			{
				// 反撃側からSPECAを受ける時
				yield return new WaitForSeconds(0.5f);

				ps.Stop();
				ps.Clear();

				// The caster's team particles are stopped and cleared first, and ps now points at
				// the counter team's system for the cleanup below.
				ps = particles[counterChar.teamID];
				ps.Play();
				particles[3].Play();

				overlay.color = BattleManager.GetTeamColor(counterChar.teamID, 0.3f);
				partEffectMain.startColor = BattleManager.GetTeamColor(counterChar.teamID, 1f);

				for (int i = 0; i < 3; ++i)
				{
					texture[i].mainTexture = counterChar.specaCutin[i];

					// ズームアウトに切り替え
					foreach (var tw in texture[i].GetComponents<TweenScale>())
					{
						tw.ResetToBeginning();
						tw.PlayForward();
					}
				}

				SoundManager.PlaySE(counterSE);

				yield return new WaitForSeconds(1.25f);
			}
			else if (casterChar.isMusician)
			{
				yield return new WaitForSeconds(0.15f);

				// コンサートをやる
				var timer = MusicTimer.Find(casterChar.teamID);
				timer.BeginPlay(casterChar);

				int level = timer.level;
				// Example: level 1 gives index 0 with no notes lit at first; level 3 gives index 2
				// with notes 0 and 1 lit, plays concertSE[2], and lights note 2 after 0.75 s.
				int concertLVIndex = Mathf.Clamp(level - 1, 0, 2);

				for (int i = 0; i < 3; ++i)
				{
					if (i < concertLVIndex)
						musicNotes[i].SetActive(true);
					else
						musicNotes[i].SetActive(false);
				}

				concertGauge.SetActive(true);
				SoundManager.PlaySE(concertSE[concertLVIndex]);

				yield return new WaitForSeconds(0.75f);

				musicNotes[concertLVIndex].SetActive(true);
				// The gauge is set full because BeginPlay has just reset the timer to its maximum.
				hud.SetConcertGauge(casterChar.teamID, level, 1f);
				foreach (var tc in flashTween)
				{
					tc.gameObject.SetActive(true);
					tc.ResetToBeginning();
					tc.PlayForward();
				}

				yield return new WaitForSeconds(1.25f);
			}
			else
				yield return new WaitForSeconds(1.45f);
		}

		// もろもろ終了
		overlay.gameObject.SetActive(false);
		ps.Stop();
		ps.Clear();
		partEffect.Stop();
		partEffect.Clear();

		for (int i = 0; i < 3; ++i)
		{
			texture[i].mainTexture = null;
			texture[i].gameObject.SetActive(false);
		}

		concertGauge.SetActive(false);

		// Movies play only for normal casts; the panel appears after one second, and the loop then
		// waits until PlayMovieCoroutine deactivates movieTexture.
		if (counterChar == null && casterChar.specaMovie)
		{
			StartCoroutine(PlayMovieCoroutine(casterChar.specaMovie));

			yield return new WaitForSeconds(1f);

			specaPanel.SetActive(true);

			while (movieTexture.gameObject.activeSelf)
				yield return null;
		}
		else
		{
			specaPanel.SetActive(true);
		}

		// SPECAポイント消費
		if (casterParty && casterParty.isUnderControl)
			BattleManager.instance.AddSpecaPower(casterChar.teamID, -cost);

		// 特技効果
		if (counterChar)
		{
			// When a counter lands, the caster party loses the matching buff if its effect name is
			// either of these two.
			if (casterChar.speca.specaEffect == "客星の明るすぎる夜")
			{
				var effect = casterParty.GetComponent<BuffSanaMeteor>();
				if (effect)
					effect.Dismiss();
			}

			if (casterChar.speca.specaEffect == "三歩必殺")
			{
				var effect = casterParty.GetComponent<BuffSampoHissatsu>();
				if (effect)
					effect.Dismiss();
			}

			// 反撃時SPECAのエフェクト
			var p = new SpecaEffects.Params();
			p.caster = counterParty;
			p.casterChar = counterChar;
			// The counter effect aims from the countering party toward the caster, whose party is
			// the only target.
			p.direction = (casterParty.position - counterParty.position).normalized;
			p.distance = 0f;
			p.targets = new BattleActor[] { casterParty };
			var effectCoroutine = counterChar.speca.GetAction(p);
			// Stepping the nested enumerator here keeps the cut-in waiting until the effect has
			// finished.
			while (effectCoroutine.MoveNext())
				yield return effectCoroutine.Current;
		}
		else if (action != null)
		{
			// 通常SPECAのエフェクト
			while (action.MoveNext())
				yield return action.Current;
		}
		else
		{
			yield return new WaitForSeconds(1.0f);
		}

		if (!counterChar && casterChar.isMusician)
			hud.SetSpecaCost(casterChar.specaCost);	// 選択中の必殺コマンド名を表示している場合のリセット

		// 通信対戦だったらお相手さんを待つ
		if (NetworkManager.isOnline)
		{
			// 10秒はマージン、とっくに終わってると思うけど念のため
			NetworkManager.WaitForOtherPlayers(10f);
			// Polls once per frame until the network wait started above is no longer busy.
			while (NetworkManager.isBusy)
				yield return null;
		}

		// カメラを復帰させる
		specaPanel.SetActive(false);

		// Resumes the animator state and normalized time saved before the attack motion.
		if (baseState != 0)
			casterChar.mainAnimator.Play(baseState, 0, baseStateTime);

		batcam.RestoreState();
		overlayCamera.enabled = true;
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Set while the movie is paused because the time scale is zero.
	/// </summary>
	bool moviePaused;
	// 動画を再生する
	IEnumerator PlayMovieCoroutine(MovieTexture movie)
	{
		// The fade runs alongside playback as its own coroutine.
		StartCoroutine(FadeMovieCoroutine());

		// 念のために画面を画像ごと止めておく
		movie.Stop();
		movieTexture.mainTexture = movie;
		movieTexture.gameObject.SetActive(true);

		movie.Play();

		// isPlaying is false while paused, so moviePaused keeps the loop running until the time
		// scale comes back.
		while (moviePaused || movie.isPlaying)
		{
			if (Time.timeScale <= 0f)
			{
				if (!moviePaused)
				{
					moviePaused = true;
					movie.Pause();
				}
			}
			else
			{
				if (moviePaused)
				{
					moviePaused = false;
					movie.Play();
				}
			}

			yield return null;
		}

		movieTexture.gameObject.SetActive(false);
	}

	// 動画を徐々に表示する
	IEnumerator FadeMovieCoroutine()
	{
		// Steps by scaled delta time, so the fade from black takes about one second and halts
		// while the time scale is zero; full white is set after the loop.
		for (float t = 0f; t <= 1f; t += Time.deltaTime)
		{
			var a = Mathf.Clamp01(t);
			movieTexture.color = new Color(a, a, a);
			yield return null;
		}

		movieTexture.color = new Color(1f, 1f, 1f);
	}
}
