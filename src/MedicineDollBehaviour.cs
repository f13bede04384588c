/*
 * A poison doll creature that, on the controlling side, poisons nearby enemy parties on a fixed
 * tick and resets the summoner's special cooldown when it dies.
 */
using UnityEngine;
using System.Linq;

public sealed class MedicineDollBehaviour : CreatureBehaviour
{
	public ParticleSystem poisonParticle;
	public Color[] poisonColor = new Color[2];
	public Renderer circleRenderer;
	public Color[] circleColor = new Color[2];
	
	private float nextUpdateTime;
	private float sqrPoisonRange;
	
	private const int PoisonAmount = 30;
	private const float PoisonDuration = 45.0f;
	private const float UpdateInterval = 0.3333f;
	
	public override Vector3 forward { get { return transform.forward; } }
	
	protected override void OnInitialize()
	{
		nextUpdateTime = BattleTime.time;
		
		ParticleSystem.MainModule poisonMain = poisonParticle.main;
		// Colors are indexed by teamID, so both arrays need one entry per team.
		poisonMain.startColor = poisonColor[teamID];
		circleRenderer.material.SetColor("_TintColor", circleColor[teamID]);
		
		sqrPoisonRange = Mathf.Pow(status.attackRange, 2.0f);
		
		onDead += (attacker) => {
			summonerChar.speca.SetCooldownTime(0.0f);
		};
	}
	
	protected override void OnUpdate()
	{
		if (!isUnderControl)
			return;
		
		if (BattleTime.time >= nextUpdateTime) {
			// Advancing from the previous tick rather than from now keeps the average rate at
			// about three ticks per second.
			nextUpdateTime += UpdateInterval;
			
			// Parties already carrying this poison are skipped, so it is neither stacked nor
			// refreshed.
			foreach (PartyBehaviour p in otherParties.Where(o => o.party.teamID != teamID && o.party.isAlive && o.sqrDistance <= sqrPoisonRange && !o.party.GetComponent<DebuffMediPoison>()).Select(o => o.party)) {
				p.AddBuff<DebuffMediPoison>(summoner, PoisonAmount, PoisonDuration);
			}
		}
	}
}
