/*
 * Drives a battle heads-up display from values pushed in by other game code, which calls its
 * setters with numbers and names, usually repeatedly. Awake sets every gauge to a starting fill
 * and records the default label widths and the timer's gradient colour, which later calls restore
 * or reuse. Show and ShowMinimap keep their own flags, so repeated calls with the same value do
 * nothing. Spell power state is shared through currentSpecaCost: SetSpecaCost stores it and
 * SetSpecaPowerValue reads it to decide which orbs burn.
 */
using UnityEngine;

public sealed class BattleHUD : MonoBehaviour {
	public const int Width = 1024;
	public const int Height = 768;

	private const int SPECA_POWER_MAX = 12;

	public bool shown {
		get;
		private set;
	}

	public bool minimap {
		get;
		private set;
	}

	public SpecaCutin specaCutin;
	public OnmyoCutin onmyoCutin;
	public RetreatCutin retreatCutin;
	public EndGameCutin endGameCutin;
	public AudioClip seDamage;
	public AudioClip seOrbCrash;
	public AudioClip seOrbRevive;
	public AudioClip seTimeAlert;

	public UITweener topTween;
	public UITweener btmTween;
	public UILabel time;
	public UILabel[] teamName;
	public UISprite[] teamGauge;
	public UISprite[] teamDamage;
	public UISprite[] teamSubGauge1;
	public UISprite[] teamSubGauge2;
	public UITexture[] teamHeal;
	public UITweener[] teamHealTween;
	public UISprite[] powerSpotGauge;
	public FxLightning powerSpotLightning;
	public ParticleSystem powerSpotParticle;
	public UISprite specaCost;
	public UISprite[] specaPower;
	public ParticleSystem[] specaFire;
	public GameObject[] specaPowerBroken;
	public ParticleSystem specaOrbCrash;
	public ParticleSystem specaOrbRevive;
	public UISprite[] specaGauge;
	public UISprite[] specaGaugeBase;
	public UILabel[] specaGaugeLabel;
	public UITweener[] specaGaugeTween;
	public GameObject onmyoDisplay;
	public UILabel onmyoName;
	public UISprite[] concertGauge;
	public UITexture[] musicNotes1;
	public UITexture[] musicNotes2;
	public UITexture[] concertFlash;
	public AudioClip seMusicTimer;
	public AudioClip seMusicEnd;
	public UITweener minimapTween;
	public SpecaAreaRenderer specaAreaRenderer;
	public UISprite[] netstat;
	public UILabel[] ping;

	private static readonly Color SpecaGrayOut = new Color(0.3f, 0.3f, 0.3f);
	private Color timeGradientBtmColor;
	private int currentSpecaCost;
	private float defaultTeamNameWidth;
	private float defaultSpecaNameWidth;

	void Awake() {
		// The loops assume two entries per team array and SPECA_POWER_MAX entries in the orb
		// arrays.
		for (int i = 0; i < 2; i++) {
			teamHeal[i].fillAmount = 0f;
			teamGauge[i].fillAmount = 1f;
			teamDamage[i].fillAmount = 1f;
			teamSubGauge1[i].fillAmount = 1f;
			teamSubGauge2[i].fillAmount = 1f;
			powerSpotGauge[i].fillAmount = 0f;
		}

		for (int i = 0; i < SPECA_POWER_MAX; i++) {
			specaPower[i].fillAmount = 0f;
			specaPowerBroken[i].SetActive(false);
		}

		specaGaugeTween[0].PlayReverse();
		specaGaugeTween[1].PlayReverse();

		timeGradientBtmColor = time.gradientBottom;
		currentSpecaCost = 1;
		SetSpecaCost(currentSpecaCost);
		defaultTeamNameWidth = teamName[0].width;
		defaultSpecaNameWidth = specaGaugeLabel[0].width;
	}

	public void Show(bool shown) {
		if (this.shown == shown)
			return;

		this.shown = shown;

		if (shown) {
			topTween.PlayForward();
			btmTween.PlayForward();
			// Showing restores the minimap from the saved setting, while hiding always closes it,
			// so the minimap flag stays in step with the panel.
			ShowMinimap(SaveData.alwaysShowMiniMap);
		} else {
			topTween.PlayReverse();
			btmTween.PlayReverse();
			ShowMinimap(false);
		}
	}

