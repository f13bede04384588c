using UnityEngine;
using JALDADOR;

/// <summary>
/// Zombie fairy buff
/// </summary>
public class BuffZombieFairy : BuffBase
{
#pragma warning disable 0649 // Prefab is filled from Inspector

	/// <summary>Sound when a zombie fairy is lost</summary>
	public AudioClip depopSE;
#pragma warning restore 0649

	/// <summary>Number of attacks executed after activation</summary>
	private int hitCount;
	private GameObject fx;

	/// <summary>
	/// Reduce the number of Zombie Fairy
	/// </summary>
	public void Invoke(BattleActor attacker) => NetworkUtility.RPC(this, RPCMode.All, InvokeRP);

	/// <summary>
	/// Runs on every client, so each one hides the same fairy and counts hits in step.
	/// </summary>
	[RPC]
	private void InvokeRP()
	{
		// Feedback on Zombie Fairy Damage
		SoundManager.PlaySE(depopSE);
		// Hide one zombie fairy
		fx.transform.GetChild(hitCount).gameObject.SetActive(false);

		hitCount++;
		// Forced cancellation when activation count reaches the limit
		if (hitCount >= 4) {
			// The fourth hit ends the buff.
			Dismiss();
		}
	}

	protected override void OnDestroy()
	{
		// This process is terminated if the battle hasn't started yet
		if (!BattleManager.exists)
			return;

		// FX canceled
		if (fx) {
			victimParty.RemoveFx(fx);
			Destroy(fx);
		}

		// Cancellation of the delay time of the spell power gaining passive
		casterChar.speca.SetCooldownTime(0f);
	}
}
