/*
 * Shows the multiplayer result list, one row per player slot. Init hides both action panels, wires
 * buttons that do nothing while m_animating is set, and fills each row with its place and, in
 * public matches, an exp reward. When the view finishes showing, OnFinishShow builds a DOTween
 * sequence tagged "reward". It reveals the rows from the bottom place up to first, then in public
 * matches staggers the reward reveals. Its final callback clears m_animating and opens the next or
 * private panel. While showing in a non-public match, Update mirrors each player's rematch state
 * into the l_vote sprites every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Ixnonia;

public class MPComponent_Result : GenericMenuViewComponent
{
    [Space(20)]
    public List<MPComponent_Result_PlayerDisplay> l_display;

    [Space(20)]
    public GameObject go_public;
    public GameObject go_public_next;
    public GenericMenuViewBtn btn_public_next;

    [Space(5)]
    public GameObject go_private;
    public GenericMenuViewBtn btn_private_rematch;
    public GenericMenuViewBtn btn_private_home;
    public List<UISprite> l_vote;

    /// <summary>
    /// Set to true by Init and cleared only by the final callback of the reveal sequence, so button
    /// presses during the reveal are dropped.
    /// </summary>
    ResultData m_data;
    MPType m_type;
    bool m_animating;
    
    public void Init(MPType _type, ResultData _data)
    {
        m_data = _data;
        m_type = _type;
        m_animating = true;

        go_public.SetActive(false);
        go_private.SetActive(false);
        if(_type == MPType.Public)
        {
            go_public_next.SetActive(false);

            btn_public_next.s_sfx = "mp_confirm_btn";
            btn_public_next.SetCallback(() =>
            {
                if(m_animating == false)
                {
                    UIController_MP.Instance.Result_ToLvl();
                }
            });
        }
        else
        {
            btn_private_home.s_sfx = "mp_reject_btn";
            btn_private_home.SetCallback(() =>
            {
                if(m_animating == false)
                {
                    UIController_MP.Instance.Result_Home();
                }
            });

            btn_private_rematch.s_sfx = "mp_confirm_btn";
            btn_private_rematch.SetCallback(() =>
            {
                if (m_animating == false)
                {
                    UIController_MP.Instance.Result_VoteRematch();
                }
            });
        }

        // Stops a sequence left over from an earlier showing, so its final callback cannot clear
        // m_animating or open panels over the new data; false means the killed tweens are not
        // completed first.
        DOTween.Kill("reward", false);
        for (int i = 0; i < l_display.Count; i++){
            // A null player slot hides its row.
            if (i < _data.l_players.Count && _data.l_players[i] == null)
            {
                l_display[i].gameObject.SetActive(false);
            }
            else
            {
                PlayerState player = _data.l_players[i];
                l_display[i].gameObject.SetActive(true);
                if (_type == MPType.Public)
                {
                    // Rewards are looked up by 1-based place, so row 0 is first place.
                    int reward = (int)GameSettings.Instance.GetRewardExp(i + 1);
                    l_display[i].Init(i + 1, player, true, reward);
                }
                else
                {
                    l_display[i].Init(i + 1, player, false);
                }

                // Returns both row animations to their start so OnFinishShow can play them from
                // the beginning.
                l_display[i].anim.Reset("Show", false);
                l_display[i].anim.Reset("ShowReward", false);
            }
        }
    }

    protected override void OnFinishShow()
    {
        base.OnFinishShow();

        var seq = DOTween.Sequence().SetId("reward");
        // Walks from the last row down to row 0, so lower places appear first and first place
        // appears last. Each present player appends a sound callback and the row's Show animation,
        // so the rows play one after another. The integer Random.Range(1, 5) picks a suffix from 1
        // to 4.
        for (int i = l_display.Count - 1; i >=0; i--)
        {
            PlayerState player = m_data.l_players[i];
            if (player != null)
            {
                seq.AppendCallback(() =>
                {
                    AudioSet.playSFX(string.Format("mp_result_{0}", Random.Range(1, 5)));
                });
                seq.Append(DOTweenUtil.DOPlayTweenAnimation(l_display[i].anim, "Show", true));
            }
        }

        if(m_type == MPType.Public)
        {
            seq.AppendInterval(0.5f);

            // The duration is read after the 0.5 s pause, so reward reveals are placed after every
            // Show animation. Each further player is offset by 0.2 s, and its sound plays 0.1 s
            // earlier; with a duration of 3, rewards start at 3.0, 3.2 and 3.4 s.
            float duration = seq.Duration(true);
            int count = 0;
            for (int i = l_display.Count - 1; i >= 0; i--)
            {
                PlayerState player = m_data.l_players[i];
                if (player != null)
                {
                    seq.Insert(duration + (count * 0.2f), DOTweenUtil.DOPlayTweenAnimation(l_display[i].anim, "ShowReward", true));
                    seq.InsertCallback(duration + (count * 0.2f) - 0.1f, () =>
                    {
                        AudioSet.playSFX(string.Format("mp_result_{0}", Random.Range(1, 5)));
                    });
                    count++;
                }
            }
        }

        // Appended after the inserts, so this runs once the last reward reveal has ended.
        seq.AppendCallback(() =>
        {
            m_animating = false;
            if (m_type == MPType.Public)
            {
                go_public.SetActive(true);
                go_public_next.SetActive(true);
                anim.Play("nextBtn");
            }
            else
            {
                go_private.SetActive(true);
            }
        });
    }

    public override void Update()
    {
        base.Update();
        if (isShowing == false)
            return;

        // The vote sprite at index i follows the player at index i in the multiplayer controller's
        // list. A vote to restart or an AI player shows yes, then a disconnect shows no, and
        // otherwise it shows wait. Comparing spriteName first avoids resizing the sprite on every
        // frame.
        if(m_type != MPType.Public)
        {
            for(int i = 0; i < GameController.Instance.gc_multiplayer.l_players.Count; i++)
            {
                PlayerState player = GameController.Instance.gc_multiplayer.l_players[i];
                if(player.b_votedRestart|| player.b_AI)
                {
                    if(l_vote[i].spriteName != "icon_rematch_yes")
                    {
                        l_vote[i].spriteName = "icon_rematch_yes";
                        l_vote[i].MakePixelPerfect();
                        Utils.SetSpriteWidthByAspect(l_vote[i]);
                    }
                }
                else if (player.b_disconnected)
                {
                    if (l_vote[i].spriteName != "icon_rematch_no")
                    {
                        l_vote[i].spriteName = "icon_rematch_no";
                        l_vote[i].MakePixelPerfect();
                        Utils.SetSpriteWidthByAspect(l_vote[i]);
                    }
                }
                else
                {
                    if (l_vote[i].spriteName != "icon_rematch_wait")
                    {
                        l_vote[i].spriteName = "icon_rematch_wait";
                        l_vote[i].MakePixelPerfect();
                        Utils.SetSpriteWidthByAspect(l_vote[i]);
                    }
                }
            }
        }
    }

    [ContextMenu("Debug")]
    void d_debug()
    {
            
    }
}
