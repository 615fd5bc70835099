/*
 * Turns game events into one-shot visual effects and sound cues. Handlers are attached to static
 * events on the tile views and the game sub-controllers while the component is enabled, and
 * detached when it is disabled, so they only fire for an active object. Each handler checks the
 * game mode, the current UI view or the acting player, then plays an effect from the shared
 * EffectsContainer at a tile transform or world position. Start initialises the coin effect, and
 * Update then advances the bloom and coin cleanup every frame. Skills received over the network
 * are routed through the local skill-use handler, so both paths play the same sounds.
 */
using Ixnonia;
using System.Collections.Generic;
using UnityEngine;
using static UIController;

public class EffectsController : MonoBehaviour
{
    public EffectsContainer eff;

    public ViewController view;

    /// <summary>
    /// Debug switch: when true, merges never show the coin effect, even in Classic mode.
    /// </summary>
    public static bool d_disableGem;

    #region Init
    /// <summary>
    /// Called from OnEnable. Every += here needs a matching -= in removeListeners, or the static
    /// event keeps a delegate to this object after it is disabled or destroyed.
    /// </summary>
    public void addListeners()
    {
        TileViewController.OnMerge += _OnMerge;
        TileViewController.OnAnyMerge += _OnAnyMerge;
        TileViewController.OnTileRemovedForSkill += _OnCombine;
        GC.GC_Survival.OnExplodeBomb += _OnExplode;
        TileViewController.OnStoneReduce += _OnStoneReduce;
        TileViewController.OnBombReduce += _OnBombReduce;

        GC.GC_Skill.OnUseSkill += _OnUseSkill;

        GC.GC_Multiplayer.OnReceiveSkill += _OnReceiveSkill;

        GC.GC_Character.OnBeginSkill += _OnBeginSkill;
    }
    public void removeListeners()
    {
        TileViewController.OnMerge -= _OnMerge;
        TileViewController.OnAnyMerge -= _OnAnyMerge;
        TileViewController.OnTileRemovedForSkill -= _OnCombine;
        GC.GC_Survival.OnExplodeBomb -= _OnExplode;
        TileViewController.OnStoneReduce -= _OnStoneReduce;
        TileViewController.OnBombReduce -= _OnBombReduce;

        GC.GC_Skill.OnUseSkill -= _OnUseSkill;

        GC.GC_Multiplayer.OnReceiveSkill -= _OnReceiveSkill;

        GC.GC_Character.OnBeginSkill -= _OnBeginSkill;
    }
    void _OnMerge(Transform _pos, int _lvl, bool _anyReduce)
    {
        // The coin effect plays only when GameSettings gives coins for the merged level, the mode
        // is Classic and the debug switch is off. A level whose GetCoins returns 0 shows nothing.
        bool b_gem = GameSettings.Instance.GetCoins(_lvl) > 0 && GameController.Instance.m_mode == GameMode.Classic && !d_disableGem;
        if (b_gem)
        {
            eff.coin.Play(_pos.position);
        }
        // The stone-combine effect needs all three conditions: Survival mode, the merge reduced
        // something, and the level is at least the DebugSettings threshold.
        if (_anyReduce && _lvl >= DebugSettings.Instance.i_surv_building2stone_reduce_lvl && GameController.Instance.m_mode == GameMode.Survival)
        {
            eff.stoneCombine.Play(_pos);
        }
    }
    /// <summary>
    /// One of these sound ids is picked at random for each merge that produced a gem.
    /// </summary>
    string[] _gemSFX = new string[] { "gem0", "gem1", "gem2", "gem3" };
    void _OnAnyMerge(bool _anyGem)
    {
        if (_anyGem)
        {
            // The integer overload of Random.Range excludes its upper bound, so the index is
            // always 0 to 3.
            AudioSet.playSFX(_gemSFX[Random.Range(0, _gemSFX.Length)]);
        }
    }
    void _OnCombine(Transform _tran)
    {
        eff.combine.Play(_tran);
    }
    /// <summary>
    /// A zero _rIndex draws on the local board view. Any other index uses the ghost board stored
    /// under _ID, and nothing is drawn if no ghost view has that key.
    /// </summary>
    void _OnExplode(string _ID, int _rIndex, int _tile)
    {
        if (_rIndex == 0)
        {
            // Int2Tile unpacks the tile number into x and y, which are cast to int to fetch that
            // tile's transform.
            eff.bomb.Play(_rIndex, view.tileView_self.trans_tile((int)GameUtils.Int2Tile(_tile).x, (int)GameUtils.Int2Tile(_tile).y).transform.position);
        }
        else
        {
            if (view.d_tileView_ghost.ContainsKey(_ID))
            {
                eff.bomb.Play(_rIndex, view.d_tileView_ghost[_ID].trans_tile((int)GameUtils.Int2Tile(_tile).x, (int)GameUtils.Int2Tile(_tile).y).transform.position);
            }
        }

        // The sound plays only in the multiplayer game view, whichever board exploded.
        if (UIController.Instance.currentViewEnum == UIView.Game_mp)
        {
            AudioSet.playSFX("skill_nic_active");
        }
    }
    void _OnStoneReduce(Transform _pos, int _lvl)
    {
        eff.stoneMinus.Play(_lvl, _pos);
        eff.stoneCombine2.Play(_pos);
    }
    void _OnBombReduce(Transform _pos)
    {
        eff.stoneCombine2.Play(_pos);
    }
    /// <summary>
    /// Plays the activation sound only when the local player begins this character's skill in the
    /// multiplayer view.
    /// </summary>
    void _OnBeginSkill(string _uID, string _ID)
    {
        if (UIController.Instance.currentViewEnum == UIView.Game_mp)
        {
            if (_uID == GameController.Instance.gc_multiplayer.s_selfID)
            {
                if (_ID == Chars.catwoman)
                {
                    AudioSet.playSFX("skill_ein_active");
                }
            }
        }
    }
    /// <summary>
    /// Only the four listed skill ids make a sound, and only in the multiplayer game view.
    /// Wolverine adds a second sound when the affected-player list is not empty.
    /// </summary>
    void _OnUseSkill(string _uID, string _ID, int _lvl, List<int> _players)
    {
        if (UIController.Instance.currentViewEnum == UIView.Game_mp)
        {
            if (_ID == Skill.wolverine)
            {
                AudioSet.playSFX("skill_wst");
                if (_players.Count > 0)
                {
                    AudioSet.playSFX("skill_wst_pass");
                }
            }
            else if (_ID == Skill.flash)
            {
                AudioSet.playSFX("skill_abr");
            }
            else if (_ID == Skill.catwoman)
            {
                AudioSet.playSFX("skill_ein");
            }
            else if (_ID == Skill.joker)
            {
                AudioSet.playSFX("skill_nic");
            }
        }
    }
    void _OnReceiveSkill(string _ID, PUNMessage_SKILL _skill)
    {
        // The skill's fields are unpacked from the network message, so remote and local uses share
        // one sound path.
        _OnUseSkill(_skill.uID, _skill.ID, _skill.lvl, _skill.players);
    }
    #endregion

    #region ========== MonoBehaviour Functions ==========
    void Awake()
    {
    }
    /// <summary>
    /// Runs in Start, after every Awake, so the coin effect is ready before the first Update calls
    /// its cleanup.
    /// </summary>
    void Start()
    {
        eff.coin.Init();
    }
    void OnEnable()
    {
        addListeners();
    }
    void OnDisable()
    {
        removeListeners();
    }
    void OnDestroy()
    {
    }
    void Update()
    {
        // Both effects are advanced every frame, whether or not anything was played.
        eff.bloom.Update();
        eff.coin.UpdateCleanup();
    }
    [ContextMenu("Debug")]
    void d_debug()
    {
    }
    #endregion
}
