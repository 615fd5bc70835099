/*
 * Shows the character reward page: coin and exp gain counters, stacked bars that split the exp
 * gain into base, multiplier and fw parts, and the character's own exp bar. Init zeroes the
 * counters and bars, draws the character bar at its original ratio, wires buttons that are blocked
 * while m_animating is set, and hides the ad and next panels. OnFinishShow runs a "result_char"
 * sequence that counts up the gains, fills the stacked bars and then moves the character bar. It
 * ends by opening the ad panel, or the next panel at max level. RefuseAds and WatchedAds both end
 * with the next button shown.
 */
using UnityEngine;
using DG.Tweening;
using Ixnonia;

public class MPComponent_Result_Char : GenericMenuViewComponent
{
    [Space(20)]
    public UILabel lbl_coin_gain;
    public UILabel lbl_exp_gain;

    [Space(5)]
    public UISlider sld_exp_gain_base;
    public UISlider sld_exp_gain_mul;
    public UISlider sld_exp_gain_fw;
    public UISlider sld_exp_gain_ad;

    [Space(20)]
    public UITexture tex_char;
    public UISlider sld_char_exp;

    [Space(20)]
    public GameObject go_ad;
    public GenericMenuViewBtn btn_ad;
    public GenericMenuViewBtn btn_ad_no;

    [Space(20)]
    public GameObject go_next;
    public GenericMenuViewBtn btn_replay;
    public GenericMenuViewBtn btn_home;

    ResultData m_data;
    bool m_animating;
    public void Init(ResultData _data)
    {
        m_data = _data;
        m_animating = true;

        // Stops any earlier "result_char" sequence so its callbacks cannot change the panels or
        // m_animating after this reset.
        DOTween.Kill("result_char", false);
        lbl_coin_gain.text = string.Format("+{0}", 0);
        lbl_exp_gain.text = string.Format("+{0}", 0);
        sld_exp_gain_base.value = 0;
        sld_exp_gain_mul.value = 0;
        sld_exp_gain_fw.value = 0;
        sld_exp_gain_ad.value = 0;
        tex_char.mainTexture = ResourceController.Instance.GetCharIcon(_data.s_cID, _data.s_sID);
        tex_char.MakePixelPerfect();
        // A character at or past the cap is drawn with a full bar, and the exp-for-level-up lookup
        // is skipped.
        if(_data.i_orgCharLvl >= GameSettings.Instance.GetCharMaxLvl())
        {
            sld_char_exp.value = 1;
        }
        else
        {
            sld_char_exp.value = m_data.f_orgCharExp / GameSettings.Instance.GetCharExpForLvlUp(m_data.s_cID, m_data.i_orgCharLvl);
        }

        btn_replay.s_sfx = "mp_confirm_btn";
        btn_replay.SetCallback(() =>
        {
            if(m_animating == false)
            {
                UIController_MP.Instance.ResultChar_Replay();
            }
        });
        btn_home.s_sfx = "mp_reject_btn";
        btn_home.SetCallback(() =>
        {
            if (m_animating == false)
            {
                UIController_MP.Instance.ResultChar_Home();
            }
        });
        btn_ad.s_sfx = "mp_confirm_btn";
        btn_ad.SetCallback(() =>
        {
            if(m_animating == false)
            {
                UIController_MP.Instance.ResultChar_WatchAds();
            }
        });
        btn_ad_no.s_sfx = "mp_reject_btn";
        btn_ad_no.SetCallback(() =>
        {
            if(m_animating == false)
            {
                RefuseAds();
            }
        });
        go_ad.SetActive(false);
        go_next.SetActive(false);
    }

    protected override void OnFinishShow()
    {
        base.OnFinishShow();

        float duration = 1f;
        var seq = DOTween.Sequence().SetId("result_char");
        // Both counters rise from 0 to their totals over one second. The int cast truncates, so
        // the shown values step down toward whole numbers.
        seq.Insert(0, DOTween.To(
            (float __f) =>
            {
                lbl_coin_gain.text = string.Format("+{0}", (int)__f);
            }, 
            0, m_data.i_coin_gain_ad, duration));
        seq.Insert(0, DOTween.To(
            (float __f) =>
            {
                lbl_exp_gain.text = string.Format("+{0}", (int)__f);
            },
            0, m_data.f_charExp_gain_ad, duration));
        // Each stacked bar ends at its cumulative share divided by twice f_charExp_gain_ad, so
        // these parts fill at most half the width; WatchedAds fills the other half from 0.5 to 1.
        // Each tween lasts the unhalved share in seconds. Example: org 60, mul 30, gain_ad 100
        // gives a base bar to 0.3 over 0.6 s and a mul bar to 0.45 over 0.9 s.
        float _base = m_data.f_charExp_gain_org / m_data.f_charExp_gain_ad;
        float _base_bar = m_data.f_charExp_gain_org / (m_data.f_charExp_gain_ad * 2);
        seq.Insert(0, DOTween.To(
            (float __f) =>
            {
                sld_exp_gain_base.value = __f;
            },
            0, _base_bar, _base).SetEase(Ease.OutExpo));
        float _mul = _base + m_data.f_charExp_gain_mul / m_data.f_charExp_gain_ad;
        float _month_bar = _base_bar + m_data.f_charExp_gain_mul / (m_data.f_charExp_gain_ad * 2);
        seq.Insert(0, DOTween.To(
            (float __f) =>
            {
                sld_exp_gain_mul.value = __f;
            },
            0, _month_bar, _mul).SetEase(Ease.OutExpo));
        // The fw bar only animates for a positive gain; otherwise it stays at the 0 set by Init.
        if(m_data.f_charExp_gain_fw > 0)
        {
            float _fw = _mul + m_data.f_charExp_gain_fw / m_data.f_charExp_gain_ad;
            float _fw_bar = _month_bar + m_data.f_charExp_gain_fw / (m_data.f_charExp_gain_ad * 2);
            seq.Insert(0, DOTween.To(
                (float __f) =>
                {
                    sld_exp_gain_fw.value = __f;
                },
                0, _fw_bar, _fw).SetEase(Ease.OutExpo));
        }

        // This plays as soon as the sequence is built, not as a step inside it.
        AudioSet.playSFX("mp_char_reward_a");
        // Only when the exp changed, the sequence pauses, waits for charAddExp to finish, and then
        // tweens the bar. ExpRatio keeps either end full at max level.
        if(m_data.f_curCharExp != m_data.f_orgCharExp)
        {
            seq.AppendInterval(0.2f);
            seq.Append(DOTweenUtil.DOPlayTweenAnimation(anim, "charAddExp", true));
            seq.AppendCallback(() =>
            {
                AudioSet.playSFX("mp_char_reward_b");
            });
            seq.Append(DOTween.To(
                (float __f) =>
                {
                    sld_char_exp.value = __f;
                },
                ExpRatio(m_data.i_orgCharLvl, m_data.f_orgCharExp),
                ExpRatio(m_data.i_curCharLvl, m_data.f_curCharExp),
                duration));
        }

        // Runs after everything above. Max-level characters skip the ad offer and go straight to
        // next.
        seq.AppendCallback(() =>
        {
            m_animating = false;
            if (m_data.i_curCharLvl >= GameSettings.Instance.GetCharMaxLvl())
            {
                go_next.SetActive(true);
                anim.Play("nextBtn");
            }
            else
            {
                go_ad.SetActive(true);
                anim.Play("adsBtnOpen");
                AudioSet.playSFX("mp_double_btn");
            }
        });
    }

