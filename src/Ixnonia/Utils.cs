using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Audio;

namespace Ixnonia {

	/// <summary>
	/// Small helpers shared by the game's scripts. The ones called on a Transform or a List are
	/// extension methods; Callback is a plain static here, since the global GenericUtils holds the
	/// Action.Callback() extension.
	/// </summary>
	public static class Utils {

		#region objects

		/// <summary>Sets the object active only when its own state differs; a null object is skipped.</summary>
		public static void SetActive(GameObject _go, bool _b) {
			if (_go != null && _go.activeSelf != _b) {
				_go.SetActive(_b);
			}
		}

		public static void Enable(this Behaviour _b, bool _enabled) {
			if (_b != null && _b.enabled != _enabled) {
				_b.enabled = _enabled;
			}
		}

		/// <summary>Puts the child under the parent at local position 0 (and rotation identity, scale 1 unless told otherwise).</summary>
		public static void SetParentAndResetLocalTransform(this Transform _parent, Transform _child, bool _resetRotation = true, bool _resetScale = true) {
			_child.SetParent(_parent, false);
			_child.localPosition = Vector3.zero;
			if (_resetRotation) {
				_child.localRotation = Quaternion.identity;
			}
			if (_resetScale) {
				_child.localScale = Vector3.one;
			}
		}

		/// <summary>A copy of the prefab under the parent with a reset local transform; activated unless asked not to (the prefab may be a hidden template).</summary>
		public static T InstantiateTo<T>(this Transform _parent, T _prefab, bool _activate = true) where T : Component {
			T _copy = UnityEngine.Object.Instantiate(_prefab, _parent, false);
			SetParentAndResetLocalTransform(_parent, _copy.transform);
			if (_activate) {
				_copy.gameObject.SetActive(true);
			}
			return _copy;
		}

		public static void SetLayerRecursively(GameObject _go, int _layer) {
			if (_go == null) {
				return;
			}
			_go.layer = _layer;
			foreach (Transform _child in _go.transform) {
				SetLayerRecursively(_child.gameObject, _layer);
			}
		}

		/// <summary>Restarts every particle system on the object and below it.</summary>
		public static void PlayPS(GameObject _go) {
			if (_go == null) {
				return;
			}
			SetActive(_go, true);
			ParticleSystem[] _l = _go.GetComponentsInChildren<ParticleSystem>();
			for (int i = 0; i < _l.Length; i++) {
				_l[i].Stop(false);
				_l[i].Clear(false);
				_l[i].Play(false);
			}
		}

		public static void SetAudioMixedGroup(AudioSource _source, AudioMixerGroup _group) {
			if (_source != null) {
				_source.outputAudioMixerGroup = _group;
			}
		}

		#endregion

		#region callbacks

		public static void Callback(Action _a) {
			if (_a != null) {
				_a();
			}
		}

		public static void Callback<T>(Action<T> _a, T _arg) {
			if (_a != null) {
				_a(_arg);
			}
		}

		public static void Callback<T1, T2>(Action<T1, T2> _a, T1 _arg1, T2 _arg2) {
			if (_a != null) {
				_a(_arg1, _arg2);
			}
		}

		/// <summary>An NGUI event list (onChange, onSubmit) holding the one callback.</summary>
		public static List<EventDelegate> GetCallback(EventDelegate.Callback _callback) {
			return new List<EventDelegate>() { new EventDelegate(_callback) };
		}

		#endregion

		#region NGUI

		/// <summary>Stops the tween and leaves it sampled at the factor (0 = start, 1 = end).</summary>
		public static void ResetTween(UITweener _twn, float _factor = 0f) {
			if (_twn == null) {
				return;
			}
			_twn.ResetToBeginning();
			_twn.tweenFactor = _factor;
			_twn.Sample(_factor, false);
			_twn.enabled = false;
		}

		/// <summary>Plays the tween from its start in the given direction.</summary>
		public static void ResetAndPlay(UITweener _twn, bool _forward = true) {
			if (_twn == null) {
				return;
			}
			ResetTween(_twn, _forward ? 0f : 1f);
			_twn.Play(_forward);
		}

		/// <summary>Width follows the sprite's own aspect at the current height.</summary>
		public static void SetSpriteWidthByAspect(this UISprite _spr) {
			if (_spr == null) {
				return;
			}
			UISpriteData _data = _spr.GetAtlasSprite();
			if (_data != null && _data.height > 0) {
				_spr.width = Mathf.RoundToInt(_spr.height * (float)_data.width / _data.height);
			}
		}

		public static void ResetScroll(UIPanel _panel) {
			if (_panel == null) {
				return;
			}
			UIScrollView _scroll = _panel.GetComponent<UIScrollView>();
			if (_scroll != null) {
				_scroll.ResetPosition();
			}
		}

		public static IEnumerator ResetScrollNextFrame(UIPanel _panel) {
			yield return null;
			ResetScroll(_panel);
		}

