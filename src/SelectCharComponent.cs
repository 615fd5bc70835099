/*
 * Multiplayer character selection screen. On show it binds one button per character to record the
 * local player's choice, then sizes and colours a portrait slot for each player. It fills d_ID2cID
 * from each player's current character and subscribes to metadata sync, so other players' changes
 * redraw their slots. Update drives a countdown from the game's wait time. Player indices are
 * one-based: slot i belongs to the player with i_index i + 1, and Select reads its lists at _index
 * - 1.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SelectCharComponent : GenericMenuViewComponent
{
    [Space(20f)]
    public List<Texture2D> l_tex;

    public List<Texture2D> l_tex_outline;

    [Space(20f)]
    public List<GenericMenuViewBtn> l_btns;

    public List<GameObject> l_selected;

    [Space(20f)]
    public List<Transform> l_scale;

    public List<UITexture> l_chars;

    public List<UITexture> l_char_colors;

    public List<UITweener> l_twns;

    [Space(20f)]
    public UILabel lbl_desc;

    public UISprite spr_color;

    [Space(20f)]
    public UILabel lbl_timer;

    [Space(20f)]
    public UITweenerAnimation anim_cd;

    public int i_cd;

    public Dictionary<string, string> d_ID2cID = new Dictionary<string, string>();

    protected override void OnBeginShow()
    {
        base.OnBeginShow();

        for (int i = 0; i < l_btns.Count; ++i)
        {
            // The loop variable is copied so each delegate keeps its own button index instead of
            // sharing the final value of i.
            int _index = i;

            l_btns[i].SetCallback(delegate()
            {
                d_ID2cID[GameController.Instance.gc_multiplayer.s_selfID] = GetID(_index);

                Select(true, GameController.Instance.gc_multiplayer.selfPlayer.i_index, GetID(_index));
            });
        }

        for (int i = 0; i < l_char_colors.Count; ++i)
        {
            l_char_colors[i].blendColor = GameUtils.PlayerIndexToColor(i + 1);
            // Slots beyond the player count are hidden; with 2 players only slots 0 and 1 stay
            // active.
            l_char_colors[i].gameObject.SetActive(GameController.Instance.gc_multiplayer.l_players.Count > i);
        }

        spr_color.color = GameUtils.PlayerIndexToColor(GameController.Instance.gc_multiplayer.selfPlayer.i_index);

        for (int i = 0; i < l_chars.Count; ++i)
        {
            // The local player's slot is drawn at a different depth and at full size, and the
            // other players' slots at 0.7 scale.
            l_chars[i].depth = i + 1 == GameController.Instance.gc_multiplayer.selfPlayer.i_index ? -20 : -10;
            l_chars[i].gameObject.SetActive(GameController.Instance.gc_multiplayer.l_players.Count > i);

            l_scale[i].localScale = i + 1 == GameController.Instance.gc_multiplayer.selfPlayer.i_index ? Vector3.one : new Vector3(0.7f, 0.7f, 0.7f);
        }

        // The map is cleared only after the slot setup, then refilled from the players' current
        // characters, which are drawn without animation.
        d_ID2cID.Clear();
        for (int i = 0; i < GameController.Instance.gc_multiplayer.l_players.Count; ++i)
        {
            PlayerState player = GameController.Instance.gc_multiplayer.l_players[i];

            d_ID2cID[player.s_uID] = player.s_cID;

            Select(player.s_uID == GameController.Instance.gc_multiplayer.s_selfID, player.i_index, player.s_cID, false);
        }

        // Paired with the unsubscribe in OnBeginHide, so sync updates reach this screen only
        // between show and hide.
        GC.GC_Multiplayer.OnSyncMetaData += _OnSyncMetaData;

        // The countdown value is the wait time minus 5 seconds, rounded up and clamped at 0: a
        // wait time of 7.2 seconds gives 3.
        i_cd = (int)Mathf.Max(0, Mathf.Ceil(GameController.Instance.gc_time.f_time_wait - 5));
        anim_cd.Play("Countdown");
    }

    protected override void OnBeginHide()
    {
        base.OnBeginHide();

        GC.GC_Multiplayer.OnSyncMetaData -= _OnSyncMetaData;
    }

    void _OnSyncMetaData()
    {
        for (int i = 0; i < GameController.Instance.gc_multiplayer.l_players.Count; ++i)
        {
            string _id = GameController.Instance.gc_multiplayer.l_players[i].s_uID;
            if (_id == GameController.Instance.gc_multiplayer.s_selfID)
            {
                continue;
            }

            PlayerState player = GameController.Instance.gc_multiplayer.GetPlayerByID(_id);
            if (!d_ID2cID.ContainsKey(_id))
            {
                return;
            }

            if (d_ID2cID[_id] != player.s_cID)
            {
                d_ID2cID[_id] = player.s_cID;

                Select(false, player.i_index, player.s_cID);
            }
        }
    }

    public override void Update()
    {
        base.Update();

        if (!isShowing)
        {
            return;
        }

        int i = (int)Mathf.Max(0, Mathf.CeilToInt(GameController.Instance.gc_time.f_time_wait - 5));
        // Sound and animation fire only when the whole-second value changes, not every frame; the
        // animation stops at 0, while the sound plays for values 5 down to 0.
        if (i != i_cd)
        {
            i_cd = i;

            if (i > 0)
            {
                anim_cd.Play("Countdown");
            }

            if (i >= 0 && i <= 5)
            {   
                AudioSet.playSFX("countdown");
            }
        }

        // The label is blank above 20, so the number appears only for the last 20 seconds of the
        // counted window.
        lbl_timer.text = i > 20 ? string.Empty : i.ToString("N0");
    }

    public string GetDesc(string _s)
    {
        if (_s == Chars.wolverine)
        {
            return "消除自己 2 級及以下的建築物  \n(發動條件: 築成 lv 7 建設) (己方炸彈不會在自己場地倒數)";
        }

        if (_s == Chars.flash)
        {
            return "令所有對手 3 秒內操控方向倒轉  \n(發動條件: 築成 lv 7 建設)";
        }

        if (_s == Chars.catwoman)
        {
            return "獲得一塊石頭  (發動條件: 築成 lv 7 建設)\n給所有對手 1 塊石頭  (發動條件: 每消滅 10 層石頭)";
        }

        if (_s == Chars.joker)
        {
            return "放置一枚計時炸彈到下家場地，倒數完結時爆出 4 塊石頭\n(發動條件: 築成 lv 7 建設)";
        }

        return string.Empty;
    }

    /// <summary>
    /// Maps a button index to a character ID; indices 0 to 3 match the order GetTexture and
    /// GetTextureOutline use for l_tex and l_tex_outline, and any other index gives an empty
    /// string.
    /// </summary>
    public string GetID(int _i)
    {
        if (_i == 0)
        {
            // wolverine
            return Chars.wolverine;
        }
        if (_i == 1)
        {
            // flash
            return Chars.flash;
        }
        if (_i == 2)
        {
            // catwoman
            return Chars.catwoman;
        }
        if (_i == 3)
        {
            // joker
            return Chars.joker;
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns null for an unknown ID, and Select assigns that null as the slot texture.
    /// </summary>
    public Texture2D GetTexture(string _s)
    {
        if (Chars.wolverine == _s)
        {
            // wolverine
            return l_tex[0];
        }
        if (Chars.flash == _s)
        {
            // flash
            return l_tex[1];
        }
        if (Chars.catwoman == _s)
        {
            // catwoman
            return l_tex[2];
        }
        if (Chars.joker == _s)
        {
            // joker
            return l_tex[3];
        }

        return null;
    }

    public Texture2D GetTextureOutline(string _s)
    {
        if (Chars.wolverine == _s)
        {
            // wolverine
            return l_tex_outline[0];
        }
        if (Chars.flash == _s)
        {
            // flash
            return l_tex_outline[1];
        }
        if (Chars.catwoman == _s)
        {
            // catwoman
            return l_tex_outline[2];
        }
        if (Chars.joker == _s)
        {
            // joker
            return l_tex_outline[3];
        }

        return null;
    }


    public void Select(bool _self, int _index, string _ID, bool _animate = true)
    {
        if (_self)
        {
            // For the local player the selection markers and description follow _ID; l_selected is
            // in button index order, so GetID(i) identifies each marker.
            for (int i = 0; i < l_selected.Count; ++i)
            {
                l_selected[i].gameObject.SetActive(GetID(i) == _ID);
            }

            lbl_desc.text = GetDesc(_ID);
        }

        if (_animate)
        {
            Ixnonia.Utils.ResetAndPlay(l_twns[_index - 1]);
        }

        l_chars[_index - 1].mainTexture = GetTexture(_ID);
        l_char_colors[_index - 1].mainTexture = GetTextureOutline(_ID);
    }

    #region Debug
    [ContextMenu("Debug")]
    void d_debug()
    {
    }
    #endregion
}
