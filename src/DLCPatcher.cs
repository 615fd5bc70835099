/*
 * Holds DLC metadata in serializable records and loads named assets through DLCLoadedBundle, which
 * reads from one of two sources. One source is an AssetBundle whose main asset is a JSON manifest;
 * the other is a folder under Resources. Call exactly one Init method before Load, because the
 * Init method chosen sets the flag that decides which source Load reads from.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;

[System.Serializable]
public class DLCBundle
{
	public int i_version;
	public string s_relativePath;

	public List<string> l_assets = new List<string>();

	public DLCBundle()
	{
	}

	public void addListeners()
	{
	}

	public void removeListeners()
	{
	}

	void Awake()
	{
	}

	void Start()
	{
		addListeners();
	}

	void OnDestroy()
	{
		removeListeners();
	}

	void Update()
	{
	}

	[ContextMenu("Debug")]
	void d_debug ()
	{
	}
}

[System.Serializable]
public class DLCEntry
{
	public int i_version;
	public string s_relativePath;
	public uint u_crc;

	public DLCEntry()
	{
	}

	public void addListeners()
	{
	}

	public void removeListeners()
	{
	}

	void Awake()
	{
	}

	void Start()
	{
		addListeners();
	}

	void OnDestroy()
	{
		removeListeners();
	}

	void Update()
	{
	}

	[ContextMenu("Debug")]
	void d_debug ()
	{
	}
}

[System.Serializable]
public class DLCLoadedBundle
{
	public AssetBundle assetBundle;
	public string s_localPath;
	bool m_b_isLocal;

	public List<string> l_assets = new List<string>();

	public DLCLoadedBundle()
	{
	}

	public void InitFromAssetBundle(AssetBundle _assetBundle)
	{
		assetBundle = _assetBundle;
		m_b_isLocal = false;

		// The bundle's main asset must be a TextAsset containing DLCBundle JSON; a missing or
		// non-text main asset makes this line throw.
		DLCBundle _bundle = Newtonsoft.Json.JsonConvert.DeserializeObject<DLCBundle> (
			(_assetBundle.mainAsset as TextAsset).text);

		// Clearing first means initializing again replaces the asset list instead of appending to
		// it.
		l_assets.Clear ();

		for (int i = 0; i < _bundle.l_assets.Count; i++) {
			// Only the bare name is kept, so "DLC/Sprites/hero.png" is stored as "hero"; Load must
			// be given names in that form.
			l_assets.Add (System.IO.Path.GetFileNameWithoutExtension (_bundle.l_assets [i]));
		}
	}

	public void InitFromLocalPath(string _s_localFullResourcesPathForDLC, string _s_localFullPathForThisDLC)
	{
		// Strips the Resources root, so "/Game/Assets/Resources" and
		// "/Game/Assets/Resources/Pack1" give "Pack1", the prefix for Resources.Load. The asset
		// list is left as it is, and Load checks names against it in both modes.
		s_localPath = _s_localFullPathForThisDLC.Replace (_s_localFullResourcesPathForDLC + "/", string.Empty);

		m_b_isLocal = true;
	}

	public Object Load(string _asset)
	{
		// The name check runs before either source is used, so an unlisted name returns null and
		// never reaches the bundle or Resources.
		if (!l_assets.Contains (_asset)) {
			DebugLog.LogError ("Bundle does not contain: " + _asset);
			return null;
		}

		if (!m_b_isLocal) {
			return assetBundle.LoadAsset (_asset);
		} else {
			// Resources.Load takes a path relative to a Resources folder with no extension, such
			// as "Pack1/hero".
			return Resources.Load(s_localPath + "/" + _asset);
		}
	}
}
