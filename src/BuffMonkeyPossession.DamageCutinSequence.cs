using UnityEngine;
using System.Collections;

public sealed partial class BuffMonkeyPossession
{
    private partial class DamageCutinSequence
    {
        /// <summary>
        /// When the possession wears off, the camera closes in on the caster, who takes the
        /// backlash: half of the current HP.
        /// </summary>
        public IEnumerator Action() {
            if (caster && caster.isAlive) {
                var camera = BattleManager.instance.battleCamera;
                camera.BackupState();
                camera.Birdview(false);
                camera.SetDistance(20f);
                camera.SetPos(casterChar ? casterChar.transform.position : caster.position);
                yield return new WaitForSeconds(0.5f);

                if (caster.isUnderControl)
                    caster.Damage(null, caster.currentHP / 2, false);
                caster.partyHP.Shake(0.5f, 8f);
                yield return new WaitForSeconds(1.0f);

                camera.RestoreState();
            }
            isDone = true;
        }
    }
}
