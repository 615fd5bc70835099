/*
 * Drives the in-game overlay of the tile puzzle: score, high score and coin readouts, the power-up
 * buttons with their free-use and cost badges, a confirm panel for powers that need a target cell,
 * a step-by-step tutorial, and keyboard shortcuts. Init sets it up for single-player or
 * multiplayer, and b_mp then decides which parts of Update and LateUpdate run. Targeted powers
 * share one pattern: the GameController power check passes, a confirm handler subscribes to
 * InputController.OnCellSelected, and each selected cell rebinds the confirm and cancel buttons
 * until one of them unsubscribes and closes the panel; only confirm resumes play.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Ixnonia;

public class GameComponent : GenericMenuViewComponent
{
	public TileViewController view;

	[Space(20)]
	public bool b_mp;

	[Space(20)]
	public GameObject go_sp_TL;

	public GameObject go_sp_BL, go_sp_B;

	[Space(20)]
	public GenericMenuViewBtn btn_ufo;


	public UILabel lbl_score;

	/// <summary>
	/// Last score written to the label. Update compares it with the live score each frame and
	/// tweens the label only when they differ. i_hscore and i_coins follow the same pattern.
	/// </summary>
	public int i_score;

	public TweenLabel twn_score;


	public UILabel lbl_hscore;

	public int i_hscore;

	public TweenLabel twn_hscore;



	public UILabel lbl_coins;

	public GenericMenuViewBtn btn_coins;

	public TweenLabel twn_coins;

	public int i_coins;

	[Space(20)]
	public GameObject go_double_coin;

	public UILabel lbl_double_coin;

	public GameObject ps_double_coin_start;

	public GameObject ps_double_coin_end;

	[Space(20)]
	public UIButtonColors btn_showLevel;

	public Transform trans_showLevel_sp, trans_showLevel_mp;


	[Space(20)]
	public GameObject go_tutorial;

	public UILabel lbl_tutorial;

	public GameObject go_tut1, go_tut2;


	[Space(20)]
	public Color col_avail;

	public Color col_unavail;

	public GameObject go_power;

	public DebugTestUIPowerBtn btn_rewind, btn_remove, btn_remove2, btn_upgrade;

	[Space(20)]
	public bool b_confirm;

	public GameObject go_confirm;

	public GenericMenuViewBtn btn_confirm, btn_confirm_cancel;

	[Space(20)]
	public GameObject go_desc_remove;

	public GameObject go_desc_select;

	public UISprite spr_desc_select;

	public UILabel lbl_desc_select;

	[Space(20)]
	public GC.GC_Power.Type currentType;

	public bool currentFree;


	[Space(20)]
	public float f_nonGemAutoUpdateInterval;

	[Space(50)]
	public bool b_showTutorial;

	public bool b_backAfterTutorial;

	public int i_tutorialStep;

	/// <summary>
	/// With a total of 3, the steps run from 0 to 2. Moves advance through steps 0 and 1, and from
	/// step 2 any input ends the tutorial.
	/// </summary>
	public int i_tutorialStepTotal = 3;

	#region Local Methods
	public void UpdateDCoin()
	{
		Utils.PlayPS(ps_double_coin_start);
	}

	/// <summary>
	/// Closes any open cell selection and confirm panel, so a new game starts without a pending
	/// targeted power.
	/// </summary>
	public void ResetState()
	{
		view.CloseSelection();
		CloseConfirm();
	}

	public void Init(bool _showTutorial, bool _backAfterTutorial, bool _mp)
	{
		b_showTutorial = _showTutorial;
		b_backAfterTutorial = _backAfterTutorial;
		i_tutorialStep = 0;

		b_mp = _mp;
		// Runs before the mode branch, so go_power is visible again and the power labels are
		// refreshed in multiplayer too.
		ResetState();

		if (!b_mp)
		{
			b_confirm = false;
			go_confirm.SetActive(false);

			go_desc_select.SetActive(false);

			btn_ufo.SetCallback(UIController.Instance.Game_UFO);

			btn_rewind.btn.SetCallback(UIController.Instance.Game_Rewind);
			btn_remove.btn.SetCallback(UIController.Instance.Game_Remove);
			btn_remove2.btn.SetCallback(UIController.Instance.Game_Remove2);
			btn_upgrade.btn.SetCallback(UIController.Instance.Game_Upgrade);


			UIController.Instance.comp_top.btn_home.SetCallback(UIController.Instance.Game_Home);

			// The level overlay shows only while the button is held: press shows it and release
			// hides it.
			btn_showLevel.SetOnPress(()=>
			{
				view.ShowLevel(true);
			});

			btn_showLevel.SetOnRelease(()=>
			{
				view.ShowLevel(false);
			});


			btn_showLevel.transform.position = trans_showLevel_sp.position;

			btn_coins.SetCallback(()=>
			{
				UIController.Instance.AddViewOnTop(UIView.IAP, false, false);
			});


			go_tutorial.SetActive(false);

			btn_rewind.Active(true);
			btn_remove.Active(true);
			btn_remove2.Active(true);
			btn_upgrade.Active(true);


			// Labels and cached values are set together, so the first Update sees no change and
			// plays no count-up tween. twn_score is disabled for the same reason.
			UpdatePower();			
			lbl_coins.text = PlayerData.Instance.i_coins.ToString();
			i_coins = PlayerData.Instance.i_coins;

			lbl_hscore.text = PlayerData.Instance.i_hScore.ToString();
			i_hscore = PlayerData.Instance.i_hScore;

			lbl_score.text = GameController.Instance.gc_score.score.ToString();
			i_score = GameController.Instance.gc_score.score;
			twn_score.enabled = false;


			go_sp_B.SetActive(true);
			go_sp_BL.SetActive(true);
			go_sp_TL.SetActive(true);

		}
		else // multiplayer
		{			
			b_confirm = false;
			go_confirm.SetActive(false);

			go_desc_select.SetActive(false);

			// In multiplayer the home button forfeits the match instead of going home, and the
			// power buttons get no callbacks here.
			UIController.Instance.comp_top.btn_home.SetCallback(UIController_MP.Instance.Surv_Forfeit);

			btn_showLevel.SetOnPress(()=>
				{
					view.ShowLevel(true);
				});

			btn_showLevel.SetOnRelease(()=>
				{
					view.ShowLevel(false);
				});

			btn_showLevel.transform.position = trans_showLevel_mp.position;

			go_tutorial.SetActive(false);

			go_sp_B.SetActive(false);
			go_sp_BL.SetActive(false);
			go_sp_TL.SetActive(false);

		}
	}

	protected override void OnBeginShow()
	{
		base.OnBeginShow();

		UpdatePower();
	}

	protected override void OnFinishShow()	
	{
		base.OnFinishShow();

		if (b_showTutorial)
		{
			// Tutorial tweens, including those on inactive children, are rewound to their start so
			// they replay each time the tutorial opens.
			var tweeners = go_tutorial.GetComponentsInChildren<UITweener>(true);
			foreach(UITweener t in tweeners)
				Utils.ResetTween(t, 0);

			go_tutorial.SetActive(true);
			// Localization keys are 1-based, so step 0 reads "tutorial1".
			lbl_tutorial.text = Localization.Get("tutorial" + (i_tutorialStep + 1));
			go_tut1.SetActive(true);
			go_tut2.SetActive(false);

		}
	}

	public void UpdatePower()
	{
		// Free uses per power: 5 if the five-times flag is set, otherwise 2 if the two-times flag
		// is set, otherwise 0.
		int freeTimes = PlayerData.Instance.b_freeItemFiveTimes ? 5 :
			PlayerData.Instance.b_freeItemTwoTimes ? 2 : 0;

		// Each button shows freeTimes minus its used count. It switches from the free badge to the
		// cost badge once the used count reaches freeTimes. With freeTimes 2 and one rewind used
		// it shows "1" with the free badge; with two used it shows the cost.
		btn_rewind.lbl_free.text = (freeTimes - GameController.Instance.gc_power.i_used_rewind_free).ToString();
		btn_rewind.lbl_cost.text = GameController.Instance.gc_power.Cost_Rewind().ToString();
		btn_rewind.go_cost.SetActive(freeTimes <= GameController.Instance.gc_power.i_used_rewind_free);
		btn_rewind.go_free.SetActive(freeTimes > GameController.Instance.gc_power.i_used_rewind_free);


		btn_remove.lbl_free.text = (freeTimes - GameController.Instance.gc_power.i_used_remove_free).ToString();
		btn_remove.lbl_cost.text = GameController.Instance.gc_power.Cost_Remove().ToString();
		btn_remove.go_cost.SetActive(freeTimes <= GameController.Instance.gc_power.i_used_remove_free);
		btn_remove.go_free.SetActive(freeTimes > GameController.Instance.gc_power.i_used_remove_free);


		btn_remove2.lbl_free.text = (freeTimes - GameController.Instance.gc_power.i_used_remove2_free).ToString();
		btn_remove2.lbl_cost.text = GameController.Instance.gc_power.Cost_Remove2().ToString();
		btn_remove2.go_cost.SetActive(freeTimes <= GameController.Instance.gc_power.i_used_remove2_free);
		btn_remove2.go_free.SetActive(freeTimes > GameController.Instance.gc_power.i_used_remove2_free);


		btn_upgrade.lbl_free.text = (freeTimes - GameController.Instance.gc_power.i_used_upgrade_free).ToString();
		btn_upgrade.lbl_cost.text = GameController.Instance.gc_power.Cost_Upgrade().ToString();
		btn_upgrade.go_cost.SetActive(freeTimes <= GameController.Instance.gc_power.i_used_upgrade_free);
		btn_upgrade.go_free.SetActive(freeTimes > GameController.Instance.gc_power.i_used_upgrade_free);
	}

	/// <summary>
	/// Hides the power bar while the panel is open. This also disables the number-key shortcuts in
	/// LateUpdate, since they require go_power to be active.
	/// </summary>
	public void OpenConfirm(System.Action _yes, System.Action _no)
	{
		b_confirm = true;
		go_confirm.SetActive(true);
		go_power.SetActive(false);

		btn_confirm.SetCallback(_yes);
		btn_confirm_cancel.SetCallback(_no);
	}

	/// <summary>
	/// Undoes OpenConfirm, hides the target-description strip and refreshes the power labels, since
	/// the last power use may have changed the counts.
	/// </summary>
	public void CloseConfirm()
	{
		b_confirm = false;
		go_confirm.SetActive(false);
		go_power.SetActive(true);

		go_desc_select.SetActive(false);
		UpdatePower();
	}

	public void Rewind(bool _b_isFree)
	{
		GameController.Instance.gc_power.Rewind(_b_isFree);
		GameController.Instance.Resume();
		UpdatePower();
	}

	public void Rewind(){ Rewind(false); }

	public void Remove(bool _b_isFree, bool _b_cancellable)
	{		
		// Nothing happens unless the power controller accepts the use.
		if (GameController.Instance.gc_power.Remove(_b_isFree))
		{
			currentType = GC.GC_Power.Type.Remove;
			currentFree = _b_isFree;

			// The handler is subscribed and then called once with (0, 0), so the confirm and
			// cancel buttons have callbacks before any cell is picked. The confirm button is
			// hidden again right after, until a real cell selection calls the handler.
			InputController.OnCellSelected += _RemoveConfirm;
			_RemoveConfirm(0, 0);

			btn_confirm.transform.parent.gameObject.SetActive(false);
			// Cancel is offered only when the caller allows it.
			btn_confirm_cancel.transform.parent.gameObject.SetActive(_b_cancellable);

			go_desc_select.SetActive(true);
			spr_desc_select.spriteName = "icon_remove";
			lbl_desc_select.text = Localization.Get("select_target");
			UpdatePower();
		}
	}

	public void Remove(bool _cancellable = true){ Remove(false, _cancellable); }

	/// <summary>
	/// Called on every cell selection, it rebinds the buttons to act on cell (x, y), so the latest
	/// selection wins. Confirm applies the power there and resumes play; cancel drops the selection
	/// without resuming. Both unsubscribe first, so later taps no longer reopen the panel.
	/// </summary>
	public void _RemoveConfirm(int x, int y)
	{		
		OpenConfirm(()=>
			{
				InputController.OnCellSelected -= _RemoveConfirm;
				GameController.Instance.gc_power.FinishSelection(x, y, GC.GC_Power.Type.Remove, currentFree);
				view.CloseSelection();
				CloseConfirm();
				GameController.Instance.Resume();
			},
			()=>
			{
				InputController.OnCellSelected -= _RemoveConfirm;
				GameController.Instance.gc_power.CancelSelection();
				view.CloseSelection();
				CloseConfirm();
			} );
		btn_confirm.transform.parent.gameObject.SetActive(true);
	}


	public void Remove_MP(bool _b_isFree)
	{		
		if (GameController.Instance.gc_power.Remove(_b_isFree))
		{
			currentType = GC.GC_Power.Type.Remove;
			currentFree = _b_isFree;

			InputController.OnCellSelected += _RemoveConfirm_MP;
			_RemoveConfirm_MP(0, 0);

			btn_confirm.transform.parent.gameObject.SetActive(false);
			// In multiplayer a free removal cannot be cancelled; a paid one can.
			btn_confirm_cancel.transform.parent.gameObject.SetActive(!_b_isFree);

			go_desc_select.SetActive(true);
			spr_desc_select.spriteName = "icon_remove";
			lbl_desc_select.text = Localization.Get("select_target");
			UpdatePower();
		}
	}

	public void Remove_MP(){ Remove_MP(false); }

	public void _RemoveConfirm_MP(int x, int y)
	{		
		OpenConfirm(()=>
			{
				InputController.OnCellSelected -= _RemoveConfirm_MP;
				GameController.Instance.gc_power.FinishSelection(x, y, GC.GC_Power.Type.Remove, currentFree);
				view.CloseSelection();
				CloseConfirm();
				GameController.Instance.Resume();
			},
			()=>
			{
				InputController.OnCellSelected -= _RemoveConfirm_MP;
				GameController.Instance.gc_power.CancelSelection();
				view.CloseSelection();
				CloseConfirm();
			} );
		btn_confirm.transform.parent.gameObject.SetActive(true);
	}



	public void RemoveStone_MP(bool _b_isFree)
	{
		// Same flow as Remove_MP with the Remove_Stone type, except that the target-description
		// strip is not shown.
		if (GameController.Instance.gc_power.RemoveStone(_b_isFree))
		{
			currentType = GC.GC_Power.Type.Remove_Stone;
			currentFree = _b_isFree;

			InputController.OnCellSelected += _RemoveStoneConfirm_MP;
			_RemoveStoneConfirm_MP(0, 0);

			btn_confirm.transform.parent.gameObject.SetActive(false);
			btn_confirm_cancel.transform.parent.gameObject.SetActive(!_b_isFree);
		
			UpdatePower();
		}
	}

	public void RemoveStone_MP(){ RemoveStone_MP(false); }

	public void _RemoveStoneConfirm_MP(int x, int y)
	{		
		OpenConfirm(()=>
			{
				InputController.OnCellSelected -= _RemoveStoneConfirm_MP;
				GameController.Instance.gc_power.FinishSelection(x, y, GC.GC_Power.Type.Remove_Stone, currentFree);
				view.CloseSelection();
				CloseConfirm();
				GameController.Instance.Resume();
			},
			()=>
			{
				InputController.OnCellSelected -= _RemoveStoneConfirm_MP;
				GameController.Instance.gc_power.CancelSelection();
				view.CloseSelection();
				CloseConfirm();
			} );
		btn_confirm.transform.parent.gameObject.SetActive(true);
	}




	/// <summary>
	/// Needs no target, so it applies at once and resumes play.
	/// </summary>
	public void Remove2(bool _b_isFree)
	{
		GameController.Instance.gc_power.Remove2(_b_isFree);
		GameController.Instance.Resume();
		UpdatePower();
	}
	public void Remove2(){ Remove2(false); }


	public void Upgrade(bool _b_isFree, bool _b_cancellable)
	{
		if (GameController.Instance.gc_power.Upgrade(_b_isFree))
		{
			currentType = GC.GC_Power.Type.Upgrade;
			currentFree = _b_isFree;

			InputController.OnCellSelected += _UpgradeConfirm;
			_UpgradeConfirm(0, 0);

			btn_confirm.transform.parent.gameObject.SetActive(false);
			btn_confirm_cancel.transform.parent.gameObject.SetActive(_b_cancellable);

			go_desc_select.SetActive(true);
			spr_desc_select.spriteName = "icon_upgrade";
			lbl_desc_select.text = Localization.Get("select_target");
			UpdatePower();
		}
	}
	public void Upgrade(bool _b_cancellable = true){ Upgrade(false, _b_cancellable); }

	public void _UpgradeConfirm(int x, int y)
	{		
		OpenConfirm(()=>
			{
				InputController.OnCellSelected -= _UpgradeConfirm;
				GameController.Instance.gc_power.FinishSelection(x, y, GC.GC_Power.Type.Upgrade, currentFree);
				view.CloseSelection();
				CloseConfirm();
				GameController.Instance.Resume();
			},
			()=>
			{
				InputController.OnCellSelected -= _UpgradeConfirm;
				GameController.Instance.gc_power.CancelSelection();
				view.CloseSelection();
				CloseConfirm();
			} );
		btn_confirm.transform.parent.gameObject.SetActive(true);
	}

	public void Swap(bool _b_isFree)
	{
		if (GameController.Instance.gc_power.Swap(_b_isFree))
		{
			currentType = GC.GC_Power.Type.Swap;
			currentFree = _b_isFree;

			InputController.OnCellSelected += _SwapConfirm;
			_SwapConfirm(0, 0);

			btn_confirm.transform.parent.gameObject.SetActive(false);
			btn_confirm_cancel.transform.parent.gameObject.SetActive(true);

			go_desc_select.SetActive(true);
			spr_desc_select.spriteName = "icon_swap";
			lbl_desc_select.text = Localization.Get("select_target");
			UpdatePower();
		}
	}
	/// <summary>
	/// The parameterless overload passes true, so it takes the free path.
	/// </summary>
	public void Swap(){ Swap(true); }

	public void _SwapConfirm(int x, int y)
	{		
		OpenConfirm(()=>
			{
				InputController.OnCellSelected -= _SwapConfirm;
				// Swap ignores x and y and reads both selected cells from InputController.
				GameController.Instance.gc_power.FinishSelection2(InputController.Instance.v2_selectedCell_1, InputController.Instance.v2_selectedCell_2, 
					GC.GC_Power.Type.Swap, currentFree);
				view.CloseSelection();
				CloseConfirm();
				GameController.Instance.Resume();
			},
			()=>
			{
				InputController.OnCellSelected -= _SwapConfirm;
				GameController.Instance.gc_power.CancelSelection();
				view.CloseSelection();
				CloseConfirm();
			} );
		// (-1,-1) marks an empty selection, so the confirm button appears only once both cells are
		// picked.
		btn_confirm.transform.parent.gameObject.SetActive(InputController.Instance.v2_selectedCell_1 != new Vector2(-1,-1) 
			&& InputController.Instance.v2_selectedCell_2 != new Vector2(-1,-1));
	}

	/// <summary>
	/// UsedContinue runs first for every reward. Renew maps to Remove2, and a reward type not
	/// listed here does nothing further.
	/// </summary>
	public void UsePowerForFree(UFOReward _type, bool _b_cancellable = true)
	{
		GameController.Instance.UsedContinue();

		if (_type == UFOReward.Shuffle)
		{					
			GameController.Instance.Shuffle();
		}
		else if (_type == UFOReward.Remove)
		{
			Remove(true, _b_cancellable);
		}
		else if (_type == UFOReward.Renew)
		{
			Remove2(true);
		}
		else if (_type == UFOReward.Rewind)
		{
			Rewind(true);
		}
		else if (_type == UFOReward.Upgrade)
		{
			Upgrade(true, _b_cancellable);
		}
		else if (_type == UFOReward.Swap)
		{
			Swap(true);
		}
	}

	#region Callbacks
	/// <summary>
	/// These are static events, so each subscription must be removed in removeListeners. Otherwise
	/// the handlers keep firing on this component after it stops listening.
	/// </summary>
	public override void addListeners()
	{
		base.addListeners();

		GameController.OnMove += _OnMove;
		InputController.OnAnyInput += _OnAnyInput;
		TileViewController.OnAnyMerge += _OnAnyMerge;
		PlayerDataController.OnSeenBuilding += _OnSeen;
	}

	public override void removeListeners()
	{
		base.removeListeners();

		GameController.OnMove -= _OnMove;
		InputController.OnAnyInput -= _OnAnyInput;
		TileViewController.OnAnyMerge -= _OnAnyMerge;
		PlayerDataController.OnSeenBuilding -= _OnSeen;
	}

	private void _OnMove(MoveEvent _mv)
	{
		// Advances only up to the last step. From step 0, a move shows "tutorial2" with go_tut2;
		// from step 1, it shows "tutorial3" without it. Further moves leave step 2 as it is.
		if (b_showTutorial && i_tutorialStep < i_tutorialStepTotal - 1)
		{
			i_tutorialStep++;
			lbl_tutorial.text = Localization.Get("tutorial" + (i_tutorialStep + 1));
			go_tut1.SetActive(false);
			go_tut2.SetActive(i_tutorialStep + 1 == 2);
		}
	}

	private void _OnAnyInput()
	{
		// Any input on the last step closes the tutorial and records it as shown in the saved
		// player data.
		if (b_showTutorial && i_tutorialStep >= i_tutorialStepTotal - 1)
		{
			b_showTutorial = false;
			go_tutorial.SetActive(false);
			PlayerData.Instance.b_showedTutorial = true;
			PlayerData.SaveAndWrite();

			if (b_backAfterTutorial)
			UIController.Instance.Game_ReturnAfterTutorial();
		}
	}

	private void _OnAnyMerge(bool _gem)
	{
	}

	private void _OnSeen(int _i)
	{
	}
		
	#endregion

	#region States
	public override void Update()
	{
		base.Update();

		if (!b_mp)
		{
			
			// Cost labels use col_avail when the player's coins cover the cost and col_unavail
			// otherwise.
			btn_rewind.lbl_cost.color = PlayerData.Instance.i_coins >= GameController.Instance.gc_power.Cost_Rewind() ? col_avail : col_unavail;
			btn_remove.lbl_cost.color = PlayerData.Instance.i_coins >= GameController.Instance.gc_power.Cost_Remove() ? col_avail : col_unavail;
			btn_remove2.lbl_cost.color = PlayerData.Instance.i_coins >= GameController.Instance.gc_power.Cost_Remove2() ? col_avail : col_unavail;
			btn_upgrade.lbl_cost.color = PlayerData.Instance.i_coins >= GameController.Instance.gc_power.Cost_Upgrade() ? col_avail : col_unavail;


			if (i_score != GameController.Instance.gc_score.score)
			{			
				i_score = GameController.Instance.gc_score.score;
				int scoreOld = 0;
				// The tween starts from the number currently on the label, so an interrupted tween
				// continues from what is displayed; TryParse leaves 0 if the label is not a plain
				// integer. For example, label "120" with a new score of 150 tweens from 120 to
				// 150.
				int.TryParse(lbl_score.text, out scoreOld);
				twn_score.from = scoreOld;
				twn_score.to = i_score;
				Utils.ResetAndPlay(twn_score, true);
			}

			if (i_hscore != PlayerData.Instance.i_hScore)
			{			
				i_hscore = PlayerData.Instance.i_hScore;
				int scoreOld = 0;
				int.TryParse(lbl_hscore.text, out scoreOld);
				twn_hscore.from = scoreOld;
				twn_hscore.to = i_hscore;
				Utils.ResetAndPlay(twn_hscore, true);
			}
		}
			

		// The countdown only updates while the panel is already active. Its activity is set after
		// this block, so a change shows one frame later.
		if (go_double_coin.activeInHierarchy)
		{
			if (!PlayerData.Instance.b_doubleGem)
			{
				if (!lbl_double_coin.enabled)
				{
					lbl_double_coin.enabled = true;
				}
				TimeSpan span = PlayerDataController.Instance.GetDoubleCoinTimeLeft();
				lbl_double_coin.text = Utils.TimeSpanToMinString(span);

				// The end particle effect plays on frames where the remaining time is exactly
				// zero.
				if (span.TotalSeconds == 0)
				{
					Utils.PlayPS(ps_double_coin_end);
				}
			}
			else
			{
				if (lbl_double_coin.enabled)
				{
					lbl_double_coin.enabled = false;
				}


			}
		}

		Utils.SetActive(go_double_coin, !b_mp && PlayerDataController.Instance.IsDoubleCoin());


		// While two cells are being chosen, the prompt shows progress, for example "(1/2)" after
		// the first pick.
		if (InputController.Instance.b_selectingTwoCells)
		{
			int n = 0;
			if (InputController.Instance.v2_selectedCell_1 != new Vector2(-1,-1)) n += 1;
			if (InputController.Instance.v2_selectedCell_2 != new Vector2(-1,-1)) n += 1;

			lbl_desc_select.text = Localization.Get("select_target") + string.Format(" ({0}/2)", n);
		}
	}

	private void LateUpdate()
	{
		// Keys are ignored while this view is not showing.
		if (!isShowing) return;

		if (!b_mp)
		{
			if (UIController.Instance.LateUpdate_BackBtn(UIView.Game))
			{
				// Back closes an open confirm panel through its cancel callback. Otherwise it
				// saves and goes home in single-player, or forfeits in multiplayer.
				if (go_confirm.activeSelf)
				{
					btn_confirm_cancel.a_callback();
				}
				else
				{
					UIController.Instance.Game_SaveAndHome();
				}
			}
		}
		else
		if (UIController.Instance.LateUpdate_BackBtn(UIView.Game_mp))
		{
			if (go_confirm.activeSelf)
			{
				btn_confirm_cancel.a_callback();
			}
			else
			{
				UIController_MP.Instance.Surv_Forfeit();
			}
		}
		
		if (UIController.Instance.CanClick())
		{
			// Enter only confirms when the confirm panel is open, in either game view.
			if (UIController.Instance.LateUpdate_EnterBtn(UIView.Game) || UIController.Instance.LateUpdate_EnterBtn(UIView.Game_mp))
			{
				if (go_confirm.activeSelf)
				{
					btn_confirm.a_callback();
				}
			}
		}

		if (!b_mp)
		{
			if (UIController.Instance.CanClick() && UIController.Instance.currentViewEnum == UIView.Game)
				if (Input.GetKeyDown(KeyCode.Q) || Input.GetKeyDown(KeyCode.KeypadDivide))
				{
					if (go_power.activeInHierarchy)
					{
					}
				}

			// Number keys 1 to 4, on the top row or keypad, press rewind, remove, remove2 and
			// upgrade. This works only while the power bar is visible, clicks are allowed and the
			// single-player game view is current.
			if (UIController.Instance.CanClick() && UIController.Instance.currentViewEnum == UIView.Game)
				if (Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Keypad1))
				{
					if (go_power.activeInHierarchy)
					{				
						btn_rewind.btn.a_callback();
					}
				}

			if (UIController.Instance.CanClick() && UIController.Instance.currentViewEnum == UIView.Game)
				if (Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2))
				{
					if (go_power.activeInHierarchy)
					{
						btn_remove.btn.a_callback();
					}
				}


			if (UIController.Instance.CanClick() && UIController.Instance.currentViewEnum == UIView.Game)
				if (Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.Keypad3))
				{
					if (go_power.activeInHierarchy)
					{
						btn_remove2.btn.a_callback();
					}
				}

			if (UIController.Instance.CanClick() && UIController.Instance.currentViewEnum == UIView.Game)
				if (Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyDown(KeyCode.Keypad4))
				{
					if (go_power.activeInHierarchy)
					{
						btn_upgrade.btn.a_callback();
					}
				}

			if (f_nonGemAutoUpdateInterval > 0)
			{
				f_nonGemAutoUpdateInterval -= Time.deltaTime;
			}


			if (f_nonGemAutoUpdateInterval <= 0)
			{
				// The coin label tweens from its displayed number to the saved coin count, in the
				// same way as the score.
				if (i_coins != PlayerData.Instance.i_coins)
				{
					i_coins = PlayerData.Instance.i_coins;

					int coinOld = 0;
					int.TryParse(lbl_coins.text, out coinOld);
					twn_coins.from = coinOld;
					twn_coins.to = i_coins;
					Utils.ResetAndPlay(twn_coins, true);
				}
			}
		}
	}
	#endregion

	#region Debug
	[ContextMenu("Debug")]
	void d_debug()
	{
		
	}
	#endregion
	#endregion
}
