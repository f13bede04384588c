/*
 * Pushes a party to a point over half a second, with the stun effect, and holds it in the
 * exclusive state until the tween ends. With no horizontal movement it waits out the time instead.
 * ExitState then keeps the stun effect only if a DebuffStun is present.
 */
using System.Collections;
using UnityEngine;

public sealed class BattleCharKnockBack : ExclusiveBattleCharState
{
    private const float Duration = 0.5f;

    private iTween tween;
    private float endTime;

    public void Initialize(Vector3 destination)
    {
        party.stunFx.Play();

        party.AssignExclusiveState(this);
        if (currentChar)
        {
            currentChar.mainAnimator.SetBool("moving", false);
        }

        if (transform.position.x != destination.x || transform.position.z != destination.z)
        {
            tween = iTween.MoveTo(gameObject, iTween.Hash("position", destination, "easetype", iTween.EaseType.easeOutQuart, "time", Duration));
        }
        else
        {
            endTime = BattleTime.time + Duration;
        }
    }

    public override void ExitState()
    {
        if (!party.GetComponent<DebuffStun>())
        {
            party.stunFx.Stop();
        }

        if (tween)
        {
            Destroy(tween);
        }

        DestroyImmediate(this);
    }

    private IEnumerator Start()
    {
        // endTime stays 0 when a tween exists, so the loop then lasts as long as the tween
        // component.
        while (tween || BattleTime.time < endTime)
        {
            yield return null;
        }

        ExitState();
    }
}
