/*
 * Shows a timed "head start" prompt for a building level. Init fills the table with that level's
 * tile preview, sets the description and wires the OK and cancel actions. OnBeginShow restarts the
 * countdown, and Update runs it down while the view is fully shown and clicks are allowed. When
 * the countdown reaches zero, the cancel action fires. StopTimer pauses the countdown until the
 * next Init.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using Ixnonia;

public class HeadstartComponent_Upgrade : GenericMenuViewComponent 
{
    [Space(20)]
    public UILabel          lbl_desc;

    [Space(20)]
    public List<TileView>  l_prefabs;
    [Space(20)]
    public UITable         table;

    public GenericMenuViewBtn btn_ok;
    public GenericMenuViewBtn btn_cancel;

    public Action a_ok;
    public Action a_cancel;

    public UISlider    sld_timer;
    public float       f_totaltimer = 5.0f;
    public float       f_timer;
    public bool        b_timer;

    #region temp
    [ContextMenu("Convert all")]
    void d_debu2g()
    {
        var arr_sprites = transform.GetComponentsInChildren<UI2DSprite>(true);
        for (int i = 0; i < arr_sprites.Length; i++)
        {
            var _spr = arr_sprites[i];

            var spr = _sprs.Find((__x) => __x.name == _spr.sprite2D.name);
            _spr.sprite2D = spr;
        }
    }
    #endregion

    #region Init
    public List<Sprite> _sprs = new List<Sprite>();
    /// <summary>
    /// _buildingLvl is 1-based, so level 3 takes l_prefabs[2]. The slider is refilled here, but
    /// f_timer is only reset in OnBeginShow.
    /// </summary>
    public void Init(int _buildingLvl, Action _a_ok, Action _a_cancel)
    {
        table.transform.DestroyChildren();

        var tile = Instantiate(l_prefabs[_buildingLvl - 1]);
        table.transform.SetParentAndResetLocalTransform(tile.transform);
        tile.SetNight(false);

        tile.enabled     = false;
        table.repositionNow = true;

        a_ok     = _a_ok;
        a_cancel = _a_cancel;

        btn_ok.SetCallback    (a_ok);
        btn_cancel.SetCallback(a_cancel);

        sld_timer.value = 1.0f;

        lbl_desc.text = string.Format(Localization.Get("headStart_building"),
                                      Localization.Get("building_name_" + _buildingLvl + "_" + ThemeController.Instance.s_theme.ToLower()),
                                      _buildingLvl);

        b_timer = true;
    }
    #endregion

    #region Timer
    public void StopTimer()
    {
        b_timer = false;
    }
    #endregion

    #region OnBeginShow
    protected override void OnBeginShow()
    {
        base.OnBeginShow();

        f_timer = f_totaltimer;
    }
    #endregion

    public override void Update()
    {
        base.Update();

        // The f_timer > 0 guard lets a_cancel fire only once, on the frame the timer crosses zero.
        // With f_totaltimer 5, after 2 seconds the slider reads 3/5 = 0.6.
        if (isShowing    &&
            hasFinishedShowing &&
            f_timer   > 0.0f)
        {
            if (b_timer &&
                UIController.Instance.CanClick())
            {
                f_timer -= Time.deltaTime;

                sld_timer.value = f_timer / f_totaltimer;

                if (f_timer <= 0.0f)
                {
                    Utils.Callback(a_cancel);
                }
            }
        }
    }
}
