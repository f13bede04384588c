/*
 * Keeps one persistent instance with two AudioSources, one for BGM and one for sound effects.
 * Every frame, Update recomputes both volumes from the static settings and the fade level. Once a
 * clip stops, Update starts loopClip. PlayBGMRoutine sets loopClip only after the first clip
 * starts, and clearing loopClip stops the looping.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// BGM と効果音. シーンを越えて残る.
/// 各シーンに置いた SoundManager はそのシーンの既定 BGM を持ち、既存のインスタンスに渡して消える.
/// 既定 BGM は戦闘やチャプターで差し替えられる (次のシーンの既定 BGM が来るまで).
/// </summary>
public sealed class SoundManager : MonoBehaviour
{
	static SoundManager instance_;
	static SoundManager instance
	{
		get
		{
			if (instance_ == null)
			{
				// AddComponent runs Awake at once, so this fallback instance registers itself and
				// builds its sources. It has no clips, so the named sound effects stay silent.
				instance_ = new GameObject("Sound Manager").AddComponent<SoundManager>();
			}
			return instance_;
		}
	}

	// 音量設定 (起動時に SaveData から, 以後 ConfigMenu が書き込む)
	public static float masterVolume = 1.0f;
	public static float volumeBGM = 1.0f;
	public static float volumeSE = 1.0f;

	public static AudioMixerGroup mixerGroupSE { get { return instance.seMixerGroup; } }

	public AudioClip decideSE, cancelSE, selectSE, noticeSE;
	public AudioMixerGroup seMixerGroup;
	// このシーンの既定 BGM
	public AudioClip defaultIntro, defaultBGM;

	AudioSource bgmSource, seSource;
	AudioClip overrideIntro, overrideBGM;
	AudioClip loopClip;
	// フェードによる BGM の音量倍率
	float fadeLevel = 1.0f, fadeFrom, fadeTo = 1.0f, fadeStart, fadeTime;

	void Awake()
	{
		if (instance_ == null)
		{
			instance_ = this;
		}
		else if (instance_ != this)
		{
			// シーンの既定 BGM を既存のインスタンスに渡す
			instance_.defaultIntro = defaultIntro;
			instance_.defaultBGM = defaultBGM;
			// Dropping the override here makes any override last only until the next scene's
			// manager arrives.
			instance_.overrideIntro = instance_.overrideBGM = null;
			// Destroy takes effect at the end of the frame, so disabling stops this copy's Update
			// in the meantime.
			enabled = false;
			Destroy(gameObject);
			return;
		}
		masterVolume = SaveData.masterVolume;
		volumeBGM = SaveData.volumeBGM;
		volumeSE = SaveData.volumeSE;
		bgmSource = gameObject.AddComponent<AudioSource>();
		seSource = gameObject.AddComponent<AudioSource>();
		DontDestroyOnLoad(gameObject);
	}

	void Update()
	{
		// Using real time keeps fades running while Time.timeScale is 0.
		if (fadeTime > 0 && Time.realtimeSinceStartup - fadeStart < fadeTime)
			fadeLevel = Mathf.Lerp(fadeFrom, fadeTo, (Time.realtimeSinceStartup - fadeStart) / fadeTime);
		else
			fadeLevel = fadeTo;
		bgmSource.volume = masterVolume * volumeBGM * fadeLevel;
		seSource.volume = masterVolume * volumeSE;
		// イントロが終わったらループ部分を繰り返す
		if (loopClip && !bgmSource.isPlaying)
		{
			bgmSource.clip = loopClip;
			bgmSource.Play();
		}
	}

	public static void PlaySE(AudioClip clip)
	{
		if (!clip) return;
		// There is a single source, so a new sound cuts off the one already playing.
		instance.seSource.clip = clip;
		instance.seSource.Play();
	}

	public static void DecideSE() { PlaySE(instance.decideSE); }
	public static void CancelSE() { PlaySE(instance.cancelSE); }
	public static void SelectSE() { PlaySE(instance.selectSE); }
	public static void NoticeSE() { PlaySE(instance.noticeSE); }

	public static void PlayBGM(AudioClip bgm)
	{
		PlayBGM(null, bgm, true, 0f);
	}

	/// <summary>
	/// intro を一度流してから loop を繰り返す. restart が false なら同じ曲が流れている間はそのまま.
	/// </summary>
	public static void PlayBGM(AudioClip intro, AudioClip loop, bool restart, float delay)
	{
		var self = instance;
		// 曲を始めるとフェードアウトは解ける
		FadeIn(0f);
		// Compares only the loop clip, so a different intro with the same loop does not restart
		// the music.
		if (!restart && self.loopClip == loop && self.bgmSource.isPlaying) return;
		// Cancels any delayed start still pending.
		self.StopAllCoroutines();
		self.StartCoroutine(self.PlayBGMRoutine(intro, loop, delay));
	}

	IEnumerator PlayBGMRoutine(AudioClip intro, AudioClip loop, float delay)
	{
		bgmSource.Stop();
		// Kept empty through the delay so that Update does not start the old loop meanwhile.
		loopClip = null;
		if (delay > 0) yield return new WaitForSeconds(delay);
		bgmSource.clip = intro ? intro : loop;
		bgmSource.Play();
		loopClip = loop;
	}

	public static void StartDefaultBGM(float delay = 0f)
	{
		var self = instance;
		if (self.overrideBGM)
			PlayBGM(self.overrideIntro, self.overrideBGM, false, delay);
		else
			PlayBGM(self.defaultIntro, self.defaultBGM, false, delay);
	}

	public static void OverrideDefaultBGM(AudioClip intro, AudioClip bgm)
	{
		instance.overrideIntro = intro;
		instance.overrideBGM = bgm;
	}

	public static void SuspendDefaultBGM()
	{
		var self = instance;
		self.StopAllCoroutines();
		self.loopClip = null;
		self.bgmSource.Stop();
	}

	public static void ResumeDefaultBGM()
	{
		StartDefaultBGM();
	}

	public static void FadeOut(float time) { FadeBGM(0f, time); }
	public static void FadeIn(float time) { FadeBGM(1f, time); }

	public static void FadeBGM(float volume, float time)
	{
		var self = instance;
		// Starts from the current level. For example, a fade-in that interrupts a fade-out at 0.4
		// rises from 0.4 to 1.
		self.fadeFrom = self.fadeLevel;
		self.fadeTo = volume;
		self.fadeStart = Time.realtimeSinceStartup;
		self.fadeTime = time;
		if (time <= 0) self.fadeLevel = volume;
	}
}
