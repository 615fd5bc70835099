/*
 * One entry in the language list. Init stores the language key and sets its caption and click
 * callback, and UpdateElements switches its look depending on whether it is the current language.
 */
using UnityEngine;

public class SettingsLanguageBtn : MonoBehaviour {
	public UISprite spr;
	public UILabel lbl;
	public GenericMenuViewBtn btn;
	public string lang;

	#region monobehaviour
	void Awake () 
	{
	
	}
	
	void Start() 
	{
		addListeners ();
	}

	void OnDestroy()
	{
		removeListeners ();
	}
	#endregion
	
	#region // add/remove
	public void addListeners() 
	{
	
	}
	
	public void removeListeners() 
	{
	
	}
	#endregion

	#region out
	public void Init(string _lang, string _lbl, System.Action _a_callback)
	{
		lbl.text = _lbl;
		lang = _lang;
		btn.SetCallback (_a_callback);
	}

	/// <summary>
	/// The current language gets the first sprite and a disabled collider, so it cannot be clicked
	/// again; every other entry stays clickable.
	/// </summary>
	public void UpdateElements(bool _b_active)
	{
		if (_b_active) 
		{
			spr.spriteName = "btn_gen_3_1_enable";
			btn.GetComponent<Collider>().enabled = false;
		}
		else
		{
			spr.spriteName = "btn_gen_3_2_enable";
			btn.GetComponent<Collider>().enabled = true;
		}
	}
	#endregion

	void Update () 
	{
	
	}

	[ContextMenu("Debug")]
	private void d_debug()
	{
	}
}
