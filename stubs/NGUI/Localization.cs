// Stand-in for NGUI's Localization: texts by key from a CSV of KEY,language1,language2,... in the chosen language.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
	/// Returns the bytes of the asset at path ("Localization" for the CSV).
	public delegate byte[] LoadFunction(string path);

	public static LoadFunction loadFunction;

	static Dictionary<string, string[]> mDictionary = new Dictionary<string, string[]>();
	static string[] mLanguages;
	static LoadFunction mLoadedWith;
	static string mLanguage;
	static int mIndex = -1;

	/// Languages of the CSV's first row, in column order (read through loadFunction on first use).
	public static string[] knownLanguages
	{
		get { Load(); return mLanguages ?? new string[0]; }
	}

	/// The chosen language: the one saved in PlayerPrefs "Language", else the first column.
	/// Setting a known language switches to it, saves it and sends "OnLocalize" to the active objects.
	public static string language
	{
		get
		{
			if (Load() && mLanguage == null)
			{
				string saved = PlayerPrefs.GetString("Language", mLanguages[0]);
				Select(System.Array.IndexOf(mLanguages, saved) >= 0 ? saved : mLanguages[0]);
			}
			return mLanguage ?? PlayerPrefs.GetString("Language", "English");
		}
		set
		{
			if (!Load() || System.Array.IndexOf(mLanguages, value) < 0)
			{
				Debug.LogWarning("Localization: unknown language " + value);
				return;
			}
			Select(value);
			PlayerPrefs.SetString("Language", value);
			foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
				go.SendMessage("OnLocalize", SendMessageOptions.DontRequireReceiver);
		}
	}

	static void Select(string lang)
	{
		mLanguage = lang;
		mIndex = System.Array.IndexOf(mLanguages, lang);
	}

	/// The text of key in the chosen language (the first language's when that cell is empty), else key.
	public static string Get(string key)
	{
		if (key == null) return null;
		string lang = language;
		string[] vals;
		if (lang == null || !mDictionary.TryGetValue(key, out vals)) return key;
		string s = mIndex >= 0 && mIndex < vals.Length ? vals[mIndex] : null;
		if (string.IsNullOrEmpty(s) && vals.Length > 0) s = vals[0];
		return s;
	}

	public static bool Exists(string key)
	{
		Load();
		return key != null && mDictionary.ContainsKey(key);
	}

	/// Loads the CSV as soon as loadFunction gives it, and again when a new loadFunction is set
	/// (a new boot), which also reads the saved language again.
	static bool Load()
	{
		if (mLanguages != null && mLoadedWith == loadFunction) return true;
		byte[] bytes = loadFunction != null ? loadFunction("Localization") : null;
		if (bytes == null || !LoadCSV(bytes)) return mLanguages != null;
		mLoadedWith = loadFunction;
		mLanguage = null;
		mIndex = -1;
		return true;
	}

	public static bool LoadCSV(TextAsset asset) { return asset != null && LoadCSV(asset.bytes); }

	/// Replaces the dictionary with the CSV's rows; keeps the chosen language if the CSV has it.
	public static bool LoadCSV(byte[] bytes)
	{
		List<List<string>> rows = ParseCSV(Encoding.UTF8.GetString(bytes));
		if (rows.Count == 0 || rows[0].Count < 2) return false;

		mLanguages = rows[0].GetRange(1, rows[0].Count - 1).ToArray();
		mDictionary = new Dictionary<string, string[]>();
		for (int r = 1; r < rows.Count; ++r)
		{
			List<string> row = rows[r];
			if (row.Count == 0 || string.IsNullOrEmpty(row[0])) continue;
			string[] vals = new string[mLanguages.Length];
			for (int i = 0; i < vals.Length; ++i)
				vals[i] = i + 1 < row.Count ? row[i + 1].Replace("\\n", "\n") : "";
			mDictionary[row[0]] = vals;
		}
		if (mLanguage != null && System.Array.IndexOf(mLanguages, mLanguage) >= 0) Select(mLanguage);
		else { mLanguage = null; mIndex = -1; }
		return true;
	}

	/// Fields split by commas, rows by line ends; a quoted field may hold commas, line ends and "" for a quote.
	static List<List<string>> ParseCSV(string text)
	{
		List<List<string>> rows = new List<List<string>>();
		List<string> row = new List<string>();
		StringBuilder field = new StringBuilder();
		bool quoted = false;
		int i = text.Length > 0 && text[0] == '\uFEFF' ? 1 : 0;
		for (; i < text.Length; ++i)
		{
			char c = text[i];
			if (quoted)
			{
				if (c != '"') field.Append(c);
				else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); ++i; }
				else quoted = false;
			}
			else if (c == '"') quoted = true;
			else if (c == ',') { row.Add(field.ToString()); field.Length = 0; }
			else if (c == '\r' || c == '\n')
			{
				if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') ++i;
				row.Add(field.ToString()); field.Length = 0;
				rows.Add(row);
				row = new List<string>();
			}
			else field.Append(c);
		}
		if (field.Length > 0 || row.Count > 0) { row.Add(field.ToString()); rows.Add(row); }
		return rows;
	}
}
