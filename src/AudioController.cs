/*
 * Plays looping music and one-shot sound effects on two AudioSources, reached through a singleton
 * that is found in the scene or created on first use. Each music entry point first stops the
 * coroutine held in co_music, so at most one delayed play or crossfade drives the music source at
 * a time. Muting combines the player's PlayerPrefs switches with static temporary flags, and
 * ApplyMute applies them whenever either changes. Fades step by unscaled time, so they still run
 * while Time.timeScale is zero.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class AudioClass
{
	public string name;
	public AudioClip audioClip;
}

/// <summary>
/// Music and sound effects on two AudioSources. The music and sound switches are the player's
/// settings, kept in PlayerPrefs ("music", "sound"); a temporary mute (ads, popups) is kept apart
/// from them so that lifting it restores the player's choice.
/// </summary>
public class AudioController : MonoBehaviour
{
	public AudioSource audioSource_music;
	public AudioSource audioSource_SFX;

	public float f_musicVolume = 1f;
	public float f_fadeTime = 1f;

	static AudioController s_instance;

	/// <summary>
	/// Static, so a temporary mute set before the instance exists is still applied by Awake's
	/// ApplyMute.
	/// </summary>
	static bool b_tempMuteBGM;
	static bool b_tempMuteSFX;

	/// <summary>
	/// The running delayed-play or crossfade coroutine, or null; cleared by StopMusicRoutine and by
	/// each coroutine when it finishes.
	/// </summary>
	Coroutine co_music;

	public static AudioController GetInstance()
	{
		if (s_instance == null)
		{
			// An AudioController already in the scene is used first; a persistent object is
			// created only when there is none.
			s_instance = FindObjectOfType<AudioController>();
			if (s_instance == null)
			{
				GameObject _go = new GameObject("AudioController");
				DontDestroyOnLoad(_go);
				s_instance = _go.AddComponent<AudioController>();
			}
		}
		return s_instance;
	}

	/// <summary>
	/// A missing key reads as 1, so music and sound start on for a new player.
	/// </summary>
	public static bool IsMusicOn { get { return PlayerPrefs.GetInt("music", 1) == 1; } }
	public static bool IsSoundOn { get { return PlayerPrefs.GetInt("sound", 1) == 1; } }

	public static void ToggleMusic()
	{
		PlayerPrefs.SetInt("music", IsMusicOn ? 0 : 1);
		GetInstance().ApplyMute();
	}

	public static void ToggleSFX()
	{
		PlayerPrefs.SetInt("sound", IsSoundOn ? 0 : 1);
		GetInstance().ApplyMute();
	}

	public static void TempMuteBGM(bool _b)
	{
		b_tempMuteBGM = _b;
		GetInstance().ApplyMute();
	}

	public static void TempMuteSFX(bool _b)
	{
		b_tempMuteSFX = _b;
		GetInstance().ApplyMute();
	}

	/// <summary>Plays the clip as looping music; the same clip already playing goes on unless restart is asked.</summary>
	public static void PlayMusic(AudioClip _clip, bool _restart)
	{
		AudioController _ac = GetInstance();
		// Without this, a pending PlayMusicDelayed or CrossFade would later replace the clip
		// started here.
		_ac.StopMusicRoutine();
		_ac.StartMusic(_clip, _restart, _ac.f_musicVolume);
	}

	public static void PlayMusicDelayed(AudioClip _clip, float _delay, bool _restart)
	{
		AudioController _ac = GetInstance();
		_ac.StopMusicRoutine();
		_ac.co_music = _ac.StartCoroutine(_ac.PlayMusicAfter(_clip, _delay, _restart));
	}

	public static void StopMusic()
	{
		AudioController _ac = GetInstance();
		_ac.StopMusicRoutine();
		_ac.audioSource_music.Stop();
	}

	/// <summary>Fades the current music out and the clip in; nothing changes when the clip is already playing.</summary>
	public static void FadeInMusic(AudioClip _clip)
	{
		AudioController _ac = GetInstance();
		AudioSource _m = _ac.audioSource_music;
		if (_clip == null || (_m.clip == _clip && _m.isPlaying))
			return;
		_ac.StopMusicRoutine();
		_ac.co_music = _ac.StartCoroutine(_ac.CrossFade(_clip));
	}

	public static void PlayOneShot(AudioClip _clip)
	{
		if (_clip != null)
			GetInstance().audioSource_SFX.PlayOneShot(_clip);
	}

	/// <summary>Starts the clip looping on the source, rising from silence.</summary>
	public static void FadeInLoopSFX(AudioSource _source, AudioClip _clip)
	{
		if (_source == null)
			return;
		AudioController _ac = GetInstance();
		_source.clip = _clip;
		_source.loop = true;
		// This source is not one of the two that ApplyMute updates, so its mute is taken once from
		// the current state and later toggles do not reach it.
		_source.mute = !IsSoundOn || b_tempMuteSFX;
		_source.volume = 0f;
		_source.Play();
		// Not stored in co_music, so StopMusicRoutine does not cut this fade.
		_ac.StartCoroutine(Fade(_source, 1f, _ac.f_fadeTime));
	}

	/// <summary>Fades the source to silence, then stops it.</summary>
	public static void FadeOutLoopSFX(AudioSource _source)
	{
		if (_source == null || !_source.isPlaying)
			return;
		AudioController _ac = GetInstance();
		_ac.StartCoroutine(FadeAndStop(_source, _ac.f_fadeTime));
	}

	//----------------------------------------------

	void StartMusic(AudioClip _clip, bool _restart, float _volume)
	{
		AudioSource _m = audioSource_music;
		// The volume is set before the same-clip check, so replaying the current clip still
		// restores f_musicVolume, e.g. after a crossfade stopped at 0.4.
		_m.volume = _volume;
		if (!_restart && _m.clip == _clip && _m.isPlaying)
			return;
		_m.clip = _clip;
		_m.loop = true;
		if (_clip != null)
			_m.Play();
		else
			_m.Stop();
	}

	void StopMusicRoutine()
	{
		if (co_music != null)
			StopCoroutine(co_music);
		co_music = null;
	}

	IEnumerator PlayMusicAfter(AudioClip _clip, float _delay, bool _restart)
	{
		yield return new WaitForSeconds(_delay);
		// The coroutine is ending, so the handle is cleared before playback starts.
		co_music = null;
		StartMusic(_clip, _restart, f_musicVolume);
	}

	IEnumerator CrossFade(AudioClip _clip)
	{
		// With f_fadeTime 1, the old clip fades out over 0.5 s and the new one fades in over 1 s.
		if (audioSource_music.isPlaying)
			yield return Fade(audioSource_music, 0f, f_fadeTime * 0.5f);
		// The restart is forced at volume 0 so the new clip rises from silence.
		StartMusic(_clip, true, 0f);
		yield return Fade(audioSource_music, f_musicVolume, f_fadeTime);
		co_music = null;
	}

	static IEnumerator Fade(AudioSource _source, float _to, float _duration)
	{
		float _from = _source.volume;
		// With a duration of 0 the loop is skipped and the volume jumps to the target. The null
		// check covers a source destroyed during the fade.
		for (float t = 0f; t < _duration; t += Time.unscaledDeltaTime)
		{
			if (_source == null)
				yield break;
			_source.volume = Mathf.Lerp(_from, _to, t / _duration);
			yield return null;
		}
		if (_source != null)
			_source.volume = _to;
	}

	static IEnumerator FadeAndStop(AudioSource _source, float _duration)
	{
		yield return Fade(_source, 0f, _duration);
		if (_source != null)
			_source.Stop();
	}

	void ApplyMute()
	{
		// A source stays muted while either the player's switch is off or a temporary mute is set.
		audioSource_music.mute = !IsMusicOn || b_tempMuteBGM;
		audioSource_SFX.mute = !IsSoundOn || b_tempMuteSFX;
	}

	void Awake()
	{
		// A later instance leaves the first one as the singleton. Sources that are not assigned in
		// the Inspector are added here.
		if (s_instance == null)
			s_instance = this;
		if (audioSource_music == null)
		{
			audioSource_music = gameObject.AddComponent<AudioSource>();
			audioSource_music.loop = true;
		}
		if (audioSource_SFX == null)
			audioSource_SFX = gameObject.AddComponent<AudioSource>();
		ApplyMute();
	}
}
