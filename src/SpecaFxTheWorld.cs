/*
 * A clock effect that plays its sound, pops in with an overshooting scale, holds for 6.6 seconds,
 * shrinks away and then destroys its parent object. While it runs, Update spins the face and both
 * hands at fixed rates.
 */
using UnityEngine;
using System.Collections;

public class SpecaFxTheWorld : MonoBehaviour
{
	public Transform longHand;
	public Transform shortHand;
	public AudioClip startSE;

	private IEnumerator Start()
	{
		SoundManager.PlaySE(startSE);
		// Routes the child audio source through the sound-effect mixer group.
		GetComponentInChildren<AudioSource>().outputAudioMixerGroup = SoundManager.mixerGroupSE;

		iTween.ScaleFrom(gameObject, iTween.Hash(
			"scale", Vector3.zero,
			"easeType", iTween.EaseType.easeOutBack,
			"time", 0.4f,
			"delay", 0.05f
		));

		// The hold is timed by BattleTime rather than Time.
		yield return StartCoroutine(BattleTime.WaitForSeconds(6.6f));

		iTween.ScaleTo(gameObject, iTween.Hash(
			"scale", Vector3.zero,
			"easeType", iTween.EaseType.easeInBack,
			"time", 0.4f
		));

		yield return StartCoroutine(BattleTime.WaitForSeconds(0.4f));

		// Destroying the parent removes this object with it.
		Destroy(transform.parent.gameObject);
	}

	private void OnEnable()
	{
		// The audio pauses and resumes along with this component's enabled state.
		GetComponent<AudioSource>().Play();
	}

	private void OnDisable()
	{
		GetComponent<AudioSource>().Pause();
	}

	private void Update()
	{
		// Rates are degrees per second: the face turns at -5, the long hand at 60 and the short
		// hand at -20.
		transform.Rotate(0f, -Time.deltaTime * 5f, 0f);
		longHand.Rotate(0f, Time.deltaTime * 60f, 0f);
		shortHand.Rotate(0f, -Time.deltaTime * 20f, 0f);
	}
}
