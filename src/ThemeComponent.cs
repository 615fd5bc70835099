/*
 * Presents the theme list in two modes. InitAsFree offers every released theme for free selection.
 * Init offers unlocked themes for selection and locked ones for purchase with IAP or coins, plus a
 * buy-all button unless all themes are owned. Themes missing from GameSettings.themes are shown as
 * coming soon in both modes, and each choice is forwarded to a UIController method.
 */
using UnityEngine;
using System.Collections.Generic;

public class ThemeComponent : GenericMenuViewComponent {
	public UIPanel panel;
	public UIGrid grid;
	public UILabel lbl_title;

	public List<ThemeComponent_Btn> l_btns;
	public ThemeComponent_Btn btn_buyAll;

	public GameObject go_free;

	[Space(20)]
	public Transform trans_panel_org;
	public Transform trans_top;
	public Transform trans_bottom;

	#region
	public void InitAsFree()
	{
		lbl_title.text = Localization.Get ("startSelectingTheme");

		for(int i = 0; i < l_btns.Count; ++i)
		{
			// Each callback captures this loop-local copy, so every button forwards its own theme
			// name.
			string _theme = l_btns [i].s_theme;

			if (!GameSettings.themes.Contains (_theme))
				l_btns [i].InitSoon ();
			else
			l_btns[i].InitSelect(() => 
			{
				SelectThemeFree(_theme);
			});

		}

		Ixnonia.Utils.SetActive (go_free, true);
		btn_buyAll.gameObject.SetActive (false);

		grid.repositionNow = true;
	}

	public void Init()
	{
		lbl_title.text = Localization.Get ("selectingTheme");

		for(int i = 0; i < l_btns.Count; ++i)
		{
			string _theme = l_btns [i].s_theme;

			if (!GameSettings.themes.Contains (_theme))
				l_btns [i].InitSoon ();
			else if (PlayerData.Instance.IsThemeUnlocked (_theme)) 
				l_btns [i].InitSelect (() => 
				{
					SelectTheme (_theme);
				});
			else
				l_btns[i].InitBuy(() => 
				{
					BuyWithIap(_theme);
				},
				() =>
				{
					BuyWithCoin(_theme);
				});

		}

		Ixnonia.Utils.SetActive (go_free, false);

		if (!PlayerData.Instance.b_allTheme) 
		{
			btn_buyAll.gameObject.SetActive(true);
			btn_buyAll.InitBuyAll (BuyAll);
		}
		else
		{
			btn_buyAll.gameObject.SetActive(false);
		}

		grid.repositionNow = true;
	}

	/// <summary>
	/// Calls Bought on every button before Init reassigns each button's mode from the updated
	/// unlock state.
	/// </summary>
	public void BoughtTheme()
	{
		for(int i = 0; i < l_btns.Count; ++i)
		{
			l_btns[i].Bought ();
		}
		Init ();
	}
	#endregion

	#region override
	protected override void OnBeginShow ()
	{
		base.OnBeginShow ();
		Ixnonia.Utils.ResetScroll (panel);
	}

	protected override void OnBeginShowStartTweens ()
	{
		base.OnBeginShowStartTweens ();

		// Fits the clip region between trans_top and trans_bottom in trans_panel_org's local
		// space. For example, a top y of 300 and a bottom y of -200 give a center y of 50 and a
		// height of 500, while x and width are kept.
		Vector3 _topPos = trans_panel_org.InverseTransformPoint (trans_top.position);
		Vector3 _bottomPos = trans_panel_org.InverseTransformPoint (trans_bottom.position);

		Vector3 _center = (_topPos + _bottomPos) * 0.5f;

		float _size = _topPos.y - _bottomPos.y;

		panel.baseClipRegion = new Vector4(panel.baseClipRegion.x, _center.y, panel.baseClipRegion.z, _size);
	}
	#endregion

	void SelectThemeFree(string _s)
	{
		UIController.Instance.Theme_UnlockFree(_s);
	}

	void SelectTheme(string _s)
	{
		UIController.Instance.Theme_Change (_s);
	}

	void BuyWithIap(string _s)
	{
		UIController.Instance.Theme_Buy_IAP (_s);
	}

	void BuyWithCoin(string _s)
	{
		UIController.Instance.Theme_Buy_Coin (_s);
	}

	void BuyAll()
	{
		UIController.Instance.Theme_Buy_All ();
	}
	
	public void LateUpdate()
	{
		// This handler has no isShowing check: the back key removes the top view whenever
		// UIController reports it for UIView.Theme.
		if(UIController.Instance!=null && UIController.Instance.LateUpdate_BackBtn (UIView.Theme))
		{
			UIController.Instance.RemoveViewOnTop ();
		}
	}
}
