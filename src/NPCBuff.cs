/*
 * Buff effects built on UberBuff. In most of them, OnInitialize adds flat bonuses to the victim's
 * status, multiplies fireIntervalRate by a factor and refreshes the display, and OnDestroy takes
 * the same bonuses away and divides by the same factor. Some also change party-wide values
 * (regeneration, melee damage, siege speed) or turn a party skill's Rampage mode on and then off.
 * A few do more after base.OnDestroy when the caster is under control and the buff was neither
 * dispelled nor ended by death: they kill the victim, apply a debuff or raise the team's speca
 * power limit. Every shown OnDestroy returns at once when no BattleManager exists.
 */
using UnityEngine;

/// <summary>
/// 復讐破願斧から与えられる能力増幅の効果。
/// </summary>
public sealed class BuffFuyajouRed : UberBuff
{
    /// <summary>
    /// The bonuses scale with amount. At amount 1 this gives ATK and INT +6 and RNG and SPD +1, and
    /// the fire interval is multiplied by 0.7; at amount 2 it gives +12 and +2, with a factor of
    /// 0.6.
    /// </summary>
    protected override void OnInitialize() {
        base.OnInitialize();
        victim.status.extraATK += 6 * amount;
        victim.status.extraINT += 6 * amount;
        victim.status.extraRNG += amount;
        victim.status.extraSPD += amount;
        victim.status.fireIntervalRate *= 0.8f - 0.1f * amount;
        victim.NotifyStatusUpdate();
    }
    
    protected override void OnDestroy() {
        if (!BattleManager.exists) return; // ゲーム終了時エラー回避用
        victim.status.extraATK -= 6 * amount;
        victim.status.extraINT -= 6 * amount;
        victim.status.extraRNG -= amount;
        victim.status.extraSPD -= amount;
        // Dividing by the same factor used in OnInitialize puts fireIntervalRate back to its
        // earlier value, so both methods must compute it from the same amount.
        victim.status.fireIntervalRate /= 0.8f - 0.1f * amount;
        victim.NotifyStatusUpdate();
        base.OnDestroy();
    }
}

/// <summary>
/// 鳥獣戯画の能力変化の効果。
/// </summary>
public sealed class BuffDareIna : UberBuff
{
    protected override void OnInitialize() {
        base.OnInitialize();
        victim.status.extraATK += 30;
        victim.status.extraINT += 10;
        victim.status.extraRNG += 3;
        victim.status.extraSPD += 3;
        victim.status.fireIntervalRate *= 0.75f;
        victim.NotifyStatusUpdate();
        // This bonus belongs to the victim's whole party, not only the victim.
        victimParty.siegeSpeedBonus += 75;
    }
    
    protected override void OnDestroy() {
        if (!BattleManager.exists) return; // ゲーム終了時エラー回避用
        victimParty.siegeSpeedBonus -= 75;
        victim.status.extraATK -= 30;
        victim.status.extraINT -= 10;
        victim.status.extraRNG -= 3;
        victim.status.extraSPD -= 3;
        victim.status.fireIntervalRate /= 0.75f;
        victim.NotifyStatusUpdate();
        base.OnDestroy();

        // Runs after base.OnDestroy. When the buff simply ran out (the caster is under control,
        // the victim is alive and there was no dispel), the victim dies.
        if (caster.isUnderControl && !victim.isDead && !isDispeled)
            victim.Die(null);
    }
}

/// <summary>
/// 毘沙門天封雷陣の効果。
/// </summary>
public sealed partial class BuffBishamonten : UberBuff
{

    private GameObject[] specaFx;

    /// <summary>
    /// OnDestroy removes 10 + exATK * numGrazed ATK and 3 + exSPD * numGrazed SPD; with numGrazed
    /// at 3 that is 16 ATK and 6 SPD.
    /// </summary>
    private int numGrazed = 0;
    const int exATK = 2, exSPD = 1;
    
