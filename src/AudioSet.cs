/*
 * Registers named audio clips from two inspector lists into lookup maps and offers static calls
 * that play, fetch, fade or mute them through AudioController. Awake keeps the object alive across
 * scene loads and builds both maps once. OnEnable records the instance that every static call
 * reads. Most lookups return quietly when no instance is set or the name is unknown. Two
 * context-menu methods edit the SFX list in the editor.
 */
using Ixnonia;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioSet : MonoBehaviour
{
  public List<AudioClass> audioClass;
  public List<AudioClass> bgmAudioClass;

  /// <summary>
  /// Keyed by AudioClass.name and filled only in init, so entries added to audioClass after Awake
  /// are not looked up.
  /// </summary>
  private Dictionary<string, AudioClip> audioMaps = new Dictionary<string, AudioClip>();
  private Dictionary<string, AudioClip> bgmAudioMaps = new Dictionary<string, AudioClip>();
  /// <summary>
  /// Set in OnEnable, so the most recently enabled AudioSet is the one the static methods use.
  /// </summary>
  private static AudioSet _Instance = null;

  public static int d_lastTF;
  public static bool d_disableSFX;

  // 原AudioController的静态属性
  public static float volume_SFX { get { return AudioController.GetInstance().audioSource_SFX.volume; } }
  public static float volume_BGM { get { return AudioController.GetInstance().audioSource_music.volume; } }

  //--------STATIC CONFIGS------------
  [Space(50)]
  public string _s_removeSFX;
  [Space(20)]
  public List<AudioClip> l_addToSFX;
  //--------STATIC CONFIGS------------

  void Awake()
  {
    DontDestroyOnLoad(gameObject);
    init();
  }

  void OnEnable()
  {
    _Instance = this;
  }

  void init()
  {
    // The first entry for a name wins and later ones are only logged; two BGM entries named
    // "title" keep the first clip.
    for (int i = 0; i < bgmAudioClass.Count; i++)
    {
      if (!bgmAudioMaps.ContainsKey(bgmAudioClass[i].name))
      {
        bgmAudioMaps.Add(bgmAudioClass[i].name, bgmAudioClass[i].audioClip);
      }
      else
      {
        DebugLog.Log("Duplicated audio name: " + bgmAudioClass[i].name);
      }
    }
    for (int i = 0; i < audioClass.Count; i++)
    {
      if (!audioMaps.ContainsKey(audioClass[i].name))
      {
        audioMaps.Add(audioClass[i].name, audioClass[i].audioClip);
      }
      else
      {
        DebugLog.Log("Duplicated audio name: " + audioClass[i].name);
      }
    }
  }

  void Start()
  {

  }

  // BGM Logic -upgraded from AudioController
  public static void playBGM(String name, bool restartIfPlaying)
  {
    // An unknown name or a missing instance ends the call without playing anything.
    if (_Instance == null || !_Instance.bgmAudioMaps.ContainsKey(name)) { return; }
    AudioController.PlayMusic(_Instance.bgmAudioMaps[name], restartIfPlaying);
  }

  public static void playBGMDelayed(String name, float _delay, bool restartIfPlaying)
  {
    if (_Instance == null || !_Instance.bgmAudioMaps.ContainsKey(name)) { return; }
    AudioController.PlayMusicDelayed(_Instance.bgmAudioMaps[name], _delay, restartIfPlaying);
  }

  public static void stopBGM()
  {
    AudioController.StopMusic();
  }

  // SFX Logic -upgraded from AudioController
  public static void playGenericSFX()
  {
    playSFX("sfx_genericBtn");
  }

  public static void playSFX(String name)
  {
    if (_Instance == null || !_Instance.audioMaps.ContainsKey(name)) { return; }
    // This flag is checked only here; playSFXDelayed plays regardless of it.
    if (d_disableSFX) { return; }
    AudioController.PlayOneShot(_Instance.audioMaps[name]);
  }

  /// <summary>
  /// Must be started with StartCoroutine. The name is checked before the wait, and the clip is
  /// fetched from the instance after it.
  /// </summary>
  public static IEnumerator playSFXDelayed(String name, float _delay)
  {
    if (_Instance == null || !_Instance.audioMaps.ContainsKey(name)) { yield break; }
    yield return new WaitForSeconds(_delay);
    AudioController.PlayOneShot(_Instance.audioMaps[name]);
  }

  public static void setSFXAndPlay(String name)
  {
    // Indexes the map directly, so the name must exist and an instance must be set. It replaces
    // the clip on the shared SFX source.
    AudioController.GetInstance().audioSource_SFX.clip = AudioSet._Instance.audioMaps[name];
    AudioController.GetInstance().audioSource_SFX.Play();
  }

  public static void FadeInLoopSFX(AudioSource audioS, String name)
  {
    if (_Instance == null) { return; }
    // Only the instance is checked here; the name must already be in audioMaps.
    AudioController.FadeInLoopSFX(audioS, _Instance.audioMaps[name]);
  }

  public static void FadeOutLoopSFX(AudioSource audioS)
  {
    AudioController.FadeOutLoopSFX(audioS);
  }

  public static void MuteAudioSetting()
  {
    // Mutes both channels together; ReturnAudioSetting undoes both.
    AudioController.TempMuteBGM(true);
    AudioController.TempMuteSFX(true);
  }

  public static void ReturnAudioSetting()
  {
    AudioController.TempMuteBGM(false);
    AudioController.TempMuteSFX(false);
  }

  public static AudioClip getBGM(String name)
  {
    // Returns null rather than throwing for an unknown name.
    if (_Instance == null || !_Instance.bgmAudioMaps.ContainsKey(name)) { return null; }
    return _Instance.bgmAudioMaps[name];
  }

  public static AudioClip getSFX(String name)
  {
    if (_Instance == null || !_Instance.audioMaps.ContainsKey(name)) { return null; }
    return _Instance.audioMaps[name];
  }

  [ContextMenu("Remove SFX")]
  public void RemoveSFX()
  {
    // Removes every entry whose name equals _s_removeSFX, not just the first.
    audioClass.RemoveAll(
      (__x) =>
      {
        return __x.name == _s_removeSFX;
      }
    );
  }

  [ContextMenu("Add list to SFX")]
  public void d_AddSFX()
  {
    // No duplicate check happens here; init logs duplicates on the next Awake. Replace drops every
    // "sfx_" in the clip name, so a clip "sfx_click" is listed as "click".
    for (int i = 0; i < l_addToSFX.Count; i++)
    {
      AudioClass __class = new AudioClass()
      {
        name = l_addToSFX[i].name.Replace("sfx_", string.Empty),
        audioClip = l_addToSFX[i],
      };
      audioClass.Add(__class);
    }
  }
}
