using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The battle scene stepped frame by frame. Battle time follows a real-time clock, so waits on
/// movement run in real time and long waits are skipped with Play.Skip.
/// </summary>
public class BattleTests : System.IDisposable
{
    // Tests change the shared BattleData; the next user gets it afresh.
    public void Dispose() => Object.DestroyImmediate(BattleDataAsset.Get());

    static bool Live(System.Func<bool> condition, float seconds = 5f) => Play.Until(condition, seconds, realTime: true);

    [Fact]
    public void BattleStartsFromStage()
    {
        var battle = Play.Battle();
        Assert.Equal(6, battle.allOutposts.Count());
        Assert.Equal(6, battle.allParties.Count());
        Assert.All(battle.allParties, p => Assert.True(p.isInBase));
        Assert.False(Play.Shows("捲土重来")); // the trial holds no orb
        Assert.Null(battle.battleData.GetOnmyoAction(0));
        var t = battle.timeRemain;
        Assert.True(Live(() => battle.timeRemain < t));
    }

    [Fact]
    public void BattleStartsFromMatching()
    {
        Play.Battle();
        Play.Start("Matching");
        Assert.True(Play.Until(() => Play.Find("Decide") != null));
        Play.Click("Decide");
        Assert.True(Play.Until(() => BattleManager.exists && BattleTime.time > 0f, 60f));
        Assert.Equal("Hakurei", Play.Scene);
        Assert.Equal(6, BattleManager.instance.allParties.Count());
    }

    [Fact]
    public void PlayerCommandsParty()
    {
        var battle = Play.Battle();
        var camera = battle.battleCamera;
        var party = battle.parties[0, 1];
        Assert.Same(party, camera.target);

        Play.Mouse(-8f, 0f);
        Play.Key("Move");
        Play.Skip(5f);
        Assert.True(Live(() => !party.isInBase && party.position.x > -13f));
        Play.Key("Stop");
        Assert.False(party.moveState);

        Play.Key("Attack Mode");
        Assert.False(party.autoAttack.isActive);
        Play.Key("Change Leader");
        Assert.Equal(1, party.currentLeaderIndex);
        Play.Key("Party 3");
        Assert.Same(battle.parties[0, 2], camera.target);
        Play.Key("Change Party");
        Assert.Same(battle.parties[0, 0], camera.target);
        Play.Key("Party 2");
        Play.Key("Birdview");
        Assert.True(camera.isBirdviewMode);
        Play.Key("Birdview");

        // Target: an enemy outpost is besieged, an own outpost is entered.
        var enemyBase = battle.outposts[1, 0];
        Play.Mouse(enemyBase.position.x, enemyBase.position.z);
        Play.Key("Target");
        Assert.Same(enemyBase, party.followState.target);
        Assert.True(party.GetComponent<SiegeAttackBehaviour>());
        var ownBase = battle.outposts[0, 1];
        Play.Mouse(ownBase.position.x, ownBase.position.z);
        Play.Key("Target");
        Assert.Same(ownBase, party.followState.target);
        Assert.True(Live(() => party.isInBase));

        // Use Skill (party 1 has dash and laser): press dashes while moving, holding charges the laser.
        party = battle.parties[0, 0];
        Play.Key("Party 1");
        Play.Mouse(-8f, 8f);
        Play.Key("Move");
        Play.Skip(5f);
        Assert.True(Live(() => !party.isInBase && party.isMoving));
        party.dashSkill.Ready();
        Play.Key("Use Skill");
        Assert.True(party.dashSkill.isDashing);
        Assert.True(Live(() => !party.dashSkill.isDashing));
        party.laserSkill.Ready();
        Engine.SetButton("Use Skill", true);
        Assert.True(Live(() => party.laserSkill.isCharging, 1f));
        Engine.SetButton("Use Skill", false);
    }

    [Fact]
    public void PlayerTargetsEnemyParty()
    {
        var battle = Play.Battle();
        var party = battle.parties[0, 1];
        var enemy = battle.parties[1, 1];
        Object.Destroy(Object.FindObjectOfType<AIManager>());
        enemy.MoveTo(new Vector3(10f, 0f, 0f));
        Play.Skip(5f);
        Assert.True(Live(() => !enemy.isInBase && !enemy.isMoving));
        Play.Mouse(enemy.position.x, enemy.position.z);
        Play.Key("Target");
        Assert.Same(enemy, party.autoAttack.target);
    }

