/*
 * Static routines, one per effect name, that apply an onmyo effect configured by an OnmyoData's
 * param1, param2 and fxPrefab. The plain methods attach a buff component to a single actor or its
 * outpost and return at once. The coroutines walk a team's or the opposing team's parties, spawn
 * the effect prefab at each match, and change stats, HP or buffs only on parties whose
 * isUnderControl is true. Each coroutine plays the prefab's AudioSource clip at most once, then
 * waits before finishing. OnmyoEffectsAttribute marks the OnmyoData field that holds the effect
 * name.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public static class OnmyoEffects
{
    /// <summary>
    /// Seconds each coroutine waits after applying its effect, so a caller that yields on it is
    /// held until the visuals have played.
    /// </summary>
    private const float DefaultEffectTime = 1.5f;

    public static void 勇武(BattleActor target, OnmyoData data)
    {
        // AddComponent adds a new component on every call, so applying this effect twice stacks
        // two buffs. Only 撃滅 guards against that.
        target.gameObject.AddComponent<Buff勇武>().Initialize(null, null, data.param1, -1);
    }
    
    public static void 堅牢(BattleActor target, OnmyoData data)
    {
        target.gameObject.AddComponent<Buff堅牢>().Initialize(null, null, data.param1, -1);
    }

    public static void 叡智(BattleActor target, OnmyoData data)
    {
        target.gameObject.AddComponent<Buff叡智>().Initialize(null, null, data.param1, -1);
    }

    public static void 機先(BattleActor target, OnmyoData data)
    {
        target.gameObject.AddComponent<Buff機先>().Initialize(null, null, data.param1, -1);
    }

    public static void 捷疾(BattleActor target, OnmyoData data)
    {
        target.gameObject.AddComponent<Buff捷疾>().Initialize(null, null, data.param1, -1);
    }

    public static void 撃滅(BattleActor target, OnmyoData data)
    {
        // The outpost belonging to the target's own team and party receives the buff, not the
        // target actor.
        OutpostBehaviour outpost = BattleManager.instance.outposts[target.teamID, target.partyID];
        // Unity's bool conversion treats a missing or destroyed outpost as false. The GetComponent
        // check keeps one outpost from holding two 撃滅 buffs.
        if (outpost && outpost.isAlive && !outpost.GetComponent<Buff撃滅>())
        {
            // Packs param2 into the hundreds so Buff撃滅 can split it back: param1 5, param2 12
            // gives 1205.
            outpost.gameObject.AddComponent<Buff撃滅>().Initialize(null, null, data.param1 + data.param2 * 100, -1);
        }
    }

    public static void 康寧(BattleActor target, OnmyoData data)
    {
        target.gameObject.AddComponent<Buff康寧>().Initialize(null, null, data.param1, -1);
    }

    public static IEnumerator 捲土重来(int teamID, OnmyoData data)
    {
        int count = 0;
        // Here the filter picks opponent parties that are not down, those in their base too, unlike
        // 三宝荒神 which picks those out on the field.
        foreach (var p in BattleManager.instance.AllParties(1 - teamID).Where(p => !p.isDead))
        {
            // Counted for every matched party, even those where isUnderControl is false, so the
            // sound below depends on visuals, not on applied damage.
            count++;

            Object.Instantiate(data.fxPrefab, p.position, Quaternion.identity);
            if (p.isUnderControl)
            {
                // Damage is param1 percent of max HP, rounded up: maxHP 350 with param1 15 gives
                // 52.5, so 53. The party itself is passed as the damage source.
                int damage = Mathf.CeilToInt(p.maxHP * 0.01f * data.param1);
                p.Damage(p, damage, false);
            }
        }

        // The sound plays once for the whole wave instead of once per party, and is skipped when
        // nothing matched.
        if (count > 0)
        {
            SoundManager.PlaySE(data.fxPrefab.GetComponent<AudioSource>().clip);
        }
        yield return new WaitForSeconds(DefaultEffectTime);
    }

    public static IEnumerator 三宝荒神(int teamID, OnmyoData data)
    {
        int count = 0;
        // isAlive is the filter here, matching the fuller !isDead filter used by the other
        // coroutines in name only.
        foreach (var p in BattleManager.instance.AllParties(1 - teamID).Where(p => p.isAlive))
        {
            count++;
            Object.Instantiate(data.fxPrefab, p.position, Quaternion.identity);
            if (p.isUnderControl)
            {
                int damage = Mathf.CeilToInt(p.maxHP * 0.01f * data.param1);
                p.Damage(p, damage, false);
            }
        }

        if (count > 0)
        {
            SoundManager.PlaySE(data.fxPrefab.GetComponent<AudioSource>().clip);
        }
        yield return new WaitForSeconds(DefaultEffectTime);
    }

    public static IEnumerator 炎帝(int teamID, OnmyoData data)
    {
        int count = 0;
        foreach (var p in BattleManager.instance.AllParties(teamID).Where(p => !p.isDead))
        {
            count++;
            Object.Instantiate(data.fxPrefab, p.position, Quaternion.identity);
            if (p.isUnderControl)
            {
                // param2 is passed before param1 here, the reverse of the order used in the
                // passive buffs' Initialize calls.
                p.AddBuff<BuffATK>(null, data.param2, data.param1);
            }
        }

        if (count > 0)
        {
            SoundManager.PlaySE(data.fxPrefab.GetComponent<AudioSource>().clip);
        }
        yield return new WaitForSeconds(DefaultEffectTime);
    }

    public static IEnumerator 蒼帝(int teamID, OnmyoData data)
    {
        int count = 0;
        foreach (var p in BattleManager.instance.AllParties(teamID).Where(p => !p.isDead))
        {
            count++;
            Object.Instantiate(data.fxPrefab, p.position, Quaternion.identity);
            if (p.isUnderControl)
            {
                p.AddBuff<BuffAbsorb>(null, data.param2, data.param1);
            }
        }

        if (count > 0)
        {
            SoundManager.PlaySE(data.fxPrefab.GetComponent<AudioSource>().clip);
        }
        yield return new WaitForSeconds(DefaultEffectTime);
    }

    public static IEnumerator 玄帝(int teamID, OnmyoData data)
    {
        int count = 0;
        foreach (var p in BattleManager.instance.AllParties(teamID).Where(p => !p.isDead))
        {
            count++;
            Object.Instantiate(data.fxPrefab, p.position, Quaternion.identity);
            if (p.isUnderControl)
            {
                p.AddBuff<BuffINT>(null, data.param2, data.param1);
            }
        }

        if (count > 0)
        {
            SoundManager.PlaySE(data.fxPrefab.GetComponent<AudioSource>().clip);
        }
        yield return new WaitForSeconds(DefaultEffectTime);
    }

    public static IEnumerator 白帝(int teamID, OnmyoData data)
    {
        int count = 0;
        foreach (var p in BattleManager.instance.AllParties(teamID).Where(p => !p.isDead))
        {
            count++;
            Object.Instantiate(data.fxPrefab, p.position, Quaternion.identity);
            if (p.isUnderControl)
            {
                p.AddBuff<BuffSPD>(null, data.param2, data.param1);
            }
        }

        if (count > 0)
        {
            SoundManager.PlaySE(data.fxPrefab.GetComponent<AudioSource>().clip);
        }
        yield return new WaitForSeconds(DefaultEffectTime);
    }

    public static IEnumerator 険隘(int teamID, OnmyoData data)
    {
        int count = 0;
        foreach (var p in BattleManager.instance.AllParties(1 - teamID).Where(p => !p.isDead))
        {
            count++;
            Object.Instantiate(data.fxPrefab, p.position, Quaternion.identity);
            if (p.isUnderControl)
            {
                // Unlike the four 帝 effects, this targets the opposing team (1 - teamID) and
                // applies a debuff.
                p.AddBuff<DebuffSPD>(null, data.param2, data.param1);
            }
        }

        if (count > 0)
        {
            SoundManager.PlaySE(data.fxPrefab.GetComponent<AudioSource>().clip);
        }
        yield return new WaitForSeconds(DefaultEffectTime);
    }

    public static IEnumerator 金城(int teamID, OnmyoData data)
    {
        // Always targets the team's home base through HomebaseID, regardless of which party
        // triggered it.
        OutpostBehaviour outpost = BattleManager.instance.outposts[teamID, OutpostBehaviour.HomebaseID];
        if (outpost.currentHP < outpost.maxHP)
        {
            if (outpost.isUnderControl)
            {
                // Heals param1 percent of max HP, rounded up: maxHP 2000 with param1 10 heals 200.
                int amount = Mathf.CeilToInt(outpost.maxHP * 0.01f * data.param1);
                outpost.Heal(null, amount, false);
            }
            // The sound plays whenever the base is damaged, even when the heal itself is skipped
            // because isUnderControl is false.
            SoundManager.PlaySE(data.fxPrefab.GetComponent<AudioSource>().clip);
        }
        yield return new WaitForSeconds(DefaultEffectTime);
    }

    public static IEnumerator 四時(int teamID, OnmyoData data)
    {
        SoundManager.PlaySE(data.fxPrefab.GetComponent<AudioSource>().clip);

        BattleManager battle = BattleManager.instance;
        int timeStep = 0;
        int pow = 0;
        // Tiers are chosen by remaining time, and less time gives a larger step and power:
        // timeRemain 150 falls in the second branch, giving timeStep 20 and pow 2.
        if (battle.timeRemain > 180)
        {
            timeStep = 10;
            pow = 1;
        }
        else if (battle.timeRemain > 110)
        {
            timeStep = 20;
            pow = 2;
        }
        else if (battle.timeRemain > 40)
        {
            timeStep = 30;
            pow = 3;
        }
        else
        {
            timeStep = 40;
            pow = 4;
        }

        var mode = battle.battleData.gameMode;
        // Power is added in any game mode ordered before MultiTest, and otherwise only when teamID
        // is the owner team.
        if (mode < BattleData.GameMode.MultiTest || battle.battleData.IsOwnerTeam(teamID))
        {
            battle.AddSpecaPower(teamID, pow);
        }

        float prevTime = battle.timeRemain;
        // For two seconds the HUD counts up from the current value. Adding timeStep * deltaTime /
        // 2 per frame totals about timeStep over the two seconds, so 150 climbs toward 170.
        float handlingTime = Time.time + 2;
        while (Time.time < handlingTime)
        {
            battle.hud.SetTime(Mathf.CeilToInt(prevTime));
            prevTime += timeStep * Time.deltaTime / 2;
            yield return null;
        }

        // The real change to battle.time is made only after the animation. The HUD is then set to
        // ceil(timeRemain + timeStep), 170 in the example.
        battle.time += timeStep;
        battle.hud.SetTime(Mathf.CeilToInt(battle.timeRemain + timeStep));
        yield return new WaitForSeconds(0.25f);
    }

    public static IEnumerator 恢癒(int teamID, OnmyoData data)
    {
        int count = 0;
        foreach (var p in BattleManager.instance.AllParties(teamID).Where(p => !p.isDead))
        {
            count++;
            Object.Instantiate(data.fxPrefab, p.position, Quaternion.identity);
            if (p.isUnderControl)
            {
                // Unlike 金城, the heal is a flat param1, not a percentage of max HP, and it passes
                // true where the damage calls pass false.
                p.Heal(p, data.param1, true);
            }
        }

        if (count > 0)
        {
            SoundManager.PlaySE(data.fxPrefab.GetComponent<AudioSource>().clip);
        }
        yield return new WaitForSeconds(DefaultEffectTime);
    }
}

/// <summary>
/// Empty marker attribute. It carries no data and only tags the OnmyoData.effect field.
/// </summary>
public class OnmyoEffectsAttribute : PropertyAttribute
{
}
