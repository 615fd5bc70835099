/*
 * Turns tile merges into score, highscore and coin rewards, tracks the highest merged level, and
 * reports scores per player ID.
 */
using System;
using UnityEngine;

namespace GC
{
    [Serializable]
    public class GC_Score : _Abs
    {
        public int score;
        public bool b_newHighscore;
        public int i_highestLvl;

        public bool d_disable;

        public GC_Score()
        {
        }

        public override void Init()
        {
            i_highestLvl = 0;
            score = 0;
            b_newHighscore = false;
        }

        /// <summary>
        /// Adds to the caller's score through ref. Merges whose level is not of type Tile, and any
        /// call made while d_disable is set, change nothing.
        /// </summary>
        public void Add(ref int _score, int _mergedLevel)
        {
            if (GameUtils.GetTileType(_mergedLevel) != TileType.Tile)
            {
                return;
            }

            if (d_disable)
            {
                return;
            }

            // Score and highscore update only in single player, while coins are granted in every
            // mode.
            if(m_gc.m_mode == GameMode.SinglePlayer)
            {
                int _levelScore = 0;
                // Up to i_levels the score is read from l_scores by level, so that list needs
                // i_levels + 1 entries; above that it grows linearly. For example, with i_levels
                // 10, level 12 yields i_maxLvlScore + 2 * i_maxLvlScoreInc.
                if (_mergedLevel <= GameSettings.Instance.i_levels)
                {
                    _levelScore = GameSettings.Instance.l_scores[_mergedLevel];
                }
                else
                {
                    _levelScore = GameSettings.Instance.i_maxLvlScore + (_mergedLevel - GameSettings.Instance.i_levels) * GameSettings.Instance.i_maxLvlScoreInc;
                }
                _score += _levelScore;
                if (PlayerData.Instance.i_hScore < _score)
                {
                    b_newHighscore = true;
                    PlayerData.Instance.i_hScore = _score;
                }
            }

            // Coins follow the same table-then-linear rule, using the coin settings.
            int _levelCoins = 0;
            if (_mergedLevel <= GameSettings.Instance.i_levels)
            {
                _levelCoins = GameSettings.Instance.l_coins[_mergedLevel];
            }
            else
            {
                _levelCoins = GameSettings.Instance.i_maxLvlCoins + (_mergedLevel - GameSettings.Instance.i_levels) * GameSettings.Instance.i_maxLvlCoinsInc;
            }
            PlayerData.Instance.i_coins += _levelCoins;

            // With double coins active, the same amount is added a second time.
            if (PlayerDataController.Instance.IsDoubleCoin())
            {
                PlayerData.Instance.i_coins += _levelCoins;
            }

            i_highestLvl = Mathf.Max(i_highestLvl, _mergedLevel);
        }

        public int ScoreOf(string _uID)
        {
            // A null ID or the local player's ID yields the local score, and any other ID gets 0.
            if(_uID == null || _uID == m_gc.gc_multiplayer.s_selfID)
            {
                return score;
            }
            return 0;
        }
    }
}