    protected override void OnInitialize() {
        base.OnInitialize();
        specaFx = casterChar.specaFx;
        victim.status.extraATK += 10;
        victim.status.extraINT += 10;
        victim.status.extraSPD += 3;
        victim.status.extraGrazeChance += 33;
        victim.NotifyStatusUpdate();
        // OnDestroy unsubscribes this handler before it removes the stats.
        victim.onDamage += OnDamage;
    }
    
    protected override void OnDestroy() {
        if (!BattleManager.exists) return; // ゲーム終了時エラー回避用

        victim.onDamage -= OnDamage;
        victim.status.extraATK -= 10 + exATK * numGrazed;
        victim.status.extraINT -= 10;
        victim.status.extraSPD -= 3 + exSPD * numGrazed;
        victim.status.extraGrazeChance -= 33;
        victim.NotifyStatusUpdate();
        base.OnDestroy();
    }
}

/// <summary>
/// ガルネリウス四重奏の効果。
/// </summary>
public sealed class BuffGuarneri : UberBuff
{
    protected override void OnInitialize() {
        base.OnInitialize();
        victim.status.extraATK += 12;
        victim.status.extraSPD += 2;
        victim.NotifyStatusUpdate();
    }
    
    protected override void OnDestroy() {
        if (!BattleManager.exists) return; // ゲーム終了時エラー回避用
        victim.status.extraATK -= 12;
        victim.status.extraSPD -= 2;
        victim.NotifyStatusUpdate();
        base.OnDestroy();
    }
}

/// <summary>
/// 瀕皇「鳳翼天翔」の効果。
/// </summary>
public sealed class BuffHinoPhantasm : UberBuff
{
    protected override void OnInitialize() {
        base.OnInitialize();
        victim.status.damageAbsorb += 25;
        victim.status.fireIntervalRate *= 0.8f;
    }
    
    protected override void OnDestroy() {
        if (!BattleManager.exists) return; // ゲーム終了時エラー回避用
        victim.status.damageAbsorb -= 25;
        victim.status.fireIntervalRate /= 0.8f;
        base.OnDestroy();
    }
}

/// <summary>
/// ファツィオリ・グランピアノ 嬢握式の効果。
/// </summary>
public sealed class BuffFazioli : UberBuff
{
    protected override void OnInitialize() {
        base.OnInitialize();
        victimParty.regeneration += 30;
    }
    
    protected override void OnDestroy() {
        if (!BattleManager.exists) return; // ゲーム終了時エラー回避用
        victimParty.regeneration -= 30;
        base.OnDestroy();
    }
}

/// <summary>
/// 緋色の雪舞う楼閣の効果。
/// </summary>
public sealed class BuffKirenai : UberBuff
{
    GameObject fx;
    private ParticleSystem fxParticle;
    
    void OnDamage(BattleActor attacker, int damage, int actualDamage, bool isCritical)
    {
        // Zero damage plays the particle effect and the AudioSource clip on fx, so fx and
        // fxParticle must both be assigned before this handler runs.
        if (damage == 0)
        {
            fxParticle.Play();
            SoundManager.PlaySE(fx.GetComponent<AudioSource>().clip);
        }
    }
    
    protected override void OnDestroy() {
        if (!BattleManager.exists) return; // ゲーム終了時エラー回避用

        victim.onDamage -= this.OnDamage;
        
        // fx is taken out of the party's effect list before it is destroyed.
        if (fx)
        {
            victimParty.RemoveFx(fx);
            Destroy(fx);
        }
        // Takes away the melee damage bonus, melee Rampage, the dash skill and the graze chance
        // granted to the party and victim.
        victimParty.meleeDamageBonus -= 50;
        if (victimParty.meleeSkill) victimParty.meleeSkill.Rampage(false);
        victimParty.RemoveSkill<SkillDash>();
        victim.status.extraGrazeChance -= 85;
        base.OnDestroy();
    }
}

/// <summary>
/// 天子『不譲の霊剣』の効果。
/// </summary>
public sealed class BuffTensaiYakusi : UberBuff {

    int debuffTime;
    
