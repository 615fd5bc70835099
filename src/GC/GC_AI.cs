/*
 * Runs the computer-controlled players of a tile-merging board game. Each authoritative AI ID gets
 * a ThinkTimer; Update counts it down and, when it runs out, calls NextMove. NextMove picks a
 * direction with GetNextBestMove, which ranks directions by the building merges that GetMoveScore
 * simulates, and then applies it through Move. Move slides the tiles, spawns a tile, runs stone
 * and character effects, writes a ghost event and pushes a pooled MoveEvent onto the player's
 * event stack. When the move just made lines up a further merge of the same tiles, the next think
 * delay is shortened.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GC
{
	[System.Serializable]
	public class GC_AI : _Abs
	{
		/// <summary>
		/// Per-AI pacing and personality: a countdown plus two random traits drawn once at
		/// construction.
		/// </summary>
		public class ThinkTimer
		{
			/// <summary>
			/// Seconds left before the next move; Update subtracts Time.deltaTime each frame and
			/// moves when it reaches zero or below.
			/// </summary>
			public float 	timer;
			/// <summary>
			/// 0 to 3, because the integer Random.Range excludes its maximum; it selects which of
			/// the four direction priority orders GetNextBestMove uses.
			/// </summary>
			public int 		type;
			/// <summary>
			/// 1 to 3. A value of 1 gives the random-pick behaviour in GetNextBestMove and the flat
			/// delay range in ResetTimer, and it skips the chained-merge check in NextMove.
			/// </summary>
			public int 		aiType;

			/// <summary>
			/// The constructor leaves timer at 0, so a timer that is never reset fires on the next
			/// Update.
			/// </summary>
			public ThinkTimer ()
			{
				type = UnityEngine.Random.Range (0, 4);
				aiType = UnityEngine.Random.Range (1, 4);
			}

			/// <summary>
			/// Gives a 0.5 to 1 s start delay and returns this, so it can be chained onto the
			/// constructor when a timer is created lazily.
			/// </summary>
			public ThinkTimer ResetTimer ()
			{
				timer = UnityEngine.Random.Range (0.5f, 1f);
				return this;
			}
		}

		/// <summary>
		/// Round-robin cursors into the pools below; each wraps modulo the pool size.
		/// </summary>
		private int						pool_mv_index;
		private int						pool_stack_index;
		private int						pool_mvArg_index;
		/// <summary>
		/// Pooled objects are reused round-robin, so a MoveEvent or MoveArg handed out by Move is
		/// reinitialised 64 calls later.
		/// </summary>
		private List<MoveEvent>			pool_mv = new List<MoveEvent> ();
		private List<EventStack>		pool_stack = new List<EventStack> ();
		private List<MoveArg>			pool_mvArg = new List<MoveArg> ();

		/// <summary>
		/// Keyed by player ID; entries come from Start_Survival or are created lazily in Update.
		/// </summary>
		public Dictionary<string, ThinkTimer> 	d_thinkTimer = new Dictionary<string, ThinkTimer> ();

		public List<int>				_l_mov_score = new List<int> ();

		/// <summary>
		/// Scratch list that receives the merge IDs of the follow-up move that NextMove predicts.
		/// </summary>
		private List<string>			_mergingIDs_nextMove = new List<string> ();
		/// <summary>
		/// Shared scratch lists, one per direction, that GetMoveScore fills. Every GetNextBestMove
		/// call clears them, so only the latest call's contents survive.
		/// </summary>
		private List<string>			_mergingIDs_UP = new List<string> ();
		private List<string>			_mergingIDs_DOWN = new List<string> ();
		private List<string>			_mergingIDs_LEFT = new List<string> ();
		private List<string>			_mergingIDs_RIGHT = new List<string> ();
		/// <summary>
		/// Holds the three candidate directions from which an aiType 1 player picks at random.
		/// </summary>
		private MoveDirection[]			_movDir_type1 = new MoveDirection[3];



		/// <summary>
		/// Fills each pool with 64 fresh objects and rewinds its cursor; Move indexes the pools, so
		/// this must run first.
		/// </summary>
		public override void Init ()
		{
			base.Init ();

			pool_mv.Clear ();
			for (int i = 0; i < 64; i++)
			{
				pool_mv.Add (new MoveEvent ());
			}
			pool_mv_index = 0;

			pool_stack.Clear ();
			for (int i = 0; i < 64; i++)
			{
				pool_stack.Add (new EventStack ());
			}
			pool_stack_index = 0;

			pool_mvArg.Clear ();
			for (int i = 0; i < 64; i++)
			{
				pool_mvArg.Add (new MoveArg ());
			}
			pool_mvArg_index = 0;
		}

		/// <summary>
		/// Seeds each authoritative AI board at the start of a survival round: it creates a timer,
		/// places two starting tiles and records them as one create event.
		/// </summary>
		public void Start_Survival ()
		{
			List<string> l_AIs = m_gc.gc_multiplayer.GetAuthoritativeAIIDs ();
			for (int i = 0; i < l_AIs.Count; i++)
			{
				string ID = l_AIs [i];
				d_thinkTimer [ID] = new ThinkTimer ();
				// This overrides the constructor's zero timer with a delay based on aiType, so the
				// AIs do not all move on the first frame.
				ResetTimer (ID);

				// Syncs the ghost state before the event is written; FinishWrite(true) closes the
				// write.
				m_gc.gc_ghostWriter.WriteToSync (ID);

				List<CreateEventInfo> _l_added = new List<CreateEventInfo> ();
				// Each tile is level 2 with probability f_genLvl2Chance and level 1 otherwise;
				// both calls append to the same _l_added list, so one event carries both tiles.
				m_gc.gc_tileMap.AddRandomEmptyTile (m_gc.gc_tileMap.TileMapOf (ID), m_gc.gc_tileMap.TileInstanceOf (ID),  UnityEngine.Random.value < GameSettings.Instance.f_genLvl2Chance ? 2 : 1, _l_added);
				m_gc.gc_tileMap.AddRandomEmptyTile (m_gc.gc_tileMap.TileMapOf (ID), m_gc.gc_tileMap.TileInstanceOf (ID),  UnityEngine.Random.value < GameSettings.Instance.f_genLvl2Chance ? 2 : 1, _l_added);


				CreateEvent createEvent = new CreateEvent() {l_creates = _l_added};
				if (GC_Ghost.OnCreate != null)
				{
					GC_Ghost.OnCreate (ID, createEvent);
				}
				m_gc.gc_ghostWriter.WriteToEvent (new GhostEvent () {cr = createEvent}, ID);

				m_gc.gc_ghostWriter.FinishWrite (true, ID);
			}
		}

		/// <summary>
		/// Ticks every authoritative AI each frame and has it move when its timer expires.
		/// </summary>
		public override void Update ()
		{
			base.Update ();

			float transitionWaitTime = m_gc.gc_time.f_time_wait;
			// Nothing runs during a transition wait or after the match has finished, so the timers
			// stay frozen.
			if (transitionWaitTime > 0f || m_gc.gc_multiplayer.b_finished)
			{
				return; 
			}

			List<string> l_AIs = m_gc.gc_multiplayer.GetAuthoritativeAIIDs ();

			for (int count = 0; count < l_AIs.Count; count++)
			{
				string ID = l_AIs [count];
				PlayerState playerState = m_gc.gc_multiplayer.GetPlayerByID (ID);

				if (playerState.b_finished)
					continue;

				// In private matches, entries not flagged as AI are skipped even though they
				// appear in the authoritative list.
				if (!playerState.b_AI && m_gc.gc_multiplayer.b_private)
					continue;

				// IDs that Start_Survival did not see get a timer here, with the fixed 0.5 to 1 s
				// start delay.
				if (!d_thinkTimer.ContainsKey (ID))
				{
					d_thinkTimer [ID] = new ThinkTimer ().ResetTimer();
				}

				d_thinkTimer [ID].timer -= Time.deltaTime;
				if (d_thinkTimer [ID].timer <= 0f)
				{
					bool hasMergeMove = false;
					hasMergeMove = NextMove (ID, d_thinkTimer [ID].type, d_thinkTimer [ID].aiType);

					// A predicted chained merge makes ResetTimer pick the short 0.30 to 0.35 s
					// delay, so the AI follows up quickly.
					ResetTimer (ID, hasMergeMove);
				}
			}
		}

		/// <summary>
		/// Makes one move for _ID. It returns true only when a tile merged by this move is
		/// predicted to merge again on the next best move, and no freshly spawned tile takes part
		/// in that predicted merge.
		/// </summary>
		public bool NextMove (string _ID, int _type, int _aiType)
		{
			TileMap tileMap = m_gc.gc_tileMap.TileMapOf (_ID);

			// A board with no moves left reports this player as finished; no move is attempted.
			if (m_gc.gc_tileMap.IsGameOver (tileMap))
			{
				m_gc.gc_multiplayer.SendFinish (_ID, false);
				return false;
			}

			MoveDirection m = GetNextBestMove (tileMap, _type, _aiType);
			MoveEvent mov = Move (_ID, m);

#region CHECK FOR MERGED MOVE
			bool hasMergeMove = false;

			// Move returns null only when the game ended. aiType 1 never predicts follow-ups.
			if (mov != null && _aiType != 1)
			{
				_mergingIDs_nextMove.Clear ();
				// This runs GetNextBestMove again on the same tileMap object that Move just passed
				// to MoveTiles, collecting the tiles that the following move would merge.
				GetNextBestMove (tileMap, _type, _aiType, _mergingIDs_nextMove);

				for (int i = 0; i < mov.l_moves.Count; i++)
				{
					if (mov.l_moves [i].b_merged)
					{
						if (_mergingIDs_nextMove.Contains (mov.l_moves [i].ID))
						{
							// check if merging from an added tile
							bool addedTile = false;
							// Any spawned tile in the predicted merge list cancels the
							// chained-merge flag for this move.
							for (int j = 0; j < mov.l_creates.Count; j++)
							{
								if (_mergingIDs_nextMove.Contains (mov.l_creates [j].ID))
								{
									addedTile = true;
									break;
								}
							}

							if (!addedTile)
							{
								hasMergeMove = true;
							}
						}
					}

					if (hasMergeMove)
						break;
				}
			}
#endregion

			return hasMergeMove;
		}

		/// <summary>
		/// Picks a direction by a fixed priority order chosen by _type. The first direction is the
		/// default, and the next two replace it only with a strictly higher score, so ties keep the
		/// earlier direction. The fourth is only a fallback. If _mergingIDs is given, it is filled
		/// with the merge IDs of the chosen direction.
		/// </summary>
		public MoveDirection GetNextBestMove (TileMap _tileMap, int _type, int _aiType = 2, List<string> _mergingIDs = null)
		{
			List<string> l_mergingIDs = null;

			_mergingIDs_UP.Clear ();
			_mergingIDs_DOWN.Clear ();
			_mergingIDs_LEFT.Clear ();
			_mergingIDs_RIGHT.Clear ();

			// aiType 1 may return a random direction, so no merge list is reported for it.
			if (_aiType == 1)
				_mergingIDs = null;

			MoveDirection mov = MoveDirection.UP;
			int score = 0;
			int temp = 0;
			// A _type outside 0 to 3 matches no case: the result stays UP and the caller's list is
			// left untouched.
			switch (_type)
			{
			case 0: // UP LEFT RIGHT DOWN

				mov = MoveDirection.UP;
				score = GetMoveScore (_tileMap, MoveDirection.UP, _mergingIDs_UP);
				l_mergingIDs = _mergingIDs_UP;

				temp = 0;
				// Evaluation order for this case: UP, then RIGHT, then LEFT, with DOWN as the
				// fallback.
				if ((temp = GetMoveScore (_tileMap, MoveDirection.RIGHT, _mergingIDs_RIGHT)) > score)
				{
					score = temp;
					mov = MoveDirection.RIGHT;
					l_mergingIDs = _mergingIDs_RIGHT;
				}
				if ((temp = GetMoveScore (_tileMap, MoveDirection.LEFT, _mergingIDs_LEFT)) > score)
				{
					score = temp;
					mov = MoveDirection.LEFT;
					l_mergingIDs = _mergingIDs_LEFT;
				}

				// Once any of the three leading directions scores above zero, aiType 1 discards
				// the ranking and returns one of those three at random, possibly a lower-scoring
				// one.
				if (_aiType == 1 && score > 0)
				{
					_movDir_type1 [0] = MoveDirection.UP;
					_movDir_type1 [1] = MoveDirection.RIGHT;
					_movDir_type1 [2] = MoveDirection.LEFT;
					mov = _movDir_type1 [UnityEngine.Random.Range (0, 3)];
					return mov;
				}

				// Mathf.Min(0, s) is 0 for a movable direction and -1 for a blocked one, so this
				// wins only when the current best is -1. Example: UP, RIGHT and LEFT all blocked
				// (-1) and DOWN scoring 40 gives temp = 0 > -1, so DOWN is chosen. A best score of
				// 0 never yields to it.
				if ((temp = Mathf.Min (0, GetMoveScore (_tileMap, MoveDirection.DOWN, _mergingIDs_DOWN))) > score)
				{
					score = temp;
					mov = MoveDirection.DOWN;
					l_mergingIDs = _mergingIDs_DOWN;
				}

				break;


			case 1: // LEFT UP DOWN RIGHT
				
				mov = MoveDirection.LEFT;
				score = GetMoveScore (_tileMap, MoveDirection.LEFT, _mergingIDs_LEFT);
				l_mergingIDs = _mergingIDs_LEFT;

				temp = 0;
				if ((temp = GetMoveScore (_tileMap, MoveDirection.UP, _mergingIDs_UP)) > score)
				{
					score = temp;
					mov = MoveDirection.UP;
					l_mergingIDs = _mergingIDs_UP;
				}
				if ((temp = GetMoveScore (_tileMap, MoveDirection.DOWN, _mergingIDs_DOWN)) > score)
				{
					score = temp;
					mov = MoveDirection.DOWN;
					l_mergingIDs = _mergingIDs_DOWN;
				}

				if (_aiType == 1 && score > 0)
				{
					_movDir_type1 [0] = MoveDirection.UP;
					_movDir_type1 [1] = MoveDirection.DOWN;
					_movDir_type1 [2] = MoveDirection.LEFT;
					mov = _movDir_type1 [UnityEngine.Random.Range (0, 3)];
					return mov;
				}

				if ((temp = Mathf.Min (0, GetMoveScore (_tileMap, MoveDirection.RIGHT, _mergingIDs_RIGHT))) > score)
				{
					score = temp;
					mov = MoveDirection.RIGHT;
					l_mergingIDs = _mergingIDs_RIGHT;
				}


				break;


			case 2: // RIGHT DOWN LEFT UP
				
				mov = MoveDirection.RIGHT;
				score = GetMoveScore (_tileMap, MoveDirection.RIGHT, _mergingIDs_RIGHT);
				l_mergingIDs = _mergingIDs_RIGHT;

				temp = 0;
				if ((temp = GetMoveScore (_tileMap, MoveDirection.DOWN, _mergingIDs_DOWN)) > score)
				{
					score = temp;
					mov = MoveDirection.DOWN;
					l_mergingIDs = _mergingIDs_DOWN;
				}
				if ((temp = GetMoveScore (_tileMap, MoveDirection.UP, _mergingIDs_UP)) > score)
				{
					score = temp;
					mov = MoveDirection.UP;
					l_mergingIDs = _mergingIDs_UP;
				}

				if (_aiType == 1 && score > 0)
				{
					_movDir_type1 [0] = MoveDirection.UP;
					_movDir_type1 [1] = MoveDirection.RIGHT;
					_movDir_type1 [2] = MoveDirection.DOWN;
					mov = _movDir_type1 [UnityEngine.Random.Range (0, 3)];
					return mov;
				}

				if ((temp = Mathf.Min (0, GetMoveScore (_tileMap, MoveDirection.LEFT, _mergingIDs_LEFT))) > score)
				{
					score = temp;
					mov = MoveDirection.LEFT;
					l_mergingIDs = _mergingIDs_LEFT;
				}


				break;


			case 3: // DOWN LEFT RIGHT UP
				
				mov = MoveDirection.DOWN;
				score = GetMoveScore (_tileMap, MoveDirection.DOWN, _mergingIDs_DOWN);
				l_mergingIDs = _mergingIDs_DOWN;

				temp = 0;
				if ((temp = GetMoveScore (_tileMap, MoveDirection.LEFT, _mergingIDs_LEFT)) > score)
				{
					score = temp;
					mov = MoveDirection.LEFT;
					l_mergingIDs = _mergingIDs_LEFT;
				}
				if ((temp = GetMoveScore (_tileMap, MoveDirection.RIGHT, _mergingIDs_RIGHT)) > score)
				{
					score = temp;
					mov = MoveDirection.RIGHT;
					l_mergingIDs = _mergingIDs_RIGHT;
				}

				if (_aiType == 1 && score > 0)
				{
					_movDir_type1 [0] = MoveDirection.DOWN;
					_movDir_type1 [1] = MoveDirection.RIGHT;
					_movDir_type1 [2] = MoveDirection.LEFT;
					mov = _movDir_type1 [UnityEngine.Random.Range (0, 3)];
					return mov;
				}

				if ((temp = Mathf.Min (0, GetMoveScore (_tileMap, MoveDirection.UP, _mergingIDs_UP))) > score)
				{
					score = temp;
					mov = MoveDirection.UP;
					l_mergingIDs = _mergingIDs_UP;
				}


				break;
			}

			// Copies rather than hands out the shared list, because the next call clears it.
			if (_mergingIDs != null && l_mergingIDs != null)
			{
				_mergingIDs.Clear ();
				for (int i = 0; i < l_mergingIDs.Count; i++)
				{
					_mergingIDs.Add (l_mergingIDs [i]);
				}
			}

			return mov;
		}


		/// <summary>
		/// Returns -1 for a blocked direction. Otherwise it simulates the slide line by line and
		/// sums toLevel * 10 for each merge whose result is a Building. Every merge, of any type,
		/// adds both tile IDs to _mergingIDs.
		/// </summary>
		public int GetMoveScore (TileMap _tileMap, MoveDirection _direction, List<string> _mergingIDs = null)
		{
			if (!m_gc.gc_tileMap.IsMovable (_tileMap, _direction))
				return -1;


			int score = 0;

			if (_direction == MoveDirection.UP)
			{
				// ll_tiles is indexed [col][row], and UP packs toward row size_y - 1, so each
				// column is scanned from the top down.
				for (int col = 0; col < _tileMap.size_x; col++)
				{
					int lastEmptyRowAbove = _tileMap.size_y - 1;

					// The tracked index points at the nearest earlier tile that can still take a
					// merge. Gaps are skipped, and a tile that has already merged is excluded by
					// stepping past it.
					for (int row = _tileMap.size_y - 1; row >= 0; row--)
					{
						Tile tile = _tileMap.ll_tiles [col] [row];
						if (tile.b_empty)
							continue;
						


						Tile occupyTile = _tileMap.ll_tiles [col] [lastEmptyRowAbove];
						if (!occupyTile.b_empty)
						{
							// The first tile in a column sits on the tracked row itself, and the
							// row check stops it from merging with itself.
							if (lastEmptyRowAbove != row && GameUtils.IsMergeable (occupyTile, tile))
							{
								int toX = col;
								int toY = lastEmptyRowAbove;
								string tookTileID = tile.ID;
								string mergedWithTileID = occupyTile.ID;

								// A normal merge goes one level above the higher tile. Example:
								// two level-3 tiles give 4, which adds 40 only if level 4 is a
								// Building.
								int toLevel = Mathf.Max (tile.level, occupyTile.level) + 1;

								// Stone levels add together instead. A sum at or below the negated
								// i_surv_stone2dia_lvl becomes the Diamond level.
								if (GameUtils.GetTileType (tile.level) == TileType.Stone)
								{
									toLevel = tile.level + occupyTile.level;
									if (toLevel <= -DebugSettings.Instance.i_surv_stone2dia_lvl)
										toLevel = GameUtils.TileTypeSpToLvl (TileType.Diamond);
								}


								if (GameUtils.GetTileType (toLevel) == TileType.Building)
								{
									score += toLevel * 10;
								}

								if (_mergingIDs != null)
								{
									_mergingIDs.Add (tile.ID);
									_mergingIDs.Add (occupyTile.ID);
								}
							}

							// A merged cell is closed, so the next tile can land only in the row
							// below it; otherwise this tile is the one the next tile meets.
							lastEmptyRowAbove = (lastEmptyRowAbove != row && GameUtils.IsMergeable (occupyTile, tile)) ? row - 1 : row;
						}
						else
						{
							lastEmptyRowAbove = row;
						}
					}
				}
			}
			else if (_direction == MoveDirection.DOWN)
			{
				// DOWN packs toward row 0, so each column is scanned upward. A merge moves the
				// tracked row to row + 1, past the merged cell.
				for (int col = 0; col < _tileMap.size_x; col++)
				{
					int lastOccupyRowBelow = 0;

					for (int row = 0; row < _tileMap.size_y; row++)
					{
						Tile tile = _tileMap.ll_tiles [col] [row];
						if (tile.b_empty)
							continue;
						
						
						
						Tile occupyTile = _tileMap.ll_tiles [col] [lastOccupyRowBelow];
						if (!occupyTile.b_empty)
						{
							// When the tracked row equals the current row, the tile is the first
							// of its run and the tracked row already points at it.
							if (lastOccupyRowBelow != row)
							{
								if (GameUtils.IsMergeable (occupyTile, tile))
								{
									int toX = col;
									int toY = lastOccupyRowBelow;
									string tookTileID = tile.ID;
									string mergedWithTileID = occupyTile.ID;
									
									int toLevel = Mathf.Max (tile.level, occupyTile.level) + 1;
									
									if (GameUtils.GetTileType (tile.level) == TileType.Stone)
									{
										toLevel = tile.level + occupyTile.level;
										if (toLevel <= -DebugSettings.Instance.i_surv_stone2dia_lvl)
											toLevel = GameUtils.TileTypeSpToLvl (TileType.Diamond);
									}

									if (GameUtils.GetTileType (toLevel) == TileType.Building)
									{
										score += toLevel * 10;
									}
	
									if (_mergingIDs != null)
									{
										_mergingIDs.Add (tile.ID);
										_mergingIDs.Add (occupyTile.ID);
									}

									lastOccupyRowBelow = row + 1;
								}
								else
								{
									lastOccupyRowBelow = row;
								}
							}
						}
						else
						{
							lastOccupyRowBelow = row;
						}
					}
				}
			}
			else if (_direction == MoveDirection.LEFT)
			{
				// LEFT packs toward column 0; each row is scanned left to right with the same
				// rules as DOWN.
				for (int row = 0; row < _tileMap.size_y; row++)
				{
					int lastOccupyColLeft = 0;

					for (int col = 0; col < _tileMap.size_x; col++)
					{
						Tile tile = _tileMap.ll_tiles [col] [row];
						if (tile.b_empty)
							continue;
						
						
						
						Tile occupyTile = _tileMap.ll_tiles [lastOccupyColLeft] [row];
						if (!occupyTile.b_empty)
						{
							if (lastOccupyColLeft != col)
							{
								if (GameUtils.IsMergeable (occupyTile, tile))
								{
									int toX = lastOccupyColLeft;
									int toY = row;
									string tookTileID = tile.ID;
									string mergedWithTileID = occupyTile.ID;
									
									int toLevel = Mathf.Max (tile.level, occupyTile.level) + 1;
									
									if (GameUtils.GetTileType (tile.level) == TileType.Stone)
									{
										toLevel = tile.level + occupyTile.level;
										if (toLevel <= -DebugSettings.Instance.i_surv_stone2dia_lvl)
											toLevel = GameUtils.TileTypeSpToLvl (TileType.Diamond);
									}
									
									if (GameUtils.GetTileType (toLevel) == TileType.Building)
									{
										score += toLevel * 10;
									}
	
									if (_mergingIDs != null)
									{
										_mergingIDs.Add (tile.ID);
										_mergingIDs.Add (occupyTile.ID);
									}

									lastOccupyColLeft = col + 1;
								}
								else
								{
									lastOccupyColLeft = col;
								}
							}
						}
						else
						{
							lastOccupyColLeft = col;
						}
					}
				}
			}
			else if (_direction == MoveDirection.RIGHT)
			{
				// RIGHT packs toward column size_x - 1; each row is scanned right to left with the
				// same rules as UP.
				for (int row = 0; row < _tileMap.size_y; row++)
				{
					int lastEmptyColRight = _tileMap.size_x - 1;
					
					for (int col = _tileMap.size_x - 1; col >= 0; col--)
					{
						Tile tile = _tileMap.ll_tiles [col] [row];
						if (tile.b_empty)
							continue;
						
						
						
						Tile occupyTile = _tileMap.ll_tiles [lastEmptyColRight] [row];
						if (!occupyTile.b_empty)
						{
							if (lastEmptyColRight != col)
							{
								if (GameUtils.IsMergeable (occupyTile, tile))
								{
									int toX = lastEmptyColRight;
									int toY = row;
									string tookTileID = tile.ID;
									string mergedWithTileID = occupyTile.ID;
									
									int toLevel = Mathf.Max (tile.level, occupyTile.level) + 1;
									
									if (GameUtils.GetTileType (tile.level) == TileType.Stone)
									{
										toLevel = tile.level + occupyTile.level;
										if (toLevel <= -DebugSettings.Instance.i_surv_stone2dia_lvl)
											toLevel = GameUtils.TileTypeSpToLvl (TileType.Diamond);
									}
									
									if (GameUtils.GetTileType (toLevel) == TileType.Building)
									{
										score += toLevel * 10;
									}
	
									if (_mergingIDs != null)
									{
										_mergingIDs.Add (tile.ID);
										_mergingIDs.Add (occupyTile.ID);
									}

									lastEmptyColRight = col - 1;
								}
								else
								{
									lastEmptyColRight = col;
								}
							}
						}
						else
						{
							lastEmptyColRight = col;
						}
					}
				}
			}

			return score;
		}

		/// <summary>
		/// Applies one move for _ID and returns the pooled MoveEvent. It returns null only when
		/// nothing moved and the board is game over, in which case the player is reported finished.
		/// </summary>
		public MoveEvent Move (string _ID, MoveDirection _movDirection)
		{
			TileMap tileMap = m_gc.gc_tileMap.TileMapOf (_ID);
			Dictionary<string, Tile> d_tileInstances = m_gc.gc_tileMap.TileInstanceOf (_ID);
			GhostPlayer ghostPlayer = m_gc.gc_ghost.d_players [_ID];


			// Takes the next pooled MoveArg and reinitialises it before MoveTiles fills its move
			// lists.
			MoveArg mvArg = pool_mvArg [pool_mvArg_index].Init ();
			pool_mvArg_index = (pool_mvArg_index + 1) % pool_mvArg.Count;





			if (m_gc.gc_ghostWriter.b_active)
			{
				m_gc.gc_ghostWriter.WriteToSync (_ID);
			}



			bool moved = false;








			// MoveTiles fills _moves, _movedCol and _movedRow and reports whether any tile moved.
			moved = m_gc.gc_tileMap.MoveTiles (m_gc.gc_ghost.d_players [_ID], tileMap, d_tileInstances, _movDirection, mvArg._moves, mvArg._movedCol, mvArg._movedRow);

			// A blocked direction on a board that still has moves falls through. The result is a
			// MoveEvent with no spawn and no merge effects.
			if (!moved && m_gc.gc_tileMap.IsGameOver (tileMap))
			{
				m_gc.gc_multiplayer.SendFinish (_ID, false);
				return null;
			}



			if (moved)
			{
				// Exactly one new tile per successful move, level 2 with probability
				// f_genLvl2Chance.
				int update = UnityEngine.Random.value < GameSettings.Instance.f_genLvl2Chance ? 2 : 1;
				m_gc.gc_tileMap.AddRandomEmptyTile (tileMap, d_tileInstances, update, mvArg._creates);

				// Stone and character merge effects run before the MoveEvent is built; their After
				// counterparts run after it is pushed onto the stack.
				m_gc.gc_surv.UpdateStoneFromMerges (tileMap, d_tileInstances, mvArg, _ID);
				m_gc.gc_char.UpdateMerges (tileMap, d_tileInstances, mvArg, _ID);

				// UPDATE MOVE to GHOST
				GhostEvent ghostEvent = new GhostEvent ();
				ghostEvent.mv = new GhostEvent._mv () {dir = _movDirection};
				ghostEvent.cr = new CreateEvent () {l_creates = mvArg._creates};
				m_gc.gc_ghostWriter.WriteToEvent (ghostEvent, _ID);
				
				// Writes the direction and the spawned tiles as one ghost event; FinishWrite is
				// called with false here, unlike the true used by Start_Survival and Retry.
				m_gc.gc_ghostWriter.FinishWrite (false, _ID);

			}



			// MOVE
			
			MoveEvent mov = pool_mv [pool_mv_index].Init (_movDirection, mvArg._moves, mvArg._movedCol, mvArg._movedRow, mvArg._creates, mvArg._levels, mvArg._removes);
			// The MoveEvent comes from the 64-slot pool, so a caller holding it sees it
			// reinitialised 64 moves later.
			pool_mv_index = (pool_mv_index + 1) % pool_mv.Count;

			// The EventStack comes from the ghost player's own pool, not from this class's
			// pool_stack.
			EventStack stack = ghostPlayer.pool_stack [ghostPlayer.pool_stack_index].Init ();
			ghostPlayer.pool_stack_index = (ghostPlayer.pool_stack_index + 1) % ghostPlayer.pool_stack.Count;
			stack.mov = mov;
			
			m_gc.gc_stack.Add (ghostPlayer.l_stack, stack);




			if (moved)
			{
				m_gc.gc_char.UpdateMergesAfter (tileMap, d_tileInstances, mvArg, _ID);
				m_gc.gc_surv.UpdateStoneFromMergesAfter (tileMap, d_tileInstances, mvArg, _ID);
				m_gc.gc_skill.UpdateMergesFlash (mvArg, _ID);
			}

			// OnMove listeners receive the event even when nothing moved.
			if (GC_Ghost.OnMove != null)
				GC_Ghost.OnMove (_ID, mov);


			return mov;
		}

		/// <summary>
		/// Restarts _ID's board: it removes every occupied cell, places two new tiles as
		/// Start_Survival does, and returns the create event. No OnCreate callback is raised here.
		/// </summary>
		public CreateEvent Retry (string _ID)
		{
			TileMap tileMap = m_gc.gc_tileMap.TileMapOf (_ID);
			Dictionary<string, Tile> d_tileInstances = m_gc.gc_tileMap.TileInstanceOf (_ID);
			GhostPlayer ghostPlayer = m_gc.gc_ghost.d_players [_ID];



			
			
			
			
			// Each occupied cell is recorded as a Vector2(col, row) so that every tile can be
			// removed in one RemoveTiles call.
			List<Vector2> _l_removeCoords = new List<Vector2> ();
			for (int col = 0; col < tileMap.size_x; col++)
			{
				for (int row = 0; row < tileMap.size_y; row++)
				{
					if (!tileMap.ll_tiles [col] [row].b_empty)
					{
						_l_removeCoords.Add (new Vector2 (col, row));
					}
				}
			}
			List<RemoveEventInfo> _l_removed = new List<RemoveEventInfo> ();
			m_gc.gc_tileMap.RemoveTiles (tileMap, d_tileInstances, _l_removeCoords, _l_removed, RemoveType.Normal);
			
			
			
			List<CreateEventInfo> _l_added = new List<CreateEventInfo> ();
			m_gc.gc_tileMap.AddRandomEmptyTile (tileMap, d_tileInstances, UnityEngine.Random.value < GameSettings.Instance.f_genLvl2Chance ? 2 : 1, _l_added);
			m_gc.gc_tileMap.AddRandomEmptyTile (tileMap, d_tileInstances, UnityEngine.Random.value < GameSettings.Instance.f_genLvl2Chance ? 2 : 1, _l_added);


			CreateEvent createEvent = new CreateEvent() {l_creates = _l_added};





			// The retry is recorded only while the ghost writer is active; the board is reset
			// either way.
			if (m_gc.gc_ghostWriter.b_active)
			{
				GhostEvent ghostEvent = new GhostEvent ();
				ghostEvent.retry = true;
				ghostEvent.cr = createEvent;
				m_gc.gc_ghostWriter.WriteToEvent (ghostEvent, _ID);
				
				m_gc.gc_ghostWriter.FinishWrite (true, _ID);
			}

			return createEvent;
		}

		/// <summary>
		/// Sets the next think delay. A player without a timer is ignored. An aiType outside 1 to 3
		/// leaves the timer unchanged when _predictMulti is false.
		/// </summary>
		public void ResetTimer (string _ID, bool _predictMulti = false)
		{
			if (!d_thinkTimer.ContainsKey (_ID))
				return;



			if (_predictMulti)
			{
				d_thinkTimer [_ID].timer = UnityEngine.Random.Range (0.30f, 0.35f);
			}
			else
			{
				if (d_thinkTimer [_ID].aiType == 1)
				{
					d_thinkTimer [_ID].timer = UnityEngine.Random.Range (0.2f, 0.7f);
				}
				else if (d_thinkTimer [_ID].aiType == 2)
				{
					// The board fill fraction blends a fast range with a slow one, so fuller
					// boards slow the AI. Example: 8 filled cells give t = 0.5, and draws of 0.4
					// and 1.0 give 0.7 s. Mathf.Lerp clamps t, so more than 16 filled cells gives
					// the slow draw alone.
					d_thinkTimer [_ID].timer = Mathf.Lerp (UnityEngine.Random.Range (0.1f, 0.7f), UnityEngine.Random.Range (0.2f, 1.4f), m_gc.gc_tileMap.TileMapOf (_ID).GetFilledCount () / 16f);
				}
				else if (d_thinkTimer [_ID].aiType == 3)
				{
					// Same blend as aiType 2, but the slow range is 0.4 to 1.2 s.
					d_thinkTimer [_ID].timer = Mathf.Lerp (UnityEngine.Random.Range (0.1f, 0.7f), UnityEngine.Random.Range (0.4f, 1.2f), m_gc.gc_tileMap.TileMapOf (_ID).GetFilledCount () / 16f);
				}
			}



			// While the flash skill is active, the delay is tripled, after the predictive shortcut
			// as well.
			if (m_gc.gc_skill.IsSkillActive (Skill.flash))
			{
				d_thinkTimer [_ID].timer *= 3f; 
			}
		}
	}

}
