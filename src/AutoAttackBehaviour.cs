using UnityEngine;
using System.Linq;

/// <summary>
/// A party's automatic fire: once the fire interval has passed it shoots at the chosen target if
/// that one is in range, otherwise at the nearest enemy in range (anyone while panicking). A taunt
/// forces the taunter as the target.
/// </summary>
public sealed class AutoAttackBehaviour : MonoBehaviour
{
	public bool isActive { get; set; }
	public bool isPanic { get; set; }
	public PartyBehaviour target { get; set; }

	PartyBehaviour party;
	float timer;

	void Awake()
	{
		party = GetComponent<PartyBehaviour>();
		isActive = true;
	}

	/// <summary>Restarts the fire interval, so no shot comes before a full interval.</summary>
	public void Reset()
	{
		timer = 0f;
	}

	void Update()
	{
		if (!party || BattleTime.isPaused || !party.isUnderControl || !party.isAlive) return;
		timer += BattleTime.deltaTime;
		if (!isActive || party.dontAttack || !party.isAttackable || timer < party.status.fireInterval) return;

		float sqrRange = Mathf.Pow(party.status.attackRange, 2f);
		var forced = party.isTaunted ? party.tauntTarget as PartyBehaviour : null;
		var inRange = party.otherParties.Where(o => o.sqrDistance <= sqrRange
			&& (isPanic || o.party.teamID != party.teamID)
			&& o.party.IsSelectable(party.teamID)).Select(o => o.party);
		PartyBehaviour shot;
		if (party.isTaunted && forced != party) {
			shot = inRange.FirstOrDefault(p => p == forced);
		} else {
			// 自分への挑発（パニック）は指示された目標を無視する
			shot = (party.isTaunted ? null : inRange.FirstOrDefault(p => p == target)) ?? inRange.FirstOrDefault();
		}
		if (shot) {
			timer = 0f;
			party.BeginAttack(shot);
		}
	}
}