    protected override void OnInitialize() {
        // The follow-up debuff's length is fixed at cast time from the caster's INT using integer
        // math: INT 14 gives 40 - 70/7 = 30, and INT 10 gives 40 - 50/7 = 33.
        debuffTime = 40 - caster.status.INT * 5 / 7;
        base.OnInitialize();
        // Amount 1 gives the strong version (a 300 heal and larger bonuses); any other amount
        // gives the weaker one.
        if(amount == 1)
        {
            if (caster.isUnderControl)
                victim.Heal(caster, 300, true);

            victim.status.extraATK += 20;
            victim.status.extraINT += 6;
            victim.status.extraSPD += 2;
            victim.status.extraRNG += 2;
            victim.status.fireIntervalRate *= 0.6f;
            victimParty.NotifyStatusUpdate();
        }
        else
        {
            if( caster.isUnderControl)
                victim.Heal(caster, 150, true);

            victim.status.extraATK += 7;
            victim.status.extraINT += 3;
            victim.status.extraSPD += 1;
            victim.status.extraRNG += 1;
            victim.status.fireIntervalRate *= 0.8f;
            victimParty.NotifyStatusUpdate();
        }
    }
    
    protected override void OnDestroy() {
        if (!BattleManager.exists) return; // ゲーム終了時エラー回避用

        // The branch must match OnInitialize on amount, or the bonuses would be removed in the
        // wrong size.
        if (amount == 1)
        {
            victim.status.extraATK -= 20;
            victim.status.extraINT -= 6;
            victim.status.extraSPD -= 2;
            victim.status.extraRNG -= 2;
            victim.status.fireIntervalRate /= 0.6f;
            victimParty.NotifyStatusUpdate();
        }
        else
        {
            victim.status.extraATK -= 7;
            victim.status.extraINT -= 3;
            victim.status.extraSPD -= 1;
            victim.status.extraRNG -= 1;
            victim.status.fireIntervalRate /= 0.8f;
            victimParty.NotifyStatusUpdate();
        }
        base.OnDestroy();

        // When the buff simply ran out, DebuffTensaiYakusi follows with the same amount for
        // debuffTime.
        if (caster.isUnderControl && !victim.isDead && !isDispeled)
            victim.AddBuff<DebuffTensaiYakusi>(caster, amount, debuffTime);
    }
}

/// <summary>
/// 天の火。
/// </summary>
public sealed class BuffPhoenix : UberBuff
{
    GameObject fx;
    protected override void OnDestroy() {
        if (!BattleManager.exists) return; // ゲーム終了時エラー回避用
        // Removes ATK +10, a fire interval factor of 0.6 and a party melee bonus of 25, then
        // releases fx.
        victim.status.extraATK -= 10;
        victim.status.fireIntervalRate /= 0.6f;
        victimParty.meleeDamageBonus -= 25;
        victimParty.NotifyStatusUpdate();
        base.OnDestroy();
        if (fx)
        {
            victimParty.RemoveFx(fx);
            Destroy(fx);
        }
    }
}

/// <summary>
/// 幻想「風魔の小手毬」の効果。
/// </summary>
public sealed class BuffGensouFuubi : UberBuff
{
    private GameObject[] specaFx;

    private GameObject fx;

    /// <summary>
    /// Uses specaFx, which OnInitialize fills, so it must not be called before initialization.
    /// </summary>
    public void StartFx()
    {
        fx = Instantiate(specaFx[1]);
        victimParty.AddFx(fx, false);
    }
    
    public void StopFx()
    {
        // fx must be non-null here. The particles are stopped and left to AutoDestroyParticle, and
        // fx is set to null so that OnDestroy skips it.
        victimParty.RemoveFx(fx);
        fx.GetComponent<ParticleSystem>().Stop();
        fx.AddComponent<AutoDestroyParticle>();
        fx = null;
    }

    protected override void OnInitialize() {
        base.OnInitialize();
        specaFx = casterChar.specaFx;
        victim.status.extraSPD += 3;
        victim.NotifyStatusUpdate();
        if (victimParty.dashSkill)
            victimParty.dashSkill.Rampage(true);
    }
    
