/*
 * Editor context-menu actions preview the multiplayer UI's effects with fixed sample data. Most
 * follow one pattern: if the target view isn't current, remove all views, push it and initialize
 * its component; the effect call is then queued behind a 3-second DOTween interval. When the view
 * is already current, only the delayed call runs, so an effect can be replayed. The tutorial
 * actions first delete their PlayerPrefs keys, and one action only returns to the multiplayer main
 * view.
 */
using UnityEngine;
using DG.Tweening;
using View_MP_Result_Lvl = MPComponent_Result_Lvl;

public class test : MonoBehaviour
{
    // ================================================================================ //

	#region debug

	[ContextMenu("Go back to main menu")]
	public void d_removeView()
	{
		// Calls into the multiplayer controller to return to the multiplayer main view.
		UIController_MP.Instance.Game_ReturnMPMain();
	}

    [ContextMenu("Test match result page lvl up VFX")]
    void d_debug()
    {
        // On first use this initializes the component before the view is pushed; on a repeat it
        // waits 3 seconds, re-initializes with the same data and calls FinishShow.
        if (UIController.Instance.currentViewEnum != UIView.MP_Result_Lvl)
        {
            View_MP_Result_Lvl comp = UIController_MP.Instance.comp_result_lvl;
            // Sample data: original level 1, current level 2, a rise of one level.
            comp.Init(new ResultData()
            {
                i_orgLvl = 1,
                i_curLvl = 2
            });

            UIController.Instance.RemoveAllViews();
            UIController.Instance.AddViewOnTop(UIView.MP_Result_Lvl);
        }
        else
        {
            // AppendInterval(3) followed by AppendCallback delays the callback by 3 seconds.
            Sequence t_seq = DOTween.Sequence();
            t_seq.AppendInterval(3);
            t_seq.AppendCallback(() =>
            {
                View_MP_Result_Lvl comp = UIController_MP.Instance.comp_result_lvl;
                comp.Init(new ResultData()
                {
                    i_orgLvl = 1,
                    i_curLvl = 2
                });
                // FinishShow is called right after Init, in the same callback.
                comp.FinishShow();
            });
        }
    }

    [ContextMenu("Test char page lvl up VFX")]
    public void d_cpl()
    {
        // Same pattern for the character page: when it isn't shown, clear all views, push MP_Char,
        // init with character c1, then call CharLvledUp after 3 seconds; otherwise only the
        // delayed call runs.
        if (UIController.Instance.currentViewEnum != UIView.MP_Char)
        {
            UIController.Instance.RemoveAllViews();
            UIController.Instance.AddViewOnTop(UIView.MP_Char);

            // Init runs after AddViewOnTop here, the reverse of the order in the result-level
            // action.
            UIController_MP.Instance.comp_char.Init("c1");

            Sequence t_seq = DOTween.Sequence();
            t_seq.AppendInterval(3);
            t_seq.AppendCallback(() =>
            {
                UIController_MP.Instance.comp_char.CharLvledUp();
            });
        }
        else
        {
            Sequence t_seq = DOTween.Sequence();
            t_seq.AppendInterval(3);
            t_seq.AppendCallback(() =>
            {
                UIController_MP.Instance.comp_char.CharLvledUp();
            });
        }
    }

    [ContextMenu("Test char page unlock VFX")]
    public void d_cpu()
    {
        // Same as the level-up action, but the delayed call is CharUnlocked.
        if (UIController.Instance.currentViewEnum != UIView.MP_Char)
        {
            UIController.Instance.RemoveAllViews();
            UIController.Instance.AddViewOnTop(UIView.MP_Char);

            UIController_MP.Instance.comp_char.Init("c1");

            Sequence t_seq = DOTween.Sequence();
            t_seq.AppendInterval(3);
            t_seq.AppendCallback(() =>
            {
                UIController_MP.Instance.comp_char.CharUnlocked();
            });
        }
        else
        {
            Sequence t_seq = DOTween.Sequence();
            t_seq.AppendInterval(3);
            t_seq.AppendCallback(() =>
            {
                UIController_MP.Instance.comp_char.CharUnlocked();
            });
        }
    }

