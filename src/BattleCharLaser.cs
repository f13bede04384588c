/*
 * Holds a party in a laser charging stance: Initialize lowers extraSPD by speedPenalty and sets
 * the facing, and ExitState gives the same amount back and removes the sight and charge effects.
 * While active, the party is revealed every frame, and the charge sound pauses while the party is
 * freezing or the component is disabled.
 */
using UnityEngine;

public sealed class BattleCharLaser : BattleCharState
{
    public LineRenderer laserSight
    {
        get;
        private set;
    }

    private GameObject chargeFx;
    private GameObject sightFx;

    private const int speedPenalty = 10;

    public void Initialize(Quaternion rotation)
    {
        // 溜めている間は速度を下げる (ExitState で戻す)
        party.status.extraSPD -= speedPenalty;
        transform.rotation = rotation;
    }

    public override void ExitState()
    {
        party.status.extraSPD += speedPenalty;

        if (sightFx)
        {
            party.RemoveFx(sightFx);
            Destroy(sightFx);
        }

        if (chargeFx)
        {
            party.RemoveFx(chargeFx);
            // A living party's charge effect is stopped so its particles and sound end naturally;
            // for a dead party it is destroyed outright.
            if (party.isAlive)
            {
                chargeFx.GetComponentInChildren<ParticleSystem>().Stop();
                chargeFx.GetComponent<AudioSource>().Stop();
            }
            else
            {
                Destroy(chargeFx);
            }
        }

        DestroyImmediate(this);
    }

    private void OnDisable()
    {
        if (chargeFx)
        {
            chargeFx.GetComponent<AudioSource>().Pause();
        }
    }

    private void Update()
    {
        party.Reveal();

        if (chargeFx)
        {
            var audioSource = chargeFx.GetComponent<AudioSource>();
            if (party.isFreezing)
            {
                audioSource.Pause();
            }
            else if (!audioSource.isPlaying)
            {
                audioSource.Play();
            }
        }
    }
}