    // The bar's fill for a level and its exp; at max level it is full, which avoids reading
    // exp-for-level-up at the cap.
    float ExpRatio(int _lvl, float _exp)
    {
        return _lvl >= GameSettings.Instance.GetCharMaxLvl() ? 1f : _exp / GameSettings.Instance.GetCharExpForLvlUp(m_data.s_cID, _lvl);
    }

    /// <summary>
    /// Waits for adsBtnClose to end before swapping panels. The sequence has no id, so
    /// Kill("result_char") does not stop it, and m_animating is left untouched.
    /// </summary>
    public void RefuseAds()
    {
        var seq = DOTween.Sequence();
        seq.Append(DOTweenUtil.DOPlayTweenAnimation(anim, "adsBtnClose", true));
        seq.AppendCallback(() =>
        {
            go_ad.SetActive(false);
            go_next.SetActive(true);
            anim.Play("nextBtn");
        });
    }

    public void WatchedAds(ResultData _data)
    {
        // Locks the buttons until the final callback of this sequence.
        m_animating = true;

        float duration = 1f;
        var seq = DOTween.Sequence().SetId("result_char");
        // Counters go from the single to the doubled amount, and the ad bar fills the half that
        // OnFinishShow left empty.
        seq.Insert(0, DOTween.To(
            (float __f) =>
            {
                lbl_coin_gain.text = string.Format("+{0}", (int)__f);
            },
            m_data.i_coin_gain_ad, m_data.i_coin_gain_ad * 2, duration));
        seq.Insert(0, DOTween.To(
            (float __f) =>
            {
                lbl_exp_gain.text = string.Format("+{0}", (int)__f);
            },
            m_data.f_charExp_gain_ad, m_data.f_charExp_gain_ad * 2, duration));
        seq.Insert(0, DOTween.To(
            (float __f) =>
            {
                sld_exp_gain_ad.value = __f;
            },
            0.5f, 1, duration).SetEase(Ease.OutExpo));

        AudioSet.playSFX("mp_char_reward_double_a");
        // Compares the exp this page last drew against the saved character data; only a difference
        // moves the bar.
        CharData data = PlayerData.Instance.GetCharData(m_data.s_cID);
        if(m_data.f_curCharExp != data.f_exp)
        {
            // Unlike in OnFinishShow, charAddExp starts inside a callback and is not waited for,
            // so the bar tween begins right away. Both tween ends are plain ratios and skip the
            // max-level check that ExpRatio applies.
            anim.Play("resetcharExp");
            seq.AppendInterval(0.2f);
            seq.AppendCallback(() =>
            {
                DOTweenUtil.DOPlayTweenAnimation(anim, "charAddExp", true);
            });
            seq.AppendCallback(() =>
            {
                AudioSet.playSFX("mp_char_reward_double_b");
            });
            seq.Append(DOTween.To(
                (float __f) =>
                {
                    sld_char_exp.value = __f;
                },
                m_data.f_curCharExp / GameSettings.Instance.GetCharExpForLvlUp(m_data.s_cID, m_data.i_curCharLvl),
                data.f_exp / GameSettings.Instance.GetCharExpForLvlUp(data.ID, data.i_lvl),
                duration));
        }

        // Plays at once, alongside the counting tweens rather than after them.
        anim.Play("adsBtnClose");
        seq.AppendCallback(() =>
        {
            m_animating = false;
            go_next.SetActive(true);
            anim.Play("nextBtn");
        });
    }
    protected override void OnBeginShow()
    {
        base.OnBeginShow();

        AudioSet.playSFX("mp_change_result_page_2");
    }

    [ContextMenu("Debug")]
    void d_debug()
    {
           
    }
}
