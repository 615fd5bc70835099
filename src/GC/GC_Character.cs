/*
 * Turns a move's merges into character skill effects in survival mode, for authoritative players
 * only. Move calls UpdateMerges before it builds the MoveEvent and UpdateMergesAfter once the
 * event is on the stack. Both methods count the merges whose result level equals
 * i_surv_building2stone_lvl and record their cells in a shared scratch list. The character ID then
 * decides which skill fires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GC
{
	[System.Serializable]
	public class GC_Character : _Abs
	{
		/// <summary>
		/// Raised with the player ID and character ID whenever a move produced at least one
		/// stone-level merge.
		/// </summary>
		public static Action<string, string> OnBeginSkill;

		/// <summary>
		/// Cells of the current move's stone-level merges; each method clears and refills this
		/// list.
		/// </summary>
		public List<Vector2> 	_l_merge_stone = new List<Vector2> ();



		/// <summary>
		/// Handles the skills that must act before the move is pushed: wolverine, flash, joker and
		/// peter.
		/// </summary>
		public void UpdateMerges (TileMap _tileMap, Dictionary<string, Tile> _d_tileInstances, MoveArg _mvArg, string _ID)
		{
			if (m_gc.m_mode != GameMode.Survival)
				return;

			if (!m_gc.gc_multiplayer.HasPlayerByID (_ID))
				return;

			PlayerState playerState = m_gc.gc_multiplayer.GetPlayerByID (_ID);
			
			int mergeCount = 0;
			int tempAll = 0;
			int tempStone = 0;

			_l_merge_stone.Clear ();




			// Only merges with a positive result level are counted; tempStone is what decides
			// whether a skill triggers.
			for (int i = 0; i < _mvArg._moves.Count; i++)
			{
				if (_mvArg._moves [i].b_merged && _mvArg._moves [i].toLevel > 0)
				{
					mergeCount++;

					if (_mvArg._moves [i].toLevel >= DebugSettings.Instance.i_surv_building2stone_reduce_lvl)
						tempAll++;
					
					if (_mvArg._moves [i].toLevel == DebugSettings.Instance.i_surv_building2stone_lvl)
					{
						tempStone++;

						_l_merge_stone.Add (new Vector2 (_mvArg._moves [i].toX, _mvArg._moves [i].toY));
					}
				}
			}


			if (m_gc.gc_multiplayer.IsAuthoritative (_ID))
			{
				if (playerState.s_cID == Chars.wolverine)
				{
					if (tempStone > 0)
					{
						m_gc.gc_skill.UseSkill (_ID, Skill.wolverine, _mvArg, 1);
					}
				}
				else if (playerState.s_cID == Chars.flash)
				{
					// flash does not fire while the flash_self skill is active for this player's
					// s_uID.
					if (tempStone > 0 && !m_gc.gc_skill.IsSkillActive (playerState.s_uID, Skill.flash_self))
						m_gc.gc_skill.UseSkill (_ID, Skill.flash, 1);
				}
				else if (playerState.s_cID == Chars.joker)
				{
					for (int i = 0; i < _l_merge_stone.Count; i++)
					{
						int index = playerState.i_index;
						// Each bomb gets the id i_index + 4 * i_bombs. Example: index 2 with 3
						// bombs already gives 14, and the next gives 18.
						m_gc.gc_surv.PassNewBomb (_ID, index + 4 * playerState.i_bombs, (int)_l_merge_stone [i].x, (int)_l_merge_stone [i].y);
						playerState.i_bombs++;

						m_gc.gc_skill.UseSkill (_ID, Skill.joker, 1);
					}
				}
				else if (playerState.s_cID == Chars.catwoman)
				{
				}
				else if (playerState.s_cID == Chars.peter)
				{
					if (tempStone > 0)
					{
						m_gc.gc_skill.UseSkill (_ID, Skill.peter, 1);
					}
				}

				// Raised for any character, catwoman included, whose stones are handled in
				// UpdateMergesAfter.
				if (tempStone > 0)
				{
					if (OnBeginSkill != null)
					{
						OnBeginSkill ("" + (_ID), playerState.s_cID);
					}
				}
			}
		}


		/// <summary>
		/// Handles the catwoman effects, which need the post-move state: stones are placed at merge
		/// cells, and charge is accumulated from stone damage.
		/// </summary>
		public void UpdateMergesAfter (TileMap _tileMap, Dictionary<string, Tile> _d_tileInstances, MoveArg _mvArg, string _ID)
		{
			if (m_gc.m_mode != GameMode.Survival)
				return;

			if (!m_gc.gc_multiplayer.HasPlayerByID (_ID))
				return;

			PlayerState playerState = m_gc.gc_multiplayer.GetPlayerByID (_ID);

			int mergeCount = 0;
			int tempAll = 0;
			int tempStone = 0;

			_l_merge_stone.Clear ();




			for (int i = 0; i < _mvArg._moves.Count; i++)
			{
				if (_mvArg._moves [i].b_merged && _mvArg._moves [i].toLevel > 0)
				{
					mergeCount++;
					
					if (_mvArg._moves [i].toLevel >= DebugSettings.Instance.i_surv_building2stone_reduce_lvl)
						tempAll++;
					
					if (_mvArg._moves [i].toLevel == DebugSettings.Instance.i_surv_building2stone_lvl)
					{
						tempStone++;

						_l_merge_stone.Add (new Vector2 (_mvArg._moves [i].toX, _mvArg._moves [i].toY));
					}
				}
			}

			if (m_gc.gc_multiplayer.IsAuthoritative (_ID))
			{
				if (playerState.s_cID == Chars.catwoman)
				{
					for (int i = 0; i < _l_merge_stone.Count; i++)
					{
						// One stone at the initial stone level is placed at each stone-level merge
						// cell.
						m_gc.gc_surv.AddStone (_ID, (int)_l_merge_stone [i].x, (int)_l_merge_stone [i].y, DebugSettings.Instance.i_surv_stone_init_lvl, playerState.i_index, CreateType.Skill, _mvArg);
					}



					int charge = playerState.i_catwoman_charge;

					for (int i = 0; i < _mvArg._levels.Count; i++)
					{
						if (GameUtils.GetTileType (_mvArg._levels [i].toLevel) == TileType.Stone)
							charge += -_mvArg._levels [i].level - -_mvArg._levels [i].toLevel;
					}

					for (int i = 0; i < _mvArg._removes.Count; i++)
					{
						// A removed stone adds its full strength: level -3 adds 3.
						if (GameUtils.GetTileType (_mvArg._removes [i].level) == TileType.Stone)
							charge += -_mvArg._removes [i].level;
					}



					// Example: cLvl 3 needs charge 8 and gives stones with 7 health.
					int charge_rq = GetCWMHoleCharge (playerState.i_cLvl);
					int stone_hp = GetCWMStoneHealth (playerState.i_cLvl);
					// At most one black hole fires per move; the surplus charge carries over.
					// Example: charge 10 against 8 leaves 2.
					if (charge >= charge_rq)
					{
						charge -= charge_rq;

						m_gc.gc_skill.UseSkill (_ID, Skill.catwoman, 1);

						// The two size-like arguments are each a random 1 or 2, because the
						// integer Random.Range excludes its maximum.
						m_gc.gc_surv.PassStoneToAll (_ID, UnityEngine.Random.Range (1, 3), UnityEngine.Random.Range (1, 3), stone_hp, IndicatorType.Blackhole);
					}
					else
					{
						if (playerState.i_catwoman_charge != charge)
						{
							// The charge sound plays only for the local player and only when the
							// charge changed.
							if (m_gc.gc_multiplayer.IsSelf (_ID))
							{
								AudioSet.playSFX ("skill_ein_charge");	
							}

						}
					}
					
					playerState.i_catwoman_charge = charge;


				}			
			}
		}


		/// <summary>
		/// Charge needed for a hole falls by one per character level: 11 at level 0.
		/// </summary>
		public int GetCWMHoleCharge (int _cLvl)
		{
			return 11 - _cLvl;
		}
		/// <summary>
		/// Stone health rises by one per character level: 4 at level 0.
		/// </summary>
		public int GetCWMStoneHealth (int _cLvl)
		{
			return 4 + _cLvl;
		}








		public override void Update ()
		{

		}
		



	}

}
