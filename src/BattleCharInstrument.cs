using UnityEngine;

/// <summary>
/// A musician's instrument, set as BattleChar.option; MusicTimer plays its effect during a concert.
/// </summary>
public class BattleCharInstrument : MonoBehaviour
{
	public ParticleSystem musicEffect;
}
