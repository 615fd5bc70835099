/*
 * Shows the player's finishing place. Init picks the win or lose panel and the ordinal suffix.
 * OnBeginShow resets the animations and hides the next button. OnFinishShow plays the win or lose
 * effects and, when allowed, reveals next after one second. While showing, LateUpdate advances on
 * the back button or when the auto-close timer runs out. Each path that calls ResultPlace_Next
 * clears b_autoNext, so the timer cannot trigger it again.
 */
using UnityEngine;
using DG.Tweening;
using Ixnonia;

public class MPComponent_Result_Place : GenericMenuViewComponent
{
    public GameObject go_win;
    public GameObject go_lose;
    public UILabel lbl_loserPlace;
    public UILabel lbl_loserPlaceTh;
    public GenericMenuViewBtn btn_next;

    [Space(20)]
    public ParticleSystem ps_win;
    public ParticleSystem ps_lose;

    bool b_winner;
    bool b_showNext;

    bool b_autoNext;
    float f_autoNextTimer;
    public void Init(int _place, bool _showNext)
    {
        // Place 1 or less counts as a win. Places above 4 leave the suffix label as it was.
        if(_place > 1)
        {
            b_winner = false;
            lbl_loserPlace.text = _place.ToString();
            if(_place == 2)
            {
                lbl_loserPlaceTh.text = "ND";
            }
            else if(_place == 3)
            {
                lbl_loserPlaceTh.text = "RD";
            }
            else if(_place == 4)
            {
                lbl_loserPlaceTh.text = "TH";
            }
            Utils.SetActive(go_lose, true);
            Utils.SetActive(go_win, false);
        }
        else
        {
            b_winner = true;
            Utils.SetActive(go_win, true);
            Utils.SetActive(go_lose, false);
        }
        b_showNext = _showNext;
    }

    /// <summary>
    /// Passing true arms a one-second countdown that LateUpdate runs down.
    /// </summary>
    public void AutoClose(bool _b)
    {
        if(_b == false)
        {
            b_autoNext = false;
        }
        else
        {
            b_autoNext = true;
            f_autoNextTimer = 1;
        }
    }
    protected override void OnBeginShow()
    {
        base.OnBeginShow();

        anim.Reset("winOpen", false);
        anim.Reset("loseOpen", false);

        anim.Reset("nextBtn", false);

        btn_next.s_sfx = "mp_confirm_btn";
        btn_next.gameObject.SetActive(false);
        // Clearing b_autoNext stops a running timer from calling ResultPlace_Next a second time.
        btn_next.SetCallback(() =>
        {
            b_autoNext = false;
            UIController_MP.Instance.ResultPlace_Next();
        });
    }

    public void FinishShow()
    {
        OnFinishShow();
    }
    protected override void OnFinishShow()
    {
        base.OnFinishShow();
        if(b_winner)
        {
            anim.Play("winOpen");
            AudioSet.playSFX("mp_win");

            if(ps_win != null)
            {
                ps_win.Play();
            }
        }
        else
        {
            anim.Play("loseOpen");
            AudioSet.playSFX("mp_lose");

            if (ps_lose != null)
            {
                ps_lose.Play();
            }
        }

        if(b_showNext)
        {
            // This sequence has no id, so it still fires even if the view is left during the
            // one-second wait.
            DOTween.Sequence().AppendInterval(1).AppendCallback(() =>
            {
                btn_next.gameObject.SetActive(true);
                anim.Play("nextBtn");
            });
        }
    }

    public void LateUpdate()
    {
        if (isShowing == false)
            return;

        if(UIController.Instance.LateUpdate_BackBtn(UIView.MP_Result_Place))
        {
            // Back only advances once the next button is both allowed and visible.
            if(b_showNext && btn_next.gameObject.activeSelf)
            {
                b_autoNext = false;
                UIController_MP.Instance.ResultPlace_Next();
            }
        }

        if(b_autoNext)
        {
            // Counts down by frame time, so a timer armed with 1 fires after about one second of
            // showing.
            f_autoNextTimer -= Time.deltaTime;
            if(f_autoNextTimer <= 0)
            {
                b_autoNext = false;
                UIController_MP.Instance.ResultPlace_Next();
            }
        }
    }
}