	public void ShowMinimap(bool shown) {
		if (minimap == shown)
			return;

		minimap = shown;
		if (shown) {
			minimapTween.PlayForward();
		} else {
			minimapTween.PlayReverse();
		}
	}

	/// <summary>
	/// 召喚戦のときに呼ぶと消えてくれる
	/// </summary>
	public void HideSpecaDisplay() {
		// Deactivates the whole bottom panel, so later Show calls still play btmTween but on an
		// inactive object.
		btmTween.gameObject.SetActive(false);
	}

	public void SetTime(int count) 
	{
		// A negative count shows infinity and leaves the current scale and colours untouched.
		if (count < 0) {
			time.text = "∞";
			return;
		}

		string str = count.ToString();
		// Skips calls that repeat the same second, so the alert sound and pulse fire once per
		// change instead of every call.
		if (time.text == str)
			return;

		if (count <= 10) {
			// 十秒前をきったらSEをならしてプルプルする。
			if (count != 0) {
				SoundManager.PlaySE(seTimeAlert);
			}
			// Each second from 10 down pulses the label from 1.5 scale back to 1; at 0 the pulse
			// still plays but without sound.
			time.transform.localScale = Vector3.one * 1.5f;
			iTween.ScaleTo(time.gameObject, iTween.Hash(
				"scale", Vector3.one,
				"time", 0.9f,
				"easetype", iTween.EaseType.easeOutQuad
			));
		} else {
			time.transform.localScale = Vector3.one;
		}
		if (count <= 3) {
			// 3秒前をきったらグラデーション色を変えつつ、トゥイーンで黄色でちかちかさせる
			time.color = Color.red;
			time.gradientBottom = new Color(0.9f, 0.6f, 0.6f);
			TweenColor.Begin(time.gameObject, 0.9f, new Color(1f, 0.8f, 0f));
		} else {
			time.color = Color.white;
			time.gradientBottom = timeGradientBtmColor;
		}

		time.text = count.ToString ();
	}

	public void SetTeamName(string team1Name, string team2Name) {
		teamName[0].text = team1Name;
		teamName[1].text = team2Name;
		JALDADOR.Utils.AdjustLabelWidth(teamName[0], defaultTeamNameWidth);
		JALDADOR.Utils.AdjustLabelWidth(teamName[1], defaultTeamNameWidth);
	}

	/// <summary>
	/// A drop keeps the old fill on the damage bar, which waits 0.5 s and then drains over 1 s; a
	/// rise snaps both bars and replays the heal tween. For example, going from 0.8 to 0.5 leaves
	/// damage at 0.8, then it eases down to 0.5.
	/// </summary>
	public void SetGaugeValue(int teamID, float value) {
		value = Mathf.Clamp01(value);
		if (teamGauge[teamID].fillAmount == value)
			return;
		
		iTween.Stop(gameObject);

		teamDamage[teamID].fillAmount = teamGauge[teamID].fillAmount;
		teamGauge[teamID].fillAmount = value;

		if (teamDamage[teamID].fillAmount >= value) {
			SoundManager.PlaySE(seDamage);
			iTween.ValueTo(gameObject, iTween.Hash(
				"from", teamDamage[teamID].fillAmount,
				"to", value,
				"easetype", iTween.EaseType.easeOutExpo,
				"time", 1f,
				"delay", 0.5f,
				"onupdate", teamID == 0 ? "DamageGauge1Tween" : "DamageGauge2Tween",
				"onupdateparams", teamID
			));
		} else {
			//回復 オレンジのゲージがたまっていくやつ
			teamDamage[teamID].fillAmount = teamHeal[teamID].fillAmount = value;
			teamHealTween[teamID].ResetToBeginning();
			teamHealTween[teamID].PlayForward();
		}
	}

	void DamageGauge1Tween(float value) {
		teamDamage[0].fillAmount = value;
	}

