/*
 * When shown, switches CrossPromotionViewController to its full-screen state, then waits for its
 * panel to be hidden or disabled and goes back one view. The back button counts as choosing
 * StayApp.
 */
using UnityEngine;

public class CPQuitComponent : GenericMenuViewComponent {
	protected override void OnBeginShow() {
		base.OnBeginShow();

		// The coroutine is run on DebugTestUIController's instance rather than on this component.
		DebugTestUIController.Instance.StartCoroutine(CrossPromotionViewController.GetInstance().setCPState(CrossPromotionViewState.FullScreenCP, true));

		CrossPromotionViewController.OnCPPanelHidden += _OnCPClosed;
		CrossPromotionViewController.OnCPPanelDisabled += _OnCPClosed;
	}

	void LateUpdate() {
		if(!isShowing)
			return;

		if(UIController.Instance.LateUpdate_BackBtn(UIView.CP_Quit)) {
			CrossPromotionViewController.GetInstance().clickedViewBtn(CrossPromotionViewBtnType.StayApp);
		}
	}

	/// <summary>
	/// Both handlers are removed first, so whichever event fires second does not call Back again.
	/// </summary>
	void _OnCPClosed() {
		CrossPromotionViewController.OnCPPanelHidden -= _OnCPClosed;
		CrossPromotionViewController.OnCPPanelDisabled -= _OnCPClosed;

		UIController.Instance.Back();
	}

	[ContextMenu("Debug")]
	void d_debug() {
		
	}
}