    protected override void OnDestroy() {
        if (!BattleManager.exists) return; // ゲーム終了時エラー回避用
        if (victimParty.dashSkill)
            victimParty.dashSkill.Rampage(false);
        victim.status.extraSPD -= 3;
        victim.NotifyStatusUpdate();
        base.OnDestroy();
        if (fx)
        {
            victimParty.RemoveFx(fx);
            // A living victim lets the particles fade out; a dead one has fx destroyed at once.
            if (victim.isAlive)
                fx.AddComponent<AutoDestroyParticle>();
            else
                Destroy(fx);
        }
    }
}

/// <summary>
/// 天下無双「鬼迅紅神」の効果。
/// </summary>
public sealed class BuffTenkaMusou : UberBuff
{
    protected override void OnInitialize() {
        base.OnInitialize();
        victim.status.extraATK += 30;
        victim.status.extraSPD += 6;
        victim.status.extraRNG += 4;
        victim.status.damageAbsorb += 50;
        victim.status.fireIntervalRate *= 0.5f;
        victim.NotifyStatusUpdate();
        // Adds a level-1 dash skill first, so dashSkill exists when Rampage is called on it
        // without a null check.
        victimParty.AddSkill<SkillDash>(1);
        victimParty.dashSkill.Rampage(true);
        if (victimParty.meleeSkill) victimParty.meleeSkill.Rampage(true);
    }
    
    protected override void OnDestroy() {
        if (!BattleManager.exists) return; // ゲーム終了時エラー回避用
        if (victimParty.meleeSkill) victimParty.meleeSkill.Rampage(false);
        // Rampage is turned off before the skill is removed.
        victimParty.dashSkill.Rampage(false);
        victimParty.RemoveSkill<SkillDash>();
        victim.status.extraATK -= 30;
        victim.status.extraSPD -= 6;
        victim.status.extraRNG -= 4;
        victim.status.damageAbsorb -= 50;
        victim.status.fireIntervalRate /= 0.5f;
        victim.NotifyStatusUpdate();
        base.OnDestroy();
    }
}

/// <summary>
/// 騒霊「三姉妹の幽霊楽団」の効果。
/// </summary>
public sealed class BuffSanzugawa : UberBuff
{
    protected override void OnInitialize() {
        base.OnInitialize();
        victim.status.extraATK += 16;
        victim.status.damageAbsorb += 50;
        victim.NotifyStatusUpdate();
    }
    
    protected override void OnDestroy() {
        if (!BattleManager.exists) return; // ゲーム終了時エラー回避用
        victim.status.extraATK -= 16;
        victim.status.damageAbsorb -= 50;
        victim.NotifyStatusUpdate();
        base.OnDestroy();
    }
}

/// <summary>
/// 軍神「開目抜き」の効果。
/// </summary>
public sealed class BuffTakeminakata : UberBuff
{
    protected override void OnDestroy() {
        if (!BattleManager.exists) return; // ゲーム終了時エラー回避用
        victim.status.extraATK -= 8;
        victim.status.extraSPD -= 2;
        victim.status.fireIntervalRate /= 0.8f;
        victim.status.extraGrazeChance -= 25;
        victim.status.extraCriticalChance -= 25;
        victim.NotifyStatusUpdate();
        base.OnDestroy();
    }
}

/// <summary>
/// 「御射山御狩神事」の効果。
/// </summary>
public sealed class BuffOnbasira : UberBuff
{
    protected override void OnInitialize() {
        // Runs before base.OnInitialize. BuffIronRing does the same against this class, so the two
        // are handled as a pair.
        this.ExceptOther<BuffIronRing>();
        base.OnInitialize();
        victim.status.extraINT += 10;
        victim.NotifyStatusUpdate();
        if (victimParty.laserSkill)
            victimParty.laserSkill.Rampage(true);
    }
    
    protected override void OnDestroy() {
        if (!BattleManager.exists) return; // ゲーム終了時エラー回避用
        if (victimParty.laserSkill)
            victimParty.laserSkill.Rampage(false);
        victim.status.extraINT -= 10;
        victim.NotifyStatusUpdate();
        base.OnDestroy();
    }
}

