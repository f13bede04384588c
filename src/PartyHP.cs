/*
 * Drives one party's HUD widget. Initialize binds a PartyBehaviour and fills in the number, faces,
 * HP, stats and gauges, and it must run before LateUpdate or ShowSkillGauge, because both read
 * party. Other code calls the Set* methods as values change. LateUpdate rebuilds position, draw
 * order and colors every frame from the party's live flags. In base the widget sits in a fixed
 * slot per team and party; in the field it follows the party's projected world position. Shake
 * stores an end time and strength that LateUpdate turns into jitter.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[SelectionBase]
public class PartyHP : MonoBehaviour
{
	public GameObject root;
	public UIPanel panel;
	public UISprite main;
	public UILabel partyNo;
	public UILabel repopCount;
	public UISprite prohibitMark;
	public UILabel parseeCount;
	public UISprite gaugeHP;
	public UISprite gaugeEx;
	public UILabel statATK;
	public UILabel statINT;
	public UITexture face1;
	public UITexture face2;
	public UISprite gaugeMelee;
	public UISprite gaugeDash;
	public UISprite gaugeLaser;
	public UISprite gaugeSiege;
	public GameObject facePanelRoot;
	public UISprite specaTarget;

	/// <summary>
	/// Authored positions captured in Awake; SetStat only rewrites y, so x and z keep their
	/// authored values.
	/// </summary>
	private Vector3 posStatATK;
	private Vector3 posStatINT;
	/// <summary>
	/// Every tweener under facePanelRoot, restarted from the beginning on each SwapMember.
	/// </summary>
	private UITweener[] facePanelTweener;

	private ControllerBase controller;
	private PartyBehaviour party;
	/// <summary>
	/// HP per gauge layer; HP above this spills onto a second, differently colored layer.
	/// </summary>
	const int HPGaugeMax = 1000;

	/// <summary>
	/// One color per HP tier; with four entries SetHP clamps HP to 4000.
	/// </summary>
	static readonly Color[] GaugeColor = new Color[] {
		JALDADOR.Utils.ColorRGB(255, 222, 000),
		JALDADOR.Utils.ColorRGB(000, 255, 080),
		JALDADOR.Utils.ColorRGB(000, 180, 255),
		JALDADOR.Utils.ColorRGB(200, 255, 255)
	};

	static readonly Color DeadHpColor = JALDADOR.Utils.ColorRGB(200, 200, 200);
	static readonly Color DeadFaceColor = JALDADOR.Utils.ColorRGB(000, 000, 000);
	static readonly Color TauntFaceColor = JALDADOR.Utils.ColorRGB(000, 064, 128);
	static readonly Color FreezeFaceColor = JALDADOR.Utils.ColorRGB(255, 255, 128);
	static readonly Color SukimaFaceColor = JALDADOR.Utils.ColorRGB(000, 128, 056);
	static readonly Color SkillGaugeColor = JALDADOR.Utils.ColorRGB(255, 040, 040);
	const int NormalStatSize = 15;
	const int BuffedStatSize = 24;
	const int NormalStatOffset = -8;
	const int BuffedStatOffset = -10;


	void Awake()
	{
		posStatATK = statATK.transform.localPosition;
		posStatINT = statINT.transform.localPosition;
		facePanelTweener = facePanelRoot.GetComponentsInChildren<UITweener>();
	}

	public void Initialize(PartyBehaviour party, Texture2D texFace1, Texture2D texFace2)
	{
		this.party = party;
		partyNo.text = (party.partyID + 1).ToString();
		face1.mainTexture = texFace1;
		face2.mainTexture = texFace2;
		parseeCount.text = "";
		SetHP(party.currentHP);
		SetStat(party.status);
		ShowSkillGauge(true);
		SetRepopCount(0);
		SetSiegeGauge(0);
	}

	public void SetHP(int value)
	{
		// Trace for 2350: tier 2 and remainder 350, so gaugeEx fills 35% in GaugeColor[2] over a
		// full gaugeHP in GaugeColor[1]. At exactly 1000, tier is 1 with remainder 0, giving an
		// empty gaugeEx over a full layer in GaugeColor[0].
		value = Mathf.Clamp(value, 0, HPGaugeMax * GaugeColor.Length);
		var tier = Mathf.Clamp(value / HPGaugeMax, 0, GaugeColor.Length - 1);
		var gauge = value % HPGaugeMax;
		if (tier > 0) {
			gaugeEx.fillAmount = gauge / (float)HPGaugeMax;
			gaugeHP.fillAmount = 1f;
			gaugeEx.color = GaugeColor[tier];
			gaugeHP.color = GaugeColor[tier - 1];
		} else {
			// Below one layer gaugeEx is emptied, and both colors are reset so the next tier
			// change starts from the base colors.
			gaugeEx.fillAmount = 0;
			gaugeHP.fillAmount = gauge / (float)HPGaugeMax;
			gaugeEx.color = GaugeColor[1];
			gaugeHP.color = GaugeColor[0];
		}
	}

	public void SetStat(BattleActor.Status status)
	{
		// Only a positive bonus enlarges and shifts the number; a negative or zero bonus uses the
		// normal layout.
		if (status.extraATK > 0) {
			posStatATK.y = BuffedStatOffset;
			statATK.fontSize = BuffedStatSize;
		} else if (status.extraATK < 0) {
			posStatATK.y = NormalStatOffset;
			statATK.fontSize = NormalStatSize;
		} else {
			posStatATK.y = NormalStatOffset;
			statATK.fontSize = NormalStatSize;
		}
		statATK.text = status.ATK.ToString();
		statATK.transform.localPosition = posStatATK;

		if (status.extraINT > 0) {
			posStatINT.y = BuffedStatOffset;
			statINT.fontSize = BuffedStatSize;
		} else if (status.extraINT < 0) {
			posStatINT.y = NormalStatOffset;
			statINT.fontSize = NormalStatSize;
		} else {
			posStatINT.y = NormalStatOffset;
			statINT.fontSize = NormalStatSize;
		}
		statINT.text = status.INT.ToString();
		statINT.transform.localPosition = posStatINT;
	}

	/// <summary>
	/// A gauge shows only when shown is true and the party holds that skill component.
	/// </summary>
	public void ShowSkillGauge(bool shown)
	{
		gaugeMelee.gameObject.SetActive(shown && party.meleeSkill);
		gaugeDash.gameObject.SetActive(shown && party.dashSkill);
		gaugeLaser.gameObject.SetActive(shown && party.laserSkill);
	}

	public void SetRepopCount(int value)
	{
		// Zero or a negative count hides the label entirely.
		value = Mathf.Max(0, value);
		if (value > 0) {
			repopCount.gameObject.SetActive(true);
			repopCount.text = value.ToString();
		} else {
			repopCount.gameObject.SetActive(false);
		}
	}

	public void SetSiegeGauge(float value)
	{
		// Input is clamped to 0..1; zero hides the gauge rather than drawing it empty.
		value = Mathf.Clamp01(value);
		if (value > 0) {
			gaugeSiege.gameObject.SetActive(true);
			gaugeSiege.fillAmount = value;
		} else {
			gaugeSiege.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Trades the two face textures, then replays the face panel tweens from the start.
	/// </summary>
	public void SwapMember()
	{
		var r = face1.mainTexture;
		face1.mainTexture = face2.mainTexture;
		face2.mainTexture = r;
		foreach (var tweener in facePanelTweener) {
			tweener.ResetToBeginning();
			tweener.PlayForward();
		}
	}

	float shakeTime;
	float shakeStrength;
	public void Shake(float duration, float strength)
	{
		// shakeTime is an absolute end time; until it passes, LateUpdate adds a random offset of
		// up to ±strength on x and y.
		shakeTime = Time.time + duration;
		shakeStrength = strength;
	}


	/// <summary>
	/// Waits until the battle is unpaused before finding the controller; until then controller is
	/// null, so no widget counts as focused.
	/// </summary>
	IEnumerator Start()
	{
		while (BattleTime.isPaused) yield return null;
		controller = GameObject.FindObjectOfType<ControllerBase>();
	}

	void LateUpdate()
	{
		var visible = BattleManager.instance.hud.shown && party.IsVisible();
		// A dead party resting in base stays hidden unless its repop counter is showing.
		visible &= !party.isDead || !party.isInBase || repopCount.gameObject.activeSelf;
		root.SetActive(visible);
		var camera = BattleManager.instance.battleCamera;
		var shake = Time.time <= shakeTime
			? new Vector3(Random.Range(-shakeStrength, shakeStrength), Random.Range(-shakeStrength, shakeStrength))
			: Vector3.zero;
		if (party.isInBase) {
			// Team 0 sits at x -460 and team 1 at +460; each partyID steps 65 lower from 235, so
			// partyID 2 sits at y 105.
			var pos = new Vector3(
				 -460 * (1 - party.teamID * 2),
				235 - 65 * party.partyID,
				0);
			root.transform.localPosition = pos + shake;
		} else {
			// Projects a point 2.5 units above the party to viewport 0..1, then centres and scales
			// it to HUD units; viewport x 0.75 becomes 0.25 × Width.
			var pos = camera.mainCamera.WorldToViewportPoint(party.position + Vector3.up * 2.5f);
			pos.x = (pos.x - 0.5f) * BattleHUD.Width;
			pos.y = (pos.y - 0.5f) * BattleHUD.Height;
			pos.z = 0;
			root.transform.localPosition = pos + shake;
		}

		// A hidden widget is still positioned, but styling is skipped.
		if (!root.activeSelf) return;

		var focused = controller && controller.focusedActor == party;
		// The focused widget always draws at -1. The others alternate every second between
		// -2-depth and -7+depth, which reverses their order so overlapping widgets take turns on
		// top; team 1, party 0 (depth 3) flips between -5 and -4.
		var depth = party.teamID * 3 + party.partyID;
		if (focused) {
			panel.depth = -1;
		} else if (Mathf.FloorToInt(Time.realtimeSinceStartup) % 2 == 0) {
			panel.depth = -2 - depth;
		} else {
			panel.depth = -7 + depth;
		}
		panel.alpha = visible && (party.isCloaking || party.isHiding) ? 0.5f : 1;

		prohibitMark.enabled = party.isAlive && (!party.isControllable || party.dontMove);

		if (focused) {
			// amp swings between 1 and 3, so the focused widget pulses brighter than its team
			// color.
			var amp = 2f + Mathf.Sin(Time.realtimeSinceStartup * 20f);
			if (party.isInBase && party.isHealing) {
				main.color = new Color(0.3f * amp, 1f, 0.3f * amp);
			} else {
				main.color = new Color(party.teamColor.r * amp, party.teamColor.g * amp, party.teamColor.b * amp);
			}
		} else if (party.isInBase) {
			// In base, a healing party pulses red and blue at 0.4–1.0 of DeadHpColor with green
			// held. A living idle party pulses its team color at 1–2×.
			var osc = Mathf.Sin(Time.realtimeSinceStartup * 5);
			if (party.isHealing) {
				var amp = 0.7f + 0.3f * osc;
				main.color = new Color(DeadHpColor.r * amp, DeadHpColor.g, DeadHpColor.b * amp);
			} else if (!party.isDead) {
				var amp = 1.5f + 0.5f * osc;
				main.color = new Color(party.teamColor.r * amp, party.teamColor.g * amp, party.teamColor.b * amp);
			} else {
				main.color = DeadHpColor;
			}
		} else {
			main.color = party.teamColor;
		}

		facePanelRoot.SetActive(camera.isBirdviewMode || party.isInBase);
		// drawCall can be null before the widget is drawn. Face tint priority is dead, then
		// DebuffSukima, then freezing, then taunted; otherwise the tint returns to white only if
		// it isn't white already.
		if (face1.drawCall) {
			DebuffSukima	debuff_sukima = party.GetComponent<DebuffSukima> ();
			if (party.isDead) {
				face1.drawCall.dynamicMaterial.color = DeadFaceColor;
				face2.drawCall.dynamicMaterial.color = DeadFaceColor;
			} else if (debuff_sukima) {
				face1.drawCall.dynamicMaterial.color = SukimaFaceColor;
				face2.drawCall.dynamicMaterial.color = SukimaFaceColor;
			} else if (party.isFreezing) {
				face1.drawCall.dynamicMaterial.color = FreezeFaceColor;
				face2.drawCall.dynamicMaterial.color = FreezeFaceColor;
			} else if (party.isTaunted) {
				face1.drawCall.dynamicMaterial.color = TauntFaceColor;
				face2.drawCall.dynamicMaterial.color = TauntFaceColor;
			} else if (face1.drawCall.dynamicMaterial.color != Color.white) {
				face1.drawCall.dynamicMaterial.color = Color.white;
				face2.drawCall.dynamicMaterial.color = Color.white;
			}
		}

		// flash toggles between 0 and 0.5 every 0.05 s, so ready gauges blink between red and a
		// lighter tint.
		var flash = Mathf.FloorToInt(Time.realtimeSinceStartup * 20f) % 2 * 0.5f;
		var readyColor = new Color(SkillGaugeColor.r, SkillGaugeColor.g + flash, SkillGaugeColor.b + flash);
		if (party.meleeSkill) {
			// Charge maps onto 0.05..0.95 fill, so an empty gauge still shows a sliver; charge 0.5
			// gives 0.5.
			gaugeMelee.fillAmount = 0.05f + 0.9f * party.meleeSkill.charge;
			if (party.meleeSkill.isReady) {
				gaugeMelee.color = readyColor;
			} else {
				gaugeMelee.color = SkillGaugeColor;
			}
		}
		if (party.dashSkill) {
			gaugeDash.fillAmount = 0.05f + 0.9f * party.dashSkill.charge;
			if (party.dashSkill.isReady) {
				gaugeDash.color = readyColor;
			} else {
				gaugeDash.color = SkillGaugeColor;
			}
		}
		if (party.laserSkill) {
			gaugeLaser.fillAmount = 0.05f + 0.9f * party.laserSkill.charge;
			if (party.laserSkill.isReady) {
				gaugeLaser.color = readyColor;
			} else {
				gaugeLaser.color = SkillGaugeColor;
			}
		}
	}
}
