/*
 * Central Unity controller for a tile-merging board game. It owns the game state and drives its
 * helper components through single-player, tutorial and Survival multiplayer sessions. Awake
 * registers the components and sets Init. Start hooks input and builds the object pools. Begin
 * must then be called to either resume a saved single-player game or go to Start. Swipes are
 * buffered by gc_input and played by Update as Move once gc_tileMap.f_timer has run out; each
 * board change is put on gc_stack, mirrored to the ghost writer when it is active, saved through
 * gc_save, and announced through the static events.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Ixnonia;
using DG.Tweening;
using GC;

/// <summary>
/// Exposed as a singleton through Instance, which Awake sets and OnDestroy clears; every static
/// event below is invoked only after a null check, so none of them needs a subscriber.
/// </summary>
public class GameController : MonoBehaviour
{
	/// <summary>
	/// Raised when a fresh board is dealt, both by Play without progress and by Play_Survival when
	/// not restarting.
	/// </summary>
	public static System.Action OnInitAsNew;
	/// <summary>
	/// Raised by Rejoin_Survival after the multiplayer player list has been rebuilt from the server
	/// message.
	/// </summary>
	public static System.Action OnInitFromRejoin;
	public static System.Action<Progress> OnInitFromProgress; // from save
	/// <summary>
	/// Raised by Finish after the completion counters are written and the state is GameOver.
	/// </summary>
	public static System.Action OnGameOver;
	/// <summary>
	/// Raised when a non-Survival move is refused on a stuck board, with state already switched to
	/// Continue; d_gameover raises it too.
	/// </summary>
	public static System.Action OnContinue;
	/// <summary>
	/// Raised after Retry has cleared and redealt the board, only on the always-retry path in Move.
	/// </summary>
	public static System.Action OnRetry;
	/// <summary>
	/// Raised instead of OnInitAsNew when Play_Survival runs with _restart set.
	/// </summary>
	public static System.Action OnRestartSurv;
	
	public static System.Action<GameState, GameState> OnStateChange; // old, new
	
	/// <summary>
	/// Carries the pooled MoveEvent from Move and Rotate; the same object is handed out again by
	/// the pool after 64 further moves or rotations.
	/// </summary>
	public static System.Action<MoveEvent> OnMove;
	/// <summary>
	/// Receives the direction actually tried, after any flash-skill inversion.
	/// </summary>
	public static System.Action<MoveDirection> OnDidNotMove;
	public static System.Action<CreateEvent> OnCreate;
	public static System.Action<RemoveEvent> OnRemove;
	public static System.Action<UpgradeEvent> OnUpgrade;
	public static System.Action<SwapEvent> OnSwap;
	public static System.Action<ShuffleEvent> OnShuffle;
	/// <summary>
	/// Receives the stack entries popped by a single Reverse call.
	/// </summary>
	public static System.Action<List<EventStack>> OnReverse;

	public static System.Action<List<Vector2>, GC_Power.Type> OnOpenSelection;
	public static System.Action OnCloseSelection;

	/// <summary>
	/// Raised with the merged level each time a merge beats the stored highest level of the current
	/// theme.
	/// </summary>
	public static System.Action<int> OnNewHighestLevel;

	public static System.Action OnQuit;

	public static System.Action<string, Progress> OnRejoinRoom; 

	public static System.Action<PassStateSmall> OnAddIndicator_Pass;


	//public fields
	public GC_TileMap gc_tileMap;
	/// <summary>
	/// gc_stack holds the undo history that Reverse pops, and its b_autoReverse flag makes Update
	/// unwind it while blocking new input.
	/// </summary>
	public GC_EventStack gc_stack;
	public GC_Input gc_input;
	public GC_Save gc_save;
	public GC_Score gc_score;
	public GC_Time gc_time;
	public GC_Power gc_power;
	public GC_Continue gc_continue;
	public GC_Ghost gc_ghost;
	public GC_GhostWriter gc_ghostWriter;
	public GC_Multiplayer gc_multiplayer;
	public GC_Skill gc_skill;
	public GC_Survival gc_surv;
	public GC_Character gc_char;
	public GC_AI gc_ai;
	
	/// <summary>
	/// When set, a stuck single-player board is cleared and redealt through Retry instead of
	/// entering Continue.
	/// </summary>
	public bool b_alwaysRetry;
	
	/// <summary>
	/// Changed through ChangeState so OnStateChange fires, except in Awake and FullReset, which
	/// write Init directly.
	/// </summary>
	public GameState m_state;
	/// <summary>
	/// Set to Normal by Play and to Survival by Play_Survival and Rejoin_Survival; Move, Quit and
	/// the merge statistics branch on it.
	/// </summary>
	public GameMode m_mode;
	/// <summary>Mode names compared with m_mode.</summary>
	public static class Mode { public const GameMode SINGLE = GameMode.Normal; }


	//private fields
	Dictionary<Type, GC._Abs> m_d_comps = new Dictionary<Type, _Abs>();
	/// <summary>
	/// Filled from the dictionary values by InitComps; Update walks it by index in Playing and
	/// GameOver_MP.
	/// </summary>
	List<_Abs> m_l_comps = new List<_Abs>();
	
	//pooling
	
	List<MoveEvent> pool_mv = new List<MoveEvent>();
	/// <summary>
	/// Next pooled MoveEvent to hand out; it wraps modulo the pool size, so with 64 entries index
	/// 63 is followed by 0.
	/// </summary>
	int pool_mv_index = 0;
	
	/// <summary>
	/// EventStack objects reused for Move and Rotate entries; Remove, Upgrade, Swap and Shuffle
	/// allocate new entries instead.
	/// </summary>
	List<EventStack> pool_stack = new List<EventStack>();
	int pool_stack_index = 0;
	
	/// <summary>
	/// Scratch bundles whose lists collect the moves, creates, levels and removes of one Move or
	/// Rotate.
	/// </summary>
	List<MoveArg> pool_mvArg = new List<MoveArg>();
	int pool_mvArg_index = 0;

	//tutorial
	public bool b_tutorial;
	/// <summary>
	/// Step 1 accepts only UP, step 2 only RIGHT; an accepted move at step 2 ends the tutorial.
	/// </summary>
	public int i_tutorialStep;

	// played flag
	public bool b_played;

	public GameController()
	{
		
	}

	public static GameController Instance {
		get;
		private set;
	}

	/// <summary>
	/// Must run before Init or Update, since both iterate the registered components; Awake calls it
	/// once, and a second call would throw because Dictionary.Add rejects a type that is already a
	/// key.
	/// </summary>
	public void InitComps()
	{
		m_d_comps.Add(typeof(GC_TileMap	), gc_tileMap);
		m_d_comps.Add(typeof(GC_EventStack), gc_stack);
		m_d_comps.Add(typeof(GC_Input), gc_input);
		m_d_comps.Add(typeof(GC_Score), gc_score);
		m_d_comps.Add(typeof(GC_Time), gc_time);
		m_d_comps.Add(typeof(GC_Power), gc_power);
		m_d_comps.Add(typeof(GC_Continue), gc_continue);
		m_d_comps.Add(typeof(GC_Save), gc_save);
		m_d_comps.Add(typeof(GC_Ghost), gc_ghost);
		m_d_comps.Add(typeof(GC_GhostWriter), gc_ghostWriter);
		m_d_comps.Add(typeof(GC_Multiplayer), gc_multiplayer);
		m_d_comps.Add(typeof(GC_Skill), gc_skill);
		m_d_comps.Add(typeof(GC_Survival), gc_surv);
		m_d_comps.Add(typeof(GC_Character), gc_char);
		m_d_comps.Add(typeof(GC_AI), gc_ai);

		// The list is a copy of the values, so later changes to m_d_comps do not reach Update
		// until this line runs again.
		m_l_comps = new List<_Abs>(m_d_comps.Values);
	}

	/// <summary>
	/// Re-initializes every component and rebuilds all three pools with 64 fresh objects and
	/// indexes at 0; it runs on Start, at each Play, and whenever a session returns to Start.
	/// </summary>
	public void Init()
	{
		foreach (KeyValuePair<Type, _Abs> pair in m_d_comps)
		{
			pair.Value.Init();
		}

		// pooling
		pool_mv.Clear();

		for (int i = 0; i < 64; i++)
		{
			pool_mv.Add(new MoveEvent());
		}

		pool_mv_index = 0;

		// pooling
		pool_stack.Clear();
		
		for (int i = 0; i < 64; i++)
		{
			pool_stack.Add(new EventStack());
		}

		pool_stack_index = 0;

		// pooling
		pool_mvArg.Clear();
		
		for (int i = 0; i < 64; i++)
		{
			pool_mvArg.Add(new MoveArg());
		}

		pool_mvArg_index = 0;
	}
	
	/// <summary>
	/// The tutorial ignores the save and passes null progress; otherwise the loaded progress is
	/// used, and a null load leads the other overload to deal a new board.
	/// </summary>
	public void Play(bool _tutorial = false)
	{
		if (_tutorial)
			{ Play(true, null); }
			
		else
		{
			Progress progress = gc_save.Load();
			Play(_tutorial, progress);
		}
	}

	/// <summary>
	/// Builds a Normal-mode session: components and pools are reset first, and the state becomes
	/// Playing before the board is filled, so OnStateChange fires ahead of OnInitAsNew,
	/// OnInitFromProgress and OnCreate.
	/// </summary>
	public void Play(bool _tutorial, Progress _progress)
	{
		Init();

		//tutorial
		b_tutorial = _tutorial;
		
		m_mode = GameMode.Normal;
		
		// Only a real game is flagged as a single-player game in progress.
		if (!_tutorial)
			{ gc_save.SetPlayingSP(true); }
		
		ChangeState(GameState.Playing);
		
		//enable ghost before any event, so saved player can be merged with content starts here
		if ((_progress == null) || b_tutorial)
		{
			// New and tutorial boards are 4 by 4 and start with two tiles.
			gc_tileMap.SetSize(4, 4);
			
			// init ghost
			gc_ghostWriter.Clear();
			
			if (gc_ghostWriter.b_active)
				{ gc_ghostWriter.WriteToSync(); }
			
			List<CreateEventInfo> creates = new List<CreateEventInfo>();
			
			if ( ! b_tutorial )
			{
				// Level 2 with probability f_genLvl2Chance, otherwise level 1; with a chance of
				// 0.1, a random value of 0.05 yields 2 and 0.5 yields 1.
				gc_tileMap.AddRandomEmptyTile(((UnityEngine.Random.value < GameSettings.Instance.f_genLvl2Chance)? 2 : 1), creates);
				
				gc_tileMap.AddRandomEmptyTile(((UnityEngine.Random.value < GameSettings.Instance.f_genLvl2Chance)? 2 : 1), creates);
			}
			
			//tutorial
			else
			{
				i_tutorialStep = 1;
				
				// Tutorial tiles come from constant arguments instead of random cells, so the
				// scripted UP then RIGHT moves start from the same board every time.
				gc_tileMap.AddTile(gc_tileMap.self_tileMap, gc_tileMap.d_self_tileInstances, 2, 2, 1, creates);
				
				gc_tileMap.AddTile(gc_tileMap.self_tileMap, gc_tileMap.d_self_tileInstances, 1, 3, 1, creates);
			}

			if (GameController.OnInitAsNew != null)
				{ GameController.OnInitAsNew(); }
			
			if (GameController.OnCreate != null)
				{ GameController.OnCreate(new CreateEvent{ l_creates = creates }); }
			
			//ghost
			if (gc_ghostWriter.b_active)
			{
				// The starting tiles become the first ghost event; FinishWrite(true) is used for
				// these start-of-board writes and in Retry, while ordinary moves pass false.
				gc_ghostWriter.WriteToEvent(new GhostEvent{ cr = new CreateEvent { l_creates = creates} });
				gc_ghostWriter.FinishWrite(true);
			}
		}
		else
		{
			// A saved board is restored by gc_save.Apply instead of dealing tiles; the ghost
			// writer is not cleared on this path.
			gc_save.Apply(_progress);
			
			if (GameController.OnInitFromProgress != null)
				{ GameController.OnInitFromProgress(_progress); }
		}
		
		d_debug();
	}
	/// <summary>
	/// Both entry points use the room ID cached on the PUN connection and differ only in the
	/// restart flag.
	/// </summary>
	public void Start_Survival(double _time, string _ID = "")
	{
		Play_Survival(_time, _ID, false, PUNConnection.Instance.s_cachedRoomID);
	}
	public void Restart_Survival(double _time, string _ID = "")
	{
		Play_Survival(_time, _ID, true, PUNConnection.Instance.s_cachedRoomID);
	}
	/// <summary>
	/// Starts the multiplayer clock and enters Playing before the ghost writer is cleared and the
	/// own board is sized from the self player's s_cID, then deals two random tiles.
	/// </summary>
	public void Play_Survival(double _time, string _ID, bool _restart = false, string _roomID = "")
	{
		m_mode = GameMode.Survival;

		gc_time.b_time_mp = true;
		
		gc_multiplayer.Start(_time, _roomID);
				
		ChangeState(GameState.Playing);
		
		//enable ghost
		if (gc_ghostWriter.b_active)
			{ gc_ghostWriter.WriteToSync(); }
		
		gc_save.ResetMPProgress();
		
		// Ghost recording is forced on for every Survival round, so the ghost block below always
		// writes the starting tiles.
		gc_ghostWriter.b_active = true;
		gc_ghostWriter.Clear();

		//init
		gc_tileMap.Init();
		gc_tileMap.SetSize(gc_tileMap.self_tileMap, gc_multiplayer.selfPlayer.s_cID);
		
		//starting tiles
		List<CreateEventInfo> creates = new List<CreateEventInfo>();
		
		gc_tileMap.AddRandomEmptyTile(((UnityEngine.Random.value < GameSettings.Instance.f_genLvl2Chance)? 2 : 1), creates);
		
		gc_tileMap.AddRandomEmptyTile(((UnityEngine.Random.value < GameSettings.Instance.f_genLvl2Chance)? 2 : 1), creates);
		
		// A restart raises OnRestartSurv instead of OnInitAsNew; OnCreate follows in both cases.
		if (_restart)
		{
			if ( GameController.OnRestartSurv != null )
				{ GameController.OnRestartSurv(); }
		}
		else
		{
			if ( GameController.OnInitAsNew != null )
				{ GameController.OnInitAsNew(); }
		}
		
		if (GameController.OnCreate != null)
			{ GameController.OnCreate(new CreateEvent{ l_creates = creates }); }
		
		//ghost
		if (gc_ghostWriter.b_active)
		{
			gc_ghostWriter.WriteToEvent(new GhostEvent{ cr = new CreateEvent { l_creates = creates } });
			gc_ghostWriter.FinishWrite(true);
		}
		
		//ai
		gc_ai.Start_Survival();
		
		//skill
		gc_skill.Reset();
	}
	
	/// <summary>
	/// Rebuilds a running Survival round from a rejoin message: no tiles are dealt here, and the
	/// clock restarts from the room's stored start time.
	/// </summary>
	public void Rejoin_Survival(string _roomID, PUNMessage_SRV_REJOIN _msg)
	{
		m_mode = GameMode.Survival;
		
		gc_multiplayer.Rejoin(_msg);
		
		ChangeState(GameState.Playing);

		gc_time.b_time_mp = true;
		
		gc_multiplayer.Start(_msg.room.f_startTime, _roomID);
		
		gc_multiplayer.UpdatePlayerList(_msg.l_players, true);
		
		if ( GameController.OnInitFromRejoin != null )
			{ GameController.OnInitFromRejoin(); }
		
		// A player who had already finished before rejoining is finished locally again; if nobody
		// is left unfinished, OnAllFinish goes through Ixnonia.Utils.Callback.
		if (gc_multiplayer.selfPlayer.b_finished)
			{ gc_multiplayer.SelfFinish(); }
		
		if (gc_multiplayer.GetUnfinishedPlayers() == 0)
			{ Ixnonia.Utils.Callback(GC_Multiplayer.OnAllFinish); }
		
		//ai
		gc_ai.Start_Survival();
		
		//skill
		gc_skill.Reset();
	}

	
	/// <summary>
	/// Plays one swipe. Guards run in order: state, AllowInput, running animation, open power
	/// selection, then the tutorial's required direction. A failing guard drops the input silently,
	/// but b_played is already set by then.
	/// </summary>
	public void Move(MoveDirection _movDirection)
	{
		// played flag
		b_played = true;

		if (m_state != GameState.Playing)
			{ return; }
		
		if ( ! AllowInput() )
			{ return; }
		
		if (gc_tileMap.f_timer > 0)
			{ return; }
		
		if (gc_power.b_openedSelection)
			{ return; }
		
		//tutorial
		if ( b_tutorial && (i_tutorialStep == 1) && ( _movDirection != MoveDirection.UP ) )
			{ return; }
		
		if ( b_tutorial && (i_tutorialStep == 2) && ( _movDirection != MoveDirection.RIGHT ) )
			{ return; }
		
		//override
		if ( ! DebugOptions.b_stressTest && (m_mode == GameMode.Survival) && gc_skill.IsSkillActive(Skill.flash) )
		{
			// In Survival the flash skill inverts each direction, so UP is played as DOWN and LEFT
			// as RIGHT; stress testing bypasses this.
			if ( ( _movDirection == MoveDirection.UP ) )
				{ _movDirection = MoveDirection.DOWN; }
			
			else if ( _movDirection == MoveDirection.DOWN )
				{ _movDirection = MoveDirection.UP; }
			
			else if ( _movDirection == MoveDirection.LEFT )
				{ _movDirection = MoveDirection.RIGHT; }
			
			else if (_movDirection == MoveDirection.RIGHT)
				{ _movDirection = MoveDirection.LEFT; }
		}
		
		// pooling
		MoveArg _arg_mv = pool_mvArg[pool_mvArg_index].Init();
		
		// Round-robin reuse: the bundle taken here is handed out again 64 calls later, until Init
		// rebuilds the pool.
		pool_mvArg_index = (pool_mvArg_index + 1) % pool_mvArg.Count;
		
		//ghost
		if (gc_ghostWriter.b_active)
			{ gc_ghostWriter.WriteToSync(); }
		
		bool moved = false;
		
		// MoveTiles fills the pooled move and row/column lists; its bool result decides between
		// the game-over check, OnDidNotMove and the full move path.
		moved = gc_tileMap.MoveTiles(_movDirection, _arg_mv._moves, _arg_mv._movedCol, _arg_mv._movedRow);
		
		//gameover
		if ( ! moved && gc_tileMap.IsGameOver(gc_tileMap.self_tileMap) )
		{
			// Always-retry, or a stress test with its always-retry option, redeals instead of
			// ending; Retry clears the board, deals two tiles and halves the score.
			if ((DebugOptions.b_stressTest && DebugOptions.b_stressTestAlwaysRetry) || b_alwaysRetry)
			{
				Retry();
				
				if (GameController.OnRetry != null)
					{ GameController.OnRetry(); }
				
				return;
			}
			
			// Only non-Survival modes enter Continue here; a stuck Survival board falls through to
			// OnDidNotMove, and the round keeps running.
			if (m_mode != GameMode.Survival)
			{
				gc_save.UpdateProgress();
				
				gc_save.Save(false);
				
				PlayerData.SaveAndWrite();
				
				ChangeState(GameState.Continue);
				
				if (GameController.OnContinue != null)
					{ GameController.OnContinue(); }
				
				return;
			}
		}
		
		// Reached for any unchanged board that is not over, and for a stuck Survival board.
		if ( ! moved )
		{
			if (GameController.OnDidNotMove != null )
				{ GameController.OnDidNotMove(_movDirection); }
			
			return;
		}
		
		if ( moved )
		{
			//create
			//tutorial
			if ( b_tutorial )
				{ gc_tileMap.AddTile(gc_tileMap.self_tileMap, gc_tileMap.d_self_tileInstances, 1, 0, 1, _arg_mv._creates); }
			
			else
			{
				// Each accepted move adds one tile, at level 2 with chance f_genLvl2Chance and
				// otherwise level 1; the tutorial places a fixed level-1 tile instead.
				int newLevel = (UnityEngine.Random.value < GameSettings.Instance.f_genLvl2Chance)? 2 : 1;
				
				gc_tileMap.AddRandomEmptyTile(newLevel, _arg_mv._creates);
			}
			
			// Survival stones and the character hooks see this move's merges before the
			// highest-level check; UpdateMergesAfter runs after that check.
			gc_surv.UpdateStoneFromMerges(gc_tileMap.self_tileMap, gc_tileMap.d_self_tileInstances, _arg_mv, gc_multiplayer.s_selfID);
			gc_char.UpdateMerges(gc_tileMap.self_tileMap, gc_tileMap.d_self_tileInstances, _arg_mv, gc_multiplayer.s_selfID);
			
			//ghost
			if (gc_ghostWriter.b_active)
			{
				// The ghost event stores the direction actually played, after any flash inversion,
				// together with the tile that move spawned.
				GhostEvent ghostEvent = new GhostEvent();
				ghostEvent.mv = new GhostEvent._mv{ dir = _movDirection };
				ghostEvent.cr = new CreateEvent { l_creates = _arg_mv._creates };

				gc_ghostWriter.WriteToEvent(ghostEvent);
				gc_ghostWriter.FinishWrite(false);
			}
		}

		// The pooled MoveEvent is filled from the lists of the same MoveArg that MoveTiles wrote
		// into.
		MoveEvent moveEvent = pool_mv[pool_mv_index].Init(_movDirection, _arg_mv._moves, _arg_mv._movedCol, _arg_mv._movedRow, _arg_mv._creates, _arg_mv._levels, _arg_mv._removes);
		
		pool_mv_index = (pool_mv_index + 1) % pool_mv.Count;
		
		//evaluation
		for (int j = 0; j < _arg_mv._moves.Count; j++)
		{
			//hscore
			if (_arg_mv._moves[j].b_merged && (_arg_mv._moves[j].toLevel > PlayerData.Instance.GetCurrentHighestLevel(ThemeController.Instance.s_theme)))
			{
				// If the theme's record is 10 and a move merges two tiles into 11, the record
				// becomes 11 and the event is marked new. A second 11-merge in the same move no
				// longer beats the record, so the event fires once per level reached.
				PlayerData.Instance.SetCurrentHighestLevel(_arg_mv._moves[j].toLevel, ThemeController.Instance.s_theme);
				moveEvent.b_new = true;
				
				if (GameController.OnNewHighestLevel != null)
					{ GameController.OnNewHighestLevel(_arg_mv._moves[j].toLevel); }
			}
			
			//stat
			if ( _arg_mv._moves[j].b_merged && (int) m_mode == (int) GameMode.Normal )
				{ PlayerData.Instance.AddMerged(_arg_mv._moves[j].toLevel); }
		}
		
		//char
		if (moved)
			{ gc_char.UpdateMergesAfter(gc_tileMap.self_tileMap, gc_tileMap.d_self_tileInstances, _arg_mv, gc_multiplayer.s_selfID); }
		
		// Move and Reverse refuse to run while this timer is above zero, and Update drains the
		// input buffer only once it reaches zero or less; stress testing substitutes its own
		// interval.
		gc_tileMap.f_timer = GameSettings.Instance.f_totalAnimationTime;
		
		//stress test
		if (DebugOptions.b_stressTest)
			{ gc_tileMap.f_timer = DebugOptions.f_stressTestInputInterval; }
		
		// pooling
		EventStack stackEvent = pool_stack[pool_stack_index].Init();
		
		stackEvent.mov = moveEvent;
		// Only changed boards reach the stack, so Reverse never undoes a swipe that did nothing.
		gc_stack.Add(stackEvent);
		
		pool_stack_index = (pool_stack_index + 1) % pool_stack.Count;
		
		gc_save.UpdateProgress();
		// Ordinary moves only flag a pending save for SaveIfPending, while power actions, Reverse
		// and the Continue path save at once.
		gc_save.b_pendingSave = true;
		
		//tutorial
		if (b_tutorial)
		{
			// The step advances only on an accepted move, because refused directions returned
			// earlier.
			if (i_tutorialStep == 1)
				{ i_tutorialStep = 2; }
			
			else if (i_tutorialStep == 2)
				{ b_tutorial = false; }
		}
		
		// OnMove fires last, after the stack, save flag and tutorial step are updated.
		if (GameController.OnMove != null)
			{ GameController.OnMove(moveEvent); }
		
		d_debug();
	}

	
	//internal only
	public void Remove(List<Vector2> _l)
	{
		// Clears the given cells, adds a separate undoable stack entry and saves at once; Retry
		// and StressTestReset pass every occupied cell. A board waiting in Continue goes back to
		// Playing.
		List<RemoveEventInfo> removes = new List<RemoveEventInfo>();
		gc_tileMap.RemoveTiles(_l, removes);
		
		RemoveEvent moveEvent = new RemoveEvent { l_removes = removes };
		
		if (GameController.OnRemove != null)
			{ GameController.OnRemove(moveEvent); }
		
		gc_stack.Add(new EventStack { rmv = moveEvent });
		
		gc_save.UpdateProgress();
		
		//immediately save
		{
			gc_save.Save(false);
			
			PlayerData.SaveAndWrite();
		}
		
		if ( m_state == GameState.Continue )
			{ ChangeState(GameState.Playing); }
		
		d_debug();
	}
	
	//internal only
	public void Upgrade(int _x, int _y, int _specificLvl = 0)
	{
		// Upgrades one tile, passing _specificLvl through, with 0 as its default; like Remove, it
		// sets no animation timer and resumes a Continue board.
		List<UpgradeEventInfo> upgrades = new List<UpgradeEventInfo>();
		gc_tileMap.UpgradeTile(_x, _y, upgrades, _specificLvl);
		
		UpgradeEvent moveEvent = new UpgradeEvent { l_upgrades = upgrades };
		
		if (GameController.OnUpgrade != null)
			{ GameController.OnUpgrade(moveEvent); }
		
		gc_stack.Add(new EventStack { upg = moveEvent });
		
		gc_save.UpdateProgress();
		
		//immediately save
		{
			gc_save.Save(false);
			
			PlayerData.SaveAndWrite();
		}
		
		if ( m_state == GameState.Continue )
			{ ChangeState(GameState.Playing); }
		
		d_debug();
	}
	
	//internal only
	public void Swap(Vector2 a, Vector2 b)
	{
		// Vector2 coordinates are cast to int, which truncates, so (1.9, 0) addresses cell (1, 0).
		List<MoveEventInfo> swaps = new List<MoveEventInfo>();
		gc_tileMap.SwapTiles(( int ) a.x, ( int ) a.y, ( int ) b.x, ( int ) b.y, swaps);
		
		SwapEvent moveEvent = new SwapEvent { l_swaps = swaps };
		
		if ( GameController.OnSwap != null )
			{ GameController.OnSwap(moveEvent); }
		
		gc_stack.Add(new EventStack { swp = moveEvent });
		
		gc_save.UpdateProgress();
		
		//immediately save
		{
			gc_save.Save(false);
			
			PlayerData.SaveAndWrite();
		}
		
		if ( m_state == GameState.Continue )
			{ ChangeState(GameState.Playing); }
		
		d_debug();
	}
	
	//internal only
	public void Rotate(bool _AC = false)
	{
		// pooling
		MoveArg _arg_mv = pool_mvArg[pool_mvArg_index].Init();
		
		// RotateTiles gets no lists, so the MoveEvent below is built from the lists of the MoveArg
		// just taken; its rotation flag is the inverse of _AC.
		pool_mvArg_index = (pool_mvArg_index + 1) % pool_mvArg.Count;

		//ghost
		if (gc_ghostWriter.b_active)
			{ gc_ghostWriter.WriteToSync(); }
		
		gc_tileMap.RotateTiles(_AC);

		// pooling
		MoveEvent moveEvent = pool_mv[pool_mv_index].InitRotate(!_AC, _arg_mv._moves, _arg_mv._movedCol, _arg_mv._movedRow, _arg_mv._creates, _arg_mv._levels, _arg_mv._removes);
		
		pool_mv_index = (pool_mv_index + 1) % pool_mv.Count;
		
		gc_tileMap.f_timer = GameSettings.Instance.f_totalAnimationTime;
		
		//stress test
		if (DebugOptions.b_stressTest)
			{ gc_tileMap.f_timer = DebugOptions.f_stressTestInputInterval; }

		// pooling
		EventStack stackEvent = pool_stack[pool_stack_index].Init();
		
		stackEvent.mov = moveEvent;
		gc_stack.Add(stackEvent);
		
		pool_stack_index = (pool_stack_index + 1) % pool_stack.Count;
		
		gc_save.UpdateProgress();
		gc_save.b_pendingSave = true;
		
		if (GameController.OnMove != null)
			{ GameController.OnMove(moveEvent); }
		
		d_debug();
	}
	
	/// <summary>
	/// Undoes one stack entry. It runs while Playing, Paused or Continue, but never during an
	/// animation or with an empty stack.
	/// </summary>
	public void Reverse()
	{
		if (m_state != GameState.Playing && m_state != GameState.Paused && m_state != GameState.Continue)
			{ return; }
		
		if (gc_tileMap.f_timer > 0)
			{ return; }
		
		if (gc_stack.l_stack.Count == 0)
			{ return; }
		
		List<EventStack> removedStacks = gc_stack.Reverse(1);
		
		if (GameController.OnReverse != null)
			{ GameController.OnReverse(removedStacks); }
		
		// Reverse has its own animation length; while b_autoReverse is set, Update calls Reverse
		// each time this runs out, unwinding one entry per cycle.
		gc_tileMap.f_timer = GameSettings.Instance.f_totalAnimationTime_reverse;

		gc_save.UpdateProgress();
		
		//immediately save
		{
			gc_save.Save(false);
			
			PlayerData.SaveAndWrite();
		}
		
		if ( m_state == GameState.Continue )
			{ ChangeState(GameState.Playing); }
		
		d_debug();
	}
	
	/// <summary>
	/// Also reachable from the Inspector menu; shuffles the own board, uses its own animation
	/// length and saves at once.
	/// </summary>
	[ContextMenu("shuffle")]
	public void Shuffle()
	{
		List<MoveEventInfo> moves = new List<MoveEventInfo>();
		gc_tileMap.ShuffleTiles(moves);
		
		ShuffleEvent moveEvent = new ShuffleEvent { l_moves = moves };
		
		if (GameController.OnShuffle != null)
			{ GameController.OnShuffle(moveEvent); }
		
		gc_tileMap.f_timer = GameSettings.Instance.f_totalAnimationTime_shuffle;

		gc_stack.Add(new EventStack { shf = moveEvent });
		
		gc_save.UpdateProgress();

		//immediately save
		{
			gc_save.Save(false);
			
			PlayerData.SaveAndWrite();
		}
		
		if ( m_state == GameState.Continue )
			{ ChangeState(GameState.Playing); }
		
		d_debug();
	}

	/// <summary>
	/// Only Playing can be paused; any other state is left as is.
	/// </summary>
	public void Pause()
	{
		if (m_state == GameState.Playing)
			{ ChangeState(GameState.Paused); }
	}
	
	/// <summary>
	/// Switches to Playing from whatever state is current, as no check is made.
	/// </summary>
	public void Resume()
	{
		ChangeState(GameState.Playing);
	}
	
	/// <summary>
	/// Ends a single-player game. Analytics are published before the progress reset because
	/// PublishLog reads gc_save.progress.
	/// </summary>
	public void Finish()
	{
		PublishLog();
		
		// ghost
		if (gc_ghostWriter.b_active)
			{ gc_ghostWriter.TransferSave(); }
		
		//clear saves
		gc_save.ResetProgress();
		PlayerData.Instance.i_completedGames++;
		PlayerData.Instance.i_completedGamesThisVersion++;
		PlayerData.Instance.b_playedOnce = true;
		PlayerData.SaveAndWrite();
		
		gc_save.SetPlayingSP(false);
		
		ChangeState(GameState.GameOver);
		
		if (GameController.OnGameOver != null)
			{ GameController.OnGameOver(); }
	}
	
	/// <summary>
	/// Normal mode clears the saved game through Reset; any other mode sends a forfeit for the own
	/// player and leaves the state unchanged here.
	/// </summary>
	public void Quit(bool _setAsPlayed = true)
	{
		PublishLog();
		
		// ghost
		if (gc_ghostWriter.b_active)
			{ gc_ghostWriter.TransferSave(); }
		
		if (GameController.OnQuit != null)
			{ GameController.OnQuit(); }
		
		if ((int) m_mode == (int) GameMode.Normal)
			{ Reset(_setAsPlayed); }
			
		else
		{
			gc_multiplayer.SendForfeit(gc_multiplayer.s_selfID);
		}
	}
	
	/// <summary>
	/// Wipes the saved game and returns to Start; Init then rebuilds the components and pools for
	/// the next session.
	/// </summary>
	public void Reset(bool _setAsPlayed = true)
	{
		//clear all save
		gc_save.ResetProgress();

		gc_save.SetPlayingSP(false);
		
		//tutorial
		if (_setAsPlayed)
			{ PlayerData.Instance.b_playedOnce = true; }
		
		PlayerData.SaveAndWrite();
		
		ChangeState(GameState.Start);
		Init();
	}
	
	/// <summary>
	/// Writing Init directly skips ChangeState and OnStateChange, so that Begin's Init check passes
	/// and runs its resume logic again.
	/// </summary>
	public void FullReset()
	{
		Reset(true);
		m_state = GameState.Init;
		Begin();
	}
	
	/// <summary>
	/// Unlike Quit, this writes the current game to the save but clears the in-progress flag.
	/// </summary>
	public void SaveAndQuitSolo()
	{
		PublishLog();
		
		// ghost
		if (gc_ghostWriter.b_active)
			{ gc_ghostWriter.TransferSave(); }
		
		if (GameController.OnQuit != null )
			{ GameController.OnQuit(); }
		
		gc_save.Save(false);
		gc_save.SetPlayingSP(false);

		PlayerData.SaveAndWrite();
		
		ChangeState(GameState.Start);
		Init();
	}
	
	//tutorial
	public void QuitTutorial()
	{
		// The tutorial never set the in-progress flag or saved a board, so only the flag is
		// cleared and state returns to Start.
		if (GameController.OnQuit != null )
			{ GameController.OnQuit(); }
		
		gc_save.SetPlayingSP(false);
		
		PlayerData.SaveAndWrite();
			
		ChangeState(GameState.Start); 
		Init();
	}
	
	//multiplayer
	public void StartMultiplayer()
	{
		Init();
	}
	
	public void ResetMultiplayer()
	{
		gc_save.ResetMPProgress();
		
		PlayerData.SaveAndWrite();
		
		ChangeState(GameState.Start);
		Init();
	}
	
	public void LeaveMultiplayer()
	{
		ChangeState(GameState.Start);
		Init();
	}
	
	/// <summary>
	/// Saves, then enters GameOver_MP, in which Update still ticks the components but no longer
	/// refills the board or counts game time.
	/// </summary>
	public void FinishMultiplayer()
	{
		gc_save.UpdateProgress();
		
		gc_save.Save(false);
		
		PlayerData.SaveAndWrite();
		
		ChangeState(GameState.GameOver_MP);
	}
	
	/// <summary>
	/// Marks the continue as spent and writes progress and player data at once.
	/// </summary>
	public void UsedContinue()
	{
		gc_continue.b_used = true;
		
		gc_save.UpdateProgress();
		
		gc_save.Save(false);
		
		PlayerData.SaveAndWrite();
	}

	/// <summary>
	/// Refreshes gc_save.progress first, so the logged counts include the current game; each power
	/// logs paid plus free uses, so 2 paid and 1 free rewinds log 3.
	/// </summary>
	public void PublishLog()
	{
		// fire analytic
			gc_save.UpdateProgress();

		//used_rewind
			AnalyticsController.LogEvent("used_rewind", "times", gc_save.progress.i_used_rewind + gc_save.progress.i_used_rewind_free);
			
		//used_remove
			AnalyticsController.LogEvent("used_remove", "times", gc_save.progress.i_used_remove + gc_save.progress.i_used_remove_free);
			
		//used_renew
			AnalyticsController.LogEvent("used_renew", "times", gc_save.progress.i_used_remove2 + gc_save.progress.i_used_remove2_free);
		
		//used_upgrade
			AnalyticsController.LogEvent("used_upgrade", "times", gc_save.progress.i_used_upgrade + gc_save.progress.i_used_upgrade_free);
			
		//lvl
			AnalyticsController.LogEvent("highest_lvl", "level", gc_save.progress.i_highest_lvl);
	}

	/// <summary>
	/// Paired with removeListeners in OnDestroy, so the static InputController event no longer
	/// holds this controller's handler after destruction.
	/// </summary>
	public void addListeners()
	{
		InputController.OnInput += _onInput;
	}

	public void removeListeners()
	{
		InputController.OnInput -= _onInput;
	}

	/// <summary>
	/// Input is buffered only while Playing and not auto-reversing; Update turns it into a Move.
	/// </summary>
	private void _onInput(LogicalInput _input)
	{
		if (m_state == GameState.Playing && !gc_stack.b_autoReverse)
			{ gc_input.Add(_input); }
	}

	/// <summary>
	/// Unity passes true when the app is paused; a game in Playing is saved right away with
	/// Save(true).
	/// </summary>
	private void OnApplicationPause(bool _b)
	{
		if ( _b && m_state == GameState.Playing )
		{
			gc_save.Save(true);
			PlayerData.SaveAndWrite();
		}
	}
	
	#region monobehaviour
	/// <summary>
	/// Awake runs before Start, so Instance and the component table exist before Start's Init
	/// iterates them.
	/// </summary>
	void Awake()
	{
		Instance = this;
		
		InitComps();

		m_state = GameState.Init;
	}

	void Start()
	{
		addListeners();
		Init();
	}
	
	void OnDestroy()
	{
		removeListeners();

		Instance = null;
	}
	#endregion

	/// <summary>
	/// Setting the current state again does nothing and raises no event.
	/// </summary>
	void ChangeState(GameState _state)
	{
		if (_state == m_state)
			{ return; }

		GameState oldState = m_state;
		m_state = _state;

		if (GameController.OnStateChange != null)
			{ GameController.OnStateChange(oldState, _state); }
	}
	
	//not auto called, has to be call 1st before anything
	public void Begin()
	{
		// Acts only in Init, so calls after the first are ignored. A stored game flagged as in
		// progress is loaded and played; anything else, including a null load, goes to Start.
		if (m_state == GameState.Init)
		{
			if (gc_save.b_hasSave && gc_save.b_wasPlayingSP)
			{
				Progress progress = gc_save.Load();
				
				if (progress != null)
					{ Play(false, progress); }
				
				else
					{ ChangeState(GameState.Start); }
					
			}
			else
				{ ChangeState(GameState.Start); }
		}
		
	}

	/// <summary>
	/// Component ticks and game time run only in Playing, and components alone run in GameOver_MP.
	/// Input and auto-reverse are checked in every state, but Move and Reverse apply their own
	/// state guards.
	/// </summary>
	void Update()
	{
		if (m_state == GameState.Playing)
		{
			for (int i = 0; i < m_l_comps.Count; i++)
			{
				m_l_comps[i].Update();
			}
			
			//in save, all tiles were removed
			//this is possible when save state, both of these conditions were met:
			//	-after remove all tiles, remove-tile power gauge is filled (preventing upcoming tiles)
			//	-reopen the game, not makeing any move (while input is locked)
			if ( gc_tileMap.d_self_tileInstances.Count == 0 )
			{
				// The refill deals two tiles onto an emptied board but, unlike a new game, adds no
				// stack, ghost or save entry.
				List<CreateEventInfo> creates = new List<CreateEventInfo>();
				
				gc_tileMap.AddRandomEmptyTile(((UnityEngine.Random.value < GameSettings.Instance.f_genLvl2Chance) ? 2 : 1), creates);
				gc_tileMap.AddRandomEmptyTile(((UnityEngine.Random.value < GameSettings.Instance.f_genLvl2Chance) ? 2 : 1), creates);

				if (GameController.OnCreate != null)
					{ GameController.OnCreate(new CreateEvent { l_creates = creates }); }
			}
			
			PlayerData.Instance.f_game_time+= Time.deltaTime;
		}
		
		else if (m_state == GameState.GameOver_MP)
		{
			for (int i = 0; i < m_l_comps.Count; i++)
			{
				m_l_comps[i].Update();
			}
		}

		// Only the oldest buffered swipe is played and Clear drops the rest, so three quick swipes
		// during one animation yield a single move.
		if ( ! gc_stack.b_autoReverse && gc_tileMap.f_timer <= 0 && (gc_input.l_buffer.Count > 0) )
		{
			Move(gc_input.l_buffer[0].direction);
			
			gc_input.Clear();
		}
		
		if (gc_stack.b_autoReverse && gc_tileMap.f_timer <= 0)
			{ Reverse(); }
	}
	
	/// <summary>
	/// Writes the save flagged by Move or Rotate, whose progress was already refreshed there.
	/// </summary>
	public void SaveIfPending()
	{
		if (gc_save.b_pendingSave)
		{
			gc_save.Save(false);
			PlayerData.SaveAndWrite();
		}
	}
	
	/// <summary>
	/// Unlike SaveIfPending, this refreshes progress and saves whether or not a save is pending.
	/// </summary>
	public void ForceSave()
	{
		gc_save.UpdateProgress();
		gc_save.Save(false);
		PlayerData.SaveAndWrite();
	}

	/// <summary>
	/// Needs both Playing and the time component's consent; Move checks this after its own state
	/// guard.
	/// </summary>
	public bool AllowInput()
	{
		return ( m_state == GameState.Playing && gc_time.AllowInput() );
	}
	
	// debugging functions
	[ContextMenu("Debug")]
	void d_debug()
	{	}
	
	
	/// <summary>
	/// Inspector action that deletes saved progress without changing the state or the board.
	/// </summary>
	[ContextMenu("Clear")]
	void d_clear()
	{
		gc_save.ResetProgress();
		PlayerData.SaveAndWrite();
	}
	
	/// <summary>
	/// Runs Shuffle after a 2-second DOTween delay.
	/// </summary>
	[ContextMenu("Shuffle")]
	void d_shuffle()
	{
		DOTween.Sequence().AppendInterval(2.0f).AppendCallback(Shuffle);
	}
	
	[ContextMenu("Rewind")]
	void d_rewind()
	{
		Reverse();
	}
	
	/// <summary>
	/// Enters Continue as a stuck single-player board would, without checking the board.
	/// </summary>
	[ContextMenu("Force GameOver")]
	public void d_gameover()
	{
		gc_save.UpdateProgress();
		gc_save.Save(false);
		PlayerData.SaveAndWrite();
		
		ChangeState(GameState.Continue);
		
		if (GameController.OnContinue != null)
			{ GameController.OnContinue(); }
	}
	
	/// <summary>
	/// Sets every own tile to level 12 directly on the instances and saves; no board events are
	/// raised.
	/// </summary>
	[ContextMenu("lvl 12 all")]
	public void d_12()
	{
		foreach (KeyValuePair<string, Tile > _k in gc_tileMap.d_self_tileInstances)
		{
			_k.Value.level = 12;
		}
		
		gc_save.UpdateProgress();
		gc_save.Save(false);
		PlayerData.SaveAndWrite();
	}
	
	[ContextMenu("lvl 16 all")]
	public void d_16()
	{
		foreach (KeyValuePair<string, Tile > _k in gc_tileMap.d_self_tileInstances)
		{
			_k.Value.level = 16;
		}
		
		gc_save.UpdateProgress();
		gc_save.Save(false);
		PlayerData.SaveAndWrite();
	}
	
	/// <summary>
	/// Sets every own tile to level 66 and saves.
	/// </summary>
	[ContextMenu("lvl 66 all")]
	public void d_50()
	{
		foreach (KeyValuePair<string, Tile > _k in gc_tileMap.d_self_tileInstances)
		{
			_k.Value.level = 66;
		}
		
		gc_save.UpdateProgress();
		gc_save.Save(false);
		PlayerData.SaveAndWrite();
	}
	
	[ContextMenu("lvl 15 one")]
	public void d_15()
	{
		// Keys are copied first, because removing entries while enumerating the dictionary itself
		// would throw.
		List<string> removedTiles = new List<string>( gc_tileMap.d_self_tileInstances.Keys );
		
		foreach (string k in removedTiles)
		{
			gc_tileMap.RemoveTileInstance(gc_tileMap.self_tileMap, gc_tileMap.d_self_tileInstances, k);
		}
		
		// analytic tests
		int[,] myArray = new int[,] { { 1, 5, 2, 4 }, { 0, 0, 3, 7 }, { 6, 2, 1, 3 }, { 1, 15, 2, 4 } };
		// Array element [i, j] becomes the tile at Vector2(i, j) and zeros stay empty, so
		// myArray[3, 1] = 15 puts the single level-15 tile at (3, 1).
		for (int i = 0; i < 4; i++)
		{
			for (int j = 0; j < 4; j++)
			{
				if (myArray[i, j] == 0)
					{ continue; }
			
				gc_tileMap.AddTileInstance(gc_tileMap.self_tileMap, gc_tileMap.d_self_tileInstances, new Vector2(i, j), myArray[i, j]);
			}
		}
		
		// Score, highest level and stored high score are overwritten before saving.
		gc_score.score = 83950;
		gc_score.i_highestLvl = 15;
		PlayerData.Instance.i_hScore = 83950;
		
		gc_save.UpdateProgress();
		gc_save.Save(false);
		PlayerData.SaveAndWrite();
	}
	 
	/// <summary>
	/// Copies the ghost_data PlayerPrefs string and the numbered ghost_data_N strings into text
	/// files under Application.dataPath; numbering stops at the first missing index, so keys 0, 1
	/// and 3 export only 0 and 1.
	/// </summary>
	[ContextMenu("Output ghost data")]
	public void d_gh()
	{
		//old
		System.IO.StreamWriter file = null;
		
		if ( PlayerPrefs.HasKey( "ghost_data" ) )
		{
			file = new System.IO.StreamWriter(System.IO.Path.Combine( Application.dataPath , "ghost_data.txt" ), false);
			file.Write(PlayerPrefs.GetString( "ghost_data" ));
			file.Close();
		}
		
		for (int i = 0; ( PlayerPrefs.HasKey("ghost_data_" + i) ); i++)
		{
			file = new System.IO.StreamWriter(System.IO.Path.Combine( Application.dataPath , "ghost_data_" + i + ".txt" ), false);
			file.Write(PlayerPrefs.GetString( "ghost_data_" + i ));
			file.Close();
		}
	}
	
	/// <summary>
	/// Clears the board like Retry but without changing the score or writing a ghost event; Remove
	/// stacks and saves the clearing first.
	/// </summary>
	public void StressTestReset()
	{
		List<Vector2> removedTiles = new List<Vector2>();
		
		for (int i = 0; i < gc_tileMap.self_tileMap.size_x; i++)
		{
			for (int j = 0; j < gc_tileMap.self_tileMap.size_y; j++)
			{
				if ( ! gc_tileMap.self_tileMap.ll_tiles[i][j].b_empty)
					{ removedTiles.Add(new Vector2(i, j)); }
			}
		}
		
		Remove(removedTiles);
		
		List<CreateEventInfo> creates = new List<CreateEventInfo>();
		
		gc_tileMap.AddRandomEmptyTile(((UnityEngine.Random.value < GameSettings.Instance.f_genLvl2Chance)? 2 : 1), creates);
		
		gc_tileMap.AddRandomEmptyTile(((UnityEngine.Random.value < GameSettings.Instance.f_genLvl2Chance)? 2 : 1), creates);
						
		//events
		CreateEvent createEvent = new CreateEvent { l_creates = creates };
		
		if (GameController.OnCreate != null)
			{ GameController.OnCreate(createEvent); }
	}
	
	/// <summary>
	/// Clears every occupied cell through Remove, which stacks and saves that step, then deals two
	/// tiles; the new tiles are neither stacked nor saved here.
	/// </summary>
	public void Retry()
	{
		List<Vector2> removedTiles = new List<Vector2>();
		
		for (int i = 0; i < gc_tileMap.self_tileMap.size_x; i++)
		{
			for (int j = 0; j < gc_tileMap.self_tileMap.size_y; j++)
			{
				if ( ! gc_tileMap.self_tileMap.ll_tiles[i][j].b_empty)
				{
					removedTiles.Add(new Vector2(i, j));
				}
			}
		}
		
		Remove(removedTiles);
		
		List<CreateEventInfo> creates = new List<CreateEventInfo>();
		
		gc_tileMap.AddRandomEmptyTile(((UnityEngine.Random.value < GameSettings.Instance.f_genLvl2Chance)? 2 : 1), creates);
		
		gc_tileMap.AddRandomEmptyTile(((UnityEngine.Random.value < GameSettings.Instance.f_genLvl2Chance)? 2 : 1), creates);
		
		// Halves the score, so 1000 becomes 500.
		gc_score.score/= 2;
		
		//events
		CreateEvent createEvent = new CreateEvent { l_creates = creates };
		
		if (GameController.OnCreate != null)
			{ GameController.OnCreate(createEvent); }
		
		//ghost
		if (gc_ghostWriter.b_active)
		{
			gc_ghostWriter.WriteToEvent(new GhostEvent{ retry = true, cr = createEvent });
			gc_ghostWriter.FinishWrite(true);
		}
	}
	
	/// <summary>
	/// Calls SendFinish with false for each authoritative player ID whose player has not finished.
	/// </summary>
	public void d_FinishAll()
	{
		List<string> l_profileID = gc_multiplayer.GetAuthoritativePlayerIDs();
		
		for (int i = 0; i < l_profileID.Count; i++)
		{
			if (!	gc_multiplayer.GetPlayerByID(l_profileID[i]).b_finished)
				{ gc_multiplayer.SendFinish(l_profileID[i], false); }
		}
	}
	
	/// <summary>
	/// Same as d_FinishAll, limited to the authoritative AI IDs.
	/// </summary>
	public void d_FinishAI()
	{
		List<string> l_profileID = gc_multiplayer.GetAuthoritativeAIIDs();
		
		for ( int i = 0; i < l_profileID.Count; i ++ )
		{
			if ( ! gc_multiplayer.GetPlayerByID( l_profileID[i] ).b_finished )
				{ gc_multiplayer.SendFinish(l_profileID[i], false); }
		}
	}
}
