using UnityEngine;

public sealed partial class BuffBishamonten
{
    /// <summary>
    /// A graze (a party's shot reported as critical with zero damage) raises ATK and SPD once more;
    /// OnDestroy takes back exATK and exSPD per counted graze.
    /// </summary>
    void OnDamage(BattleActor attacker, int amount, int damage, bool critical) {
        if (amount != 0 || !critical || !(attacker is PartyBehaviour)) return;
        ++numGrazed;
        victim.status.extraATK += exATK;
        victim.status.extraSPD += exSPD;
        victim.NotifyStatusUpdate();
        if (specaFx != null && specaFx.Length > 1 && specaFx[1])
            victimParty.CreateFxInstance(specaFx[1]);
    }
}
