/*
 * Keeps a party walking after a target actor until it is within a follow distance, using separate
 * arrive and leave radii so it does not start and stop at the edge. Initialize removes any move
 * states and other follow states, or removes itself if a follow of the same target already exists,
 * then sets the radii. Update steps toward the target each frame at the party's move speed and
 * exits once the target is no longer selectable.
 */
using UnityEngine;

public sealed class BattleCharFollow : BattleCharState
{
    public BattleActor target
    {
        get;
        private set;
    }

    public bool isInRange
    {
        get;
        private set;
    }

    private const float PartyFollowDistance = 3f;
    private const float LeaderFollowDistance = 1.5f;
    private const float OutpostFollowDistance = 1.5f;

    private float closeRange;
    private float sqrCloseRange;
    private float sqrOpenRange;

    public void Initialize(BattleActor target)
    {
        if (!target || !party)
        {
            DestroyImmediate(this);
            return;
        }

        foreach (var move in GetComponents<BattleCharMove>())
        {
            DestroyImmediate(move);
        }

        foreach (var follow in GetComponents<BattleCharFollow>())
        {
            if (follow == this)
            {
                continue;
            }

            if (follow.target == target)
            {
                DestroyImmediate(this);
                return;
            }

            DestroyImmediate(follow);
        }

        // The distance is 3 units by default and 1.5 when the target is the party itself or an
        // outpost.
        float followDistance = PartyFollowDistance;
        if (target == party)
        {
            followDistance = LeaderFollowDistance;
        }
        else if (target is OutpostBehaviour)
        {
            followDistance = OutpostFollowDistance;
        }

        this.target = target;
        // With 3 units, the party counts as arrived at 2.75 and sets off again past 3.25; it stops
        // at 2.74, just inside the arrival radius.
        closeRange = followDistance - 0.26f;
        sqrCloseRange = Mathf.Pow(followDistance - 0.25f, 2f);
        sqrOpenRange = Mathf.Pow(followDistance + 0.25f, 2f);

        if (party.isAlive)
        {
            float sqrDistance = (target.position - party.position).sqrMagnitude;
            // The wider leave radius is used here so a party already close enough does not start
            // moving.
            if (sqrDistance < sqrOpenRange)
            {
                isInRange = true;
                if (party.isMovable && currentChar)
                {
                    currentChar.mainAnimator.SetBool("moving", false);
                }
            }
        }
    }

    public override void ExitState()
    {
        if (currentChar)
        {
            currentChar.mainAnimator.SetBool("moving", false);
        }

        DestroyImmediate(this);
    }

    private void Update()
    {
        if (!target.IsSelectable(party.teamID))
        {
            ExitState();
            return;
        }

        if (!enabled || !party.isMovable)
        {
            return;
        }

        Vector3 destination = target.position;

        var debuffYuureisen = party.GetComponent<DebuffYuureisen>();
        if (debuffYuureisen)
        {
            // DebuffYuureisen can adjust the destination in place before distances are measured.
            debuffYuureisen.ClampInRange(ref destination);
        }

        Vector3 source = transform.position;
        Vector3 offset = destination - source;
        float sqrDistance = offset.sqrMagnitude;
        if (!isInRange)
        {
            if (sqrDistance <= sqrCloseRange)
            {
                isInRange = true;
                if (currentChar)
                {
                    currentChar.mainAnimator.SetBool("moving", false);
                }
            }
        }
        else if (sqrDistance >= sqrOpenRange)
        {
            isInRange = false;
        }

        if (!isInRange)
        {
            if (currentChar)
            {
                currentChar.mainAnimator.SetBool("moving", true);
            }

            float distance = Mathf.Sqrt(sqrDistance);
            // Step is the smaller of the share that would stop at closeRange and the speed step.
            // At 4 units away, 1 − 2.74/4 gives 0.315, while speed 5 over a 0.02 second frame
            // gives 0.025.
            float ratio = Mathf.Min(1f - closeRange / distance, party.status.moveSpeed / distance * BattleTime.deltaTime);
            transform.position = Vector3.Lerp(source, destination, ratio);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(offset), BattleTime.deltaTime * TurnSpeed);
        }
    }
}