	void DamageGauge2Tween(float value) {
		teamDamage[1].fillAmount = value;
	}

	public void SetSubGauge1Value(int teamID, float value) {
		teamSubGauge1[teamID].fillAmount = value;
	}

	public void SetSubGauge2Value(int teamID, float value) {
		teamSubGauge2[teamID].fillAmount = value;
	}

	/// <param name="value">正の値でplayer1内野、負の値でplayer2内野で表示を行う</param>
	public void SetPowerSpotValue(float value, bool active) {
		// The sign selects the side: 0.4 fills gauge 0 to 0.4 and empties gauge 1, while -0.3
		// fills gauge 1 to 0.3. Values over 1 in either direction are clamped.
		powerSpotGauge[0].fillAmount = Mathf.Clamp01(value);
		powerSpotGauge[1].fillAmount = Mathf.Clamp01(-value);

		if (powerSpotLightning.gameObject.activeSelf != active)
		{
			// A value of exactly zero takes the second team's colour.
			Color color = BattleManager.GetTeamColor(value > 0f ? 0 : 1, 1f);
			if (powerSpotLightning.gameObject.activeSelf == false && active == true)
			{
				ParticleSystem.MainModule module;

				module = this.powerSpotParticle.main;
				module.startColor = color;
				// The first child's particle system is tinted too, so the burst matches the team
				// colour.
				module = this.powerSpotParticle.transform.GetChild(0).GetComponent<ParticleSystem>().main;
				module.startColor = color;

				this.powerSpotParticle.Play();
			}
			powerSpotLightning.gameObject.SetActive(active);
			powerSpotLightning.SetColor(color);
		}
	}

	public void SetSpecaCost(int value) {
		currentSpecaCost = value;
		// Orb slots are 36 units apart: cost 1 puts the marker at x = -180, and cost 6 puts it at
		// 0.
		specaCost.transform.localPosition = new Vector3(-36*6 + 36*value, 24, 0);
	}

	public void DecreaseSpecaPowerMaxTo(int value) {	// value: 0 ~ 11
		value = Mathf.Clamp(value, 0, 11);

		// 壊れているオーブ表示を出す。
		for (int i = 11; i >= value; i--)
		{
			specaPowerBroken[i].SetActive(true);
		}

		// パーティクル再生。
		specaOrbCrash.transform.position = specaPowerBroken[value].transform.position;
		specaOrbCrash.Play();
		SoundManager.PlaySE(seOrbCrash);
	}

	public void IncreaseSpecaPowerMaxTo(int value) {	// value: 1 ~ 12
		value = Mathf.Clamp(value, 1, SPECA_POWER_MAX);

		// 再生される途中の白いやつも消す
		for (int i = 0; i < value; i++) {
			specaPowerBroken[i].SetActive(false);
		}

		// パーティクル再生。
		specaOrbRevive.transform.position = specaPowerBroken[value-1].transform.position;
		specaOrbRevive.Play();
		SoundManager.PlaySE(seOrbRevive);
	}

	public void SetSpecaPowerValue(float value) {	// value: 0.0f ~ 12.0f
		value = Mathf.Clamp(value, 0, SPECA_POWER_MAX);

		for (int i = 0; i < SPECA_POWER_MAX; i++) {
			// Each orb shows its share of the fractional total: with 3.4, orbs 0 to 2 are full,
			// orb 3 is at 0.4 and the rest are empty.
			specaPower[i].fillAmount = Mathf.Clamp01(value - i);

			// Flames burn on the first currentSpecaCost orbs only once the power reaches the cost.
			// With cost 3, a value of 3.4 lights orbs 0 to 2, while 2.9 lights none and clears
			// their particles.
			if (value >= currentSpecaCost && i < currentSpecaCost) {
				specaFire[i].Play();
			} else {
				specaFire[i].Stop();
				specaFire[i].Clear();
			}
		}
	}

