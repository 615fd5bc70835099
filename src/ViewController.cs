/*
 * Drives the board visuals for the local player and for as many opponents as l_tileView_ghost
 * holds, reacting to GameController init and state events, multiplayer finish and skill events,
 * and menu view transitions. The local board is reinitialised on each kind of game init. Opponent
 * boards are fixed pool slots, assigned to player IDs in d_tileView_ghost when the multiplayer
 * game view begins to show and released when it begins to hide. Skill events fill a hole view or
 * swap boards with the next player; Update pushes hole charge in Survival, and view events also
 * switch music, screen sleep and the banner.
 */
using UnityEngine;
using System.Collections.Generic;
using Ixnonia;

using DG.Tweening;

using System;

public class ViewController:MonoBehaviour
{
	public TileViewController tileView_self;
	public List<TileViewController_Ghost> l_tileView_ghost;
	/// <summary>
	/// Maps each player ID to the ghost slot showing that player. Only AddGhostEntry fills it, and
	/// every lookup except those in Swap and d_swap checks ContainsKey first.
	/// </summary>
	public Dictionary<string, TileViewController_Ghost> d_tileView_ghost = new Dictionary<string, TileViewController_Ghost>();

	[Space(20f)]
	public PassViewController passView;

	[Space(20f)]
	public Transform trans_tileView_current;
	public Transform trans_tileView_normal;
	public Transform trans_tileView_mp;

	[Space(20f)]
	public Transform trans_shadow_current;
	public Transform trans_shadow_normal;
	public Transform trans_shadow_mp;

	[Space(20f)]
	public Color color_shadow_sp;

	private int _banner;

	#region Control
	
	public GameController m_gc { get { return GameController.Instance; } }
	
	#endregion
	
	/// <summary>
	/// Hides every board and shadow and resets passView. Ghost slot IDs and d_tileView_ghost are
	/// left unchanged; only ClearGhostEntries resets them.
	/// </summary>
	public void ResetAll()
	{
		tileView_self.go_parent.SetActive( false );
		for( int i=0, count=l_tileView_ghost.Count; i<count; i++ )
		{
			l_tileView_ghost[i].go_parent.SetActive( false );
			l_tileView_ghost[i].go_shadow.SetActive( false );
		}
		passView.Reset();
		tileView_self.go_shadow.SetActive( false );
	}
	
	public void addListeners()
	{
		GameController.OnInitAsNew += _onInitAsNew;
		GameController.OnInitFromRejoin += _onInitFromRejoin;
		GameController.OnInitFromProgress += _onInitFromProgress;

		GameController.OnStateChange += UpdateState;
		GameController.OnRestartSurv += _onRestartSurv;
        
		GC.GC_Multiplayer.OnFinish += _onFinish;

		GC.GC_Skill.OnUseSkill += _onUseSkill;

		GenericMenuViewControllerEnum<UIView, UIBtn>.OnBeginShowView += _onBeginShowView;
		GenericMenuViewControllerEnum<UIView, UIBtn>.OnBeginHideView += _onBeginHideView;
		GenericMenuViewControllerEnum<UIView, UIBtn>.OnUpdatedView += _onUpdatedView;
		GenericMenuViewControllerEnum<UIView, UIBtn>.OnAddedView += _onAddedView;
		GenericMenuViewControllerEnum<UIView, UIBtn>.OnRemovedView += _onRemovedView;

		GenericMenuViewControllerEnum<UIView, UIBtn>.OnFinishedShowView += _onFinishedShowView;
	}

