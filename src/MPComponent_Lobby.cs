/*
 * Waiting-room view for a multiplayer match. It shows the room number, one display per player
 * slot, and either the host's start and cancel buttons or the joiner's cancel and force-start
 * buttons. Init stores the match type, resets the slots, wires the buttons to the multiplayer
 * controller and then calls Refresh. Refresh rebuilds everything from the multiplayer game state.
 * It runs again whenever OnSyncMetaData is raised while the view is showing, so the slots follow
 * players joining and leaving. Update keeps the loading indicator on while fewer than four players
 * are listed.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MPComponent_Lobby : GenericMenuViewComponent {
    /// <summary>
    /// Shorthand for the shared GameController, read on each access.
    /// </summary>
    private GameController m_gc { get { return GameController.Instance; } }

    [Space(20f)]
    public GameObject                       go_room_no;
    public UILabel                          lbl_room_no;

    [Space(20f)]
    public List<GameObject>                 l_go_player_empty;

    public List<MPComponent_Lobby_PlayerDisplay> l_display;

    [Space(20f)]
    public GameObject                       go_loading;

    [Space(20f)]
    public GameObject                       go_start;
    public GenericMenuViewBtn               btn_start;
    public GenericMenuViewBtn               btn_cancel;

    [Space(20f)]
    public GameObject                   go_join;
    public GameObject                   go_forceStart;

    public GenericMenuViewBtn           btn_join_cancel;
    public GenericMenuViewBtn           btn_join_forceStart;

    float                               f_loading_timer;

    MPType                              m_type;

    public void Init(MPType _type, string _cID, string _sID, string _room = "") {
        m_type = _type;

        // A joiner gets its room number from the caller. A host's number is filled in by Refresh
        // once the connection has joined a room and cached its ID.
        if( m_type == MPType.Join && !string.IsNullOrEmpty(_room) ) {
            go_room_no.SetActive(true);
            lbl_room_no.text = string.Format("Room # {0}", _room);
        }
        else {
            go_room_no.SetActive(false);
        }

        for( int i = 0; i < l_go_player_empty.Count; i++ ) {
            l_go_player_empty[i].SetActive(true);
        }

        for( int i = 0; i < l_display.Count; i++ ) {
            l_display[i].gameObject.SetActive(false);
        }


        btn_start.s_sfx = "mp_confirm_btn";
        btn_start.SetCallback(UIController_MP.Instance.Lobby_Start);
        btn_cancel.s_sfx = "mp_reject_btn";
        btn_cancel.SetCallback(UIController_MP.Instance.Lobby_Cancel);

        btn_join_cancel.s_sfx = "mp_reject_btn";
        btn_join_cancel.SetCallback(UIController_MP.Instance.Lobby_Cancel);
        btn_join_forceStart.s_sfx = "mp_confirm_btn";
        btn_join_forceStart.SetCallback(UIController_MP.Instance.Lobby_Start);

        Refresh();
    }

    public void Refresh() {
        if( m_type == MPType.Host && PUNConnection.Instance.b_joinedRoom && !string.IsNullOrEmpty(PUNConnection.Instance.s_cachedRoomID) ) {
            Ixnonia.Utils.SetActive(go_room_no, true);
            lbl_room_no.text = string.Format("Room # {0}", PUNConnection.Instance.s_cachedRoomID);
        }

        bool b_canForceStart = false;

        if( m_type == MPType.Host || b_canForceStart ) {
            Ixnonia.Utils.SetActive(go_start, true);
            Ixnonia.Utils.SetActive(go_join, false);

            // Start is clickable only once at least one player is listed. The collider is turned
            // off as well as greyed out, so taps cannot reach the button.
            if( m_gc.gc_multiplayer.l_players.Count > 0 ) {
                btn_start.GetComponent<Collider>().enabled = true;

                btn_start.GetComponent<UIButtonColors>().SetState(UIButtonColors.State.Normal, true);
            }
            else {
                btn_start.GetComponent<Collider>().enabled = false;

                btn_start.GetComponent<UIButtonColors>().SetState(UIButtonColors.State.Disabled, true);
            }
        }
        else {
            Ixnonia.Utils.SetActive(go_start, false);
            Ixnonia.Utils.SetActive(go_join, true);
        }

        if(m_gc.gc_multiplayer.selfPlayer != null) {
            for( int i = 0; i < l_display.Count; i++ ) {
                Ixnonia.Utils.SetActive(l_display[i].gameObject, true);

                // Rotates the slots so the local player's index lands in the first one: slot i
                // shows player ((self + i - 1) mod 4) + 1. With self index 3, slots 0 to 3 show
                // players 3, 4, 1, 2.
                int i_real_index                = ((m_gc.gc_multiplayer.selfPlayer.i_index + i - 1) % 4) + 1;

                if( m_gc.gc_multiplayer.HasPlayerByIndex(i_real_index) ) {
                    PlayerState state           = m_gc.gc_multiplayer.GetPlayerByIndex(i_real_index);

                    l_display[i].Init( state );
                }
                else {
                    l_display[i].InitEmpty( i_real_index );
                }
            }
        }
        else {
            // Before the local player exists, every slot is shown empty, numbered 1 upward in
            // order.
            for( int i = 0; i < l_display.Count; i++ ) {
                Ixnonia.Utils.SetActive(l_display[i].gameObject, true);

                l_display[i].InitEmpty(i + 1);
            }
        }
    }

    #region UNITY
    public override void addListeners() {
        base.addListeners();
        // Removed again in removeListeners. Without that, the event would keep calling this view
        // after it is destroyed.
        GC.GC_Multiplayer.OnSyncMetaData += OnSyncMetaData;
    }

    public override void removeListeners() {
        base.removeListeners();
        GC.GC_Multiplayer.OnSyncMetaData -= OnSyncMetaData;
    }

    void OnSyncMetaData( ) {
        if( isShowing )
            Refresh();
    }

    public override void Update() {
        base.Update();

        // Below four listed players the loading indicator stays visible.
        Ixnonia.Utils.SetActive(go_loading, m_gc.gc_multiplayer.l_players.Count < 4);
    }
    #endregion

    void LateUpdate() {
        // The back key leaves through Lobby_Cancel, the same action both cancel buttons use.
        if( UIController.Instance.LateUpdate_BackBtn(UIView.MP_Lobby) ) {
            UIController_MP.Instance.Lobby_Cancel();
        }
    }

    [ContextMenu("Debug")]
    void d_debug() {
    }
}