    /// <summary>A battle with the AI switched off and party 2 of the player out of its base.</summary>
    static (BattleManager, PartyBehaviour) Field()
    {
        var battle = Play.Battle();
        Object.Destroy(Object.FindObjectOfType<AIManager>());
        var party = battle.parties[0, 1];
        party.MoveTo(new Vector3(-12f, 0f, 0f));
        Play.Skip(5f);
        Assert.True(Play.Until(() => !party.isInBase));
        return (battle, party);
    }

    [Fact]
    public void FightingSiegeRetreatAndRespawn()
    {
        var (battle, party) = Field();
        var outpost = battle.outposts[1, 0];
        party.JumpTo(outpost.position + Vector3.left * 2f);
        Play.Mouse(outpost.position.x, outpost.position.z);
        Play.Key("Target");
        Assert.True(Live(() => outpost.currentHP < OutpostBehaviour.OutpostHP, 8f));
        // damage to an outpost reaches the homebase; the HUD gauges follow
        var lost = OutpostBehaviour.OutpostHP - outpost.currentHP;
        Assert.Equal(OutpostBehaviour.HomebaseHP - lost, battle.GetTeamHP(1));
        Assert.True(battle.hud.teamSubGauge1[1].fillAmount < 1f && battle.hud.teamGauge[1].fillAmount < 1f);
        // the sieged outpost strikes back
        Assert.True(Live(() => party.currentHP < party.maxHP, 4f));

        party.Damage(null, party.currentHP);
        Assert.True(Play.Until(() => Play.Shows("撤退")));
        Assert.True(Play.Until(() => party.isInBase && !BattleTime.isPaused));
        Play.Skip(party.repopTime - 0.5f);
        Assert.True(party.isDead);
        Assert.Equal("1", party.partyHP.repopCount.text);
        Play.Skip(1f);
        Assert.True(Play.Until(() => !party.isDead, 1f));
        Assert.True(party.isInBase);
    }

    [Fact]
    public void AutoAttackHitsEnemyInRange()
    {
        var (battle, party) = Field();
        var enemy = battle.parties[1, 0]; // no dodge skill, so every shot lands
        enemy.MoveTo(new Vector3(10f, 0f, 0f));
        Play.Skip(5f);
        // out of its base first: a stop during the exit countdown would cancel the exit
        Assert.True(Play.Until(() => !enemy.isInBase));
        enemy.JumpTo(party.position + Vector3.right * 3f);
        enemy.Stop();
        var hp = enemy.currentHP;
        Assert.True(Live(() => enemy.currentHP < hp, 8f));
        Assert.True(Play.Find("Damage Display(Clone)"));
    }

    [Fact]
    public void AIPlaysOtherTeam()
    {
        var battle = Play.Battle(d => d.AIDifficulty = 10);
        var ai = battle.AllParties(1).ToArray();
        Assert.True(Live(() => ai.Any(p => p.GetComponent<AITacticsKeepPowerSpot>()), 3f));
        Assert.True(Live(() => ai.Any(p => p.GetComponent<AIStateSiege>() || p.GetComponent<AITacticsKill>()), 8f));
        Assert.True(Live(() => ai.Any(p => !p.isInBase), 10f)); // the exit countdown alone is 5 s
        var hurt = ai.First(p => !p.isInBase);
        hurt.Damage(null, hurt.currentHP - 50);
        Assert.True(Live(() => hurt.GetComponent<AITacticsHeal>(), 3f));
        // a party that goes down drops the spell card it was waiting to cast
        var card = AIState.Execute<AIStateSpeca>(Object.FindObjectOfType<AIManager>(), hurt);
        card.speca = hurt.leaderChar.speca;
        hurt.Damage(null, hurt.currentHP);
        Engine.Step();
        Assert.False(card);
    }

    [Fact]
    public void AIChoosesStrategyBySituation()
    {
        var battle = Play.Battle(d => d.AIDifficulty = 10);
        var ai = Object.FindObjectOfType<AIManager>();
        // even homebases: the AI goes on the offense
        Assert.True(Play.Until(() => ai.GetComponent<AIStrategyOffense>(), 5f));
        // behind on homebase HP with the player's parties all out: it falls back to defense
        foreach (var p in battle.AllParties(0)) p.MoveTo(p.position + Vector3.right * 2f);
        Play.Skip(5f);
        battle.outposts[1, 1].Damage(null, 600);
        Assert.True(Play.Until(() => ai.GetComponent<AIStrategyDiffense>(), 5f));
    }

