/*
 * Drives one skill entry in a character's skill list: a details panel opened and closed through
 * named tween groups, level labels that highlight the current level, and a demo button. Init
 * stores the show, hide and demo actions and resets the animations. The owning list answers those
 * actions by calling ShowDetails, HideDetails, Hide and Show. The details button is rebound after
 * each open or close so a tap toggles the panel. Both details buttons ignore taps while
 * twn_details is enabled.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using DG.Tweening;

public class MPComponent_Char_Skill_Item : MonoBehaviour {

    [Space(20f)]
    public UITweenerAnimation   anim;

    public UITweener            twn_details;

    [Serializable]
    public class LvlHighlight {
        public int i_lvl;
        public UILabel lbl;
    }

    public List<LvlHighlight>   l_lvl_highlight_lbls    = new List<LvlHighlight>();

    [Space(20f)]
    public GenericMenuViewBtn    btn_demo;

    public GenericMenuViewBtn    btn_details;

    public GenericMenuViewBtn    btn_details_close;

    Action      a_show;
    Action      a_hide;
    Action      a_demo;

    public void Init(int _level, Action _show, Action _hide, Action _demo) {
        Ixnonia.Utils.ResetTween( twn_details, 0f );

        a_show = _show;
        a_hide = _hide;
        a_demo = _demo;

        btn_details.b_dontPlayGenericSfx = true;
        // The first details tap asks to show. ShowDetails and HideDetails later swap this callback
        // between hide and show.
        btn_details.SetCallback(() => {
            if( twn_details.enabled == false ) {
                a_show();
            }
        });

        btn_details_close.b_dontPlayGenericSfx = true;
        btn_details_close.SetCallback(() => {
           if( twn_details.enabled == false ) {
                a_hide();
            } 
        });

        btn_demo.s_sfx = "mp_confirm_btn";
        btn_demo.SetCallback(a_demo);


        anim.Reset("Details", false);
        anim.Reset("Details_Active", false);
        anim.Reset("Close", false);
    }

    public void ShowDetails(int _lvl) {
        anim.Play("Details", true);

        foreach( var a in anim.Get("Details_Active").twns )
            a.gameObject.SetActive(true);

        // The label matching the given level is fully opaque, and every other level label gets
        // half alpha. For example, with _lvl 2 only the level-2 label stays bright.
        for( int i = 0; i < l_lvl_highlight_lbls.Count; i++ ) {
            if( l_lvl_highlight_lbls[i].i_lvl != _lvl ) {
                l_lvl_highlight_lbls[i].lbl.color = new Color(1f, 1f, 1f, 0.5f);
            }
            else {
                l_lvl_highlight_lbls[i].lbl.color = new Color(1f, 1f, 1f, 1f);
            }
        }

        AudioSet.playSFX("mp_confirm_btn");

        btn_details.SetCallback(() => {
            if( twn_details.enabled == false ) {
               a_hide();
           } 
        });
    }

    public void HideDetails(Action _a_callback) {
        foreach( var a in anim.Get("Details_Active").twns )
            a.gameObject.SetActive(false);

        // Killing by "csi" without completing stops an earlier close sequence from reaching its
        // callback. The id is a fixed string, so a sequence started by any other item is killed
        // too. The callback runs only after Details_Close has played.
        DOTween.Kill("csi", false);
        DOTween.Sequence().SetId("csi").Append( anim.DOPlayTweenAnimation("Details_Close") ).AppendCallback(() => {
            _a_callback.Callback();
        });

        btn_details.SetCallback(() => {
            if( twn_details.enabled == false ) {
               a_show();
            } 
        });

        AudioSet.playSFX("mp_reject_btn");
    }

    public void Hide() {
        anim.Play("Close", true);
    }

    public void Show() {
        anim.Play("Close", false);
    }

    #region UNITY
    public void addListeners() {
    }

    public void removeListeners() {
    }

    void Awake() {
    }

    void Start() {
        addListeners();
    }

    void OnDestroy() {
        removeListeners();
    }

    void Update() {
    }
    #endregion
    [ContextMenu("Debug")]
    void d_debug() {
    }
}
