/*
 * Shows a floating number or "GRAZE!" label over a battle actor for 1.4 seconds of real time.
 * Initialize picks the text, size and colours from the amount and the big flag. It adds the label
 * to a static queue that all instances share and starts a short upward tween. Each LateUpdate then
 * blinks critical colours and places the label above the victim in HUD coordinates. It also nudges
 * the label up or down away from other queued labels, and destroys it once its time is up and the
 * battle is not paused.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using JALDADOR;

/// <summary>ダメージ表示を制御するクラス</summary>
[SelectionBase]
public class DamageDisplay : MonoBehaviour {

	/// <summary>ラベル自身</summary>
	public UILabel label;

	/// <summary>カメラ情報参照用</summary>
	BattleCamera batcam;

	/// <summary>ダメージ表示起因アクターへの参照</summary>
	BattleActor victim;

	/// <summary>表示を消し去る時刻</summary>
	float endTime;

	/// <summary>クリティカルか</summary>
	bool critical;

	/// <summary>通常ダメージ色トップ</summary>
	Color normalTop;

	/// <summary>通常ダメージ色ボトム</summary>
	Color normalBtm;

	/// <summary>ダメージ表示参照キュー</summary>
	static Queue<DamageDisplay> displayed = new Queue<DamageDisplay>();

	/// <summary>グレイズ文字色トップ</summary>
	static readonly Color grazeTop = Utils.ColorRGB(180,180,255);

	/// <summary>グレイズ文字色ボトム</summary>
	static readonly Color grazeBtm = Utils.ColorRGB(80,80,255);

	/// <summary>グレイズ影色</summary>
	static readonly Color grazeEff = Utils.ColorRGB(0,0,24);

	/// <summary>回復文字色トップ</summary>
	static readonly Color healTop = Utils.ColorRGB(0,230,50);

	/// <summary>回復文字色ボトム</summary>
	static readonly Color healBtm = Utils.ColorRGB(0,160,0);

	/// <summary>回復影色</summary>
	static readonly Color healEff = Utils.ColorRGB(0,24,0);

	/// <summary>クリティカル文字色トップ</summary>
	static readonly Color critTop = Utils.ColorRGB(255,180,32);

	/// <summary>クリティカル文字色ボトム</summary>
	static readonly Color critBtm = Utils.ColorRGB(200,100,0);

	/// <summary>ダメージ表示時間</summary>
	const float DisplayTime = 1.4f;

	/// <summary>重なり判定の横方向の基準サイズ</summary>
	const float collideW = 20f;

	/// <summary>重なり判定の縦方向の基準サイズ</summary>
	const float collideH = 10f;

	/// <summary>ダメージ表示を初期化</summary>
	public void Initialize(BattleActor victim,int amount,bool big) {
		// Enqueued first so this label takes part in every other label's overlap checks in
		// LateUpdate; entries are not removed here, only pruned from the front once destroyed.
		displayed.Enqueue(this);

		batcam = BattleManager.exists ? BattleManager.instance.battleCamera : FindObjectOfType<BattleCamera>();
		this.victim = victim;

		endTime = Time.realtimeSinceStartup + DisplayTime;
		label.depth = -1;	// BattleStatusCollider と干渉しない用、かつ、誰よりも前にする

		// Zero with big set is a graze; zero without big falls through to the normal branch and
		// shows "0".
		if (amount == 0 && big) {
			// グレイズ
			label.fontSize = 16;
			label.text = "GRAZE!";
			label.gradientTop = grazeTop;
			label.gradientBottom = grazeBtm;
			label.effectColor = grazeEff;
		} else if (amount < 0) {
			// 回復
			label.fontSize = big ? 22 : 18;
			label.text = Mathf.Abs(amount).ToString();
			label.gradientTop = healTop;
			label.gradientBottom = healBtm;
			label.effectColor = healEff;
		} else if (big) {
			// クリティカル
			critical = true;
			// The label's current gradient is saved before switching to critical colours so
			// LateUpdate can alternate between the two sets.
			normalTop = label.gradientTop;
			normalBtm = label.gradientBottom;

			label.fontSize = 22;
			label.text = amount.ToString();
			label.gradientTop = critTop;
			label.gradientBottom = critBtm;
		} else {
			// 通常ダメージ
			label.fontSize = 18;
			label.text = amount.ToString();
		}

		iTween.MoveTo(label.gameObject, iTween.Hash("islocal", true, "y", label.transform.localPosition.y + 30f, "time", 0.2f, "easetype", iTween.EaseType.easeOutQuart));
	}

	/// <summary>ゲーム終了時に呼ばれる</summary>
	void OnGameOver() {
		Destroy(gameObject);
	}

	/// <summary>メインループ</summary>
	void LateUpdate() {
		// Real time is used, so the deadline keeps passing during a pause; the label then
		// disappears on the first unpaused frame after it.
		if (Time.realtimeSinceStartup >= endTime && !BattleTime.isPaused) {
			// 表示時間が過ぎたら消す
			OnGameOver();
			return;
		}

		// クリティカルは点滅させる
		if (critical)
		{
			// Multiplying by 15 flips the parity every 1/15 s, so the colours swap fifteen times
			// per second.
			if (Mathf.FloorToInt(Time.realtimeSinceStartup*15) % 2 == 0)
			{
				label.gradientTop = normalTop;
				label.gradientBottom = normalBtm;
			}
			else
			{
				label.gradientTop = critTop;
				label.gradientBottom = critBtm;
			}
		}

		// 頭上付近に表示する
		var pos = batcam.mainCamera.WorldToViewportPoint(victim.position + Vector3.up * 2.6f);
		// Converts viewport 0..1 into an offset from the HUD centre; e.g. if Width were 1000,
		// viewport x 0.75 becomes 250.
		pos.x = Mathf.Floor((pos.x - 0.5f)*BattleHUD.Width);
		pos.y = Mathf.Floor((pos.y - 0.5f)*BattleHUD.Height);
		pos.z = 0f;

		// Only destroyed entries at the front are removed; after Initialize this label is alive
		// and queued, so the loop stops at it at the latest and Peek never sees an empty queue.
		while (!displayed.Peek()) {
			displayed.Dequeue();	// すでに消えている表示への参照を取り除く
		}

		// ずらす回数の上限
		int count = 5;
		bool collided;
		// Each overlap found uses up one of the five tries, so shifting stops after five moves
		// even if labels still overlap.
		do {
			collided = false;
			// 他のラベルと重なっていたらずらす
			foreach (var o in displayed.Where(o => o != this)) {
				// Both boxes are 40 wide and 20 high, starting 10 above the position. Example:
				// this at y 0 and another at y 5 span 10..30 and 15..35, which overlap; since 0 <
				// 15, y becomes floor(15 - 31) = -16, spanning -6..14, clear of the other.
				var r1 = new Rect(pos.x - collideW, pos.y + collideH, 40, collideW);

				var opos = o.transform.localPosition;
				var r2 = new Rect(opos.x - collideW, opos.y + collideH, 40, collideW);

				if (r1.Overlaps(r2)) {
					count--;
					collided = true;
					if (pos.y >= r2.y) {
						// 上にずらす
						pos.y = Mathf.Floor(r2.y + collideH+1f);
					} else {
						// 下にずらす
						pos.y = Mathf.Floor(r2.y - (collideW+collideH+1f));
					}
				}
			}
		} while (count > 0 && collided);

		// The position is rebuilt from the victim every frame, so shifts do not pile up across
		// frames.
		transform.localPosition = pos;
	}
}
