/*
 * Menu component that passes its show and hide hooks straight to the base class.
 */
using UnityEngine;

public class CPComponent : GenericMenuViewComponent {
	protected override void OnBeginShow() {
		base.OnBeginShow();
	}

	protected override void OnBeginHide() {
		base.OnBeginHide();
	}

	[ContextMenu("Debug")]
	void d_debug() {
		
	}
}
