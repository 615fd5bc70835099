/*
 * Shows one tile per level for the current theme. Levels up to the player's highest are clickable
 * and open the info view, while higher levels show a placeholder instead. Unlocked levels not yet
 * seen get a "new" marker. l_btns, l_tiles, l_unknown and l_new are read at the same index, with
 * index i standing for level i+1.
 */
using UnityEngine;
using System.Collections.Generic;

public class GalleryComponent : GenericMenuViewComponent {
	public Color col_locked;

	public List<GenericMenuViewBtn> l_btns;
	public List<TileView> l_tiles;
	public List<GameObject> l_unknown;
	public List<GameObject> l_new;

	[Space(20)]
	public GenericMenuViewBtn btn_close;

	GalleryComponent UI;

	public List<Sprite> _sprs = new List<Sprite>();

	protected override void OnBeginShow() {
		base.OnBeginShow();

		string theme = ThemeController.Instance.s_theme;
		for(int i = 0; i < l_btns.Count; i++) {
			// level is a fresh local in each pass, so each lambda captures its own number.
			// Capturing i would give every button the value i has after the loop.
			int level = i+1;

			if(level <= PlayerData.Instance.GetCurrentHighestLevel(theme))
				l_btns[i].SetCallback(()=> {
					// Info is filled before its view is added, so it opens already showing this
					// level.
					UIController.Instance.comp_gallery_info.Init(level);
					UIController.Instance.AddViewOnTop(UIView.Gallery_Info, true);
				});

			l_btns[i].GetComponent<Collider>().enabled = level <= PlayerData.Instance.GetCurrentHighestLevel(theme);
			l_tiles[i].gameObject.SetActive(level <= PlayerData.Instance.GetCurrentHighestLevel(theme));
			l_unknown[i].gameObject.SetActive(level > PlayerData.Instance.GetCurrentHighestLevel(theme));

			// The marker shows only for unlocked levels; GalleryInfoComponent.Init marks a level
			// as seen.
			l_new[i].gameObject.SetActive(!PlayerData.HasSeenBuilding(level, theme) && level <= PlayerData.Instance.GetCurrentHighestLevel(theme));
		}

		btn_close.SetCallback(UIController.Instance.Back);
	}


	public void LateUpdate() {
		if(!isShowing)
			return;

		if(UIController.Instance.LateUpdate_BackBtn(UIView.Gallery))
			UIController.Instance.Back();
	}

	[ContextMenu("Convert all")]
	void d_debug() {
		// Replaces each child UI2DSprite's sprite with the entry in _sprs that has the same name,
		// then resizes it to that sprite.
		UI2DSprite[] sprs = transform.GetComponentsInChildren<UI2DSprite>(true);
		for(int i = 0; i < sprs.Length; i++) {
			UI2DSprite _spr = sprs[i];

			Sprite _spr2d = _sprs.Find(__x=>__x.name == _spr.sprite2D.name);

			_spr.sprite2D = _spr2d;
			_spr.MakePixelPerfect();
		}
	}
}