		/// <summary>Scrolls so that the grid's item at the index sits in the middle of the scroll view.</summary>
		public static void CenterGridItemWithPanel(UIGrid _grid, int _index, UIScrollView _scroll) {
			if (_grid == null || _scroll == null) {
				return;
			}
			List<Transform> _items = _grid.GetChildList();
			if (_index < 0 || _index >= _items.Count) {
				return;
			}
			UIPanel _panel = _scroll.panel;
			Vector3[] _corners = _panel.worldCorners;
			Vector3 _center = (_corners[0] + _corners[2]) * 0.5f;
			Transform _pt = _panel.cachedTransform;
			Vector3 _offset = _pt.InverseTransformPoint(_items[_index].position) - _pt.InverseTransformPoint(_center);
			if (!_scroll.canMoveHorizontally) {
				_offset.x = 0f;
			}
			if (!_scroll.canMoveVertically) {
				_offset.y = 0f;
			}
			_offset.z = 0f;
			_scroll.MoveRelative(-_offset);
			_scroll.RestrictWithinBounds(true);
		}

		#endregion

		#region collections

		public static void AddIfNotContained<T>(List<T> _l, T _item) {
			if (!_l.Contains(_item)) {
				_l.Add(_item);
			}
		}

		/// <summary>A shuffled copy; the list itself is left as it is.</summary>
		public static List<T> Shuffle<T>(this List<T> _l) {
			List<T> _ret = new List<T>(_l);
			for (int i = _ret.Count - 1; i > 0; i--) {
				int j = UnityEngine.Random.Range(0, i + 1);
				T _t = _ret[i];
				_ret[i] = _ret[j];
				_ret[j] = _t;
			}
			return _ret;
		}

		/// <summary>Adds _count distinct random items of the list to _picked (all of them when the list is shorter).</summary>
		public static void PickFromList<T>(this List<T> _l, int _count, ref List<T> _picked) {
			List<T> _shuffled = Shuffle(_l);
			for (int i = 0; i < _count && i < _shuffled.Count; i++) {
				_picked.Add(_shuffled[i]);
			}
		}

		/// <summary>One item, drawn with the weights (one per item, in the same order).</summary>
		public static T PickFromList<T>(List<float> _chances, List<T> _items) {
			float _total = 0f;
			for (int i = 0; i < _chances.Count; i++) {
				_total += _chances[i];
			}
			float _r = UnityEngine.Random.value * _total;
			int _last = -1;
			for (int i = 0; i < _chances.Count && i < _items.Count; i++) {
				if (_chances[i] <= 0f) {
					continue;
				}
				_last = i;
				if (_r < _chances[i]) {
					return _items[i];
				}
				_r -= _chances[i];
			}
			return _last >= 0 ? _items[_last] : default(T);
		}

		public static List<R> DictionaryToList<K, V, R>(this Dictionary<K, V> _d, Func<K, V, R> _f) {
			List<R> _ret = new List<R>(_d.Count);
			foreach (KeyValuePair<K, V> _kvp in _d) {
				_ret.Add(_f(_kvp.Key, _kvp.Value));
			}
			return _ret;
		}

		/// <summary>Keyed and valued by the functions; a repeated key keeps the last item.</summary>
		public static Dictionary<K, V> ListToNonStringDictionary<T, K, V>(this List<T> _l, Func<T, K> _key, Func<T, V> _value) {
			Dictionary<K, V> _ret = new Dictionary<K, V>();
			for (int i = 0; i < _l.Count; i++) {
				_ret[_key(_l[i])] = _value(_l[i]);
			}
			return _ret;
		}

		/// <summary>Keyed by the function; a repeated key keeps the last item.</summary>
		public static Dictionary<K, V> ListToDictionary<K, V>(List<V> _l, Func<V, K> _key) {
			Dictionary<K, V> _ret = new Dictionary<K, V>();
			for (int i = 0; i < _l.Count; i++) {
				_ret[_key(_l[i])] = _l[i];
			}
			return _ret;
		}

		#endregion

		#region seeded draws

		// The draws of a saved sequence: the value at (seed, pos) is fixed, so a draw can be shown
		// again until AdvanceRandom moves the position on.
		static int SeededRoll(int _seed, int _pos, int _total) {
			unchecked {
				uint _h = (uint)_seed * 0x9E3779B1u ^ (uint)_pos * 0x85EBCA77u;
				_h ^= _h >> 15;
				_h *= 0x2C1B3C6Du;
				_h ^= _h >> 12;
				_h *= 0x297A2D39u;
				_h ^= _h >> 15;
				return (int)(_h % (uint)_total);
			}
		}

		static int SeededIndex(int _seed, int _pos, List<int> _chances) {
			int _total = 0;
			for (int i = 0; i < _chances.Count; i++) {
				_total += Math.Max(0, _chances[i]);
			}
			if (_total <= 0) {
				return 0;
			}
			int _r = SeededRoll(_seed, _pos, _total);
			for (int i = 0; i < _chances.Count; i++) {
				if (_chances[i] <= 0) {
					continue;
				}
				if (_r < _chances[i]) {
					return i;
				}
				_r -= _chances[i];
			}
			return _chances.Count - 1;
		}

