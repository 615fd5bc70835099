/*
 * Drives the HUD of a multiplayer survival round: a slot for each player, the pre-start countdown,
 * the round timer and stone-drop bar, an idle warning, flash skill effects and a turn-direction
 * arrow. SyncViewsFromMeta runs on each metadata sync. It maps player IDs to slots in l_views by
 * seat relative to the local player and keeps that pairing in d_views. The two skill handlers look
 * up the sender's slot in d_views to play a skill animation, so they do nothing until the first
 * sync has filled it. Update runs every frame while shown and reads everything else from
 * GameController and DebugSettings.
 */
using System.Collections.Generic;
using UnityEngine;
using Ixnonia;
using UnityEngine.Audio;

public class MPComponent_Surv : GenericMenuViewComponent
{
    [Space(20)]
    public UILabel lbl_time;
    public UILabel lbl_time_shadow;
    public UITweenerAnimation anim_time;
    [Space(20)]
    public UILabel lbl_time_game;
    [Space(20)]
    public GameObject go_stone_time;
    public UISlider sld_stone_time;
    [Space(20)]
    public GameObject go_idle;
    public UISprite spr_idle;
    public UISprite spr_idle_overlay;
    [Space(20)]
    public ColorCorrectionLookup eff_flash;
    public AnimationCurve curve_flash;
    public AudioMixerGroup am_flash;
    public AudioMixerGroup am_normal;
    [Space(20)]
    public GameObject go_flash;
    [Space(20)]
    public GameObject go_arrow;
    public UITweenerAnimation anim_arrow;


    /// <summary>
    /// Last whole second the countdown showed. -1 means none yet and 0 means the zero cue has
    /// played, so each number's animation and sound fire only once.
    /// </summary>
    public int i_lastShownTime = -1;

    [Space(20)]
    public List<MPView_Surv> l_views = new List<MPView_Surv>();
    public List<GameObject> l_flash = new List<GameObject>();

    /// <summary>
    /// Maps player ID to slot. A pairing survives later syncs, so a player keeps their first slot
    /// until Reset or until they leave.
    /// </summary>
    Dictionary<string, MPView_Surv> d_views = new Dictionary<string, MPView_Surv>();


    #region Get View
    public GameController m_gc { get { return GameController.Instance; } }


    #endregion

    /// <summary>
    /// Hides every slot and finish marker and forgets all pairings, so the next sync picks slots
    /// afresh from relative seats.
    /// </summary>
    public void Reset()
    {
        for (int i = 0; i < l_views.Count; ++i)
        {
            l_views[i].gameObject.SetActive(false);
            if (l_views[i].go_finish != null)
            {
                l_views[i].go_finish.SetActive(false);
            }
        }
        d_views.Clear();
    }


    /// <summary>
    /// Reused scratch list. Leaving IDs are collected here first because removing from d_views
    /// while enumerating it would throw.
    /// </summary>
    List<string> _view2bRemoved = new List<string>();
    public void SyncViewsFromMeta()
    {
        // The relative seat needs the local player's index, so nothing is synced without it.
        if (m_gc.gc_multiplayer.selfPlayer == null)
        {
            return;
        }

        //deactivate all views and then recheck and only activate needed views
        for (int i = 0; i < l_views.Count; ++i)
        {
            l_views[i].gameObject.SetActive(false);
        }

        _view2bRemoved.Clear();
        foreach (KeyValuePair<string, MPView_Surv> kvp in d_views)
        {
            if (!m_gc.gc_multiplayer.HasPlayerByID(kvp.Key))
            {
                _view2bRemoved.Add(kvp.Key);
            }
        }
        for (int i = 0; i < _view2bRemoved.Count; ++i)
        {
            d_views.Remove(_view2bRemoved[i]);
        }

        for (int i = 0; i < m_gc.gc_multiplayer.l_players.Count; ++i)
        {
            PlayerState state = m_gc.gc_multiplayer.l_players[i];
            string ID = state.s_uID;
            if (!d_views.ContainsKey(ID))
            {
                // The relative seat is used directly as an index into l_views, so l_views needs a
                // slot for every relative seat a player can have.
                int ind = GameUtils.GetRelativeIndex(m_gc.gc_multiplayer.selfPlayer.i_index, state.i_index);
                d_views[ID] = l_views[ind];
            }
        }

        //assignment
        foreach (KeyValuePair<string, MPView_Surv> kvp in d_views)
        {
            if (!m_gc.gc_multiplayer.HasPlayerByID(kvp.Key))
            {
                continue;
            }
            // Only slots still paired with a present player are turned back on; the others stay
            // hidden by the loop at the top.
            kvp.Value.gameObject.SetActive(true);
            PlayerState pm = m_gc.gc_multiplayer.GetPlayerByID(kvp.Key);
            kvp.Value.Assign(kvp.Key, pm);
        }
    }

