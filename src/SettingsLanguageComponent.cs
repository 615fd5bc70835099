/*
 * Rebuilds the language picker every time it is shown. One button per entry of
 * Localization.knownLanguages is cloned from a prefab into the grid and kept in d_btns by language
 * key. Picking a button sets that language, refreshes which button is marked current and goes back
 * one view.
 */
using UnityEngine;
using System.Collections.Generic;

public class SettingsLanguageComponent : GenericMenuViewComponent {
	[Space(20)]
	public SettingsLanguageBtn prefab_btn;
	public UIGrid grid;
	public UIPanel panel;

	[Space(20)]
	public GenericMenuViewBtn btn_close;

	[Space(20)]
	public bool b_ru;
	public Dictionary<string, SettingsLanguageBtn> d_btns = new Dictionary<string, SettingsLanguageBtn>();
	#region monobehaviour

	#endregion

	#region override
	protected override void OnBeginShow ()
	{
		base.OnBeginShow ();
		NGUITools.DestroyChildren (grid.transform);
		d_btns.Clear ();
		prefab_btn.gameObject.SetActive (false);
		for(int i = 0; i < Localization.knownLanguages.Length; ++i)
		{
			// Declared inside the loop, so each click callback captures its own language rather
			// than the last one.
			string _s = Localization.knownLanguages[i];

			string _lbl = Ixnonia.Utils.LangToLabel (_s);

			SettingsLanguageBtn _btn = Ixnonia.Utils.InstantiateTo <SettingsLanguageBtn> (
				grid.transform,
				prefab_btn);
			// A repeated language key replaces the earlier dictionary entry, though the earlier
			// button stays in the grid.
			d_btns [_s] = _btn;
			_btn.Init (_s, _lbl, () => 
			{
				LocalizationController.Instance.SetCurrentLanguage (_s);
				UpdateElements();
				UIController.Instance.Back();
			});
		}
		UpdateElements ();
		grid.repositionNow = true;
		btn_close.SetCallback (UIController.Instance.Back);
		Ixnonia.Utils.ResetScroll (panel);
	}

	private void UpdateElements()
	{
		foreach (SettingsLanguageBtn _b in d_btns.Values) 
		{
			_b.UpdateElements(Localization.language == _b.lang);
		}
	}
	#endregion
	
	void LateUpdate()
	{
		if (!isShowing) 
			return;
		
		if(UIController.Instance.LateUpdate_BackBtn(UIView.Settings_Language))
		{
			UIController.Instance.Back();
		}
	}
	[ContextMenu("Debug")]
	private void d_debug()
	{
	}
}
