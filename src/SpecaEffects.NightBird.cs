#pragma warning disable 1591

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Script for speca effects. Later, maybe speca effect scripts should directly specify which parameters there is. For now, they just mostly use the parameters in SpecaEffects.Params
/// </summary>
public static partial class SpecaEffects {

  public static IEnumerator NightBirdSpeca(SpecaEffects.Params param, SpecaBehaviour speca) {
    // The duration uses integer division, so odd INT rounds down: INT 15 gives 20 + 7 = 27 seconds.
    // The same value sets the buff length and the cooldown.
    int duration = 20 + param.caster.status.INT / 2;
    var camera = BattleManager.instance.battleCamera;
    camera.SetDistance(CamDistSelf, true);
    if (param.caster.isUnderControl) {
      param.caster.AddBuff<BuffNightBird>(param.caster, 0, duration);
    }
    yield return new WaitForSeconds(DefaultEffectTime);
    
    // The cooldown is set only after the effect pause, and it is set even when the caster is not
    // under control and got no buff.
    speca.SetCooldownTime(duration);
  }
}