    /// <summary>
    /// Each subscription here has a matching removal in removeListeners, and the two lists must be
    /// changed together.
    /// </summary>
    public override void addListeners()
    {
        base.addListeners();
        GC.GC_Multiplayer.OnSyncMetaData += SyncViewsFromMeta;
        GC.GC_Multiplayer.OnReceiveSkill += _OnReceiveSkill;
        GC.GC_Skill.OnUseSkill += _OnUseSkill;
    }

    public override void removeListeners()
    {
        base.removeListeners();
        GC.GC_Multiplayer.OnSyncMetaData -= SyncViewsFromMeta;
        GC.GC_Multiplayer.OnReceiveSkill -= _OnReceiveSkill;
        GC.GC_Skill.OnUseSkill -= _OnUseSkill;
    }

    void _OnReceiveSkill(string _ID, PUNMessage_SKILL _skill)
    {
        if (!isShowing)
        {
            return;
        }
        // A skill message can arrive before the first sync has given the sender a slot, and it is
        // then dropped.
        if (!d_views.ContainsKey(_ID)) //case before begin
        {
            return;
        }
        d_views[_ID].PlayUseSkill(_skill.ID);
    }

    /// <summary>
    /// all skills used
    /// </summary>
    /// <param name="_pID"></param>
    /// <param name="_sID"></param>
    /// <param name="_lvl"></param>
    /// <param name="_players"></param>
    void _OnUseSkill(string _pID, string _sID, int _lvl, List<int> _players)
    {
        if (!isShowing)
        {
            return;
        }
        if (!d_views.ContainsKey(_pID))
        {
            return;
        }
        d_views[_pID].PlayUseSkill(_sID);
    }

    protected override void OnBeginShow()
    {
        base.OnBeginShow();
        AudioSet.playSFX("countdown_start");
    }



