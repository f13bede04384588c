/*
 * Half a second after start, swaps the default battle music for an intro that leads into a looping
 * track. When destroyed, it restores the default music only if a BattleManager exists and the game
 * is not over.
 */
using UnityEngine;
using System.Collections;

public class UberFx : MonoBehaviour
{
	public AudioClip intro;
	public AudioClip bgm;

	private IEnumerator Start()
	{
		SoundManager.SuspendDefaultBGM();
		yield return new WaitForSeconds(0.5f);
		SoundManager.PlayBGM(intro, bgm, true, 0f);
		SoundManager.FadeIn(0f);
	}

	private void OnDestroy()
	{
		if (BattleManager.exists && !BattleManager.instance.isGameOver)
		{
			SoundManager.ResumeDefaultBGM();
		}
	}
}