	public void removeListeners()
	{
		GameController.OnInitAsNew -= _onInitAsNew;
		GameController.OnInitFromRejoin -= _onInitFromRejoin;
		GameController.OnInitFromProgress -= _onInitFromProgress;

		GameController.OnStateChange -= UpdateState;
		GameController.OnRestartSurv -= _onRestartSurv;
		
		GC.GC_Multiplayer.OnFinish -= _onFinish;

		GC.GC_Skill.OnUseSkill -= _onUseSkill;

		GenericMenuViewControllerEnum<UIView, UIBtn>.OnBeginShowView -= _onBeginShowView;
		GenericMenuViewControllerEnum<UIView, UIBtn>.OnBeginHideView -= _onBeginHideView;
		GenericMenuViewControllerEnum<UIView, UIBtn>.OnUpdatedView -= _onUpdatedView;
		GenericMenuViewControllerEnum<UIView, UIBtn>.OnAddedView -= _onAddedView;
		GenericMenuViewControllerEnum<UIView, UIBtn>.OnRemovedView -= _onRemovedView;

		GenericMenuViewControllerEnum<UIView, UIBtn>.OnFinishedShowView -= _onFinishedShowView;
	}

	void _onFinishedShowView( UIView _view )
	{
		// Pools are prepared when the lobby finishes showing, which moves that work ahead of the
		// match; AddGhostEntry prepares them again when a slot is assigned.
		if( _view == UIView.MP_Lobby )
		{
			//Warming Up
			for( int i=0, count=l_tileView_ghost.Count; i<count;i++ )
			{
				l_tileView_ghost[ i ].PreparePools();
			}
		}
	}

	void _onUseSkill( string _uID, string _cID, int _i, List<int> _l )
	{
		if( _cID == Skill.catwoman ) //Increase Animation Hole Size
		{
			// The hole stays full for the survival pass duration on whichever board belongs to the
			// skill user. Users without a board here are ignored.
			if( _uID == m_gc.gc_multiplayer.s_selfID )
			{
				tileView_self.holeView.SetFullFor( DebugSettings.Instance.f_surv_pass_duration );
			}
			else if( d_tileView_ghost.ContainsKey(_uID)  )
			{
				d_tileView_ghost[_uID].holeView.SetFullFor( DebugSettings.Instance.f_surv_pass_duration );
			}
		}
		else if( _cID == Skill.peter )
		{
			// Swap runs 0.3 seconds later on a DOTween timer, so it reads the player order at that
			// moment rather than when the skill fired.
			DG.Tweening.DOTween.Sequence().AppendInterval( 0.3f ).AppendCallback( ()=>
				{
					Swap( _uID );
				});
		}
	}
	
	void _onAddedView( UIView _view )
	{
		if( _view == UIView.MP_Lobby )
		{
			// The screen stays awake from the lobby until Game_mp is removed, see _onRemovedView.
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}

		if( _view == UIView.Game )
		{
			// Arms a one-time start animation for the next time the Game view begins to show.
			_b_readyPlayStart = true;
		}
	}
	
	void _onUpdatedView( UIView _view )
	{
		if( _view == UIView.Theme )
		{
			AudioController.FadeInMusic(AudioSet.getBGM("theme"));
		}
		
		if( _view == UIView.MP_Main || _view == UIView.MP_Char || _view == UIView.MP_Skin )
		{
			AudioController.FadeInMusic(AudioSet.getBGM("menu"));
		}

		if( _view == UIView.Game_mp )
		{
			AudioController.FadeInMusic(AudioSet.getBGM("battle"));
		}
	}
	
	void _onRemovedView( UIView _view )
	{
		if( _view == UIView.Game_mp )
		{
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}
	}
	
	void _onFinish( string _ID )
	{
		// The first-place finisher gets no game-over animation. An ID that is not found skips this
		// check and is treated like any other finisher.
		if( m_gc.gc_multiplayer.HasPlayerByID( _ID )  )
		{
			if( m_gc.gc_multiplayer.GetPlayerByID( _ID ).i_place == 1 )
			{
				return;
			}
		}
		
		if( m_gc.gc_multiplayer.IsSelf(_ID) )
		{
			tileView_self.PlayGameOver();
		}
		else if( d_tileView_ghost.ContainsKey( _ID )  )
		{
			AudioSet.playSFX("otherplayer_gameover");
			d_tileView_ghost[_ID].PlayGameOver();
		}
	}
	
