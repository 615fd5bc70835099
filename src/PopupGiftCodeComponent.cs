/*
 * Gift code popup that, each time it begins showing, binds its submit button to pass the label
 * text to UIController.Gift_Code unless it is empty or equals the fixed placeholder text, and
 * binds cancel to remove the top view.
 */
using UnityEngine;

public class PopupGiftCodeComponent : GenericMenuViewComponent
{
    public UILabel lbl;
    public GenericMenuViewBtn btn;

    public GenericMenuViewBtn btn_cancel;

    protected override void OnBeginShow()
    {
        base.OnBeginShow();

        btn.SetCallback(delegate ()
        {
            if (!string.IsNullOrEmpty(lbl.text) && lbl.text != "输入兑换码")
            {
                UIController.Instance.Gift_Code(lbl.text);
            }
        });

        btn_cancel.SetCallback(UIController.Instance.RemoveViewOnTop);
    }

    [ContextMenu("Debug")]
    void d_debug()
    {
    }
}