    [ContextMenu("Test char page refill VFX")]
    public void d_cpr()
    {
        // Same as the level-up action, but the delayed call is the ad-refill test method.
        if (UIController.Instance.currentViewEnum != UIView.MP_Char)
        {
            UIController.Instance.RemoveAllViews();
            UIController.Instance.AddViewOnTop(UIView.MP_Char);

            UIController_MP.Instance.comp_char.Init("c1");

            Sequence t_seq = DOTween.Sequence();
            t_seq.AppendInterval(3);
            t_seq.AppendCallback(() =>
            {
                UIController_MP.Instance.comp_char.CharRefilledEnergyByAd_Test();
            });
        }
        else
        {
            Sequence t_seq = DOTween.Sequence();
            t_seq.AppendInterval(3);
            t_seq.AppendCallback(() =>
            {
                UIController_MP.Instance.comp_char.CharRefilledEnergyByAd_Test();
            });
        }
    }

    [ContextMenu("Test skin page unlock skin VFX")]
    void d_unlockedSkin()
    {
        // Skin page: init with Public type, character c1 and skin s1_1, then unlock that same skin
        // after 3 seconds.
        if (UIController.Instance.currentViewEnum != UIView.MP_Skin)
        {
            UIController.Instance.RemoveAllViews();
            UIController.Instance.AddViewOnTop(UIView.MP_Skin);

            UIController_MP.Instance.comp_skin.Init(MPType.Public, "c1", "s1_1");

            Sequence t_seq = DOTween.Sequence();
            t_seq.AppendInterval(3);
            t_seq.AppendCallback(() =>
            {
                UIController_MP.Instance.comp_skin.UnlockedSkin("c1", "s1_1");
            });
        }
        else
        {
            Sequence t_seq = DOTween.Sequence();
            t_seq.AppendInterval(3);
            t_seq.AppendCallback(() =>
            {
                UIController_MP.Instance.comp_skin.UnlockedSkin("c1", "s1_1");
            });
        }
    }

    [ContextMenu("Test skin page refill VFX")]
    void d_refill()
    {
        // Same skin-page setup; the delayed call is the skin component's ad-refill test method.
        if (UIController.Instance.currentViewEnum != UIView.MP_Skin)
        {
            UIController.Instance.RemoveAllViews();
            UIController.Instance.AddViewOnTop(UIView.MP_Skin);

            UIController_MP.Instance.comp_skin.Init(MPType.Public, "c1", "s1_1");

            Sequence t_seq = DOTween.Sequence();
            t_seq.AppendInterval(3);
            t_seq.AppendCallback(() =>
            {
                UIController_MP.Instance.comp_skin.CharRefilledEnergyByAd_Test();
            });
        }
        else
        {
            Sequence t_seq = DOTween.Sequence();
            t_seq.AppendInterval(3);
            t_seq.AppendCallback(() =>
            {
                UIController_MP.Instance.comp_skin.CharRefilledEnergyByAd_Test();
            });
        }
    }

    [ContextMenu("Test skin page unlock char VFX")]
    void d_unlockedChar()
    {
        // Same skin-page setup; the delayed call is UnlockedChar, with no arguments.
        if (UIController.Instance.currentViewEnum != UIView.MP_Skin)
        {
            UIController.Instance.RemoveAllViews();
            UIController.Instance.AddViewOnTop(UIView.MP_Skin);

            UIController_MP.Instance.comp_skin.Init(MPType.Public, "c1", "s1_1");

            Sequence t_seq = DOTween.Sequence();
            t_seq.AppendInterval(3);
            t_seq.AppendCallback(() =>
            {
                UIController_MP.Instance.comp_skin.UnlockedChar();
            });
        }
        else
        {
            Sequence t_seq = DOTween.Sequence();
            t_seq.AppendInterval(3);
            t_seq.AppendCallback(() =>
            {
                UIController_MP.Instance.comp_skin.UnlockedChar();
            });
        }
    }