	void _onInitAsNew()
	{
		ResetAll();
		tileView_self.Init( GameController.Instance.m_mode == GameMode.Survival );

		// The hole view appears only in Survival when the self player is catwoman, and SetFullFor
		// is called with a zero duration on every init.
		tileView_self.holeView.gameObject.SetActive( GameController.Instance.m_mode == GameMode.Survival && GameController.Instance.gc_multiplayer.selfPlayer.s_cID == Chars.catwoman );
		tileView_self.holeView.SetFullFor( 0f );
	}
	
	void _onInitFromRejoin()
	{
		ResetAll();
		tileView_self.InitFromPlayer( GameController.Instance.gc_tileMap.self_tileMap.ll_tiles );
		
		tileView_self.holeView.gameObject.SetActive( GameController.Instance.m_mode == GameMode.Survival && GameController.Instance.gc_multiplayer.selfPlayer.s_cID == Chars.catwoman );
		tileView_self.holeView.SetFullFor( 0f );
	}
	
	void _onInitFromProgress( Progress _progress )
	{
		ResetAll();
		tileView_self.InitFromProgress( _progress );
		
		tileView_self.holeView.gameObject.SetActive( GameController.Instance.m_mode == GameMode.Survival && GameController.Instance.gc_multiplayer.selfPlayer.s_cID == Chars.catwoman );
		tileView_self.holeView.SetFullFor( 0f );
	}
	
	void UpdateState( GameState _from, GameState _to )
	{
		if( _to == GameState.Start )
		{
			ResetAll();

			++_banner;
			if( _banner >= 2 )
			{
			}
		}

		if( _to == GameState.GameOver )
		{
			tileView_self.go_shadow.SetActive( false );
		}
	}
	
	void _onRestartSurv()
	{
		ResetAll();
		tileView_self.Init( true );
		tileView_self.holeView.gameObject.SetActive( GameController.Instance.m_mode == GameMode.Survival && GameController.Instance.gc_multiplayer.selfPlayer.s_cID == Chars.catwoman );
		tileView_self.holeView.SetFullFor( 0f );

		tileView_self.anim.Reset( "Start" );
		tileView_self.anim.Reset( "Start_MP" );
	}
	
	private bool _b_readyPlayStart;
	
	void _onBeginShowView( UIView _view )
	{
		if( _view == UIView.Theme )
		{
		}
		else if( _view == UIView.Game )
		{
			// This runs only once per arming from _onAddedView, so showing Game again without
			// re-adding it leaves the board where it is.
			if( _b_readyPlayStart )
			{
				trans_tileView_current.position = trans_tileView_normal.position;
				trans_shadow_current.position = trans_shadow_normal.position;

				tileView_self.PlayStartAnimation( false );
				tileView_self.UpdateShadowColor( color_shadow_sp );
				_b_readyPlayStart = false;
			}
		}
		else if( _view == UIView.MP_Start || _view == UIView.MP_Main )
		{
			AdsController.Instance.HideBanner();
		}
		else if( _view == UIView.Game_mp )
		{
			trans_tileView_current.position = trans_tileView_mp.position;
			trans_shadow_current.position = trans_shadow_mp.position;

			tileView_self.PlayStartAnimation( true );
			tileView_self.UpdateShadowColor( GameUtils.PlayerIndexToColor( m_gc.gc_multiplayer.selfPlayer.i_index ) );

			//Check Game Over
			if( GameController.Instance.gc_multiplayer.selfPlayer.b_finished && GameController.Instance.gc_multiplayer.selfPlayer.i_place > 1 )
			{
				tileView_self.PlayGameOver();
			}

			//Add Ghost Entries
			ClearGhostEntries();
			for( int i=0; i<m_gc.gc_multiplayer.l_players.Count; i++ )
			{
				string uID = m_gc.gc_multiplayer.l_players[i].s_uID;
				if( m_gc.gc_multiplayer.IsSelf( uID ) )
				{
					continue;
				}
				if( !d_tileView_ghost.ContainsKey( uID  ) )
				{
					AddGhostEntry( uID );
				}
			}
		}
	}
	
