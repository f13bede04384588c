using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Spell cards cast in the battle scene: the cut-in plays, the card lands on the targets in its area
/// and the team's speca power pays for it. One test per kind of effect the trial's cards rest on.
/// </summary>
public class SpecaTests
{
    static bool Live(System.Func<bool> condition, float seconds) => Play.Until(condition, seconds, realTime: true);

    /// <summary>
    /// A battle with the AI's plans stopped: caster leads the player's party 1 at the centre, the
    /// enemy's party 2 (led by enemy) stands 4 to its right, the player's party 2 at ally; full power.
    /// </summary>
    static (BattleManager, PartyBehaviour caster, PartyBehaviour enemy, PartyBehaviour ally) Field(CharID caster, Vector3 ally, CharID enemy = null, CharID enemyFellow = null)
    {
        var battle = Play.Battle(d =>
        {
            d.member[0] = d.charDB.GetCharIndex(caster);
            if (enemy != null) d.member[8] = d.charDB.GetCharIndex(enemy);
            if (enemyFellow != null) d.member[9] = d.charDB.GetCharIndex(enemyFellow);
        });
        Object.FindObjectOfType<AIManager>().StopAllCoroutines();
        var parties = new[] { battle.parties[0, 0], battle.parties[1, 1], battle.parties[0, 1] };
        foreach (var p in parties) p.MoveTo(new Vector3(p.teamID == 0 ? -12f : 12f, 0f, 0f));
        Play.Skip(5f);
        Assert.True(Play.Until(() => parties.All(p => !p.isInBase), 10f));
        var at = new[] { Vector3.zero, new Vector3(4f, 0f, 0f), ally };
        for (int i = 0; i < 3; i++) { parties[i].JumpTo(at[i]); parties[i].Stop(); }
        battle.AddSpecaPower(0, 12);
        battle.AddSpecaPower(1, 12);
        Play.Key("Party 1");
        Play.Mouse(4f, 0f);
        return (battle, parties[0], parties[1], parties[2]);
    }

    /// <summary>The cut-in plays, then the card's effect runs; true when it was cast.</summary>
    static bool CutIn(BattleManager battle)
    {
        var cutin = battle.hud.specaCutin.gameObject;
        if (!Play.Until(() => cutin.activeSelf, 1f)) return false;
        Assert.True(Play.Until(() => !cutin.activeSelf, 20f));
        return true;
    }

    [Fact]
    public void SpellCardCastsLeadersCardAndPaysItsCost()
    {
        var (battle, party, _, _) = Field(new CharID(CharType.Reimu, 0), new Vector3(0f, 0f, 8f));
        var atk = party.status.ATK;
        Play.Key("SpellCard");
        Assert.True(Play.Until(() => Play.Shows("霊符「夢想封印」"), 1f));
        Assert.True(CutIn(battle));
        Assert.True(party.GetComponent<BuffMusouFuuin>());
        Assert.Equal(atk + 20, party.status.ATK);
        Assert.InRange(battle.GetSpecaPower(0), 8f, 8.5f);
        // cooling down: refused
        Play.Key("SpellCard");
        Assert.False(CutIn(battle));
    }

    [Fact]
    public void WithNoCameraZoomTheCutInLeavesThePlayersDistance()
    {
        SaveData.noCameraZoom = true; // Config's 「カメラのズームなし」
        try
        {
            var (battle, party, _, _) = Field(new CharID(CharType.Reimu, 0), new Vector3(0f, 0f, 8f));
            var lens = battle.battleCamera.mainCamera.transform;
            Engine.Run(2f); // the camera settles from the opening's bird's-eye view
            var z = lens.localPosition.z;
            Play.Key("SpellCard");
            Assert.False(Play.Until(() => Mathf.Abs(lens.localPosition.z - z) > 0.5f, 5f));
            Assert.True(party.GetComponent<BuffMusouFuuin>());
        }
        finally
        {
            SaveData.noCameraZoom = false;
        }
    }

    [Fact]
    public void RefusedOnLowPower()
    {
        var (battle, party, _, _) = Field(new CharID(CharType.Reimu, 0), new Vector3(0f, 0f, 8f));
        battle.AddSpecaPower(0, -10f);
        Play.Key("SpellCard");
        Assert.False(CutIn(battle));
        Assert.False(party.GetComponent<BuffMusouFuuin>());
        Assert.InRange(battle.GetSpecaPower(0), 2f, 2.5f);
    }

    [Fact]
    public void AreaDamageCastByEnemyAI()
    {
        // the enemy's Royal Flare (radius 7 around the caster) aimed and cast by its AI
        var (battle, party, enemy, ally) = Field(new CharID(CharType.Reimu, 0), new Vector3(-6f, 0f, 0f), new CharID(CharType.Patchouli, 1));
        var hp = new[] { party.currentHP, ally.currentHP, enemy.currentHP };
        var ai = AIState.Execute<AIStateSpeca>(Object.FindObjectOfType<AIManager>(), enemy);
        ai.speca = enemy.leaderChar.speca;
        Assert.True(CutIn(battle));
        Assert.Equal(hp[0] - (420 + enemy.status.INT * 3), party.currentHP);
        Assert.Equal(hp[1], ally.currentHP);
        Assert.Equal(hp[2], enemy.currentHP);
        Assert.InRange(battle.GetSpecaPower(1), 5f, 5.5f);
    }

