/*
 * Shows one multiplayer participant. Init stores the ID and name and hides the crown, SetRank
 * shows or hides the crown, and UsedPower plays the "Power" animation for every power type.
 */
using UnityEngine;

public class StatusView_mp : MonoBehaviour {
	public UILabel lbl_name;
	public UISprite spr_power;
	public GameObject go_crown;
	public UITweenerAnimation anim;

	/// <summary>
	/// Identifier set by Init; this class only stores it.
	/// </summary>
	public string ID;
	#region monobehaviour
	void Awake () {
	
	}
	
	void Start () {
		addListeners ();
	}


	void OnDestroy()
	{
		removeListeners ();
	}
	#endregion
	
	#region // add/remove
	public void addListeners() {
	
	}
	
	public void removeListeners() {
	
	}
	#endregion
	#region out
	public void Init(string _ID, string _name)
	{
		ID = _ID;
		lbl_name.text = _name;
		go_crown.SetActive (false);
	}

	public void UpdateName(string _name)
	{
		lbl_name.text = _name;
	}

	public void SetRank(bool _first)
	{
		go_crown.SetActive (_first);
	}

	public void UsedPower(GC.GC_Power.Type _type)
	{
		anim.Play ("Power", true, true);
	}

	#endregion
	void Update () {
	
	}

	[ContextMenu("Debug")]
	private void d_debug()
	{
	}
}
