/*
 * Password entry view for joining a game. Confirm sends the password label's text to the
 * multiplayer controller, and cancel or the back-key check goes back one view.
 */
using UnityEngine;

public class MPComponent_Join : GenericMenuViewComponent {
    
    public UILabel                  lbl_pw;
    public UIInput                  input_pw;

    public GenericMenuViewBtn       btn_confirm;
    public GenericMenuViewBtn       btn_cancel;

    bool  b_pwFocused;

    #region INIT
    public void Init() {
        btn_confirm.s_sfx = "mp_confirm_btn";
        btn_confirm.SetCallback(() => {
            UIController_MP.Instance.Join_Confirm(lbl_pw.text);
        });

        btn_cancel.s_sfx = "mp_reject_btn";
        btn_cancel.SetCallback(() => {
            UIController.Instance.Back();
        });
    }
    #endregion

    #region UPDATE
    void LateUpdate() {
        if( !isShowing )
            return;

        if( UIController.Instance.LateUpdate_BackBtn(UIView.MP_Skin) ) {
            UIController.Instance.Back();
        }

        // Tracks focus on the password field so ApplicationChrome.Apply runs once, on the frame
        // the field loses focus.
        if( !b_pwFocused ) {
            if( input_pw.isSelected ) {
                b_pwFocused = true;
            }
        }
        else {
            if( !input_pw.isSelected ) {
                b_pwFocused = false;
                ApplicationChrome.Apply();
            }
        }
    }
    #endregion
    [ContextMenu("Debug")]
    void d_debug() {
    }
}