	void _onBeginHideView(  UIView _view )
	{
		if( _view == UIView.Game_mp  )
		{
			ClearGhostEntries();
		}
	}
	
	void AddGhostEntry( string _ID )
	{
		if( !m_gc.gc_multiplayer.HasPlayerByID( _ID ) )
		{
			return;
		}
		PlayerState player = m_gc.gc_multiplayer.GetPlayerByID( _ID );
		
		int myIndex = m_gc.gc_multiplayer.selfPlayer.i_index;
		int otherIndex = player.i_index;
		
		//(1-2-3-4)  
		//( 1-2 / 1-3 / 1-4 ) 

		d_tileView_ghost[_ID] = l_tileView_ghost[ GameUtils.GetRelativeIndex(myIndex, otherIndex)-1 ];
		
		d_tileView_ghost[_ID].PreparePools();
		d_tileView_ghost[_ID].Init();
		
		d_tileView_ghost[_ID].go_parent.SetActive( true );
		d_tileView_ghost[_ID].go_shadow.SetActive( true );
		// The player ID is assigned before InitFromPlayer, which takes no argument of its own.
		d_tileView_ghost[_ID].s_playerID = _ID;
		d_tileView_ghost[_ID].PlayStartAnimation();
		
		d_tileView_ghost[_ID].InitFromPlayer();
		d_tileView_ghost[_ID].UpdateShadowColor( GameUtils.PlayerIndexToColor( player.i_index ) );
		Utils.SetActive( d_tileView_ghost[_ID].holeView.gameObject, player.s_cID == Chars.catwoman );
		d_tileView_ghost[_ID].holeView.SetFullFor( 0f );

		// Players who already finished below first place are shown in their game-over state. All
		// others are reset, since slots are reused across matches.
		if( player.b_finished && player.i_place > 1 )
		{
			d_tileView_ghost[_ID].PlayGameOver();
		}
		else
		{
			d_tileView_ghost[_ID].ResetGameOver();
		}
	}
	
	void ClearGhostEntries()
	{
		// Clearing the map alone would leave the old boards visible, so each slot is also hidden
		// and its ID emptied so it can be reassigned.
		d_tileView_ghost.Clear();
		for( int i=0, count=l_tileView_ghost.Count; i<count;i++ )
		{
			l_tileView_ghost[ i ].go_parent.SetActive( false );
			l_tileView_ghost[ i ].go_shadow.SetActive( false );
			l_tileView_ghost[ i ].s_playerID = string.Empty;
		}
	}
	
	void Awake()
	{
		for( int i=0, count=l_tileView_ghost.Count; i<count; i++ )
		{
			l_tileView_ghost[i].d_hide();
			l_tileView_ghost[i].go_shadow.SetActive( false );
		}
		ResetAll();
	}
	void Start()
	{
	}
	void OnEnable()
	{
		addListeners();
		Instance = this;
	}
	void OnDisable()
	{
		removeListeners();
	}
	public void Update()
	{
		// Charges are pushed every frame during Survival play for each catwoman player, with the
		// maximum taken from that player's level. Players without a board are skipped.
		if( m_gc.m_state == GameState.Playing && m_gc.m_mode == GameMode.Survival )
		{
			for( int i=0, count=m_gc.gc_multiplayer.l_players.Count; i<count; i++ )
			{
				PlayerState player = m_gc.gc_multiplayer.l_players[i];
				
				if( player.s_cID == Chars.catwoman )
				{
					int max_charge = m_gc.gc_char.GetCWMHoleCharge( player.i_cLvl );

					if( player.s_uID == m_gc.gc_multiplayer.s_selfID ) //Self
					{
						tileView_self.holeView.SetCharge( player.i_catwoman_charge, max_charge );
					}
					else if( d_tileView_ghost.ContainsKey( player.s_uID ) )
					{
						d_tileView_ghost[player.s_uID].holeView.SetCharge( player.i_catwoman_charge, max_charge );
					}
				}
			}
		}
	}
	