    [Theory]
    [InlineData(0, 1000, false, "勝利")]
    [InlineData(1000, 0, false, "敗北")]
    [InlineData(1000, 1000, false, "引き分け")]
    [InlineData(0, 100, true, "勝利")]
    [InlineData(100, 0, true, "敗北")]
    [InlineData(0, 0, true, "引き分け")]
    public void EndOfBattleByHomebaseAndTime(int damage0, int damage1, bool timeOut, string cutin)
    {
        var battle = Play.Battle();
        if (damage0 > 0) battle.outposts[0, 1].Damage(null, damage0);
        if (damage1 > 0) battle.outposts[1, 1].Damage(null, damage1);
        if (timeOut) Play.Skip(battle.time);
        Assert.True(Play.Until(() => battle.isGameOver, 1f));
        Assert.True(Play.Until(() => Play.Shows(cutin), 3f));
        // a SingleTest battle stays in its scene after the cut-in
        Play.Until(() => false, 8f);
        Assert.Equal("Hakurei", Play.Scene);
    }

    [Fact]
    public void ChallengeVictoryReturnsToChallenge()
    {
        var battle = Play.Battle(d => d.gameMode = BattleData.GameMode.SingleChallenge);
        battle.outposts[1, 1].Damage(null, OutpostBehaviour.HomebaseHP);
        Assert.True(Play.Until(() => Play.Scene == "Challenge", 15f));
    }

    [Fact]
    public void PauseResumeAbortQuit()
    {
        var battle = Play.Battle();
        Play.Key("Menu");
        Assert.True(battle.isPaused && BattleTime.isPaused);
        Assert.Equal(0f, Time.timeScale);
        var t = BattleTime.time;
        Play.Until(() => false, 0.5f, realTime: true);
        Assert.Equal(t, BattleTime.time);
        Play.Click("Resume");
        Assert.True(Play.Until(() => !BattleTime.isPaused));
        Assert.Equal(1f, Time.timeScale);
        Play.Key("Menu");
        Play.Click("Quit");
        Assert.True(Engine.quitRequested);
        Play.Click("Abort");
        Assert.True(Play.Until(() => Play.Scene == "Title"));
    }

    [Fact]
    public void PowerSpotAndTrapAct()
    {
        var (battle, party) = Field();
        party.JumpTo(Vector3.zero);
        Assert.True(Live(() => battle.powerSpot.balance > 0f, 2f));
        Assert.True(battle.hud.powerSpotGauge[0].fillAmount > 0f);

        // a capture web laid on an enemy slows it while it lasts
        var enemy = battle.parties[1, 1];
        enemy.MoveTo(new Vector3(10f, 0f, 0f));
        Play.Skip(5f);
        party.GetCharByIndex(1).specaFx[0] = Assets.Prefab("Test Web", p => p.AddComponent<CaptureWebBehaviour>());
        party.InstantiateTrapObjectOverNetwork(1, 0, enemy.position, Quaternion.identity, 1f);
        Assert.True(Live(() => enemy.GetComponent<DebuffCaptureWeb>(), 1f));
        Assert.True(Live(() => !enemy.GetComponent<DebuffCaptureWeb>(), 3f));
    }

    [Fact]
    public void DamageAndCriticalRules()
    {
        var (battle, party) = Field();
        var enemy = battle.parties[1, 0]; // no dodge skill, so no random graze
        int atk = party.status.ATK;
        for (int i = 0; i < 20; i++)
        {
            bool critical = false;
            var damage = enemy.CalcDamage(party, ref critical);
            Assert.False(critical);
            Assert.InRange(damage, Mathf.FloorToInt(atk * 3 * 1.2f + 15), Mathf.CeilToInt(atk * 3 * 1.5f + 29));
            critical = true;
            Assert.InRange(enemy.CalcDamage(party, ref critical), Mathf.FloorToInt((atk * 3 * 1.2f + 15) * 1.25f), Mathf.CeilToInt((atk * 3 * 1.5f + 29) * 1.25f));
        }
        // a graze turns the hit into a critical-flagged zero; absorb takes its percentage off
        enemy.status.extraGrazeChance = 100;
        bool graze = false;
        Assert.Equal(0, enemy.CalcDamage(party, ref graze));
        Assert.True(graze);
        enemy.status.extraGrazeChance = 0;
        enemy.status.damageAbsorb = 100;
        Assert.Equal(0, enemy.CalcDamage(party, ref graze));
        // an outpost strikes for a percentage of the party's max HP; a party sieges by COST and INT
        var outpost = battle.outposts[1, 0];
        Assert.Equal(Mathf.CeilToInt(party.maxHP * outpost.status.ATK * 0.01f), party.CalcDamage(outpost, ref graze));
        Assert.Equal((int)(party.status.COST / 5f * (party.status.INT / 8f) + 20f), outpost.CalcDamage(party, ref graze));
    }

