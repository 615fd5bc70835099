/*
 * Presents a survival result in two steps: first the final standings, then a reward box whose
 * sprite and gift depend on the local player's place. Init must run before the view shows, because
 * it stores the place and player count, decides how many places to reveal and resets every tween.
 * OnFinishShow reveals the names one by one from last place upward, then enables the next button.
 * The first press runs ShowTreasure, which moves the local player's row, hides the others, opens
 * the box and rebinds next to return home.
 */
using Ixnonia;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class MPComponent_SurvResult : GenericMenuViewComponent
{
	[Space(20)]
	public List<UILabel> l_names;
	public List<UISprite> l_colors;
	public List<UITweenerAnimation> l_anims_names;
	public List<UILabel> l_lbl_place;
	public List<UITweenerAnimation> l_anims_place;

	[Space(20)]
	public UITweenerAnimation anim_box;
	public UISprite spr_box;

	public UITweenerAnimation anim_gift;
	public UISprite spr_gift;
	public UILabel lbl_gift;

	[Space(20)]
	public GenericMenuViewBtn btn_next;

	/// <summary>
	/// Local player's finishing place, where 1 is first.
	/// </summary>
	int i_self_place = 0;
	/// <summary>
	/// Number of places revealed, counted upward from last place. For example, with 4 players place
	/// 3 gives 4 - 3 + 1 = 2, so places 4 and 3 show; places 1 and 2 reveal all 4.
	/// </summary>
	int i_shown_place = 0;
	int i_total_players;

	public void Init(int _place, int _totalPlayers, List<PlayerState> _players)
	{
		i_self_place = _place;
		i_total_players = _totalPlayers;
		i_shown_place = 0;
		if(i_self_place <= 2)
		{
			i_shown_place = _totalPlayers;
		}
		else
		{
			i_shown_place = _totalPlayers - i_self_place + 1;
		}
		// visible
		for(int i = 0; i < 4; i++)
		{
			// Row i holds place i + 1 and shows only if that place exists and lies in the revealed
			// range. With 4 players and 2 revealed, only rows 2 and 3 show.
			l_anims_names[i].gameObject.SetActive(i_shown_place >= _totalPlayers - i && _totalPlayers > i);
			l_lbl_place[i].gameObject.SetActive(i_shown_place >= _totalPlayers - i && _totalPlayers > i);
		}
		for(int i = 0; i < 4; i++)
		{
			l_names[i].enabled = false;
			l_colors[i].enabled = false;
		}
		for(int i = 0; i < i_shown_place; i++)
		{
			if(_totalPlayers - i - 1 < 0)
			{
				continue;
			}
			l_names[_totalPlayers - i - 1].enabled = true;
			// The last entry of _players fills the last place, so the list is read as ordered from
			// first to last place, with at least i_shown_place entries.
			l_names[_totalPlayers - i - 1].text = _players[_players.Count - 1 - i].s_name;
			l_colors[_totalPlayers - i - 1].enabled = true;
			l_colors[_totalPlayers - i - 1].color = GameUtils.PlayerIndexToColor(_players[_players.Count - 1 - i].i_index);
		}
		if(i_self_place == 1)
		{
			spr_box.spriteName = "treasure_gold";
		}
		else if (i_self_place == 2)
		{
			spr_box.spriteName = "treasure_silver";
		}
		else if (i_self_place == 3)
		{
			spr_box.spriteName = "treasure_bronze";
		}
		else if (i_self_place == 4)
		{
			spr_box.spriteName = "treasure_stone";
		}
		// Places 1 to 3 get the removestone icon with count 1; any other place gets the currency
		// icon with count 200.
		if(i_self_place <= 3)
		{
			spr_gift.spriteName = "removestone_button_icon";
			lbl_gift.text = "X 1";
		}
		else
		{
			spr_gift.spriteName = "currency";
			lbl_gift.text = "X 200";
		}
		// reset
		for(int i = 0; i < l_anims_names.Count; i++)
		{
			l_anims_names[i].Reset("Show", false);
		}
		for(int i = 0; i < l_anims_place.Count; i++)
		{
			l_anims_place[i].Reset("Hide", false);
			l_anims_place[i].Reset("Move", false);
		}
		anim_box.Reset("Show", false);

		anim_gift.Reset("Show", false);

		anim.Reset("nextBtn", false);
	}

	protected override void OnFinishShow()
	{
		base.OnFinishShow();

		float f_firstDelay = l_anims_names[0].Duration("Show");
		// The next button waits until the last name starts plus one show duration. With 3 places
		// and a 0.4 s duration, the names start at 0.05, 0.1 and 0.15 s and the button at 0.05 +
		// 0.15 + 0.4 = 0.6 s.
		float f_delay = 0.05f + i_shown_place * 0.05f + f_firstDelay;
		for(int i = 0; i < i_shown_place; i++)
		{
			int id = i;
			DOTween.Sequence().AppendInterval(0.05f + 0.05f * i).AppendCallback(delegate ()
			{
				l_anims_names[i_total_players - id - 1].Play("Show", true, true);
			});
		}
		DOTween.Sequence().AppendInterval(f_delay).AppendCallback(delegate ()
		{
			anim.Play("nextBtn", true, true);
			btn_next.SetCallback(delegate()
			{
				// Clears the callback first so that a second press cannot run ShowTreasure twice.
				btn_next.SetCallback(delegate(){});
				ShowTreasure();
			});
		});
	}

	void ShowTreasure()
	{
		anim.Play("nextBtn", false, true);
		float f_firstDelay = l_anims_names[0].Duration("Move");
		for(int i = 0; i < i_shown_place; i++)
		{
			int id = i;
			if(!l_anims_names[i_total_players - id - 1].gameObject.activeSelf)
			{
				continue;
			}

			// The row for place total - id moves when it is the local player's place; every other
			// revealed row hides.
			if(i_self_place == i_total_players - id)
			{
				l_anims_names[i_total_players - id - 1].Play("Move", true, true);
				l_anims_place[i_total_players - id - 1].Play("Move", true, true);
			}
			else
			{
				l_anims_names[i_total_players - id - 1].Play("Hide", true, true);
				l_anims_place[i_total_players - id - 1].Play("Hide", true, true);
			}
		}

		// Steps run in order: wait one move duration, show the box, pause 0.5 s, open it, show the
		// gift, then show next, which now returns home.
		DOTween.Sequence()
			.AppendInterval(f_firstDelay)
			.Append(DOTweenUtil.DOPlayTweenAnimation(anim_box, "Show", true, true, false))
			.AppendInterval(0.5f)
			.Append(DOTweenUtil.DOPlayTweenAnimation(anim_box, "OpenTreasure", true, true, false))
			.Append(DOTweenUtil.DOPlayTweenAnimation(anim_gift, "Show", true, true, false))
			.AppendCallback(delegate()
			{
				anim.Play("nextBtn", true, true);
				btn_next.SetCallback(delegate ()
				{
					UIController.Instance.ResultMP_Home();
				});
			});
	}

	#region DEBUG

	[ContextMenu("Debug")]
	void d_debug()
	{
	}

	#endregion
}
