/*
 * Shows whether the first-win bonus is on. When it is off, shows the time left until
 * dt_cachedFirstWin, recomputed every frame while shown.
 */
using System;
using Ixnonia;

public class MPComponent_WinBonus : GenericMenuViewComponent
{
    public UnityEngine.GameObject go_on;
    public UnityEngine.GameObject go_off;

    public UILabel lbl_timeleft;

    float _update = 0f;
    protected override void OnBeginShow()
    {
        base.OnBeginShow();
        _update = 0;
    }

    public override void Update()
    {
        base.Update();

        if (!isShowing)
        {
            return;
        }
        Utils.SetActive(go_on, DailyRewardController.Instance.b_cachedFirstWin);
        Utils.SetActive(go_off, !DailyRewardController.Instance.b_cachedFirstWin);
        if (!DailyRewardController.Instance.b_cachedFirstWin)
        {
            TimeSpan dt = DailyRewardController.Instance.dt_cachedFirstWin - TimeController.Instance.currentTime;
            // Under an hour only minutes show, so 7 minutes gives "07m". Otherwise 1 hour 5
            // minutes gives "01h 05m".
            if (dt.Hours == 0)
            {
                lbl_timeleft.text = String.Format("{1:D2}m", dt.Hours, dt.Minutes);
            }
            else
            {
                lbl_timeleft.text = String.Format("{0:D2}h {1:D2}m", dt.Hours, dt.Minutes);
            }
        }
    }

    [UnityEngine.ContextMenu("Debug")]
    void d_debug()
    {
       
    }
}
