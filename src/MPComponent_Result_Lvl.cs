/*
 * Shows the multiplayer level page: the level, the MP exp bar, and the coin and character-exp
 * multipliers for that level. Init draws the original values and wires the next button, which is
 * blocked while m_animating is set. OnFinishShow builds a "result_lvl" sequence. It either fills
 * the bar and applies a level-up, changing the label, the multiplier badges, sound, particles and
 * animation, or it tweens the bar to the new ratio. At the end it reveals the next button.
 * FinishShow lets callers trigger that step directly.
 */
using UnityEngine;
using DG.Tweening;
using Ixnonia;

public class MPComponent_Result_Lvl : GenericMenuViewComponent
{
    [Space(20)]
    public UILabel lbl_lvl;
    public UISlider sld_exp;

    [Space(20)]

    public UILabel lbl_mul_coin;
    public GameObject go_mul_coin_up;
    public UILabel lbl_mul_coin_up;

    [Space(5)]
    public UILabel lbl_mul_charExp;
    public GameObject go_mul_charExp_up;
    public UILabel lbl_mul_charExp_up;

    [Space(20)]
    public GameObject go_next;
    public GenericMenuViewBtn btn_next;

    [Space(20)]
    public ParticleSystem ps_lvl;

    ResultData m_data;
    bool m_animating;
    public void Init(ResultData _data)
    {
        m_data = _data;
        m_animating = true;

        DOTween.Kill("result_lvl", false);
        lbl_lvl.text = _data.i_orgLvl.ToString();
        // The bar is drawn full only at exactly the max level.
        if(_data.i_orgLvl == GameSettings.Instance.GetMaxMPLvl())
        {
            sld_exp.value = 1;
        }
        else
        {
            sld_exp.value = _data.f_orgExp / GameSettings.Instance.GetMPExpForLvlUp(_data.i_orgLvl);
        }
        go_mul_coin_up.SetActive(false);
        // A multiplier of 0.15 becomes "+15%"; N0 rounds to a whole number and groups digits by
        // the current culture.
        lbl_mul_coin.text = string.Format("+{0}%", (GameSettings.Instance.GetMPCoinMultiplier(_data.i_orgLvl) * 100).ToString("N0"));
        go_mul_charExp_up.SetActive(false);
        lbl_mul_charExp.text = string.Format("+{0}%", (GameSettings.Instance.GetMPCharExpMultiplier(_data.i_orgLvl) * 100).ToString("N0"));
        go_next.SetActive(false);

        btn_next.s_sfx = "mp_confirm_btn";
        btn_next.SetCallback(() =>
        {
            if(m_animating == false)
            {
                UIController_MP.Instance.ResultLvl_ToChar();
            }
        });
    }
    public void FinishShow()
    {
        OnFinishShow();
    }
    protected override void OnFinishShow()
    {
        base.OnFinishShow();

        var seq = DOTween.Sequence().SetId("result_lvl");
        seq.AppendInterval(0.3f);
        // Nothing moves unless the level or exp changed.
        if(m_data.i_orgLvl != m_data.i_curLvl || m_data.f_orgExp != m_data.f_curExp)
        {
            if(m_data.i_orgLvl < m_data.i_curLvl)
            {
                // The start value is read from the slider when the sequence is built.
                seq.Append(DOTween.To(
                    (float __x) =>
                    {
                        sld_exp.value = __x;
                    },
                    sld_exp.value, 1, 0.5f).SetEase(Ease.OutExpo));
                seq.AppendCallback(() =>
                {
                    lbl_lvl.text = m_data.i_curLvl.ToString();
                    // An "up" badge shows only when the new level's multiplier differs from the
                    // old one.
                    if(GameSettings.Instance.GetMPCoinMultiplier(m_data.i_curLvl) != GameSettings.Instance.GetMPCoinMultiplier(m_data.i_orgLvl))
                    {
                        go_mul_coin_up.SetActive(true);
                        lbl_mul_coin_up.text = string.Format("+{0}%", (GameSettings.Instance.GetMPCoinMultiplier(m_data.i_curLvl) * 100).ToString("N0"));
                    }
                    if (GameSettings.Instance.GetMPCharExpMultiplier(m_data.i_curLvl) != GameSettings.Instance.GetMPCharExpMultiplier(m_data.i_orgLvl))
                    {
                        go_mul_charExp_up.SetActive(true);
                        lbl_mul_charExp_up.text = string.Format("+{0}%", (GameSettings.Instance.GetMPCharExpMultiplier(m_data.i_curLvl) * 100).ToString("N0"));
                    }
                    AudioSet.playSFX("mp_lvl_up");
                    if (ps_lvl != null)
                    {
                        ps_lvl.Play();
                    }
                    anim.Play("levelup");
                });
                // After a one-second hold the bar drops to 0; it does not then tween to the new
                // level's exp.
                seq.AppendInterval(1);
                seq.AppendCallback(() =>
                {
                    sld_exp.value = 0;
                });
            }
            else
            {
                seq.Append(DOTween.To(
                    (float __x) =>
                    {
                        sld_exp.value = __x;
                    },
                    sld_exp.value, m_data.f_curExp / GameSettings.Instance.GetMPExpForLvlUp(m_data.i_curLvl), 0.5f).SetEase(Ease.OutExpo));
            }
            // Placed by absolute time, so the sound plays 0.2 s in, during the opening 0.3 s pause
            // and just before the bar moves.
            seq.InsertCallback(0.2f, () =>
            {
                AudioSet.playSFX("mp_exp");
            });
        }
        if(seq.Duration(true) == 0)
        {
            go_next.SetActive(true);
            m_animating = false;
        }
        else
        {
            // The last step shows the next button and unlocks it only after every animation above
            // has finished.
            seq.AppendCallback(() =>
            {
                go_next.SetActive(true);
                anim.Play("nextBtn");
                m_animating = false;
            });
        }
    }

    protected override void OnBeginShow()
    {
        base.OnBeginShow();

        AudioSet.playSFX("mp_change_result_page_1");
    }
    [ContextMenu("Test Lvl up VFX")]
    void d_debug()
    {
        UIController.Instance.RemoveAllViews();
        UIController.Instance.AddViewOnTop(UIView.MP_Result_Lvl, false, false);
        // Fills m_data with a one-level rise after the view is added, so the next OnFinishShow
        // plays the level-up path.
        m_data = new ResultData
        {
            i_orgLvl = 1,
            i_curLvl = 2
        };
    }

    [ContextMenu("Remove View")]
    public void d_removeView()
    {
        UIController_MP.Instance.Game_ReturnMPMain();
    }
}
