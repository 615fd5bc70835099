/*
 * Runs the multiplayer character selection screen. Slot indexes 0 to 3 map to character IDs, and
 * the chosen ID drives the highlight, description label, portrait texture and description object.
 * OnBeginShow wires the buttons and restores the last selected character without animation. The
 * public button starts a public match through the connection tester and switches to the search
 * view.
 */
using Ixnonia;
using System.Collections.Generic;
using UnityEngine;

public class MPComponent_Start : GenericMenuViewComponent
{
	[Space(20)]
	public GenericMenuViewBtn btn_public;
	public GenericMenuViewBtn btn_back;

	[Space(20)]
	public List<Texture2D> l_tex;
	public List<GameObject> l_desc;

	[Space(20)]
	public List<GenericMenuViewBtn> l_btns;
	public List<GameObject> l_selected;

	public UITexture tex_char;
	public UITweener twn_char;
	public UILabel lbl_char_desc;

	[Space(20)]
	public UIInput input_name;
	public GenericMenuViewBtn btn_name;

	protected override void OnBeginShow()
	{
		base.OnBeginShow();

		btn_public.SetCallback(delegate
		{
			PUNConnectionTester.Instance.PUN_Public(string.Empty, string.Empty, null);
			UIController.Instance.MP_StartSearch();
		});
		btn_back.SetCallback(delegate
		{
			UIController.Instance.Title_ReturnMP();
		});
		for(int i = 0; i < l_btns.Count; i++)
		{
			// Copies the loop index so each callback keeps its own slot rather than the final
			// value of i.
			int id = i;
			l_btns[i].SetCallback(delegate
			{
				Select(GetID(id), true);
			});
		}

		// An ID that matches no character leaves all highlights off, an empty description and a
		// null texture.
		Select(UIController_MP.Instance.s_lastSelectedChar, false);

		input_name.onChange = Utils.GetCallback(delegate
		{
		});
		input_name.onSubmit = Utils.GetCallback(delegate
		{
		});
		btn_name.SetCallback(delegate
		{
			// Moves UI focus to the name input so it starts taking keystrokes.
			UICamera.selectedObject = input_name.gameObject;
		});
	}

	protected override void OnFinishShow()
	{
		base.OnFinishShow();
	}

	public void Select(string _ID, bool _animate = false)
	{
		// Highlights are matched to characters by list position through GetID, so l_selected and
		// l_desc must follow GetID's order of indexes 0 to 3.
		for(int i = 0; i < l_selected.Count; i++)
		{
			l_selected[i].gameObject.SetActive(GetID(i) == _ID);
		}
		lbl_char_desc.text = GetDesc(_ID);
		if (_animate)
		{
			Utils.ResetAndPlay(twn_char, true);
		}
		tex_char.mainTexture = GetTexture(_ID);
		for(int i = 0; i < l_desc.Count; i++)
		{
			l_desc[i].gameObject.SetActive(GetID(i) == _ID);
		}
	}

	/// <summary>
	/// Returns fixed text for each of the four character IDs, or an empty string for any other ID.
	/// </summary>
	public string GetDesc(string _s)
	{
		if(_s == Chars.wolverine)
		{
			return "消除自己 2 級及以下的建築物  \n(發動條件: 築成 lv 7 建設) (己方炸彈不會在自己場地倒數)";
		}
		if(_s == Chars.flash)
		{
			return "令所有對手 3 秒內操控方向倒轉  \n(發動條件: 築成 lv 7 建設)";
		}
		if(_s == Chars.catwoman)
		{
			return "獲得一塊石頭  (發動條件: 築成 lv 7 建設)\n給所有對手 1 塊石頭  (發動條件: 每消滅 10 層石頭)";
		}
		if(_s == Chars.joker)
		{
			return "放置一枚計時炸彈到下家場地，倒數完結時爆出 4 塊石頭\n(發動條件: 築成 lv 7 建設)";
		}
		return string.Empty;
	}

	/// <summary>
	/// Maps slot index 0 to 3 to a character ID; any other index, including negatives, yields an
	/// empty string.
	/// </summary>
	public string GetID(int _i)
	{
		if(_i == 0)
		{
			return Chars.wolverine;
		}
		if(_i == 1)
		{
			return Chars.flash;
		}
		if(_i == 2)
		{
			return Chars.catwoman;
		}
		if(_i == 3)
		{
			return Chars.joker;
		}
		return string.Empty;
	}

	/// <summary>
	/// Indexes l_tex in the same order as GetID, so l_tex needs at least four textures in that
	/// order; an unknown ID gives null.
	/// </summary>
	public Texture2D GetTexture(string _s)
	{
		if(Chars.wolverine == _s)
		{
			return l_tex[0];
		}
		if(Chars.flash == _s)
		{
			return l_tex[1];
		}
		if(Chars.catwoman == _s)
		{
			return l_tex[2];
		}
		if(Chars.joker == _s)
		{
			return l_tex[3];
		}
		return null;
	}

	#region DEBUG

	[ContextMenu("Debug")]
	void d_debug()
	{
	}

	#endregion
}