	public void SetSpellCard(string leftName, string rightName, bool swapEffect) {
		// A null name leaves that label as it is, while an empty string clears it. A name ending
		// in a closing corner bracket is nudged 4 units right.
		if (leftName != null) {
			specaGaugeLabel[0].text = leftName;
			specaGaugeLabel[0].transform.localPosition = (!string.IsNullOrEmpty(leftName) && leftName[leftName.Length-1] == '」') ?
				Vector3.right*4 : Vector3.zero;
			JALDADOR.Utils.AdjustLabelWidth(specaGaugeLabel[0], defaultSpecaNameWidth);
		}
		if (rightName != null) {
			specaGaugeLabel[1].text = rightName;
			specaGaugeLabel[1].transform.localPosition = (!string.IsNullOrEmpty(rightName) && rightName[rightName.Length-1] == '」') ?
				Vector3.right*4 : Vector3.zero;
			JALDADOR.Utils.AdjustLabelWidth(specaGaugeLabel[1], defaultSpecaNameWidth);
		}
		if (swapEffect) {
			specaGaugeTween[0].ResetToBeginning();
			specaGaugeTween[0].PlayReverse();
			specaGaugeTween[1].ResetToBeginning();
			specaGaugeTween[1].PlayReverse();
		}
	}

	public void SetSpellCardCooldown(int id, float value, bool isReady) {
		specaGauge[id].fillAmount = value;
		if (value >= 1f && isReady) {
			// The ready glow brightness swings between 0.8 and 1.0. While paused, the cosine
			// argument is 0, so it holds at full brightness.
			float amount = 0.9f + Mathf.Cos(BattleTime.isPaused ? 0f : BattleTime.time*20f) * 0.1f;
			specaGaugeBase[id].color = new Color(amount, amount, amount);
		} else {
			specaGaugeBase[id].color = SpecaGrayOut;
		}
	}

	public void ShakeSpellCards() {
		SoundManager.NoticeSE();
		// Returns the gauge to its resting position before shaking, so the shake is centred there.
		// Only the first gauge shakes.
		specaGauge[0].transform.localPosition = Vector3.zero;
		iTween.ShakePosition(specaGauge[0].gameObject, iTween.Hash(
			"islocal", true,
			"amount", new Vector3(6f, 6f, 0f),
			"time", 0.2f
		));
	}

	public void SetOnmyoDama(string name) {
		onmyoDisplay.SetActive(true);
		onmyoName.text = name;
	}

	public void DeleteOnmyoDama() {
		onmyoDisplay.SetActive(false);
	}

	public void SetConcertGauge(int teamID, int level, float value) {
		if (level > 0) {
			concertFlash[teamID].gameObject.SetActive(true);
		} else {
			concertFlash[teamID].gameObject.SetActive(false);
		}

		UITexture[] notes = teamID == 0 ? musicNotes1 : musicNotes2;
		// Shows the first level notes, all with the same fill, and hides the rest. Level 0 also
		// hides the flash.
		for (int i = 0; i < notes.Length; i++) {
			if (i < level) {
				notes[i].gameObject.SetActive(true);
				notes[i].fillAmount = value;
			} else {
				notes[i].gameObject.SetActive(false);
			}
		}
	}

	public void SetNetStat(int ping1ms, int ping2ms) {
		// Ping is capped at 200 ms and inverted into a bar: 50 ms gives 0.75, and 200 ms or more
		// gives 0. A negative ping gives a full bar with a blank label.
		ColoredFillAmount(netstat[0], 1f - Mathf.Clamp01(Mathf.Min(ping1ms, 200) / 200f));
		ColoredFillAmount(netstat[1], 1f - Mathf.Clamp01(Mathf.Min(ping2ms, 200) / 200f));
		ping[0].text = ping1ms < 0 ? "" : ping1ms.ToString();
		ping[1].text = ping2ms < 0 ? "" : ping2ms.ToString();
	}

	void ColoredFillAmount(UISprite target, float value) {
		// The colour runs from red at 0 to green at 1. At 0.75, red is 0.5 and green is capped at
		// 1, giving a yellow-green.
		Color c = new Color(
			Mathf.Min(1f, (1f - value) * 2f),
			Mathf.Min(1f, value * 1.5f),
			0f
		);
		target.color = c;
		target.fillAmount = value;
	}
}
