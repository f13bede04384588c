/*
 * Without an EventManager it goes straight to "Matching". Otherwise it waits for events to load,
 * plays any pre-match sequence between fades until it is done, then moves to "Matching".
 */
using UnityEngine;
using System.Collections;

public class PreMatchMenu : MonoBehaviour {
	IEnumerator Start () {
		if (!EventManager.exists) {
			SoundManager.FadeOut(0.5f);
			StageDB.GotoScene("Matching");
			yield break;
		}
		
		var eventManager = EventManager.instance;
		eventManager.LoadEvent();
		while (!eventManager.isLoaded) {
			yield return null;
		}
		
		var sequence = eventManager.GetPreMatchSequence();
		if (sequence != null) {
			SoundManager.FadeOut(0.5f);
			// The wait matches the 0.5-second fade-out just started.
			yield return new WaitForSeconds(0.5f);
			SoundManager.StartDefaultBGM();
			FadeManager.Fade(Color.clear);
			StartCoroutine(sequence.Action());
			while (!sequence.isDone) yield return null;
			SoundManager.FadeOut(0.5f);
		}
		
		StageDB.GotoScene("Matching");
	}
}
