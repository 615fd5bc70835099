/*
 * Drives a multiplayer score panel: each frame while it is showing, it registers new players from
 * the multiplayer controller, refreshes their scores, ranks them and places each player's score
 * view along a line whose ends span the current 5000-point band. Views come from fixed slots: the
 * self view plus a pool of views for other players, each paired with a status view from
 * l_statusView, all tracked in dictionaries keyed by player ID. Init runs on every show and
 * whenever a tracked player vanishes; it hides all views and empties the tracking so the next
 * frame rebuilds it. Event handlers play power-use animations on the matching views. The Legacy
 * region holds an earlier path built on l_scoreView, d_scoreView, d_statusView and trans_rank.
 */
using UnityEngine;
using DG.Tweening;

using System;
using System.Collections.Generic;

public class MpComponent : GenericMenuViewComponent
{
    /// <summary>
    /// Always bound to the local player; its paired status view is l_statusView[0].
    /// </summary>
    public DebugMPView scoreViewSelf;
    /// <summary>
    /// Pool of views handed out in order to other players as they appear.
    /// </summary>
    public List<DebugMPView> l_scoreViewsOthers;
    /// <summary>
    /// Index of the next free entry in l_scoreViewsOthers, reset to 0 by Init. Status view
    /// i_pool_scoreViews + 1 pairs with it, since slot 0 belongs to the local player.
    /// </summary>
    public int i_pool_scoreViews;

    /// <summary>
    /// Only the x positions of these four anchors are read. The y comes from each view's own line
    /// or tag, so each entry spans horizontally at its own height.
    /// </summary>
    [Space(20f)]
    public Transform trans_from_line;
    public Transform trans_to_line;

    public Transform trans_from_tag;
    public Transform trans_to_tag;

    [Space(20f)]
    public UILabel lbl_from_score;

    public UILabel lbl_to_score;

    /// <summary>
    /// Recomputed every frame as the 5000-wide band containing the top score; the two labels below
    /// show its ends.
    /// </summary>
    public Vector2 v2_range_score;

    [Space(20f)]
    public UILabel lbl_countdown;

    [Space(20f)]
    public List<StatusView_mp> l_statusView;

    [Space(50f)]
    public List<Transform> trans_rank;

    [Space(20f)]
    public List<ScoreView_mp> l_scoreView;

    // Represents transforms of list in UI
    public Dictionary<string, DebugMPView> d_scoreViews = new Dictionary<string, DebugMPView>();
    /// <summary>
    /// Keyed by player ID, like d_scoreViews. A player who arrived after the pool ran out is in
    /// d_players but in neither dictionary.
    /// </summary>
    public Dictionary<string, StatusView_mp> d_statusViews = new Dictionary<string, StatusView_mp>();

    /// <summary>
    /// Read by the methods in the Legacy region, together with d_statusView below.
    /// </summary>
    public Dictionary<string, ScoreView_mp> d_scoreView = new Dictionary<string, ScoreView_mp>();
    public Dictionary<string, StatusView_mp> d_statusView = new Dictionary<string, StatusView_mp>();

    // Represents scores of players
    public Dictionary<string, Player> d_players = new Dictionary<string, Player>();
    /// <summary>
    /// Holds the same Player objects as d_players. The list is sorted for ranking, while the
    /// dictionary gives lookup by ID, so both are added to and cleared together.
    /// </summary>
    public List<Player> l_players = new List<Player>();

    public GameController m_gc { get { return GameController.Instance; } }

    protected override void OnBeginHide()
    {
        base.OnBeginHide();
    }

    protected override void OnBeginShow()
    {
        base.OnBeginShow();
        // Rebuilding on every show starts from hidden views; the next Update re-adds the players
        // who are present.
        Init();
    }