    /// <summary>
    /// Slots stay hidden until SyncViewsFromMeta turns on the ones in use.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        for (int i = 0; i < l_views.Count; ++i)
        {
            l_views[i].gameObject.SetActive(false);
        }
        Utils.SetActive(go_flash, false);

    }

    public override void Update()
    {
        base.Update();

        if (!isShowing)
        {
            return;
        }


        if (m_gc.gc_multiplayer.selfPlayer == null)
        {
            return;
        }
        // Until the multiplayer clock starts, the stone bar is hidden and its slider is held full.
        if (!m_gc.gc_time.b_time_mp_started)
        {
            lbl_time.color = Color.white;
            lbl_time.text = "READY!";
            lbl_time_shadow.text = string.Empty;
            go_stone_time.SetActive(false);
            sld_stone_time.value = 1f;
        }
        else
        {
            // With more than five seconds to wait, a static READY!! shows. Resetting
            // i_lastShownTime lets a later countdown replay its first number.
            if (m_gc.gc_time.f_time_wait > 5f)
            {
                lbl_time.color = Color.white;
                lbl_time.text = "READY!!";
                lbl_time_shadow.text = string.Empty;
                i_lastShownTime = -1;
            }
            else if (m_gc.gc_time.f_time_wait > 0f)
            {
                // The wait is rounded up for display: 3.4 shows 4 until the wait reaches 3.0, then
                // 3 shows. The comparison below fires the animation and sound once per new number.
                lbl_time_shadow.text = lbl_time.text = Mathf.CeilToInt(m_gc.gc_time.f_time_wait).ToString();
                if (i_lastShownTime != Mathf.CeilToInt(m_gc.gc_time.f_time_wait))
                {
                    i_lastShownTime = Mathf.CeilToInt(m_gc.gc_time.f_time_wait);
                    anim_time.Play("countDown");
                    AudioSet.playSFX("countdown_normal");
                }
            }
            else
            {
                // Plays the zero cue once, on leaving a positive count, and setting 0 stops it
                // repeating. A wait that skips from above five straight to zero leaves the value
                // at -1, so no cue plays.
                if (i_lastShownTime > 0f)
                {
                    AudioSet.playSFX("countdown_zero");
                    i_lastShownTime = 0;
                }

                lbl_time.text = string.Empty;
                lbl_time_shadow.text = string.Empty;
            }

            if (m_gc.gc_time.f_time > 0f)
            {
                // "N0" formats with group separators and no decimals.
                lbl_time_game.text = m_gc.gc_time.f_time.ToString("N0");

                go_stone_time.SetActive(true);
            }
            else
            {
                lbl_time_game.text = string.Empty;
                go_stone_time.SetActive(false);
            }

            // While f_time is below f_surv_drop_start, the bar shows how far below it is. For
            // example, a start of 60 and f_time of 15 give (60 - 15) / 60 = 0.75. Otherwise the
            // bar shows the drop-stone timer as a fraction of its total.
            if (m_gc.gc_time.f_time < DebugSettings.Instance.f_surv_drop_start)
            {
                sld_stone_time.value = Mathf.Clamp01((DebugSettings.Instance.f_surv_drop_start - m_gc.gc_time.f_time) / DebugSettings.Instance.f_surv_drop_start);
            }
            else
            {
                sld_stone_time.value = Mathf.Clamp01(m_gc.gc_surv.f_timer_dropStone / m_gc.gc_surv.f_timer_dropStone_total);
            }
        }

        //idle
        float idm = Mathf.Max(0f, GameController.Instance.gc_multiplayer.selfPlayer.f_idleTimer / DebugSettings.Instance.f_surv_idle2building - 0.5f) * 2f;
        // idm stretches the idle timer's share of f_surv_idle2building from the 0.5 to 1 range
        // onto 0 to 1. A share of 0.75 gives (0.75 - 0.5) * 2 = 0.5. At a share of half or less,
        // idm is 0 and the warning is hidden.
        if (idm>0)
        {
            go_idle.gameObject.SetActive(true);

            // The fill shrinks as idm grows and is empty at idm 1.
            spr_idle.fillAmount = 1f - idm;
            spr_idle_overlay.fillAmount = 1f - idm;
            // This reduces to idm * 360 / 255. idm 0.5 gives about 0.71, and the overlay is fully
            // opaque from an idm of about 0.71 upward.
            spr_idle_overlay.alpha = Mathf.Clamp01((1 - (1 - idm) ) * 2 * 180.0f / 255f);

        }
        else
        {
            go_idle.gameObject.SetActive(false);


        }

        //color correction

        if (m_gc.m_state == GameState.Playing)
        {
            // A flash hit on the local player, ignored once that player has finished.
            if (m_gc.gc_skill.IsSkillActive(Skill.flash) && !m_gc.gc_multiplayer.selfPlayer.b_finished)
            {
                // rem is the time left before f_surv_flh_rev_time. Above one second the effect
                // stays on. In the last second it toggles wherever curve_flash, evaluated at rem,
                // crosses 0.5.
                float rem = DebugSettings.Instance.f_surv_flh_rev_time - m_gc.gc_skill.GetActiveSkill(Skill.flash).timer;
                if (rem > 1f)
                {
                    eff_flash.enabled = true;
                }
                else
                {
                    eff_flash.enabled = curve_flash.Evaluate(rem) >= 0.5f;
                }

                // Music and sound effects go through the flash mixer group while this lasts and
                // through am_normal in every other branch.
                Utils.SetAudioMixedGroup(AudioController.GetInstance().audioSource_music, am_flash);
                Utils.SetAudioMixedGroup(AudioController.GetInstance().audioSource_SFX, am_flash);

                Utils.SetActive(go_flash, false);
            }
            else
            {
                eff_flash.enabled = false;

                Utils.SetAudioMixedGroup(AudioController.GetInstance().audioSource_music, am_normal);
                Utils.SetAudioMixedGroup(AudioController.GetInstance().audioSource_SFX, am_normal);

                // flash_self shows the go_flash overlay instead of the color correction, with the
                // same last-second timing as above.
                if (m_gc.gc_skill.IsSkillActive(Skill.flash_self))
                {
                    float rem = DebugSettings.Instance.f_surv_flh_rev_time - m_gc.gc_skill.GetActiveSkill(Skill.flash_self).timer;
                    if (rem > 1f)
                    {
                        Utils.SetActive(go_flash, true);
                    }
                    else
                    {
                        Utils.SetActive(go_flash, curve_flash.Evaluate(rem) >= 0.5f);
                    }
                }
                else
                {
                    Utils.SetActive(go_flash, false);
                }
            }
        }
        else
        {
            eff_flash.enabled = false;

            Utils.SetAudioMixedGroup(AudioController.GetInstance().audioSource_music, am_normal);
            Utils.SetAudioMixedGroup(AudioController.GetInstance().audioSource_SFX, am_normal);

            Utils.SetActive(go_flash, false);

        }

        //change direction animator
        if (m_gc.gc_surv.b_clockwise)
        {
            // localScale doubles as the stored direction: x of 1 means clockwise and x of -1
            // mirrors the arrow for counterclockwise. changeDirection therefore plays only when
            // the direction changes.
            if (go_arrow.transform.localScale != Vector3.one)
            {
                anim_arrow.Play("changeDirection");
                go_arrow.transform.localScale = Vector3.one;
            }
        }
        else
        {
            if (go_arrow.transform.localScale != new Vector3(-1f, 1f, 1f))
            {
                anim_arrow.Play("changeDirection");
                go_arrow.transform.localScale = new Vector3(-1f, 1f, 1f);
            }
        }

    }

    [ContextMenu("Debug")]
    void d_debug()
    {
    }
}
