/*
 * A trap that, on the controlling side, checks every third of a second. It adds a capture-web
 * debuff to each other party inside the summoner's skill radius. It removes this summoner's debuff
 * from parties that have left the radius. On death it removes every debuff it cast, then destroys
 * itself one frame later.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class CaptureWebBehaviour : TrapObjectBehaviour
{
	public AudioClip setupSE;

	private const float UpdateInterval = 0.3333f;
	private float nextUpdateTime;
	private float sqrRange;
	private PartyBehaviour[] otherParties;

	protected override void OnInitialize()
	{
		SoundManager.PlaySE(setupSE);

		nextUpdateTime = BattleTime.time;
		sqrRange = Mathf.Pow(summonerChar.speca.area.width_radius, 2f);
		// Taken once at spawn and excluding the summoner, so parties added later are never
		// checked.
		otherParties = BattleManager.instance.allParties.Except(new[] { summoner }).ToArray();
	}

	protected override void OnUpdate()
	{
		if (!isUnderControl)
		{
			return;
		}

		if (BattleTime.time < nextUpdateTime)
		{
			return;
		}
		
		nextUpdateTime += UpdateInterval;

		foreach(var party in otherParties)
		{
			var sqrDistance = (party.position - transform.position).sqrMagnitude;

			if (sqrDistance < sqrRange)
			{
				// The check stops a second debuff from stacking on a party that already has one.
				if (!party.GetComponent<DebuffCaptureWeb>())
				{
					party.AddBuff<DebuffCaptureWeb>(summoner, 0, -1f);
				}
			}
			else
			{
				var debuff = party.GetComponent<DebuffCaptureWeb>();

				// The caster check leaves webs from other summoners in place.
				if (debuff && debuff.caster == summoner)
				{
					party.DismissBuff(debuff);
				}
			}
		}
	}

	protected override IEnumerator DieCoroutine()
	{
		foreach(var party in otherParties)
		{
			var debuff = party.GetComponent<DebuffCaptureWeb>();

			if (debuff && debuff.caster == summoner)
			{
				party.DismissBuff(debuff);
			}
		}

		yield return null;

		Destroy(gameObject);
	}
}
