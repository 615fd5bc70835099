/*
 * Feedback popup that collects category toggles and a free-text comment. Init binds the yes, no
 * and back actions, and yes packs the inputs into a Form for the caller. All three actions are
 * ignored until 0.3 seconds have passed since the show animation finished. LateUpdate counts that
 * time only while the popup is showing and the UI accepts clicks.
 */
using UnityEngine;
using System;

public class PopupCommentComponent : GenericMenuViewComponent
{
    public UIToggle toggle_gameplay;
    public UIToggle toggle_control;
    public UIToggle toggle_sound;
    public UIToggle toggle_art;
    public UIToggle toggle_ui;
    public UIToggle toggle_others;
    public UIInput input_comment;

    [Space(20f)]
    public GenericMenuViewBtn btn_yes;
    public GenericMenuViewBtn btn_no;

    // info
    public Action _a_back;
    float _timer;

    public void Init(Action<Form> _yes, Action _no)
    {
        btn_yes.SetCallback(delegate() 
        {
            // Presses in the first 0.3 seconds after OnFinishShow resets the timer are dropped, so
            // input arriving right as the popup appears does not answer it.
            if (_timer < 0.3f)
                return;

            Form form = new Form(){
                b_gameplay = toggle_gameplay.value,
                b_control = toggle_control.value,
                b_sound = toggle_sound.value,
                b_art = toggle_art.value,
                b_ui = toggle_ui.value,
                b_others = toggle_others.value,
                s_comment = string.IsNullOrEmpty(input_comment.value) || input_comment.value == Localization.Get("how_improve") ? string.Empty : input_comment.value
            };

            _yes(form);
        });

        btn_no.SetCallback(delegate() 
        { 
            if (_timer < 0.3f)
                return;
            
            _no(); 
        });

        _a_back = delegate () 
        { 
            if (_timer < 0.3f)
                return;
            
            _no(); 
        };

        toggle_gameplay.onChange = Ixnonia.Utils.GetCallback(() => AudioSet.playSFX("sfx_genericBtn"));
        toggle_control.onChange = Ixnonia.Utils.GetCallback(() => AudioSet.playSFX("sfx_genericBtn"));
        toggle_sound.onChange = Ixnonia.Utils.GetCallback(() => AudioSet.playSFX("sfx_genericBtn"));
        toggle_art.onChange = Ixnonia.Utils.GetCallback(() => AudioSet.playSFX("sfx_genericBtn"));
        toggle_ui.onChange = Ixnonia.Utils.GetCallback(() => AudioSet.playSFX("sfx_genericBtn"));
        toggle_others.onChange = Ixnonia.Utils.GetCallback(() => AudioSet.playSFX("sfx_genericBtn"));
    }

    protected override void OnFinishShow()
    {
        base.OnFinishShow();
        _timer = 0f;
    }

    void LateUpdate()
    {
        // The enter key here runs the back action, which calls _no, not the yes action.
        if (UIController.Instance.LateUpdate_EnterBtn(UIView.Popup_Comment))
        {
            _a_back();
        }

        if (isShowing && UIController.Instance.CanClick())
        {
            _timer += Time.deltaTime;
        }
    }

    [ContextMenu("Debug")]
    void d_debug()
    {
    }

    [Serializable]
    public class Form
    {
        public bool b_gameplay;
        public bool b_control;
        public bool b_sound;
        public bool b_art;
        public bool b_ui;
        public bool b_others;
        public string s_comment;
    }
}
