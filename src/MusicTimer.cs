/*
 * Tracks one concert per team: which musicians are playing, a 25 second timer, and the HUD concert
 * gauge. Find lazily creates a per-team object, and BeginPlay adds a player and restarts the
 * timer. LateUpdate counts down on battle time with tick sounds over the last five seconds.
 * CancelPlay and EndConcert remove players and clear the gauge and instrument effects. OnDestroy
 * empties the team slot so the next Find builds a fresh instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// コンサート進行中の演奏時間と、主にゲージの描画を制御するクラス
// チームごとに、必要になった時に生成される
public sealed class MusicTimer : MonoBehaviour {

	public const int MusicLevelMax = 3;

	const float MusicTimeMax = 25f;

	const float CountDownStartAt = 5f;

	/// <summary>
	/// Indexed by team ID, so only IDs 0 and 1 fit.
	/// </summary>
	static MusicTimer[] instances = new MusicTimer[2];

	public static MusicTimer Find(int teamID)
	{
		if (instances[teamID] == null)
		{
			instances[teamID] = new GameObject("Music Timer " + (teamID + 1)).AddComponent<MusicTimer>();
			instances[teamID].Initialize(teamID);
		}

		return instances[teamID];
	}

	int teamID;

	public float timer { get; private set; }

	float nextCountDown;

	IEnumerable<BattleCharInstrument> allInstruments
	{
		get
		{
			// Musicians whose option is missing or not a BattleCharInstrument are dropped by the
			// Unity truthiness check.
			return musicians.Select(m => m.option as BattleCharInstrument).Where(o => o);
		}
	}

	List<BattleChar> playing;

	List<BattleChar> musicians;

	BattleHUD hud;

	PlayerController controller;

	void Initialize(int teamID)
	{
		JALDADOR.Utils.Log("MusicTimer.Initialize(" + teamID + ")");

		this.teamID = teamID;

		playing = new List<BattleChar>();
		musicians = new List<BattleChar>();

		var battleManager = BattleManager.instance;
		hud = battleManager ? battleManager.hud : FindObjectOfType<BattleHUD>();

		// Without a BattleManager there are no musicians and no controller, so instrument effects
		// and spell cost updates do nothing.
		if (!battleManager)
			return;

		transform.SetParent(battleManager.transform, false);

		// 演奏可能キャラの搜索
		foreach (var party in battleManager.AllParties(teamID))
		{
			if (party.leaderChar.isMusician)
				musicians.Add(party.leaderChar);

			if (party.fellowChar.isMusician)
				musicians.Add(party.fellowChar);
		}

		controller = FindObjectOfType<PlayerController>();
	}

	public int level
	{
		get
		{
			// Capped at three; four players still give level 3.
			return Mathf.Min(MusicLevelMax, playing.Count);
		}
	}

	// 主にSpecaCutinから呼ばれる
	public void BeginPlay(BattleChar player)
	{
		// A player already listed is not added twice, but the timer still restarts at full time.
		if (playing.IndexOf(player) == -1)
			playing.Add(player);

		timer = MusicTimeMax;
		nextCountDown = CountDownStartAt;

		foreach (var o in allInstruments)
		{
			o.musicEffect.Play();

			// ポーズ中ならエフェクトを止めておく
			if (BattleTime.isPaused)
				BattleTime.FreezeGameObject(o.musicEffect.gameObject);
		}
	}

	// パーティ崩壊時に呼ばれる
	public void CancelPlay(PartyBehaviour party)
	{
		// 条件：誰かが演奏していること
		if (playing.Count == 0)
			return;

		// Both members are removed because either one may have been added as a player.
		playing.Remove(party.leaderChar);
		playing.Remove(party.fellowChar);

		int level = this.level;

		if (level > 0)
		{
			// まだ他に誰か演奏中
			hud.SetConcertGauge(teamID, level, timer / MusicTimeMax);

			UpdateMusicSpellCost();
		}
		else
		{
			// このパーティだけが演奏中だった
			EndConcert();
		}
	}

	void EndConcert()
	{
		timer = 0f;
		playing.Clear();

		foreach (var o in allInstruments)
			o.musicEffect.Stop();

		hud.SetConcertGauge(teamID, 0, 0f);

		UpdateMusicSpellCost();
	}

	// 操作権持っている時で、操作対象が演奏能力を持っている時のみ更新したい
	void UpdateMusicSpellCost()
	{
		if (!controller || !BattleManager.instance.battleData.IsOwnerTeam(teamID))
			return;

		var party = controller.focusedActor as PartyBehaviour;

		if (party && party.leaderChar.isMusician)
			hud.SetSpecaCost(party.leaderChar.specaCost);	// 選択中の必殺コマンド名を表示している場合のリセット
	}

	void OnGameOver()
	{
		// Ending first stops instrument effects and clears the gauge before the object goes away.
		if (playing.Count > 0)
			EndConcert();

		Destroy(gameObject);
	}

	void OnDestroy()
	{
		instances[teamID] = null;
	}

	void LateUpdate()
	{
		// A timer of zero means no concert, so nothing runs until BeginPlay sets it.
		if (timer <= 0f)
			return;

		// ポーズ中は進まない
		timer = Mathf.Max(0f, timer - BattleTime.deltaTime);

		// 残り５秒時点から１秒ごとのカウントダウンを行う
		if (timer < nextCountDown)
		{
			// The threshold drops by one per tick, so ticks sound as the timer passes below 5, 4,
			// 3, 2 and 1, at most one per frame; reaching 0 plays the end sound instead.
			nextCountDown--;
			SoundManager.PlaySE(hud.seMusicTimer);
		}

		if (timer > 0f)
		{
			hud.SetConcertGauge(teamID, level, timer / MusicTimeMax);
		}
		else
		{
			SoundManager.PlaySE(hud.seMusicEnd);
			EndConcert();
		}
	}
}
