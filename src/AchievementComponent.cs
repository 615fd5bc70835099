/*
 * Shows a scrollable grid of achievement items, one view for each profile that
 * AchievementController holds, cached by profile key. On each show it rebuilds every view when the
 * cached keys no longer match the controller's profiles, and otherwise refreshes the existing
 * views in place. After showing, it scrolls to the first achievement in l_order whose current
 * progress meets its requirement. Other code can mark a single item as claimed or get the world
 * position of its reward button, and LateUpdate passes the platform back button to UIController.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AchievementComponent : GenericMenuViewComponent {
	[Space(20)]
	public UIScrollView scroll_item = null;
	public UIPanel panel_item = null;
	public UIGrid grid_item = null;
	public AchievementItemView prefab_item = null;

	public GenericMenuViewBtn btn_back = null;

	public int i_centerIndex = 0;

	//	=====

	Dictionary<string, AchievementItemView> d_items = new Dictionary<string, AchievementItemView>();

	//	=====

	//	Unity Live

	protected override void OnBeginShow() {
		base.OnBeginShow();

		btn_back.SetCallback(UIController.Instance.Back);

		// -1 means no index has been found yet. FullReset or Refresh sets it to the first l_order
		// index whose current value is at least i_req, and OnFinishShow skips centering while it
		// is still -1.
		i_centerIndex = -1;

		// A rebuild is needed when a profile key has no view or the counts differ, for example
		// when views are left over for keys that are gone. Refresh indexes d_items directly, so it
		// only runs when every key is present.
		bool _b_reset = false;
		foreach (KeyValuePair<string, AchievementProfile> _pair in AchievementController.Instance.d_profiles) {
			if (!d_items.ContainsKey(_pair.Key)) {
				_b_reset = true;
			}
		}
		if (d_items.Count != AchievementController.Instance.d_profiles.Count) {
			_b_reset = true;
		}
		if (_b_reset) {
			FullReset();
		}
		else {
			Refresh();
		}

		grid_item.Reposition();
	}

	protected override void OnFinishShow() {
		base.OnFinishShow();
		if (i_centerIndex != -1) {
			Ixnonia.Utils.CenterGridItemWithPanel(grid_item, i_centerIndex, scroll_item);
		}
	}

	//	=====

	public void ClaimedAchievement(string _s) {
		if (d_items.ContainsKey(_s)) {
			d_items[_s].Refresh(d_items[_s].profile, true);
		}
	}

	public Vector3 TrailPosition(string _s) {
		if (d_items.ContainsKey(_s)) {
			return d_items[_s].btn_reward.transform.position;
		}
		// Unknown keys give the origin instead of throwing.
		return Vector3.zero;
	}

	//	=====

	public void FullReset() {
		d_items.Clear();

		prefab_item.gameObject.SetActive(false);
		NGUITools.DestroyChildren(grid_item.transform);
		// Views are created in l_order order, so grid children follow that order. Entries with no
		// profile are skipped.
		for (int i = 0; i < AchievementController.l_order.Length; i ++) {
			AchievementProfile _profile = AchievementController.Instance.GetProfile(AchievementController.l_order[i]);
			int _current = AchievementController.Instance.GetCurrent(AchievementController.l_order[i]);
			if (_profile == null) { continue;}
			if (i_centerIndex == -1) {
				if (_current >= _profile.i_req) {
					i_centerIndex = i;
				}
			}
			AchievementItemView _component = Ixnonia.Utils.InstantiateTo(grid_item.transform, prefab_item);
			_component.Refresh(_profile, false);
			// Views are keyed by the profile's s_key, which is the key that ClaimedAchievement and
			// TrailPosition look up.
			d_items[_profile.s_key] = _component;
		}
	}

	public void Refresh() {
		for (int i = 0; i < AchievementController.l_order.Length; i ++) {
			AchievementProfile _profile = AchievementController.Instance.GetProfile(AchievementController.l_order[i]);
			int _current = AchievementController.Instance.GetCurrent(AchievementController.l_order[i]);
			if (_profile == null) { continue;}
			if (i_centerIndex == -1) {
				if (_current >= _profile.i_req) {
					i_centerIndex = i;
				}
			}
			// Throws KeyNotFoundException if the key has no view. OnBeginShow avoids this by
			// running FullReset first in that case.
			AchievementItemView _component = d_items[_profile.s_key];
			_component.Refresh(_profile, false);
		}
	}

	//	=====

	private void LateUpdate() {
		if (!isShowing)
			return;
		if (UIController.Instance == null)
			return;
		
		if (UIController.Instance.LateUpdate_BackBtn(UIView.Achievement)) {
			UIController.Instance.Back();
		}
	}

	[ContextMenu("Debug")]
	private void d_debug() {
		Ixnonia.Utils.CenterGridItemWithPanel(grid_item, i_centerIndex, scroll_item);
	}
}