	public static ViewController Instance{ get; private set; }
	
	[ContextMenu("Debug")]
	void d_debug()
		{
			// Debug only: swaps the self board with the player at index 2 after three seconds.
			// That player must hold a ghost slot.
			DG.Tweening.DOTween.Sequence().AppendInterval( 3f ).AppendCallback( d_swap );
		}

	void d_swap()
	{
		string uID = GameController.Instance.gc_multiplayer.GetPlayerByIndex( 2 ).s_uID;
		
		//Self -> Other
		tileView_self.PlaySwap( GameController.Instance.gc_tileMap.self_tileMap.ll_tiles, d_tileView_ghost[uID].go_parent.transform, 0.38f );
		d_tileView_ghost[uID].PlaySwap( GameController.Instance.gc_tileMap.TileMapOf(uID).ll_tiles, tileView_self.go_parent.transform, 2.63157894737f );
	}
		
	/// <summary>
	/// Swaps boards between the skill user and gc_surv's next player by playing two transfers, A to
	/// B and B to A, each using the self board or a ghost slot. Every non-self player must have a
	/// ghost entry, or the dictionary lookup throws. The third PlaySwap argument is 0.38 from self
	/// to a ghost, 2.63157894737 (1/0.38) from a ghost to self, and 1 between two ghosts, so the
	/// two self factors are reciprocals.
	/// </summary>
	void Swap( string _uID )
	{
		PlayerState playerA = m_gc.gc_multiplayer.GetPlayerByID( _uID );
		PlayerState playerB = m_gc.gc_surv.GetNextPlayer( playerA );
		
		//PlayerA -> PlayerB
		if( playerA == m_gc.gc_multiplayer.selfPlayer ) //Self -> Other
		{
			tileView_self.PlaySwap( GameController.Instance.gc_tileMap.self_tileMap.ll_tiles, d_tileView_ghost[playerB.s_uID].go_parent.transform, 0.38f );
		}
		else if( playerB == m_gc.gc_multiplayer.selfPlayer ) //Other -> Self
		{
			d_tileView_ghost[playerA.s_uID].PlaySwap( GameController.Instance.gc_tileMap.TileMapOf(playerA.s_uID).ll_tiles, tileView_self.go_parent.transform, 2.63157894737f );
		}
		else //Other -> Other
		{
			d_tileView_ghost[playerA.s_uID].PlaySwap( GameController.Instance.gc_tileMap.TileMapOf(playerA.s_uID).ll_tiles, d_tileView_ghost[playerB.s_uID].go_parent.transform, 1f );
		}
		
		//PlayerA <- PlayerB
		if( playerB == m_gc.gc_multiplayer.selfPlayer ) //Self -> Other
		{
			tileView_self.PlaySwap( GameController.Instance.gc_tileMap.self_tileMap.ll_tiles, d_tileView_ghost[playerA.s_uID].go_parent.transform, 0.38f );
		}
		else if( playerA == m_gc.gc_multiplayer.selfPlayer ) //Other -> Self
		{
			d_tileView_ghost[playerB.s_uID].PlaySwap( GameController.Instance.gc_tileMap.TileMapOf(playerB.s_uID).ll_tiles, tileView_self.go_parent.transform, 2.63157894737f );
		}
		else //Other -> Other
		{
			d_tileView_ghost[playerB.s_uID].PlaySwap( GameController.Instance.gc_tileMap.TileMapOf(playerB.s_uID).ll_tiles, d_tileView_ghost[playerA.s_uID].go_parent.transform, 1f );
		}
	}
}