/// <summary>
/// 玄神の雲晴れぬ激情の効果。
/// </summary>
public sealed class BuffGunsin : UberBuff {
    GameObject fxPrefab;
    /// <summary>
    /// count is static and shared by every instance; lastCount keeps the value it had when this
    /// buff started.
    /// </summary>
    static int count;
    int lastCount;

    protected override void OnInitialize() {
        base.OnInitialize();
        victim.status.extraATK += 10;
        victim.status.extraINT += 5;
        victim.status.fireIntervalRate *= 0.75f;
        victim.status.damageAbsorb += 25;
        victim.NotifyStatusUpdate();
        fxPrefab = casterChar.specaFx[1];
        lastCount = count;
    }
}

/// <summary>
/// 「大江山】七難即滅、七福即生」の効果。
/// </summary>
public sealed class BuffIronRing : UberBuff
{
    protected override void OnInitialize() {
        this.ExceptOther<BuffOnbasira>();
        base.OnInitialize();
        victim.status.extraINT += 10;
        victim.NotifyStatusUpdate();
        if (victimParty.laserSkill)
            victimParty.laserSkill.Rampage(true);
    }
    
    protected override void OnDestroy() {
        if (!BattleManager.exists) return; // ゲーム終了時エラー回避用
        if (victimParty.laserSkill)
            victimParty.laserSkill.Rampage(false);
        victim.status.extraINT -= 10;
        victim.NotifyStatusUpdate();
        base.OnDestroy();
    }
}

/// <summary>
/// 秘奏「二百由旬の一閃」の効果。
/// </summary>
public sealed class BuffHisouNoKen : UberBuff
{
    protected override void OnInitialize() {
        base.OnInitialize();
        // At amount 1 this gives ATK +13, SPD +2, a fire interval factor of 0.78, critical +23,
        // absorb +35 and party melee +40.
        victim.status.extraATK += 5 + 8 * amount;
        victim.status.extraSPD += 2 * amount;
        victim.status.fireIntervalRate *= 0.9f - 0.12f * amount;
        victim.status.extraCriticalChance += 10 + 13 * amount;
        victim.status.damageAbsorb += 10 + 25 * amount;
        victimParty.meleeDamageBonus += 20 + 20 * amount;
        victim.NotifyStatusUpdate();
    }
    
    protected override void OnDestroy() {
        if (!BattleManager.exists) return; // ゲーム終了時エラー回避用
        victim.status.extraATK -= 5 + 8 * amount;
        victim.status.extraSPD -= 2 * amount;
        victim.status.fireIntervalRate /= 0.9f - 0.12f * amount;
        victim.status.extraCriticalChance -= 10 + 13 * amount;
        victim.status.damageAbsorb -= 10 + 25 * amount;
        victimParty.meleeDamageBonus -= 20 + 20 * amount;
        victim.NotifyStatusUpdate();
        base.OnDestroy();
    }
}

/// <summary>
/// 剛毅「萃香の四天王怪力乱神」の効果。
/// </summary>
public sealed class BuffKairiki : UberBuff
{
    protected override void OnInitialize() {
        base.OnInitialize();
        victim.status.extraATK += 30;
        victim.status.damageAbsorb += 75;
        victim.NotifyStatusUpdate();
    }
    
    protected override void OnDestroy() {
        if (!BattleManager.exists) return; // ゲーム終了時エラー回避用
        victim.status.extraATK -= 30;
        victim.status.damageAbsorb -= 75;
        victim.NotifyStatusUpdate();
        base.OnDestroy();
    }
}

/// <summary>
/// 古明地　心「さとり妖怪の恐怖」の効果。
/// </summary>
public sealed class BuffKoishiHeart : UberBuff {
    protected override void OnDestroy() {
        if (!BattleManager.exists) return; // ゲーム終了時エラー回避用
        victim.status.extraATK -= 5 * amount;
        victim.status.extraINT -= 5 * amount;
        victim.status.extraRNG -= amount;
        victim.status.extraSPD -= amount;
        victim.NotifyStatusUpdate();
        base.OnDestroy();
    }
}