    [ContextMenu("Test match win VFX")]
    void d_win()
    {
        // Place 1 is passed here and place 4 in d_lose; the first branch calls no FinishShow,
        // while the repeat branch re-inits and calls FinishShow after 3 seconds.
        if (UIController.Instance.currentViewEnum != UIView.MP_Result_Place)
        {
            UIController.Instance.RemoveAllViews();
            UIController.Instance.AddViewOnTop(UIView.MP_Result_Place);

            // The second argument is false in both the win and lose actions.
            UIController_MP.Instance.comp_result_place.Init(1, false);
        }
        else
        {
            Sequence t_seq = DOTween.Sequence();
            t_seq.AppendInterval(3);
            t_seq.AppendCallback(() =>
            {
                UIController_MP.Instance.comp_result_place.Init(1, false);
                UIController_MP.Instance.comp_result_place.FinishShow();
            });
        }
    }

    [ContextMenu("Test match lose VFX")]
    void d_lose()
    {
        if (UIController.Instance.currentViewEnum != UIView.MP_Result_Place)
        {
            UIController.Instance.RemoveAllViews();
            UIController.Instance.AddViewOnTop(UIView.MP_Result_Place);

            UIController_MP.Instance.comp_result_place.Init(4, false);
        }
        else
        {
            Sequence t_seq = DOTween.Sequence();
            t_seq.AppendInterval(3);
            t_seq.AppendCallback(() =>
            {
                UIController_MP.Instance.comp_result_place.Init(4, false);
                UIController_MP.Instance.comp_result_place.FinishShow();
            });
        }
    }

    [ContextMenu("Test Char Tutorial")]
    void d_tut()
    {
        // Clears the saved key before the view is set up, so whatever reads it next finds no key.
        PlayerPrefs.DeleteKey("tut_mp_char_done");

        if (UIController.Instance.currentViewEnum != UIView.MP_Char)
        {
            UIController.Instance.RemoveAllViews();
            UIController.Instance.AddViewOnTop(UIView.MP_Char);

            // Uses Chars.wolverine rather than the literal c1 used by the other char actions.
            UIController_MP.Instance.comp_char.Init(Chars.wolverine);
        }
        else
        {
            Sequence t_seq = DOTween.Sequence();
            t_seq.AppendInterval(3);
            t_seq.AppendCallback(() =>
            {
                UIController_MP.Instance.comp_char.Init(Chars.wolverine);
                // The repeat branch also calls FinishShow after re-initializing.
                UIController_MP.Instance.comp_char.FinishShow();
            });
        }
    }

    [ContextMenu("Test Skin Tutorial")]
    void d_tut2()
    {
        PlayerPrefs.DeleteKey("tut_mp_skin_done");

        if (UIController.Instance.currentViewEnum != UIView.MP_Skin)
        {
            UIController.Instance.RemoveAllViews();
            UIController.Instance.AddViewOnTop(UIView.MP_Skin);

            // Tutorial_Start is called explicitly after 3 seconds, unlike d_tut, which only inits
            // the char page.
            UIController_MP.Instance.comp_skin.Init(MPType.Public, Chars.wolverine, "s1_1");

            Sequence t_seq = DOTween.Sequence();
            t_seq.AppendInterval(3);
            t_seq.AppendCallback(() =>
            {
                UIController_MP.Instance.comp_skin.Tutorial_Start();
            });
        }
        else
        {
            Sequence t_seq = DOTween.Sequence();
            t_seq.AppendInterval(3);
            t_seq.AppendCallback(() =>
            {
                UIController_MP.Instance.comp_skin.Tutorial_Start();
            });
        }
    }

    [ContextMenu("Reset All Tutorial")]
    void d_tut3()
    {
        // Deletes both tutorial keys without changing any view.
        PlayerPrefs.DeleteKey("tut_mp_char_done");
        PlayerPrefs.DeleteKey("tut_mp_skin_done");
    }

	#endregion
}
