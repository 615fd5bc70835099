/*
 * Rating prompt with yes and no buttons; Init binds them, and while the prompt is showing
 * LateUpdate runs the no action on the back key and the yes action on the enter key.
 */
using UnityEngine;
using System;

public class PopupRatingComponent : GenericMenuViewComponent
{
    public GenericMenuViewBtn btn_yes;
    public GenericMenuViewBtn btn_no;

    public Action _a_back;
    public Action _a_confirm;

    public void Init(Action _a_yes, Action _a_no)
    {
        btn_yes.SetCallback(_a_yes);
        btn_no.SetCallback(_a_no);

        _a_confirm = _a_yes;
        _a_back = _a_no;
    }

    public void LateUpdate()
    {
        if (!isShowing)
            return;

        if (UIController.Instance.LateUpdate_BackBtn(UIView.Popup_Rating))
        {
            _a_back();
        }
        if (UIController.Instance.LateUpdate_EnterBtn(UIView.Popup_Rating))
        {
            _a_confirm();
        }
    }

    [ContextMenu("Debug")]
    void d_debug()
    {
    }
}