    /// <summary>
    /// Empties the player and view tracking, hides every score view, status view and the countdown,
    /// and clears b_inited on each score view. Update also calls it when a tracked player is gone.
    /// </summary>
    void Init()
    {
        d_scoreViews.Clear();
        d_players.Clear();
        l_players.Clear();
        d_statusViews.Clear();

        lbl_countdown.gameObject.SetActive(false);

        // Hide unused views
        for (int i = 0; i < l_scoreViewsOthers.Count; ++i)
        {
            l_scoreViewsOthers[i].gameObject.SetActive(false);
            l_scoreViewsOthers[i].b_inited = false;
        }

        scoreViewSelf.gameObject.SetActive(false);
        scoreViewSelf.b_inited = false;

        // Reset pool
        i_pool_scoreViews = 0;

        for (int i = 0; i < l_statusView.Count; ++i)
        {
            l_statusView[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Binds the local player to scoreViewSelf and l_statusView[0], creates its Player record on
    /// first sight and copies the current state into it.
    /// </summary>
    void AddSelfViewEntry(string _ID, PlayerState _player)
    {
        if (!d_players.ContainsKey(_ID))
        {
            d_players[_ID] = new Player();
            l_players.Add(d_players[_ID]);
        }

        d_players[_ID].Update(_player);

        // Use self view
        d_scoreViews[_ID] = scoreViewSelf;
        d_scoreViews[_ID].gameObject.SetActive(true);

        d_statusViews[_ID] = l_statusView[0];
        d_statusViews[_ID].Init(_ID, _player.s_name);
        d_statusViews[_ID].gameObject.SetActive(true);
    }

    /// <summary>
    /// Gives another player the next pooled score view and status view i_pool_scoreViews + 1, so
    /// l_statusView needs at least one more entry than l_scoreViewsOthers. With three pooled views,
    /// a fourth other player still gets a Player record and is ranked, but gets no view, and an
    /// error is logged.
    /// </summary>
    void AddViewEntry(string _ID, PlayerState _player)
    {
        if (!d_players.ContainsKey(_ID))
        {
            d_players[_ID] = new Player();
            l_players.Add(d_players[_ID]);
        }

        d_players[_ID].Update(_player);

        if (i_pool_scoreViews < l_scoreViewsOthers.Count)
        {
            d_statusViews[_ID] = l_statusView[i_pool_scoreViews + 1];
            d_statusViews[_ID].Init(_ID, _player.s_name);
            d_statusViews[_ID].gameObject.SetActive(true);

            // Post-increment: the view at the current index is taken and then the counter
            // advances, after the status view above has used the old value.
            d_scoreViews[_ID] = l_scoreViewsOthers[i_pool_scoreViews++];
            d_scoreViews[_ID].gameObject.SetActive(true);
        }
        else
        {
            Debug.LogError("Too many players to display");
        }
    }

    /// <summary>
    /// Subscribes to two static events; removeListeners drops the same handlers so they stop firing
    /// into this component.
    /// </summary>
    public override void addListeners()
    {
        base.addListeners();
        GC.GC_Ghost.OnProcessData += _OnProcessData;
        GC.GC_Power.OnUsedPower += _OnUsedPower;
    }

    public override void removeListeners()
    {
        base.removeListeners();
        GC.GC_Ghost.OnProcessData -= _OnProcessData;
        GC.GC_Power.OnUsedPower -= _OnUsedPower;
    }

    /// <summary>
    /// Plays a power-use animation on the sender's score view. Fields are checked in the order rw,
    /// rm, rs, rn, ug and only the first non-null one plays, so each event gives at most one
    /// animation. Data without ev, or from an unregistered ID, is ignored.
    /// </summary>
    void _OnProcessData(string _ID, GhostData _data)
    {
        if(!isShowing) return;
        // ignore unregistered players
        if (!d_scoreViews.ContainsKey(_ID)) return;
        // ignore non-events
        if (_data.ev == null) return;

        // check usage
        if (_data.ev.rw != null)
        {
            d_scoreViews[_ID].PlayUseItem(GC.GC_Power.Type.Rewind);
        }
        else if (_data.ev.rm != null)
        {
            d_scoreViews[_ID].PlayUseItem(GC.GC_Power.Type.Remove);
        }
        else if (_data.ev.rs != null)
        {
            d_scoreViews[_ID].PlayUseItem(GC.GC_Power.Type.Remove_Stone);
        }
        else if (_data.ev.rn != null)
        {
            d_scoreViews[_ID].PlayUseItem(GC.GC_Power.Type.Remove2);
        }
        else if (_data.ev.ug != null)
        {
            d_scoreViews[_ID].PlayUseItem(GC.GC_Power.Type.Upgrade);
        }
    }

    /// <summary>
    /// The local player's own power use goes straight to the self view rather than through ghost
    /// data.
    /// </summary>
    void _OnUsedPower(GC.GC_Power.Type _type)
    {
        if(!isShowing) return;
        scoreViewSelf.PlayUseItem(_type);
    }

    public override void Update()
    {
        base.Update();

        if(!isShowing) return;

        // The label appears once the multiplayer timer has started and less than 5 s of wait
        // remain. While waiting it shows the wait rounded up, so 3.2 s shows "4"; after the wait
        // it shows the time left with one decimal. Before the start it shows "Ready" if b_time_mp
        // is set, and is hidden otherwise.
        if(GameController.Instance.gc_time.b_time_mp_started && GameController.Instance.gc_time.f_time_wait < 5)
        {
            if(m_gc.gc_time.f_time_wait > 0)
            {
                lbl_countdown.text = Mathf.CeilToInt(GameController.Instance.gc_time.f_time_wait).ToString();
                lbl_countdown.gameObject.SetActive(true);
            }
            else
            {
                lbl_countdown.text = GameController.Instance.gc_time.f_time_left.ToString("N1");
                lbl_countdown.gameObject.SetActive(true);
            }
        }
        else if(GameController.Instance.gc_time.b_time_mp)
        {
            lbl_countdown.text = "Ready";
            lbl_countdown.gameObject.SetActive(true);
        }
        else
        {
            lbl_countdown.gameObject.SetActive(false);
        }

        // Check for additions
        for (int i = 0; i < m_gc.gc_multiplayer.l_players.Count; ++i)
        {
            var __id = m_gc.gc_multiplayer.l_players[i].s_uID;

            // if not found, add element
            if (!d_players.ContainsKey(__id))
            {
                if (__id == m_gc.gc_multiplayer.s_selfID) AddSelfViewEntry(__id, m_gc.gc_multiplayer.GetPlayerByID(__id));
                else AddViewEntry(__id, m_gc.gc_multiplayer.GetPlayerByID(__id));
            }
        }

        // update
        for(int i = 0; i < l_players.Count; ++i)
        {
            // A tracked player missing from the controller resets everything through Init and ends
            // this frame. The addition loop rebuilds from the remaining players on the next frame.
            if(m_gc.gc_multiplayer.HasPlayerByID(l_players[i].ID))
            {
                l_players[i].Update(m_gc.gc_multiplayer.GetPlayerByID(l_players[i].ID));    
            }
            else
            {
                // Assume player disconnected and reinitializing is fine
                Debug.LogWarning("View desynced, reinitializing");
                Init();
                return;
            }
        }

        // Sorts by score, highest first; ties keep the order of last frame's rank. A new player
        // has rank 0, so it sorts ahead of existing players with the same score.
        l_players.Sort();

        // Stays 0 when there are no players, which gives a range of 0 to 5000.
        var i_topScore = 0;
        for(int i = 0; i < l_players.Count; ++i)
        {
            // assume its sorted
            if(i == 0) i_topScore = l_players[i].score;

            l_players[i].rank = i + 1;
            // Every player whose score equals the top score gets the top flag, so tied players
            // share it. Players without a status view are ranked but not shown.
            if (d_statusViews.ContainsKey(l_players[i].ID)) d_statusViews[l_players[i].ID].SetRank(i_topScore == l_players[i].score);
        }

        // For a top score of 12,300, floor(12300 / 5000) = 2, so the range is 10,000 to 15,000.
        // The width is always 5000, so the division below never divides by zero.
        v2_range_score = new Vector2(
            Mathf.FloorToInt((i_topScore/5000f))*5000,
            (1 + Mathf.FloorToInt((i_topScore/5000f))) * 5000
        );

        lbl_from_score.text = v2_range_score.x.ToString("N0");
        lbl_to_score.text = v2_range_score.y.ToString("N0");

        foreach(var __kvp in d_scoreViews)
        {
            // Endpoints take x from the shared line and tag anchors and y from the entry's own
            // transforms.
            var __from = new Vector3(trans_from_line.position.x, __kvp.Value.trans_line.position.y, 0);
            var __to = new Vector3(trans_to_line.position.x, __kvp.Value.trans_line.transform.position.y, 0);

            var __tagPosFrom = new Vector3(trans_from_tag.position.x, __kvp.Value.trans_tag.transform.position.y, 0);
            var __tagPosTo = new Vector3(trans_to_tag.position.x, __kvp.Value.trans_tag.transform.position.y, 0);
            
            // Every key here also exists in d_players, because both Add methods create the Player
            // before assigning a view.
            var __score = d_players[__kvp.Key].score;
            var __name = d_players[__kvp.Key].name;
            var __level = d_players[__kvp.Key].level;
            var __col = d_players[__kvp.Key].color;
            // Position along the line uses the view's tweened score value rather than the raw
            // score, so it moves with the animation. With a range of 10,000 to 15,000, a value of
            // 12,300 gives 2300 / 5000 = 0.46, and any value below 10,000 clamps to 0.
            var __r = Mathf.Clamp01(
                (d_scoreViews[__kvp.Key].twn_score._val - v2_range_score.x) / (v2_range_score.y - v2_range_score.x)
            );

            __kvp.Value.UpdateEntry(
                __name,
                __col,
                __score,
                __level,
                __r,
                __tagPosFrom,
                __tagPosTo,
                __from,
                __to
                );
        }
    }

    [ContextMenu("Debug")]
    void d_debug()
    {

    }

    #region Legacy

    /// <summary>
    /// Legacy counterpart of _OnProcessData that also reports the power to the player's status view
    /// in d_statusView.
    /// </summary>
    void old_OnProcessData(string _ID, GhostData _data)
    {
        // ignore unregistered players
        if(!d_statusView.ContainsKey(_ID)) return;
        if(!d_scoreViews.ContainsKey(_ID)) return;

        // check usage
        if(_data.ev.rw != null)
        {
            d_statusView[_ID].UsedPower(GC.GC_Power.Type.Rewind);
            d_scoreViews[_ID].PlayUseItem(GC.GC_Power.Type.Rewind);
        }
        else if(_data.ev.rm != null)
        {
            d_statusView[_ID].UsedPower(GC.GC_Power.Type.Remove);
            d_scoreViews[_ID].PlayUseItem(GC.GC_Power.Type.Remove);
        }
        else if(_data.ev.rs != null)
        {
            d_statusView[_ID].UsedPower(GC.GC_Power.Type.Remove_Stone);
            d_scoreViews[_ID].PlayUseItem(GC.GC_Power.Type.Remove_Stone);
        }
        else if(_data.ev.rn != null)
        {
            d_statusView[_ID].UsedPower(GC.GC_Power.Type.Remove2);
            d_scoreViews[_ID].PlayUseItem(GC.GC_Power.Type.Remove2);
        }
        else if(_data.ev.ug != null)
        {
            d_statusView[_ID].UsedPower(GC.GC_Power.Type.Upgrade);
            d_scoreViews[_ID].PlayUseItem(GC.GC_Power.Type.Upgrade);
        }
    }

    /// <summary>
    /// Hides each legacy score view and the status view at the same index, so l_statusView must be
    /// at least as long as l_scoreView.
    /// </summary>
    public void old_Init()
    {
        d_scoreView.Clear();
        d_statusView.Clear();

        for(int i = 0; i < l_scoreView.Count; ++i)
        {
            l_scoreView[i].gameObject.SetActive(false);
            l_statusView[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Legacy per-frame path. It runs only after the room is joined and reads scores directly from
    /// the score and ghost controllers instead of PlayerState. Each score view is placed at the
    /// trans_rank slot for its position, so trans_rank needs one entry per player.
    /// </summary>
    public void old_Update()
    {
        base.Update();

        if(!isShowing) return;
        if(!PUNConnection.Instance.b_joinedRoom) return;

        // countdown text not replaced with other pop up
        if(!GameController.Instance.AllowInput())
        {
            lbl_countdown.text = Mathf.CeilToInt(GameController.Instance.gc_time.f_time_wait).ToString();
            lbl_countdown.gameObject.SetActive(true);
        }
        else
        {
            lbl_countdown.gameObject.SetActive(false);
        }

        for(int i = 0; i < l_players.Count; ++i)
        {
            if(l_players[i].self)
            {
                l_players[i].score = GameController.Instance.gc_score.score;
                l_players[i].level = GameController.Instance.gc_tileMap.self_tileMap.BestLevel();
            }
            else
            {
                var player = GameController.Instance.gc_ghost.GetPlayer(l_players[i].ID);
                l_players[i].score = player.i_score;
                l_players[i].level = GameController.Instance.gc_ghost.GetPlayer(l_players[i].ID).tileMap.BestLevel();
            }
            
        }

        l_players.Sort();

        var _fTopScore = 0;
        for(int i = 0; i < l_players.Count; ++i)
        {
            // assume its sorted
            if(i == 0) _fTopScore = l_players[i].score;
            l_players[i].rank = i + 1;
            d_scoreView[l_players[i].ID].SetScore(l_players[i].score);
            d_scoreView[l_players[i].ID].SetRank(trans_rank[i], _fTopScore == l_players[i].score);

            d_statusView[l_players[i].ID].SetRank(_fTopScore == l_players[i].score);
        }
    }

    /// <summary>
    /// Legacy rebuild: it registers the local player in slot 0 and each ghost ID in slot i + 1 of
    /// l_scoreView, l_statusView and trans_rank, and fills the pooled views while any remain.
    /// </summary>
    void _OnSync_MP()
    {
        // Hide unused views
        for(int i = 0; i < l_scoreViewsOthers.Count; ++i)
        {
            l_scoreViewsOthers[i].gameObject.SetActive(false);
        }

        // Hide self view
        scoreViewSelf.gameObject.SetActive(false);

        // Reset pool
        i_pool_scoreViews = 0;
        d_scoreViews.Clear();

        var m_gc = GameController.Instance;

        // clean up players
        var _l_remove = new List<string>();
        // IDs are collected first because removing from a dictionary while enumerating it throws.
        // Each key of d_players is expected in d_scoreView and d_statusView as well.
        foreach(var kvp in d_players)
        {
            _l_remove.Add(kvp.Key);

            d_scoreView[kvp.Key].gameObject.SetActive(false);
            d_statusView[kvp.Key].gameObject.SetActive(false);
        }
        for(int i = 0; i < _l_remove.Count; ++i)
        {
            d_scoreView.Remove(_l_remove[i]);
            d_statusView.Remove(_l_remove[i]);
            d_players.Remove(_l_remove[i]);
            l_players.RemoveAll(__x => __x.ID == _l_remove[i]);
        }
        
        // add self first
        var _self = new Player()
        {
            ID = m_gc.gc_multiplayer.s_selfID,
            name = m_gc.gc_multiplayer.selfPlayer.s_name,
            self = true
        };

        d_players[_self.ID] = _self;
        l_players.Add(_self);

        l_scoreView[0].gameObject.SetActive(true);
        l_statusView[0].gameObject.SetActive(true);

        d_scoreView[_self.ID] = l_scoreView[0];
        d_statusView[_self.ID] = l_statusView[0];

        l_scoreView[0].Init(_self.ID, _self.name, trans_rank[0]);
        l_statusView[0].Init(_self.ID, _self.name);

        // add self view
        if(!d_scoreViews.ContainsKey(_self.ID))
        {
            d_scoreViews[_self.ID] = scoreViewSelf;
            d_scoreViews[_self.ID].gameObject.SetActive(true);
        }

        for(int i = 0; i < m_gc.gc_ghost.l_IDs.Count; ++i)
        {
            var _id = m_gc.gc_ghost.l_IDs[i];
            var _name = m_gc.gc_multiplayer.GetPlayerByID(_id).s_name;
            var _player = new Player()
            {
                ID = _id,
                name = _name,
                self = false
            };

            d_players[_id] = _player;
            l_players.Add(_player);

            l_scoreView[i+1].gameObject.SetActive(true);
            l_statusView[i+1].gameObject.SetActive(true);

            d_scoreView[_id] = l_scoreView[i+1];
            d_statusView[_id] = l_statusView[i+1];

            l_scoreView[i+1].Init(_id, _name, trans_rank[i+1]);
            l_statusView[i+1].Init(_id, _name);

            // Pooled views are handed out only while some remain; players beyond that still keep
            // their legacy views.
            if(!d_scoreViews.ContainsKey(_player.ID) && i_pool_scoreViews < l_scoreViewsOthers.Count)
            {
                d_scoreViews[_player.ID] = l_scoreViewsOthers[i_pool_scoreViews];
                d_scoreViews[_player.ID].gameObject.SetActive(true);
                ++i_pool_scoreViews;
            }
        }
    }

    #endregion

    /// <summary>
    /// Marked Serializable, so Unity can serialize the public l_players list and show it in the
    /// Inspector.
    /// </summary>
    [Serializable]
    public class Player : IComparable<Player>
    {
        public string ID;
        public string name;
        public int score;
        public int rank;
        public bool self;
        public int level;
        public Color color;

        /// <summary>
        /// Higher scores come first, because _b is compared against this. Equal scores fall back to
        /// ascending rank, so two players on 800 with ranks 3 and 2 order as rank 2, then rank 3.
        /// </summary>
        public int CompareTo(Player _b)
        {
            if(score != _b.score) return _b.score.CompareTo(score);
            return rank.CompareTo(_b.rank);
        }

        /// <summary>
        /// Copies identity, name and colour, and the score and best level: the own from the game,
        /// another player's from its ghost board.
        /// </summary>
        public void Update(PlayerState _player)
        {
            ID = _player.s_uID;
            name = _player.s_name;
            // self is recomputed from the ID on each call, and it selects the score source below.
            self = GameController.Instance.gc_multiplayer.s_selfID == _player.s_uID;
            // Colour follows the player's index in PlayerState.
            color = GameUtils.PlayerIndexToColor(_player.i_index);
            if(self)
            {
                score = GameController.Instance.gc_score.score;
                level = GameController.Instance.gc_tileMap.self_tileMap.BestLevel();
            }
            else
            {
                GhostPlayer _ghost = GameController.Instance.gc_ghost.GetPlayer(ID);
                score = _ghost.i_score;
                level = _ghost.tileMap.BestLevel();
            }
        }
    }
}
