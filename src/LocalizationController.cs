/*
 * Chooses and applies the UI language for the Localization system, which reads its strings from a
 * CSV TextAsset. Awake destroys any extra controller and sets Instance. Start then calls
 * InitLanguage, which hands Localization the CSV bytes. It applies the language saved in
 * PlayerData, or falls back to simplified Chinese. Applying a language sets Localization.language
 * and raises OnLocalizationUpdate. Helpers map the device language to one of the constants and
 * check a name against Localization.knownLanguages, falling back to English.
 */
using Ixnonia;
using System.Collections.Generic;
using System;
using UnityEngine;

public class LocalizationController : MonoBehaviour
{
  /// <summary>
  /// These strings are compared exactly with Localization.knownLanguages in ValidateLanguage.
  /// </summary>
  public const string ENGLISH = "english";
  public const string CHINESE_TRAD = "t.chinese";
  public const string CHINESE_SIM = "s.chinese";
  public const string SPANISH = "spanish";
  public const string GERMAN = "german";
  public const string FRENCH = "french";
  public const string JAPANESE = "japanese";
  public const string PORTUGUESE = "brazilian portuguese";
  public const string RUSSIAN = "russian";
  public const string KOREAN = "korean";
  public const string INDONESIAN = "indonesian";
  public const string BRAZILIAN = "brazilian";
  public const string THAI = "thai";

  public static Action OnLocalizationUpdate;

  public TextAsset csv;

  [Space(20)]
  public string debugLanguage;

  public static LocalizationController Instance { get; private set; }

  public void InitLanguage()
  {
    if (csv == null)
    {
      return;
    }

    // The path argument is ignored; every load request gets the same CSV bytes.
    Localization.loadFunction = (__p) =>
    {
      return csv.bytes;
    };

    // in case it's getting set before initialization
    string overrideLanguage = PlayerData.Instance.s_lang;

    // A saved language is applied directly, skipping SetCurrentLanguage's early return and save.
    if (!string.IsNullOrEmpty(overrideLanguage))
    {
      ApplyLanguage(overrideLanguage);
    }
    else
    {
      // set default language to s.chinese
      SetCurrentLanguage(CHINESE_SIM);
    }
  }

  // set current language settings
  public void SetCurrentLanguage(string _language, bool _overwriteDefault = false)
  {
    // Compares against the saved language, not Localization.language. If s_lang is "english", a
    // call with "english" changes nothing, whatever is showing.
    if (PlayerData.Instance.s_lang == _language)
    {
      return;
    }

    // Only this path writes the choice to PlayerData.
    if (_overwriteDefault)
    {
      PlayerData.Instance.s_lang = _language;
      PlayerData.SaveAndWrite();
    }

    ApplyLanguage(_language);
  }

  void ApplyLanguage(string _language)
  {
    // set localization language parameter
    Localization.language = _language;

    if (OnLocalizationUpdate != null)
    {
      OnLocalizationUpdate();
    }
  }

  public string GetCurrentDeviceLanguage()
  {
    // Generic Chinese maps to traditional, and unlisted languages map to English. BRAZILIAN is
    // never returned here.
    switch (Application.systemLanguage)
    {
      case SystemLanguage.English:
        return ENGLISH;
      case SystemLanguage.ChineseTraditional:
      case SystemLanguage.Chinese:
        return CHINESE_TRAD;
      case SystemLanguage.ChineseSimplified:
        return CHINESE_SIM;
      case SystemLanguage.Spanish:
        return SPANISH;
      case SystemLanguage.German:
        return GERMAN;
      case SystemLanguage.French:
        return FRENCH;
      case SystemLanguage.Japanese:
        return JAPANESE;
      case SystemLanguage.Portuguese:
        return PORTUGUESE;
      case SystemLanguage.Russian:
        return RUSSIAN;
      case SystemLanguage.Korean:
        return KOREAN;
      case SystemLanguage.Indonesian:
        return INDONESIAN;
      case SystemLanguage.Thai:
        return THAI;
      default:
        return ENGLISH;
    }
  }

  public string ValidateLanguage(string language)
  {
    // Any name missing from the known languages becomes ENGLISH.
    List<string> existing_languages = new List<string>(Localization.knownLanguages);
    if (!existing_languages.Contains(language))
    {
      return ENGLISH;
    }
    return language;
  }

  public void addListeners()
  {
  }

  public void removeListeners()
  {
  }

  void Awake()
  {
    // The count includes this object, so a value above one means another controller exists. This
    // one is destroyed before it can set Instance.
    if (FindObjectsOfType(typeof(LocalizationController)).Length > 1)
    {
      Debug.LogWarning("More than 1 LocalizationController. Destroy");
      DestroyImmediate(gameObject);
      return;
    }
    Instance = this;
  }

  void Start()
  {
    addListeners();

    InitLanguage();
  }

  void OnDestroy()
  {
    removeListeners();
    // Clears Instance only if it points at this object, so destroying a duplicate leaves the live
    // controller in place.
    if (Instance == this)
    {
      Instance = null;
    }
  }

  void Update()
  {
  }

  [ContextMenu("Debug")]
  void d_debug()
  {
  }
}
