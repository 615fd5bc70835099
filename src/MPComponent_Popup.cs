/*
 * Confirm popup with two forms. The go_sad form shows a count from _left and the go_skin form
 * shows a price. Each Init shows its form, wires that form's confirm button and the shared no
 * button, and keeps both actions. While the popup shows, the back key runs the no action and the
 * enter key the ok action.
 */
using UnityEngine;
using System;

public class MPComponent_Popup : GenericMenuViewComponent {

    public UILabel              lbl_title;
    public UILabel              lbl_price;
    public UILabel              lbl_sad;
    public GameObject           go_skin;
    public GameObject           go_sad;

    public GenericMenuViewBtn   btn_ad;
    public GenericMenuViewBtn   btn_skin;
    public GenericMenuViewBtn   btn_no;


    Action      a_ok;
    Action      a_no;

    public void InitSAD(int _left, Action _a_ok, Action _a_no) {
        lbl_title.text = Localization.Get("skinWatchAdPopup");

        go_sad.SetActive(true);
        go_skin.SetActive(false);

        lbl_sad.text = _left.ToString();
            
        // The same actions are also kept in a_ok and a_no for the key handling in LateUpdate.
        btn_ad.SetCallback(_a_ok);
        btn_no.SetCallback(_a_no);

        a_ok = _a_ok;
        a_no = _a_no;


        btn_ad.s_sfx = "mp_confirm_btn";
        btn_no.s_sfx = "mp_reject_btn";
    }

    public void InitSkin(string _cost, Action _a_ok, Action _a_no) {
        lbl_title.text = Localization.Get("buySkinPopup");
        lbl_price.text = _cost;

        go_sad.SetActive(false);
        go_skin.SetActive(true);

        btn_skin.SetCallback(_a_ok);
        btn_no.SetCallback(_a_no);

        a_ok = _a_ok;
        a_no = _a_no;

        btn_skin.s_sfx = "mp_confirm_btn";
        btn_no.s_sfx = "mp_reject_btn";
    }

    public void LateUpdate() {
        if( !isShowing )
            return;

        if( UIController.Instance.LateUpdate_BackBtn(UIView.Popup) ) {
            a_no.Callback();
        }

        if( UIController.Instance.LateUpdate_EnterBtn(UIView.Popup) ) {
            a_ok.Callback();
        }
    }
}
