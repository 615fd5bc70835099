// Stand-in for the cross-promotion service (CrossPromotionViewController): there are no promoted games here, so no panel
// shows; it logs what it was asked, and a panel asked to show reports itself disabled. It takes the game's own enums
// CrossPromotionViewState and CrossPromotionViewBtnType (Enum.cs), so the game's project compiles this folder.
using System;
using System.Collections;
using UnityEngine;

public class CrossPromotionViewController
{
	public static Action OnCPPanelHidden;
	public static Action OnCPPanelDisabled;

	static readonly CrossPromotionViewController s_instance = new CrossPromotionViewController();

	public static CrossPromotionViewController GetInstance() { return s_instance; }

	/// <summary>
	/// A coroutine: one frame later the panel reports hidden (HideCP) or disabled (any other state).
	/// </summary>
	public IEnumerator setCPState(CrossPromotionViewState _state, bool _animated, bool _force = false)
	{
		Debug.Log("Cross-promotion (not here): state " + _state);
		yield return null;

		Action _a = _state == CrossPromotionViewState.HideCP ? OnCPPanelHidden : OnCPPanelDisabled;
		if (_a != null)
			_a();
	}

	public void clickedViewBtn(CrossPromotionViewBtnType _btn)
	{
		Debug.Log("Cross-promotion (not here): button " + _btn);
		if (OnCPPanelHidden != null)
			OnCPPanelHidden();
	}
}
