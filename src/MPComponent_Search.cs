/*
 * Shows the multiplayer waiting screen. While visible, it shows the number of joined players as
 * four slots, shows the start button only to a host before the match begins, and shows the cancel
 * button after one second. OnBeginShow wires the start and cancel buttons and resets every slot to
 * empty. Update then drives the slots each frame from the multiplayer controller's player list.
 */
using Ixnonia;
using System.Collections.Generic;
using UnityEngine;

public class MPComponent_Search : GenericMenuViewComponent
{
	[Space(20)]
	public UILabel lbl_msg;

	[Space(20)]
	public GenericMenuViewBtn btn_start;
	public GenericMenuViewBtn btn_cancel;

	[Space(20)]
	public List<GameObject> go_empty;
	public List<GameObject> go_joined;
	public List<UITweenerAnimation> twn_joined;

	/// <summary>
	/// Seconds since showing began. It is reset in both show callbacks, so the cancel button stays
	/// hidden for the first second after showing finishes.
	/// </summary>
	float f_elaspedTime = 0f;

	protected override void OnBeginShow()
	{
		base.OnBeginShow();
		f_elaspedTime = 0f;

		btn_start.SetCallback(delegate
		{
			PUNConnectionTester.Instance.PUN_Start();
		});
		btn_cancel.SetCallback(delegate
		{
			PUNConnectionTester.Instance.PUN_Disconnect();
			UIController.Instance.MP_CancelSearch();
		});

		for(int i = 0; i < go_empty.Count; i++)
		{
			go_empty[i].SetActive(true);
		}
		for(int i = 0; i < go_joined.Count; i++)
		{
			go_joined[i].SetActive(false);
		}
	}

	protected override void OnFinishShow()
	{
		base.OnFinishShow();
		f_elaspedTime = 0f;
	}

	public override void Update()
	{
		base.Update();

		if(!isShowing)
		{
			return;
		}
		// The start button is shown only while this client is host and the match has not started;
		// every other case hides it.
		if (PUNConnection.Instance.b_isHost && !GameController.Instance.gc_multiplayer.b_started)
		{
			btn_start.gameObject.SetActive(true);
		}
		else
		{
			btn_start.gameObject.SetActive(false);
		}
		// Label
		int i_count = GameController.Instance.gc_multiplayer.l_players.Count;
		if(i_count > 0)
		{
			lbl_msg.text = string.Format("Waiting Players...({0})", i_count);
			// Assumes go_empty, go_joined and twn_joined each hold at least four entries. With 2
			// players, slots 0 and 1 show as joined and slots 2 and 3 as empty.
			for(int i = 0; i < 4; i++)
			{
				if(i_count > i)
				{
					go_empty[i].SetActive(false);
					// The join tween plays only when a slot turns from hidden to shown, so it does
					// not restart every frame.
					if(!go_joined[i].activeSelf)
					{
						go_joined[i].SetActive(true);
						twn_joined[i].Play("animation_0", true, true);
					}
				}
				else
				{
					go_empty[i].SetActive(true);
					go_joined[i].SetActive(false);
				}
			}
		}
		else
		{
			lbl_msg.text = string.Format("Waiting Players...");
			for(int i = 0; i < 4; i++)
			{
				go_empty[i].SetActive(true);
				go_joined[i].SetActive(false);
			}
		}
		// Button cancel
		f_elaspedTime += Time.deltaTime;
		if(f_elaspedTime > 1f)
		{
			btn_cancel.gameObject.SetActive(true);
		}
		else
		{
			btn_cancel.gameObject.SetActive(false);
		}
	}

	#region DEBUG

	[ContextMenu("Debug")]
	void d_debug()
	{
	}

	#endregion
}
