using UnityEngine;

public sealed partial class OutpostBehaviour
{
	// Outposts strike parties in their ring for this percentage of the party's max HP, the value
	// PartyBehaviour.CalcDamage's comment gives (20 on 1000 max HP deals 200).
	const int OutpostATK = 20;

	[RPC]
	void InitializeRP(int teamID, int partyID)
	{
		int hp = partyID == HomebaseID ? HomebaseHP : OutpostHP;
		Initialize(teamID, partyID, new Status(hp, OutpostATK, 1, 0, 0));

		sqrOuterRingSize = outerRingSize * outerRingSize;
		outerRingColor = BattleManager.GetTeamColor(teamID, 1f);
		outerRingColor.a = 0.5f;
		siegedColor = BattleManager.GetTeamColor(teamID, 2f);
		if (batman.blobShadowPrefab)
			blobShadow = Instantiate(batman.blobShadowPrefab, position, Quaternion.identity);

		onDamage += OnDamage;
		onHeal += OnHeal;
		onDead += OnDead;
		UpdateTeamGauge();
	}
}
