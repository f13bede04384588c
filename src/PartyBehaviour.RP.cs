using UnityEngine;

public sealed partial class PartyBehaviour {

	public enum Team { Ally, Enemy }

	/// <summary>
	/// Builds the party on every peer: the two characters of battleData's member slots, their
	/// turrets, the HP panel, auto attack and base skills. The party starts inside its outpost.
	/// </summary>
	[RPC]
	void InitializeRP(int encoded) {
		int teamID = encoded >> 2;
		int partyID = encoded & 3;
		var bdata = batman.battleData;
		// BattleManager の OpeningSequence と同じメンバー番号
		int ichar = BattleManager.TeamSize * BattleManager.PartySize * teamID + BattleManager.TeamSize * partyID;

		battleChar = new BattleChar[2];
		charRenderers = new SkinnedMeshRenderer[2];
		turrets = new ParticleSystem[2];
		for (int i = 0; i < 2; ++i) {
			battleChar[i] = bdata.CreateBattleChar(ichar + i);
			PlaceBattleChar(i, i);
			charRenderers[i] = battleChar[i].GetComponentInChildren<SkinnedMeshRenderer>();
			var turret = Instantiate(bulletPrefab[Mathf.Min(teamID, bulletPrefab.Length - 1)]);
			turret.transform.SetParent(charRoot[i], false);
			turrets[i] = turret.GetComponent<ParticleSystem>();
		}

		base.Initialize(teamID, partyID, new Status(battleChar[0].status, battleChar[1].status));
		baseRepopTime = status.COST;
		renderers.AddRange(GetComponentsInChildren<Renderer>());
		projectors.AddRange(GetComponentsInChildren<Projector>());

		onDamage += OnDamage;
		onHeal += OnHeal;
		onDead += OnDead;
		onRevive += OnRevive;

		autoAttack = gameObject.AddComponent<AutoAttackBehaviour>();
		partyHP = NGUITools.AddChild(batman.hud.gameObject, partyHpPrefab).GetComponent<PartyHP>();
		partyHP.Initialize(this, battleChar[0].status.faceIcon, battleChar[1].status.faceIcon);

		int level;
		if ((level = status.GetBaseSkillLevel(SkillType.格闘)) > 0) AddSkill<SkillMelee>(level);
		if ((level = status.GetBaseSkillLevel(SkillType.ダッシュ)) > 0) AddSkill<SkillDash>(level);
		if ((level = status.GetBaseSkillLevel(SkillType.レーザー)) > 0) AddSkill<SkillLaser>(level);

		JumpToBase(partyID);
		EnterBase();
		if (!batman.IsOnmyoUsed(teamID)) {
			bdata.ApplyOnmyoBuff(this);
		}
	}

	[RPC]
	void InstantiateSpecaFxRP(int encoded, Vector3 pos, Quaternion rot) {
		var fx = Instantiate(GetCharByIndex(encoded & 1).specaFx[encoded >> 2], pos, rot);
		var se = fx.GetComponent<AudioSource>();
		if ((encoded & 2) != 0 && se) {
			SoundManager.PlaySE(se.clip);
		}
	}

	/// <summary>
	/// Spawns an effect on the party; it follows the party without turning and hides with it.
	/// </summary>
	public void CreateFxInstance(GameObject prefab) {
		AddFx(Instantiate(prefab), true);
	}
}
