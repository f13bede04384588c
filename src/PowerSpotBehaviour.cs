/*
 * A contested spot measured around the world origin. Each frame Update counts live parties of each
 * team within range. The team with more present pushes balance toward +1 (team 0) or -1 (team 1),
 * and on a tie a nonzero balance decays toward zero unless that side has a cost-contributing party
 * present. UpdateBalance turns each new value into effects: reaching ±1 opens the spot and grants
 * speca power and boost, returning to or across zero closes it, and the fires, gauge cutoff and
 * HUD follow the magnitude.
 */
using UnityEngine;

public sealed class PowerSpotBehaviour : MonoBehaviour
{
	public AudioClip SEFire, SEOpen;
	public Renderer ring;
	public Renderer boostGauge;
	public ParticleSystem[] fires;
	public FxLightning[] lightnings;

	public bool isOpen
	{
		get;
		private set;
	}

	public float balance
	{
		get;
		private set;
	}

	private bool isUnderControl
	{
		get
		{
			// Game-logic side effects run only in modes below MultiTest or on the network server;
			// other peers just show effects.
			return batman.battleData.gameMode < BattleData.GameMode.MultiTest
				|| Network.isServer;
		}
	}
	const float CutoffRange = 0.91f;
	BattleManager batman;
	/// <summary>
	/// Compared with sqrMagnitude, so the capture radius is about 5.2 units.
	/// </summary>
	public const float SqrRange = 27.039997f;

	private int[] partyCount = new int[2];
	private int[] cost = new int[2];
	private float[] rate = new float[2];

	private Color GetFxColor(float value)
	{
		if (value > 0f) return BattleManager.GetTeamColor(0);
		if (value < 0f) return BattleManager.GetTeamColor(1);
		return Color.gray;
	}

	private void UpdateBalance(float value, int cost)
	{
		// An unchanged value skips every effect and HUD update.
		if (value == this.balance) return;

		var color = GetFxColor(value);
		// Opening fires once per climb to ±1; cost is converted by /100, so COST 150 adds 1.5
		// power.
		if (Mathf.Abs(value) >= 1f) {
			if (!this.isOpen) {
				this.isOpen = true;
				var tid = value > 0 ? 0 : 1;
				if (this.isUnderControl) {
					if (cost > 0) {
						this.batman.AddSpecaPower(tid, cost / 100f);
					}
					this.batman.SetSpecaPowerBoost(tid, true);
				}
				SoundManager.PlaySE(this.SEOpen);
			}
			foreach (var l in lightnings) {
				l.gameObject.SetActive(true);
				l.SetColor(color);
			}
		} else if (this.balance > 0f && value <= 0f || this.balance < 0f && value >= 0f) {
			if (this.isOpen) {
				this.isOpen = false;
				var tid = this.balance > 0f ? 0 : 1;
				if (this.isUnderControl) {
					this.batman.SetSpecaPowerBoost(tid, false);
				}
			}
			foreach (var l in lightnings) {
				l.gameObject.SetActive(false);
			}
			boostGauge.material.color = color;
			ring.material.color = color;
		} else if (this.balance <= 0f && value > 0f || this.balance >= 0f && value < 0f) {
			boostGauge.material.color = color;
			ring.material.color = color;
		}

		this.balance = value;

		this.batman.hud.SetPowerSpotValue(value, isOpen);
		// Cutoff falls from 0.91 at balance 0 to 0 at ±1; balance 0.5 gives 0.455.
		this.boostGauge.material.SetFloat("_Cutoff", CutoffRange - Mathf.Abs(this.balance) * CutoffRange);

		// With 4 fires and value -0.6, two fires burn; each newly lit fire plays a sound and
		// bursts 3 particles in the current color, and the rest stop.
		var litCount = Mathf.FloorToInt(Mathf.Abs(value * fires.Length));

		for (var n=0; n<fires.Length; n++)
		{
			var f = fires[n];
			if (n < litCount) {
				if (!f.isPlaying) {
					SoundManager.PlaySE(this.SEFire);
					var main = f.main;
					main.startColor = color;
					f.Emit(3);
					f.Play();
				}
			} else {
				f.Stop();
			}
		}
	}


	private void Start()
	{
		this.batman = BattleManager.instance;
		this.transform.SetParent(this.batman.transform, false);

		foreach (var l in lightnings) {
			l.gameObject.SetActive(false);
		}
	}

	private void Update()
	{
		if (this.batman.isGameOver) return;

		// Tallies reset each frame: party count, highest COST, and rate multiplier.
		this.partyCount[0] = this.partyCount[1] = 0;
		this.cost[0] = this.cost[1] = 0;
		this.rate[0] = this.rate[1] = 1f;

		foreach (var p in this.batman.allParties)
		{
			if (!p.isAlive) continue;

			if ((p.position.sqrMagnitude < SqrRange))
			{
				// Level 2 or higher contributes the highest COST among that team's parties in
				// range; level 1 or higher raises the fill rate to 1.5×.
				var skill = p.GetCurrentSkillLevel(SkillType.術式);
				if (skill >= 2)
				{
					if (this.cost[p.teamID] < p.status.COST) {
						this.cost[p.teamID] = p.status.COST;
					}
				}
				if (skill >= 1)
				{
					this.rate[p.teamID] = 1.5f;
				}
				this.partyCount[p.teamID]++;
			}
		}

		if (this.partyCount[0] > this.partyCount[1]) {
			// At rate 1 the balance gains 0.1 per second, so zero to full takes 10 s, or about 6.7
			// s at 1.5×; tie decay runs at 0.05 per second.
			this.UpdateBalance(Mathf.Min(1f, this.balance + this.rate[0] * BattleTime.deltaTime * 0.1f), cost[0]);
		} else if (this.partyCount[1] > this.partyCount[0]) {
			this.UpdateBalance(Mathf.Max(-1f, this.balance - this.rate[1] * BattleTime.deltaTime * 0.1f), cost[1]);
		} else if (this.balance > 0f && this.cost[0] <= 0) {
			this.UpdateBalance(Mathf.Max(0f, this.balance - BattleTime.deltaTime * 0.05f), 0);
		} else if (this.balance < 0f && this.cost[1] <= 0) {
			this.UpdateBalance(Mathf.Min(0f, this.balance + BattleTime.deltaTime * 0.05f), 0);
		}
	}
}