    [Fact]
    public void BuffsStackDismissAndExpire()
    {
        var (battle, party) = Field();
        int atk = party.status.ATK;
        party.AddBuff<BuffATK>(party, 5, 0.3f);
        party.AddBuff<BuffATK>(party, 5, -1f);
        Assert.Equal(atk + 10, party.status.ATK);
        Assert.Equal((atk + 10).ToString(), party.partyHP.statATK.text);
        // the timed one runs out in battle time, the endless one stays until dispelled
        Assert.True(Live(() => party.status.ATK == atk + 5, 2f));
        Assert.Single(party.GetComponents<BuffATK>());
        Assert.Equal(1, party.Dispel());
        Engine.Step();
        Assert.Equal(atk, party.status.ATK);
        Assert.Empty(party.GetComponents<BuffATK>());
        // one given with no caster (an orb's or a talk's) is dismissed as well
        party.AddBuff<BuffATK>(null, 5, -1f);
        party.DismissBuff(party.GetComponent<BuffATK>());
        Engine.Step();
        Assert.Equal(atk, party.status.ATK);
    }

    [Fact]
    public void OutpostDamageAndHealReachTheHomebase()
    {
        var battle = Play.Battle();
        var side = battle.outposts[1, 2];
        side.Damage(null, 100);
        Assert.Equal(150, side.currentHP);
        Assert.Equal(900, battle.GetTeamHP(1));
        Assert.Equal(0.6f, battle.hud.teamSubGauge2[1].fillAmount, 3);
        side.Heal(null, 40);
        Assert.Equal(940, battle.GetTeamHP(1));
        // the homebase itself takes damage once, and a fallen outpost plays the orb-crash cut-in
        battle.outposts[1, 1].Damage(null, 40);
        Assert.Equal(900, battle.GetTeamHP(1));
        side.Damage(null, 500);
        Assert.Equal(710, battle.GetTeamHP(1));
        Assert.True(Play.Until(() => Play.Shows("拠点陥落"), 3f));
    }

    [Fact]
    public void GionSamaFreezeDealsItsDamage()
    {
        var (battle, party) = Field();
        var enemy = battle.parties[1, 0];
        var hp = enemy.currentHP;
        enemy.AddBuff<DebuffGionSama>(party, 0, 7f);
        Assert.True(enemy.isFreezing);
        Assert.True(Live(() => enemy.currentHP <= hp - 60, 2f));
    }

    [Fact]
    public void UberFxStopsWhenOnlyTheInvoluntaryBulletRemains()
    {
        var (battle, party) = Field();
        party.leaderChar.specaFx[0] = Assets.Prefab("Test Strike", p => { });
        party.AddBuff<BuffInvoluntaryBullet>(party);
        party.AddBuff<BuffFuyajouRed>(party, 1, 0.3f);
        Assert.True(party.uberFx.isPlaying);
        Assert.True(Live(() => !party.GetComponent<BuffFuyajouRed>(), 2f));
        Assert.False(party.uberFx.isPlaying);
    }

    [Fact]
    public void BattleClockAndPause()
    {
        Play.Battle();
        // a new time scale changes the pace from now on, not the time already run
        Play.Until(() => false, 0.3f, realTime: true);
        var t = BattleTime.time;
        Time.timeScale = 0.5f;
        Play.Until(() => false, 0.1f, realTime: true);
        Assert.True(BattleTime.time > t && BattleTime.deltaTime >= 0f);
        Time.timeScale = 1f;
        // what is spawned during a pause is frozen once and restored as it was
        Play.Key("Menu");
        var trail = new GameObject("Trail").AddComponent<TrailRenderer>();
        trail.time = 2f;
        BattleTime.FreezeGameObject(trail.gameObject);
        Play.Click("Resume");
        Assert.True(Play.Until(() => !BattleTime.isPaused));
        Assert.Equal(2f, trail.time);
    }
}