/// <summary>
/// 辺獄の弟子「妖綱の陣」の効果。
/// </summary>
public sealed class BuffBitenNoDeshi : UberBuff {
    protected override void OnInitialize() {
        base.OnInitialize();
        victim.status.extraATK += 15;
        victim.status.extraSPD += 4;
        victim.status.extraRNG += 3;
        victim.status.damageAbsorb += 50;
        // A much faster fire rate is paid for by a loss of 25 in party regeneration, which
        // OnDestroy gives back.
        victim.status.fireIntervalRate *= 0.33f;
        victim.NotifyStatusUpdate();
        victimParty.regeneration -= 25;
        if (victimParty.dashSkill)
            victimParty.dashSkill.Rampage(true);
        if (victimParty.meleeSkill)
            victimParty.meleeSkill.Rampage(true);
    }
    
    protected override void OnDestroy() {
        if (!BattleManager.exists) return; // ゲーム終了時エラー回避用
        if (victimParty.dashSkill)
            victimParty.dashSkill.Rampage(false);
        if (victimParty.meleeSkill)
            victimParty.meleeSkill.Rampage(false);
        victimParty.regeneration += 25;
        victim.status.extraATK -= 15;
        victim.status.extraSPD -= 4;
        victim.status.extraRNG -= 3;
        victim.status.damageAbsorb -= 50;
        victim.status.fireIntervalRate /= 0.33f;
        victim.NotifyStatusUpdate();
        base.OnDestroy();
    }
}

/// <summary>
/// もっと過激なパワーを出せ「大日如来」の効果。
/// </summary>
public sealed class BuffDainichiSelf : UberBuff {
    protected override void OnInitialize() {
        base.OnInitialize();
        // Amounts up to 2 get fixed values; above that the bonuses grow with amount, so amount 4
        // gives ATK +16 and RNG and SPD +4, with a fire interval factor of 0.5.
        if (amount <= 2) {
            victim.status.extraATK += 12;
            victim.status.extraRNG += 2;
            victim.status.extraSPD += 2;
            victim.status.damageAbsorb += 33;
            victim.status.fireIntervalRate *= 0.6f;
        }
        else {
            victim.status.extraATK += 12 + amount;
            victim.status.extraRNG += amount;
            victim.status.extraSPD += amount;
            victim.status.damageAbsorb += 50;
            victim.status.fireIntervalRate *= 0.5f;
        }
        victim.NotifyStatusUpdate();
    }
    
    protected override void OnDestroy() {
        if (!BattleManager.exists) return; // ゲーム終了時エラー回避用
        if (amount <= 2) {
            victim.status.extraATK -= 12;
            victim.status.extraRNG -= 2;
            victim.status.extraSPD -= 2;
            victim.status.damageAbsorb -= 33;
            victim.status.fireIntervalRate /= 0.6f;
        }
        else {
            victim.status.extraATK -= 12 + amount;
            victim.status.extraRNG -= amount;
            victim.status.extraSPD -= amount;
            victim.status.damageAbsorb -= 50;
            victim.status.fireIntervalRate /= 0.5f;
        }
        victim.NotifyStatusUpdate();
        // When the buff simply ran out, the victim's team has its speca power limit changed by 3;
        // this runs before base.OnDestroy.
        if (caster.isUnderControl)
            if (!isDispeled && !victim.isDead)
                BattleManager.instance.ChangeSpecaPowerMax(victim.teamID, 3);
        base.OnDestroy();
    }
}

/// <summary>
/// もっと過激なパワーを出せ「超法輪破 -スーパー卍光線-」の効果。
/// </summary>
public sealed class BuffSuperByakuren : UberBuff
{
    /// <summary>
    /// A running total of the damage that has entered the shield; amount is the shield's size.
    /// </summary>
    int absorbed = 0;

