/*
 * Detail view for one gallery level. Init clears the table and places a copy of that level's tile
 * prefab in it. It fills the name, region and description from localization keys built from the
 * level and the lowercased theme, and records the building as seen. GalleryComponent calls Init
 * before showing this view.
 */
using UnityEngine;
using System.Collections.Generic;

public class GalleryInfoComponent : GenericMenuViewComponent {
	[Space(20)]
	public List<TileView> l_prefabs;

	[Space(20)]
	public UITable table;
	public UILabel lbl_name;
	public UILabel lbl_region;
	public UILabel lbl_desc;
	public UIPanel panel_scroll;

	[Space(20)]
	public GenericMenuViewBtn btn_close;

	public int i_level;

	[Space(20)]
	public UIButtonColors btn_info;
	bool b_archi;

	public List<Sprite> _sprs = new List<Sprite>();

	public void Init(int _level) {
		i_level = _level;

		// Clearing first keeps only one tile in the table when Init runs again for another level.
		NGUITools.DestroyChildren(table.transform);

		// Prefabs are indexed from zero while levels start at 1, so level 1 uses l_prefabs[0].
		TileView _tile = Instantiate(l_prefabs[_level-1]) as TileView;
		Ixnonia.Utils.SetParentAndResetLocalTransform(table.transform, _tile.transform, true, true);

		// The copy is shown in its day look with its component disabled, so it stays a still
		// picture.
		_tile.SetNight(false);
		_tile.enabled = false;

		table.repositionNow = true;

		// With level 3 and theme "Forest", the key is "building_desc_3_forest".
		lbl_desc.text = Localization.Get("building_desc_" + _level + "_" + ThemeController.Instance.s_theme.ToLower());
		lbl_name.text = Localization.Get("building_name_" + _level + "_" + ThemeController.Instance.s_theme.ToLower());

		btn_close.SetCallback(UIController.Instance.Back);

		btn_info.gameObject.SetActive(false);

		lbl_region.text = Localization.Get("building_region_" + _level + "_" + ThemeController.Instance.s_theme.ToLower());

		// This clears the "new" marker GalleryComponent shows for this level.
		PlayerData.SetSeenBuilding(_level, ThemeController.Instance.s_theme);

		b_archi = false;
	}

	public void LateUpdate() {
		if(!isShowing)
			return;

		if(UIController.Instance.LateUpdate_BackBtn(UIView.Gallery_Info)) {
			UIController.Instance.Back();
		}
	}

	protected override void OnBeginShowStartTweens() {
		base.OnBeginShowStartTweens();

		// On each show the scroll goes back to its start and the scrollbars are updated for the
		// new content.
		if(panel_scroll != null) {
			Ixnonia.Utils.ResetScroll(panel_scroll);
			panel_scroll.GetComponent<UIScrollView>().UpdateScrollbars(true);
		}
	}

	[ContextMenu("Convert all")]
	void d_debug() {
		UI2DSprite[] sprs = transform.GetComponentsInChildren<UI2DSprite>(true);
		for(int i = 0; i < sprs.Length; i++) {
			UI2DSprite _spr = sprs[i];

			Sprite _spr2d = _sprs.Find(__x=>__x.name == _spr.sprite2D.name);

			_spr.sprite2D = _spr2d;
		}
	}
}
