/*
 * Multiplayer main menu. It edits the player name, shows multiplayer level, experience progress
 * and the coin and experience bonuses, and switches between the go_public and go_private panels.
 * OnBeginShow refreshes all of this from PlayerData and GameSettings each time the view opens,
 * rewires the buttons and plays the open animation for the current panel. ShowCustom animates from
 * one panel to the other, and OnBeginHide plays the matching close. All sequences share the
 * "MP_Main" id, so each step kills the running one first. A pending name edit is sent on submit,
 * when the field loses focus, or when the view hides.
 */
using UnityEngine;
using DG.Tweening;

public class MPComponent_Main : GenericMenuViewComponent {

    [Space(20f)]
    public UILabel          lbl_name;
    public UIInput          input_name;
    public GenericMenuViewBtn btn_name;

    [Space(20f)]
    public UIProgressBar    sld_exp;
    public UILabel          lbl_lvl;

    [Space(20f)]
    public UILabel          lbl_coin_mul;
    public UILabel          lbl_exp_mul;

    [Space(20f)]
    public GenericMenuViewBtn   btn_private;
    public GenericMenuViewBtn   btn_public;

    public GenericMenuViewBtn   btn_back;

    [Space(20f)]
    public GenericMenuViewBtn   btn_join;
    public GenericMenuViewBtn   btn_host;

    public GenericMenuViewBtn   btn_private_back;

    [Space(20f)]
    public GameObject       go_private;
    public GameObject       go_public;

    /// <summary>
    /// b_nameChanged marks an edit not yet sent. b_nameFocused tracks focus on the name field.
    /// b_public is true while go_public is the active panel.
    /// </summary>
    bool        b_nameChanged;
    bool        b_nameFocused;

    bool        b_public;

    /// <summary>
    /// Only records which panel to open. The panel is set up when the view begins showing.
    /// </summary>
    public void Init(bool _public) {
        b_public = _public;
    }

    protected override void OnBeginShow() {
        base.OnBeginShow();

        input_name.value = PlayerData.Instance.s_name;
        input_name.onChange = Ixnonia.Utils.GetCallback( () => {
            b_nameChanged = true;
        });
        input_name.onSubmit = Ixnonia.Utils.GetCallback( () => {
            b_nameChanged = false;
            UIController_MP.Instance.Main_ChangeName(input_name.value, true);
        });

        btn_name.s_sfx = "mp_confirm_btn";
        btn_name.SetCallback( () => {
            UICamera.selectedObject = input_name.gameObject;
        });


        if( GameSettings.Instance.GetMaxMPLvl() == PlayerData.Instance.i_mpLv ) {
            sld_exp.value = 1f;
        }
        else {
            // Progress is current experience over the experience needed for the next level: 30 of
            // 120 gives 0.25. At max level the bar is simply full.
            sld_exp.value = PlayerData.Instance.f_mpExp / GameSettings.Instance.GetMPExpForLvlUp(PlayerData.Instance.i_mpLv);
        }

        lbl_lvl.text = PlayerData.Instance.i_mpLv.ToString();

        // Multipliers are fractions shown as whole percentages through N0 formatting, so 0.15
        // becomes "+15%".
        lbl_coin_mul.text = string.Format(Localization.Get("+{0}%"), (100f * GameSettings.Instance.GetMPCoinMultiplier(PlayerData.Instance.i_mpLv)).ToString("N0"));
        lbl_exp_mul.text = string.Format(Localization.Get("+{0}%"), (100f * GameSettings.Instance.GetMPCharExpMultiplier(PlayerData.Instance.i_mpLv)).ToString("N0"));

        btn_join.s_sfx = "mp_confirm_btn"; 
        btn_join.SetCallback(() => {
            UIController_MP.Instance.Main_Next(MPType.Join);
        });

        btn_host.s_sfx = "mp_confirm_btn"; 
        btn_host.SetCallback(() => {
            UIController_MP.Instance.Main_Next(MPType.Host);
        });

        btn_public.s_sfx = "mp_confirm_btn"; 
        btn_public.SetCallback(() => {
            UIController_MP.Instance.Main_Next(MPType.Public);
        });

        btn_private.s_sfx = "mp_confirm_btn"; 
        btn_private.SetCallback(() => {
            ShowCustom(true);
        });

        btn_private_back.s_sfx = "mp_reject_btn";
        btn_private_back.SetCallback(() => {
            ShowCustom(false);
        });

        btn_back.s_sfx = "mp_reject_btn"; 

        btn_back.SetCallback(UIController.Instance.Back);

        DOTween.Kill("MP_Main", false);
        if( b_public ) {
            go_private.SetActive(false);
            go_public.SetActive(true);

            anim.Stop("matchClose");
            anim.Stop("customOpen");

            anim.Play("matchOpen", true, true);
        }
        else {
            go_private.SetActive(true);
            go_public.SetActive(false);

            anim.Stop("customClose");
            anim.Stop("matchOpen");

            anim.Play("customOpen", true, true);
        }
    }