    [Fact]
    public void HealLandsOnAlliesInArea()
    {
        var (battle, party, enemy, ally) = Field(new CharID(CharType.Daiyousei, 0), new Vector3(0f, 0f, 4f));
        ally.Damage(null, 300);
        enemy.Damage(null, 300);
        Play.Key("SpellCard");
        Assert.True(CutIn(battle));
        Assert.Equal(ally.maxHP - 300 + 100 + party.status.INT * 5, ally.currentHP);
        Assert.Equal(enemy.maxHP - 300, enemy.currentHP);
    }

    [Fact]
    public void DebuffAppliedThenExpires()
    {
        // the Little Devil's Mischief: panic for 12 + half the INT lead, at least 5 seconds
        var (battle, party, enemy, _) = Field(new CharID(CharType.Koakuma, 0), new Vector3(0f, 0f, 8f), new CharID(CharType.Patchouli, 1), new CharID(CharType.Reimu, 2));
        Play.Key("SpellCard");
        Assert.True(CutIn(battle));
        Assert.True(enemy.GetComponent<DebuffPanic>() && enemy.autoAttack.isPanic);
        Assert.True(Live(() => !enemy.GetComponent<DebuffPanic>(), 6f));
        Assert.False(enemy.autoAttack.isPanic);
        Assert.True(Live(() => party.leaderChar.speca.isReady, 1f));
    }

    [Fact]
    public void CageSetUpAndActing()
    {
        // the maid's cage: allies inside get the modesty buff, those who leave lose it
        var (battle, party, _, ally) = Field(new CharID(CharType.Sakuya, 1), new Vector3(0f, 0f, 3f));
        Play.Key("SpellCard");
        Assert.True(CutIn(battle));
        Assert.True(party.GetComponent<BuffMaidBoundary>() && party.GetComponent<BuffMaidsModesty>());
        Assert.True(Live(() => ally.GetComponent<BuffMaidsModesty>(), 2f));
        ally.JumpTo(new Vector3(0f, 0f, 9f));
        Assert.True(Live(() => !ally.GetComponent<BuffMaidsModesty>(), 2f));
    }

    [Fact]
    public void TimeStopFreezesEnemiesInArea()
    {
        var (battle, party, enemy, _) = Field(new CharID(CharType.Sakuya, 2), new Vector3(0f, 0f, 8f));
        var far = battle.parties[1, 0];
        Play.Key("SpellCard");
        Assert.True(CutIn(battle));
        Assert.True(enemy.isFreezing && enemy.GetComponent<DebuffLunaClock>());
        Assert.False(far.isFreezing);
        Assert.True(Play.Find("Clock").GetComponent<SpecaFxTheWorld>());
        // a frozen party cannot cast
        Assert.False(battle.CastSpellCard(enemy, new BattleActor[0], Vector3.left, 0f));
    }

    [Fact]
    public void AreaDamageSparesEnemySummons()
    {
        // the Royal Flare (radius 7 around the caster) with an enemy's doll 3 away
        var (battle, _, enemy, _) = Field(new CharID(CharType.Patchouli, 1), new Vector3(0f, 0f, 8f));
        var doll = new GameObject("Doll").AddComponent<MedicineDollBehaviour>();
        Inspector.Fill(doll);
        doll.HP = 100;
        doll.transform.position = new Vector3(0f, 0f, 3f);
        doll.Initialize(enemy, 0, 60f);
        var hp = enemy.currentHP;
        Play.Key("SpellCard");
        Assert.True(CutIn(battle));
        Assert.True(enemy.currentHP < hp);
        Assert.Equal(100, doll.currentHP);
    }

    [Fact]
    public void OnmyoDamaDamagesTheEnemyAndTheCutInShowsTheFieldAgain()
    {
        // the orb 捲土重来: every enemy party that is not down loses 10% of its max HP
        var battle = Play.Battle(d => d.onmyoDama[0] = new OnmyoDama(-1, 0));
        var enemies = battle.AllParties(1).ToArray();
        var hp = enemies.Select(p => p.currentHP).ToArray();
        var cutin = battle.hud.onmyoCutin;
        Play.Key("OnmyoDama");
        Assert.True(Play.Until(() => cutin.gameObject.activeSelf, 1f));
        Assert.True(Play.Until(() => !cutin.gameObject.activeSelf, 20f));
        for (int i = 0; i < enemies.Length; i++)
            Assert.Equal(hp[i] - Mathf.CeilToInt(enemies[i].maxHP * 0.1f), enemies[i].currentHP);
        Assert.True(cutin.baseRenderer.enabled && cutin.shadowRenderer.enabled);
    }
}