		/// <summary>Moves the sequence to its next draw.</summary>
		public static void AdvanceRandom(ref int _seed, ref int _pos, List<int> _chances) {
			_pos++;
		}

		/// <summary>The item of the current draw of the sequence, weighted by the chances; the sequence does not move.</summary>
		public static T PickFromListFromSeed<T>(ref int _seed, ref int _pos, List<int> _chances, List<T> _items) {
			return _items[SeededIndex(_seed, _pos, _chances)];
		}

		public static void LogListFromSeed<T>(int _seed, int _pos, List<int> _chances, List<T> _items) {
			string _s = "seed " + _seed + " pos " + _pos + ":";
			for (int i = 0; i < _items.Count; i++) {
				_s += " " + _items[i] + "(" + (i < _chances.Count ? _chances[i] : 0) + ")";
			}
			Debug.Log(_s + " -> " + _items[SeededIndex(_seed, _pos, _chances)]);
		}

		#endregion

		#region numbers, time and text

		public static int RoundToInt(float _f) {
			return Mathf.RoundToInt(_f);
		}

		/// <summary>Dots per centimetre for one dot per inch.</summary>
		public const float dpi2pcm = 1f / 2.54f;

		public static float Pixel2CM(float _px) {
			float _dpi = Screen.dpi > 0f ? Screen.dpi : 160f;
			return _px / (_dpi * dpi2pcm);
		}

		static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static double DateTimeToUnixTimestamp(DateTime _dt) {
			return (_dt.ToUniversalTime() - epoch).TotalSeconds;
		}

		public static DateTime UnixTimeStampToDateTime_Local(double _t) {
			return epoch.AddSeconds(_t).ToLocalTime();
		}

		/// <summary>"m:ss", or "h:mm:ss" from an hour up.</summary>
		public static string SecondsToString(double _sec) {
			TimeSpan _ts = TimeSpan.FromSeconds(Math.Max(0d, Math.Ceiling(_sec)));
			if (_ts.TotalHours >= 1d) {
				return string.Format("{0}:{1:00}:{2:00}", (int)_ts.TotalHours, _ts.Minutes, _ts.Seconds);
			}
			return string.Format("{0}:{1:00}", _ts.Minutes, _ts.Seconds);
		}

		/// <summary>Whole minutes and seconds, "mm:ss".</summary>
		public static string TimeSpanToMinString(TimeSpan _ts) {
			if (_ts < TimeSpan.Zero) {
				_ts = TimeSpan.Zero;
			}
			return string.Format("{0:00}:{1:00}", (int)_ts.TotalMinutes, _ts.Seconds);
		}

		/// <summary>The language's own name, for a LocalizationController language key.</summary>
		public static string LangToLabel(string _lang) {
			switch (_lang) {
			case LocalizationController.ENGLISH: return "English";
			case LocalizationController.CHINESE_TRAD: return "繁體中文";
			case LocalizationController.CHINESE_SIM: return "简体中文";
			case LocalizationController.SPANISH: return "Español";
			case LocalizationController.GERMAN: return "Deutsch";
			case LocalizationController.FRENCH: return "Français";
			case LocalizationController.JAPANESE: return "日本語";
			case LocalizationController.PORTUGUESE: return "Português";
			case LocalizationController.RUSSIAN: return "Русский";
			case LocalizationController.KOREAN: return "한국어";
			case LocalizationController.INDONESIAN: return "Bahasa Indonesia";
			case LocalizationController.BRAZILIAN: return "Português (Brasil)";
			case LocalizationController.THAI: return "ไทย";
			default: return _lang;
			}
		}

		/// <summary>Suffix of the localized title sprites: Chinese ones have their own, every other language uses the plain (English) sprite.</summary>
		public static string LangToSuffix(string _lang) {
			if (_lang == LocalizationController.CHINESE_SIM) {
				return "_cn";
			}
			if (_lang == LocalizationController.CHINESE_TRAD) {
				return "_tw";
			}
			return string.Empty;
		}

		/// <summary>A name has visible text, at most _maxLength characters and no control characters.</summary>
		public static bool NameValidation(string _s, int _maxLength) {
			if (string.IsNullOrEmpty(_s) || _s.Trim().Length == 0 || _s.Length > _maxLength) {
				return false;
			}
			for (int i = 0; i < _s.Length; i++) {
				if (char.IsControl(_s[i])) {
					return false;
				}
			}
			return true;
		}

		/// <summary>Logs a long text in pieces short enough for the device log.</summary>
		public static void LongLog(string _s) {
			const int _chunk = 1000;
			for (int i = 0; i < _s.Length; i += _chunk) {
				Debug.Log(_s.Substring(i, Math.Min(_chunk, _s.Length - i)));
			}
		}

		#endregion

		#region json

		/// <summary>Reads the key into the value when it is present and not null; returns whether it did.</summary>
		public static bool UpdateValueFromJson<T>(JObject _j, string _key, ref T _value) {
			if (_j == null) {
				return false;
			}
			JToken _t = _j[_key];
			if (_t == null || _t.Type == JTokenType.Null) {
				return false;
			}
			_value = _t.ToObject<T>();
			return true;
		}

		#endregion
	}
}