    public void ShowCustom(bool _b) {
        // Both panels are switched on so the close and open animations can play in turn. The panel
        // being left is switched off only when the sequence ends.
        b_public = !_b;

        go_public.SetActive(true);
        go_private.SetActive(true);

        if( b_public ) {
            
            anim.Stop("matchClose");
            anim.Stop("customOpen");

            // Resets the next close and open groups to their start before the sequence plays them
            // one after another.
            anim.Reset("customClose", false);
            anim.Reset("matchOpen", false);

            DOTween.Kill("MP_Main", false);
            DOTween.Sequence().SetId("MP_Main").Append( anim.DOPlayTweenAnimation("customClose") ).Append( anim.DOPlayTweenAnimation("matchOpen") ).AppendCallback(() => {
                go_private.SetActive(false);
            });
        }
        else {
            anim.Stop("customClose");
            anim.Stop("matchOpen");

            anim.Reset("matchClose", false);
            anim.Reset("customOpen", false);

            DOTween.Kill("MP_Main", false);
            DOTween.Sequence().SetId("MP_Main").Append(anim.DOPlayTweenAnimation("matchClose")).Append(anim.DOPlayTweenAnimation("customOpen")).AppendCallback(() => {
                go_public.SetActive(false);
            });
        }
    }

    protected override void OnBeginHide() {
        base.OnBeginHide();

        // Sends a name edit that was never submitted before the view goes away.
        if( b_nameChanged ) {
            b_nameChanged = false;
            UIController_MP.Instance.Main_ChangeName(input_name.value, true);
        }

        DOTween.Kill("MP_Main", false);
        if(b_public) {
            go_private.SetActive(false);

            anim.Stop("matchOpen");

            anim.Play("matchClose", true, true);
        }
        else {
            go_public.SetActive(false);

            anim.Stop("customOpen");

            anim.Play("customClose", true, true);
        }
    }

    void LateUpdate() {
        if( !isShowing )
            return;

        if( UIController.Instance.LateUpdate_BackBtn(UIView.MP_Main) ) {
            // From the public panel the back key leaves the menu. From the private panel it only
            // returns to the public panel.
            if(b_public)
                UIController.Instance.Back();
            else {
                ShowCustom(false);
            }
        }

        if( b_nameChanged ) {
            if( !input_name.isSelected ) {
                b_nameChanged = false;
                UIController_MP.Instance.Main_ChangeName(input_name.value, true);
            }
        }

        // ApplicationChrome.Apply runs once each time the name field loses focus, as in the join
        // view.
        if( !b_nameFocused ) {
            if( input_name.isSelected ) {
                b_nameFocused = true;
            }
        }
        else {
            if( !input_name.isSelected ) {
                b_nameFocused = false;
                ApplicationChrome.Apply();
            }
        }
    }

    [ContextMenu("Debug")]
    void d_debug() {
    }
}