    protected override void OnInitialize()
    {
        base.OnInitialize();
        victim.status.extraATK += 15;
        victim.status.extraSPD += 5;
        victim.status.extraRNG += 5;

        victim.status.fireIntervalRate *= 0.33f;
        victim.NotifyStatusUpdate();
        if (victimParty.dashSkill)
            victimParty.dashSkill.Rampage(true);
        if (victimParty.meleeSkill)
            victimParty.meleeSkill.Rampage(true);
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists) return; // ゲーム終了時エラー回避用
        if (victimParty.dashSkill)
            victimParty.dashSkill.Rampage(false);
        if (victimParty.meleeSkill)
            victimParty.meleeSkill.Rampage(false);

        victim.status.extraATK -= 15;
        victim.status.extraSPD -= 5;
        victim.status.extraRNG -= 5;

        victim.status.fireIntervalRate /= 0.33f;
        victim.NotifyStatusUpdate();
        base.OnDestroy();
    }

    // 対象がDamageを受ける以前に呼ばれる
    public int AbsorbDamage(int damage)
    {
        // With amount 100, a hit of 60 brings absorbed to 60 and returns 0; the next 60 brings it
        // to 120 and returns 20. After that, damage passes in full.
        if (absorbed < amount)
        {
            absorbed += damage;
            return Mathf.Max(0, absorbed - amount);
        }

        return damage;
    }
}

/// <summary>
/// サル憑きの効果。
/// </summary>
public sealed partial class BuffMonkeyPossession : UberBuff
{
    /// <summary>
    /// range is the radius of the circular aura built in OnInitialize.
    /// </summary>
    const float range = 7f, area = 7f * 7f;
    private SpecaBehaviour.SpecaArea specaArea;
    private SpecaBehaviour.FilterType specaFilter;
    private SpecaBehaviour.EffectType specaEffect;


    protected override void OnInitialize() {
        base.OnInitialize();
        victim.status.extraATK += 3;
        victim.status.extraSPD += 3;
        victim.status.fireIntervalRate *= 0.5f;
        victim.NotifyStatusUpdate();
        if (victimParty.meleeSkill)
            victimParty.meleeSkill.Rampage(true);
        
        // オーラ付与
        specaArea = casterChar.speca.area;
        specaFilter = casterChar.speca.filter;
        specaEffect = casterChar.speca.effectType;

        // A circle of radius range centred on the caster, in every direction, that damages enemy
        // party members and summons.
        var area = new SpecaBehaviour.SpecaArea();
        area.form = SpecaBehaviour.SpecaArea.Form.Circle;
        area.directional = false;
        area.offset = 0f;
        area.width_radius = range;
        area.height_angle = 360f;
        area.freeRange = 0f;

        casterChar.speca.area = area;
        casterChar.speca.filter = SpecaBehaviour.FilterType.EnemyPartyAndSummon;
        casterChar.speca.effectType = SpecaBehaviour.EffectType.Damage;
    }
    
    protected override void OnDestroy() {
        if (!BattleManager.exists) return; // ゲーム終了時エラー回避用
        if (victimParty.meleeSkill)
            victimParty.meleeSkill.Rampage(false);
        victim.status.extraATK -= 3;
        victim.status.extraSPD -= 3;
        victim.status.fireIntervalRate /= 0.5f;
        victim.NotifyStatusUpdate();
        base.OnDestroy();

        var manager = BattleManager.instance;
        // When the buff ends naturally and the game is still going, a damage cut-in sequence is
        // queued for the caster.
        if (!manager.isGameOver && !isDispeled && victim.isAlive) {
            manager.QueueEvent(new DamageCutinSequence(caster, casterChar));
        }
        
        // オーラ削除
        casterChar.speca.area = specaArea;
        casterChar.speca.filter = specaFilter;
        casterChar.speca.effectType = specaEffect;
    }
    
    #region Subclasses
    
    private partial class DamageCutinSequence : BattleManager.IEventSequence {
        /// <summary>
        /// Holds the caster and its character for the queued event; isDone can be set only inside
        /// this class.
        /// </summary>
        public DamageCutinSequence(PartyBehaviour caster, BattleChar casterChar)
        {
            this.caster = caster;
            this.casterChar = casterChar;
        }
        
        public bool isDone { get; private set; }
        
        PartyBehaviour caster;
        BattleChar casterChar;
    }
    
    #endregion
}
