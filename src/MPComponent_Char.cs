/*
 * Drives the multiplayer character screen. Init stores the selected character ID, then InitInfo
 * fills the detail side: portrait, level, experience bar, level-up price, skill list, and one of
 * the unlock, energy or app-store panels. InitPanel builds one selectable button per character for
 * each game group. Update redraws the energy hearts, recharge countdown, per-button empty-energy
 * bubbles and sale countdowns every frame. A three-state tutorial (i_tut 0 = off, 1 and 2 = steps)
 * is gated by the "tut_mp_char_done" PlayerPrefs key and by f_tut_timer, which makes input wait at
 * least one second after each step starts. Selection, level-up, unlock and refill events all
 * redraw through InitInfo followed by RefreshPanel.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Ixnonia;

public class MPComponent_Char : GenericMenuViewComponent
{
    #region variable
    [Space(20)]
    public UITexture        tex_char;

    [Space(50)]
    public UILabel          lbl_char_name;
    public UILabel          lbl_char_lvl;
    public UISlider         sld_char_exp;
    public UITexture        tex_char_icon;

    #region lvl up
    [Space(20)]
    public GameObject       go_char_lvl_up;

    [Space(5)]
    public GameObject       go_char_lvl_up_IAP;
    public UILabel          lbl_char_lvl_up_IAP;

    [Space(5)]
    public GameObject       go_char_lvl_up_coin;
    public UILabel          lbl_char_lvl_up_coin;
    public UISprite         spr_char_lvl_up_coin;

    [Space(5)]
    public GameObject       go_char_lvl_up_mpCoin;
    public UILabel          lbl_char_lvl_up_mpCoin;

    [Space(5)]
    public GameObject       go_char_lvl_up_sale;
    public UILabel          lbl_char_lvl_up_sale;
    public UILabel          lbl_char_lvl_up_sale_time;
    /// <summary>
    /// Sale behind the current level-up price, or null when there is none. Update reads it to show
    /// the remaining time.
    /// </summary>
    private SaleData        sale_char_lvl_up;
    #endregion

    #region skill
    [Space(20)]
    public List<MPComponent_Char_Skill_List> l_skill;
    #endregion

    [Space(20)]
    public GenericMenuViewBtn btn_char_lvlUp;

    #region unlock
    [Space(20)]
    public GameObject       go_char_unlock;
    public GenericMenuViewBtn btn_char_unlock;

    [Space(5)]
    public GameObject       go_char_unlock_IAP;
    public UILabel          lbl_char_unlock_IAP;

    [Space(5)]
    public GameObject       go_char_unlock_coin;
    public UILabel          lbl_char_unlock_coin;
    public UISprite         spr_char_unlock_coin;

    [Space(5)]
    public GameObject       go_char_unlock_mpCoin;
    public UILabel          lbl_char_unlock_mpCoin;

    [Space(5)]
    public GameObject       go_char_unlock_sale;
    public UILabel          lbl_char_unlock_sale;
    public UILabel          lbl_char_unlock_sale_time;
    /// <summary>
    /// Same role as sale_char_lvl_up, but for the unlock price.
    /// </summary>
    private SaleData        sale_char_unlock;
    #endregion

    #region energy
    [Space(20)]
    public GameObject       go_char_energy;
    public GenericMenuViewBtn btn_char_energy_refill;

    [Space(5)]
    public GameObject       go_char_energy_full;
    public List<UISprite>   l_energy_full;

    [Space(5)]
    public GameObject       go_char_energy_used;
    public UILabel          lbl_char_energy_used_recharge;
    public List<UISprite>   l_energy_used;

    [Space(5)]
    public GameObject       go_char_energy_empty;
    public UILabel          lbl_char_energy_empty_recharge;
    public List<UISprite>   l_energy_empty;
    #endregion

    #region char app
    [Space(20)]
    public GameObject       go_char_app;
    public GenericMenuViewBtn btn_char_app;
    public UITexture        tex_char_app;
    #endregion

    [Space(20)]
    public MPComponent_Char_Btn prefab_char_btn;

    public UIGrid    grid_char_btn_US;

    public UIGrid    grid_char_btn_RU;
    public UILabel   lbl_char_btn_RU_soon;

    public UIGrid    grid_char_btn_UK;
    public UILabel   lbl_char_btn_UK_soon;

    [Space(20)]
    public GenericMenuViewBtn btn_next;

    public GenericMenuViewBtn btn_back;
    #endregion

    private string                  m_s_currentCharID;
    /// <summary>
    /// Buttons for every game group, in US, RU, UK order. InitPanel rebuilds the list, RefreshPanel
    /// uses it to highlight the selection, and Update uses it for energy bubbles.
    /// </summary>
    private List<MPComponent_Char_Btn> m_l_btns = new List<MPComponent_Char_Btn>();

    #region particle system
    [Space(20)]
    public ParticleSystem ps_lvl;
    public ParticleSystem ps_unlock;

    public List<ParticleSystem> ps_refill_big;
    public List<ParticleSystem> ps_refill;
    #endregion

    #region language
    private void OnLocalize()
    {
        // Only the name is refreshed on a language change, and only while the screen is showing.
        if (isShowing)
        {
            lbl_char_name.text      = ResourceController.Instance.GetCharName(m_s_currentCharID);
        }
    }
    #endregion

    #region Tutorial
    [Space(20)]
    public UITweenerAnimation twn_tut;
    public UIPanel            p_tut;
    public GameObject         go_tut;
    public Camera             cam_tut;

    /// <summary>
    /// False until the first Update after InitInfo has drawn the hearts. This keeps the refill
    /// particles from bursting just because hearts are drawn for the first time.
    /// </summary>
    private bool  b_initPS = false;
    private int   i_tut;
    /// <summary>
    /// Seconds spent in the current tutorial step. Tutorial input is ignored while it is below 1.
    /// </summary>
    private float f_tut_timer;

    #endregion

    #region call by other function
    public void FinishShow()
    {
        OnFinishShow();
    }
    #endregion

    #region show
    protected override void OnBeginShow()
    {
        base.OnBeginShow();

        // Resets the tutorial tween to its first frame so it is ready before the show animation
        // ends. OnFinishShow then plays it.
        if (!PlayerPrefs.HasKey("tut_mp_char_done"))
        {
            twn_tut.gameObject.SetActive(true);
            twn_tut.Reset("Tutorial_1");
            i_tut = 1;
        }
        else
        {
            i_tut = 0;
        }
    }

    protected override void OnFinishShow()
    {
        base.OnFinishShow();

        if (!PlayerPrefs.HasKey("tut_mp_char_done"))
        {
            twn_tut.gameObject.SetActive(true);
            twn_tut.Play("Tutorial_1", true, true);
            i_tut = 1;
            // The one-second input delay is counted from here, when the first step actually starts
            // playing.
            f_tut_timer = 0.0f;
        }
        else
        {
            i_tut = 0;
        }
    }
    #endregion

    #region init
    public void Init(string _cID)
    {
        m_s_currentCharID = _cID;

        InitInfo(_cID);
        InitPanel();

        btn_next.s_sfx = "mp_confirm_btn";
        btn_back.s_sfx = "mp_reject_btn";

        btn_next.SetCallback(UIController_MP.Instance.Char_SkinSelect);
        btn_back.SetCallback(UIController        .Instance.Back_Simu);

        // The tutorial overlay is hidden until OnFinishShow. When the tutorial is pending, go_tut
        // moves under the tutorial panel on the "Tutorial" layer. Tutorial_ShowDemo and
        // ClickedTutorial move it back to the "UI" layer and the panel's parent.
        twn_tut.gameObject.SetActive(false);
        if (!PlayerPrefs.HasKey("tut_mp_char_done"))
        {
            Utils.SetLayerRecursively(go_tut.gameObject, LayerMask.NameToLayer("Tutorial"));
            go_tut.transform.parent = p_tut.transform;
            p_tut.gameObject.SetActive(true);
        }
    }

    private void InitInfo(string _cID)
    {
        // Resetting this makes the next Update redraw the hearts quietly. Because of that, a
        // redraw after a refill does not play particles a second time.
        b_initPS = false;

        tex_char              .mainTexture = ResourceController.Instance.GetCharBasicImage(_cID);
        tex_char              .MakePixelPerfect();
        lbl_char_name.text                 = ResourceController.Instance.GetCharName(_cID);

        if (GameUtils.IsCharOwned(_cID))
        {
            var _charData = PlayerData.Instance.GetCharData(_cID);

            lbl_char_lvl.text = _charData.i_lvl.ToString();
            // A character at max level shows a full bar. Otherwise the bar is the ratio of exp to
            // the exp needed for the next level: 30 of 120 gives 0.25.
            sld_char_exp.value = _charData.i_lvl == GameSettings.Instance.GetCharMaxLvl() ? 1 : (float)_charData.f_exp / (float)GameSettings.Instance.GetCharExpForLvlUp(_cID, _charData.i_lvl);
        }
        else
        {
            lbl_char_lvl.text = "1";
            sld_char_exp.value = 0;
        }

        tex_char_icon         .mainTexture = ResourceController.Instance.GetCharIcon(_cID);
        tex_char_icon         .MakePixelPerfect();

        // The level-up block appears only for an owned character that can still level up. All
        // price variants are hidden first so that only the one matching the price type stays
        // visible.
        if (GameUtils.IsCharOwned(_cID) &&
            PlayerData.Instance.CanLvlUpChar(_cID))
        {
            //setup panel
            go_char_lvl_up_IAP  .SetActive(false);
            go_char_lvl_up_coin .SetActive(false);
            go_char_lvl_up_mpCoin.SetActive(false);
            go_char_lvl_up_sale .SetActive(false);

            var charData = PlayerData.Instance.GetCharData(_cID);

            go_char_lvl_up.SetActive(true);
            var charLvlupPrice = PriceController.Instance.GetCharLvlUpPrice(_cID, charData.i_lvl);
            if (charLvlupPrice.type == PriceType.IAP)
            {
                go_char_lvl_up_IAP.SetActive(true);
                lbl_char_lvl_up_IAP.text = GameUtils.GetIAPProduct(charLvlupPrice).metadata.localizedPriceString;
            }
            else if (charLvlupPrice.type == PriceType.Coin)
            {
                go_char_lvl_up_coin .SetActive(true);
                lbl_char_lvl_up_coin.text = charLvlupPrice.i_coin.ToString();
                spr_char_lvl_up_coin.spriteName = "icon_gem_" + ThemeController.Instance.s_theme.ToLower();
                spr_char_lvl_up_coin.SetSpriteWidthByAspect();
            }
            else if (charLvlupPrice.type == PriceType.MPCoin)
            {
                go_char_lvl_up_mpCoin.SetActive(true);
                lbl_char_lvl_up_mpCoin.text = charLvlupPrice.i_mpCoin.ToString();
            }

            // Cleared first, so a character without a discount leaves no stale sale for Update to
            // count down.
            sale_char_lvl_up = null;
            if (charLvlupPrice.b_discount)
            {
                go_char_lvl_up_sale.SetActive(true);
                lbl_char_lvl_up_sale.text = string.Format("-{0}%", charLvlupPrice.f_discount_off_percent);
                sale_char_lvl_up = PriceController.Instance.GetSaleData(charLvlupPrice.s_saleID);
            }
        }
        else
        {
            go_char_lvl_up.SetActive(false);
        }

        btn_char_lvlUp.s_sfx = "mp_confirm_btn";
        // The callback captures _cID. It is rebound on every InitInfo so the button always targets
        // the character just drawn.
        btn_char_lvlUp.SetCallback(() => UIController_MP.Instance.Char_LvlUp(_cID));

        // All skill lists are hidden, and then only the one at the fixed index for this character
        // is shown. Other character IDs show no skill list. Only index 0 goes through the
        // Tutorial_* wrappers, so tutorial steps advance only from that list.
        for (int i = 0; i < l_skill.Count; i++)
        {
            l_skill[i].gameObject.SetActive(false);
        }

        if (_cID == Chars.wolverine)
        {
            l_skill[0].Init(_cID, (i) => Tutorial_ShowInfo(l_skill[0], i), (i) => Tutorial_HideInfo(l_skill[0], i), (i) => Tutorial_ShowDemo(l_skill[0], i));
            l_skill[0].gameObject.SetActive(true);
        }
        else if (_cID == Chars.flash)
        {
            l_skill[1].Init(_cID, (i) => l_skill[1].ShowInfo(i), (i) => l_skill[1].HideInfo(i), (i) => l_skill[1].ShowDemo(i));
            l_skill[1].gameObject.SetActive(true);
        }
        else if (_cID == Chars.catwoman)
        {
            l_skill[2].Init(_cID, (i) => l_skill[2].ShowInfo(i), (i) => l_skill[2].HideInfo(i), (i) => l_skill[2].ShowDemo(i));
            l_skill[2].gameObject.SetActive(true);
        }
        else if (_cID == Chars.joker)
        {
            l_skill[3].Init(_cID, (i) => l_skill[3].ShowInfo(i), (i) => l_skill[3].HideInfo(i), (i) => l_skill[3].ShowDemo(i));
            l_skill[3].gameObject.SetActive(true);
        }

        // All three lower panels start hidden. The chain below then shows at most one: unlock for
        // a character that is neither game-locked nor owned, energy for a character that is not
        // locked, and app store for one locked to another game.
        go_char_unlock     .SetActive(false);
        go_char_unlock_sale.SetActive(false);
        go_char_energy     .SetActive(false);
        go_char_app        .SetActive(false);
        if (!GameSettings.Instance.IsCharLockedByGameID(_cID, GameUtils.GameID()) &&
            !GameUtils.IsCharOwned(_cID))
        {
            go_char_unlock.SetActive(true);
            btn_char_unlock.s_sfx = "mp_confirm_btn";
            btn_char_unlock.SetCallback(() => UIController_MP.Instance.Char_Unlock(_cID));

            //setup panel
            go_char_unlock_IAP     .SetActive(false);
            go_char_unlock_coin    .SetActive(false);
            go_char_unlock_mpCoin  .SetActive(false);
            go_char_unlock_sale    .SetActive(false);

            var charUnlockPrice = PriceController.Instance.GetCharUnlockPrice(_cID);
            if (charUnlockPrice.type == PriceType.IAP)
            {
                go_char_unlock_IAP.SetActive(true);
                lbl_char_unlock_IAP.text = GameUtils.GetIAPProduct(charUnlockPrice).metadata.localizedPriceString;
            }
            else if (charUnlockPrice.type == PriceType.Coin)
            {
                go_char_unlock_coin .SetActive(true);
                lbl_char_unlock_coin.text = charUnlockPrice.i_coin.ToString();
                spr_char_unlock_coin.spriteName = "icon_gem_" + ThemeController.Instance.s_theme.ToLower();
                spr_char_unlock_coin.SetSpriteWidthByAspect();
            }
            else if (charUnlockPrice.type == PriceType.MPCoin)
            {
                go_char_unlock_mpCoin.SetActive(true);
                lbl_char_unlock_mpCoin.text = charUnlockPrice.i_mpCoin.ToString();
            }

            sale_char_unlock = null;
            if (charUnlockPrice.b_discount)
            {
                go_char_unlock_sale.SetActive(true);
                lbl_char_unlock_sale.text = string.Format("-{0}%", charUnlockPrice.f_discount_off_percent);
                sale_char_unlock = PriceController.Instance.GetSaleData(charUnlockPrice.s_saleID);
            }
        }
        else if (!GameUtils.IsCharLocked(_cID))
        {
            go_char_energy.SetActive(true);
            btn_char_energy_refill.s_sfx = "mp_confirm_btn";
            btn_char_energy_refill.SetCallback(() => UIController_MP.Instance.Char_RefillEnergy(_cID));
        }
        else if (GameSettings.Instance.IsCharLockedByGameID(_cID, GameUtils.GameID()))
        {
            go_char_app.SetActive(true);
            btn_char_app.s_sfx = "mp_confirm_btn";
            btn_char_app.SetCallback(() => UIController_MP.Instance.Char_GoToAppStore(_cID));

            // Shows the icon of the game that owns this character.
            tex_char_app.mainTexture = ResourceController.Instance.GetGameIcon(GameSettings.Instance.GetGameIDOfChar(_cID));
        }
    }

    private void InitPanel()
    {
        // The list is rebuilt from scratch, so buttons from an earlier Init are not kept. The
        // prefab is deactivated because it only serves as a template.
        m_l_btns.Clear();

        prefab_char_btn.gameObject.SetActive(false);
        var _l_US = GameSettings.Instance.CharIDListByGameID(Games.US);

        grid_char_btn_US.transform.DestroyChildren();
        for (int i = 0; i < _l_US.Count; i++)
        {
            var _cID = _l_US[i];
            var _btn = grid_char_btn_US.transform.InstantiateTo(prefab_char_btn);
            m_l_btns.Add(_btn);
            _btn.Init(_cID, () => CharSelected(_cID));
        }
        grid_char_btn_US.repositionNow = true;

        //RU
        grid_char_btn_RU.transform.DestroyChildren();

        var _l_RU = GameSettings.Instance.CharIDListByGameID(Games.RU);

        // An empty RU or UK list hides its grid and shows the "soon" label instead. The US grid is
        // always built.
        if (_l_RU.Count == 0)
        {
            grid_char_btn_RU     .gameObject.SetActive(false);
            lbl_char_btn_RU_soon .gameObject.SetActive(true);
        }
        else
        {
            grid_char_btn_RU     .gameObject.SetActive(true);
            lbl_char_btn_RU_soon .gameObject.SetActive(false);

            grid_char_btn_RU.transform.DestroyChildren();
            for (int i = 0; i < _l_RU.Count; i++)
            {
                var _cID = _l_RU[i];
                var _btn = grid_char_btn_RU.transform.InstantiateTo(prefab_char_btn);
                m_l_btns.Add(_btn);
                _btn.Init(_cID, () => CharSelected(_cID));
            }
            grid_char_btn_RU.repositionNow = true;
        }

        //UK
        grid_char_btn_UK.transform.DestroyChildren();

        var _l_UK = GameSettings.Instance.CharIDListByGameID(Games.UK);

        if (_l_UK.Count == 0)
        {
            grid_char_btn_UK     .gameObject.SetActive(false);
            lbl_char_btn_UK_soon .gameObject.SetActive(true);
        }
        else
        {
            grid_char_btn_UK     .gameObject.SetActive(true);
            lbl_char_btn_UK_soon .gameObject.SetActive(false);

            grid_char_btn_UK.transform.DestroyChildren();
            for (int i = 0; i < _l_UK.Count; i++)
            {
                var _cID = _l_UK[i];
                var _btn = grid_char_btn_UK.transform.InstantiateTo(prefab_char_btn);
                m_l_btns.Add(_btn);
                _btn.Init(_cID, () => CharSelected(_cID));
            }
            grid_char_btn_UK.repositionNow = true;
        }

        // Runs after every grid is filled so that the button for m_s_currentCharID starts
        // highlighted.
        RefreshPanel ();
    }

    private void RefreshPanel()
    {
        for (int i = 0; i < m_l_btns.Count; i++)
        {
            var _cID = m_l_btns[i].s_cID;

            m_l_btns[i].Refresh(m_s_currentCharID == _cID);
        }
    }

    /// <summary>
    /// The selection is stored before InitInfo and RefreshPanel because both read the current
    /// character. UIController_MP is also told about the new selection.
    /// </summary>
    public void CharSelected(string _cID)
    {
        m_s_currentCharID = _cID;

        InitInfo(_cID);
        UIController_MP.Instance.Char_SelectChar(_cID);

        RefreshPanel();

        anim.Play("changeChar", true, true);
    }
    #endregion

    #region char VFX
    [ContextMenuItem("Begin", "CharLvledUp"), Space(50)]
    public DebugEmpty RightClickLvlUpVFX;
    [ContextMenu("Test Lvl up VFX")]
    public void CharLvledUp()
    {
        AudioSet.playSFX("mp_lvl_up");
        anim.Play("levelup", true, true);
        if (ps_lvl != null)
        {
            ps_lvl.Play(true);
        }

        InitInfo(m_s_currentCharID);
        RefreshPanel();
    }

    [ContextMenuItem("Begin", "CharUnlocked")]
    public DebugEmpty RightClickUnlockVFX;

    [ContextMenu("Test Unlock VFX")]
    public void CharUnlocked()
    {
        AudioSet.playSFX("unlock_char");
        anim.Play("unlockChar", true, true);
        if (ps_unlock != null)
        {
            ps_unlock.Play(true);
        }

        InitInfo(m_s_currentCharID);
        RefreshPanel();
    }

    public void CharRefilledEnergyByAd()
    {
        AudioSet.playSFX("mp_refill");

        // Checks the first three hearts before InitInfo. Since InitInfo does not touch heart
        // sprites, they still show the previous frame's state, and every heart that was empty gets
        // a big burst. InitInfo then clears b_initPS, so the next Update does not play them again.
        for (int i = 0; i < 3; i++)
        {
            if (l_energy_full[i].spriteName == "icon_heart_empty")
            {
                ps_refill_big[i].Play(true);
            }
        }

        InitInfo(m_s_currentCharID);
        RefreshPanel();
    }

    [ContextMenuItem("Begin", "CharRefilledEnergyByAd_Test")]
    public DebugEmpty RightClickRefillVFX;
    [ContextMenu("Test Refill VFX")]
    public void CharRefilledEnergyByAd_Test()
    {
        AudioSet.playSFX("mp_refill");

        InitInfo  (m_s_currentCharID);
        RefreshPanel();

        for (int i = 0; i < 3; i++)
        {
            if (go_char_energy_full.activeInHierarchy)
            {
                ps_refill_big[i].Play(true);
            }

            if (go_char_energy_used.activeInHierarchy)
            {
                ps_refill    [i].Play(true);
            }
        }
    }
    #endregion

    #region Tutorial
    /// <summary>
    /// With no tutorial it simply shows the info. During step 1, once a second has passed, it shows
    /// the info and advances to step 2. Calls in other states are ignored.
    /// </summary>
    public void Tutorial_ShowInfo(MPComponent_Char_Skill_List _item, int _i)
    {
        if (i_tut == 0)
        {
            _item.ShowInfo(_i);
            return;
        }

        if (f_tut_timer < 1)
        {
            return;
        }

        if (i_tut == 1)
        {
            _item.ShowInfo(_i);
            twn_tut.Play("Tutorial_2", true, true);
            i_tut = 2;
        }
    }

    public void Tutorial_HideInfo(MPComponent_Char_Skill_List _item, int _i)
    {
        // Hiding is allowed only when no tutorial is running, so info opened in step 1 stays
        // visible.
        if (i_tut == 0)
        {
            _item.HideInfo(_i);
            return;
        }
    }

    /// <summary>
    /// In step 2 it marks the tutorial done, plays the end animation, and only then restores go_tut
    /// to the "UI" layer and its normal parent and shows the demo. i_tut is set to 0 at once, so
    /// calls during the animation take the plain path.
    /// </summary>
    public void Tutorial_ShowDemo(MPComponent_Char_Skill_List _item, int _i)
    {
        if (i_tut == 0)
        {
            _item.ShowDemo(_i);
            return;
        }

        if (f_tut_timer < 1)
        {
            return;
        }

        if (i_tut == 2)
        {
            PlayerPrefs.SetInt("tut_mp_char_done", 1);
            DOTween.Sequence().Append(twn_tut.DOPlayTweenAnimation("Tutorial_End", true, true)).AppendCallback(() =>
            {
                twn_tut.gameObject.SetActive(false);
                Utils.SetLayerRecursively(go_tut, LayerMask.NameToLayer("UI"));
                go_tut.transform.parent = p_tut.transform.parent;
                p_tut.gameObject.SetActive(false);
                go_tut.gameObject.SetActive(false);
                go_tut.gameObject.SetActive(true);

                _item.ShowDemo(_i);
            });
            i_tut = 0;
        }
    }

    /// <summary>
    /// Tapping the tutorial overlay advances the steps like the skill wrappers do, but resets
    /// f_tut_timer each time so the next step also waits a second. Finishing here does not open a
    /// demo.
    /// </summary>
    public void ClickedTutorial()
    {
        if (f_tut_timer < 1)
        {
            return;
        }

        if (i_tut == 1)
        {
            twn_tut.Play("Tutorial_2", true, true);
            i_tut = 2;
            f_tut_timer = 0.0f;
        }
        else if (i_tut == 2)
        {
            PlayerPrefs.SetInt("tut_mp_char_done", 1);
            DOTween.Sequence().Append(twn_tut.DOPlayTweenAnimation("Tutorial_End", true, true)).AppendCallback(() =>
            {
                twn_tut.gameObject.SetActive(false);
                Utils.SetLayerRecursively(go_tut, LayerMask.NameToLayer("UI"));
                go_tut.transform.parent = p_tut.transform.parent;
                p_tut.gameObject.SetActive(false);
            });
            i_tut = 0;
            f_tut_timer = 0.0f;
        }
    }
    #endregion

    public override void Update()
    {
        base.Update();

        if (!isShowing)
        {
            return;
        }

        // Energy visuals are drawn only for owned characters. For each of the max energy slots,
        // slot i is full when i_energyLeft is at least i + 1: with max 3 and 2 left, slots 0 and 1
        // are full and slot 2 is empty.
        if (GameUtils.IsCharOwned(m_s_currentCharID))
        {
            var _cd = PlayerData.Instance.GetCharData(m_s_currentCharID);

            for (int i = 0; i < GameSettings.Instance.GetMaxCharEnergy(); i++)
            {
                if (_cd.i_energyLeft >= i + 1)
                {
                    // A slot that turns full while its sprite still shows empty means energy was
                    // gained since the last frame. The burst plays only after the first draw
                    // (b_initPS).
                    if (l_energy_full[i].spriteName == "icon_heart_empty" && b_initPS)
                    {
                        if (go_char_energy_full.activeInHierarchy)
                        {
                            ps_refill_big[i].Play(true);
                        }

                        if (go_char_energy_used.activeInHierarchy)
                        {
                            ps_refill    [i].Play(true);
                        }
                    }
                    l_energy_used[i].spriteName = l_energy_full[i].spriteName = "icon_heart_full";
                }
                else
                {
                    l_energy_used[i].spriteName = l_energy_full[i].spriteName = "icon_heart_empty";
                }
            }

            if (!b_initPS)
            {
                b_initPS = true;
            }

            // The recharge countdown shows only below max energy. Time left is the refresh time
            // minus the current time, clamped at 0 so it never goes negative.
            if (_cd.i_energyLeft < GameSettings.Instance.GetMaxCharEnergy())
            {
                if (!lbl_char_energy_used_recharge.gameObject.activeSelf)
                {
                    lbl_char_energy_used_recharge.gameObject.SetActive(true);
                }
                if (!lbl_char_energy_empty_recharge.gameObject.activeSelf)
                {
                    lbl_char_energy_empty_recharge.gameObject.SetActive(true);
                }

                var _d = Mathf.Clamp((float)(_cd.d_energyRefresh - TimeController.Instance.d_currentTime), 0, float.MaxValue);
                lbl_char_energy_used_recharge.text  = Utils.SecondsToString(_d);
                lbl_char_energy_empty_recharge.text = Utils.SecondsToString(_d);
            }

            // Exactly one energy panel is active: empty at 0, used between 0 and max, full at max
            // or above.
            Utils.SetActive(go_char_energy_empty, _cd.i_energyLeft == 0);
            Utils.SetActive(go_char_energy_used , _cd.i_energyLeft > 0 && _cd.i_energyLeft < GameSettings.Instance.GetMaxCharEnergy());
            Utils.SetActive(go_char_energy_full , _cd.i_energyLeft >= GameSettings.Instance.GetMaxCharEnergy());
        }

        // Each character button shows the energy bubble only when that character is owned and has
        // no energy left.
        for (int i = 0; i < m_l_btns.Count; i++)
        {
            var _cID = m_l_btns[i].s_cID;

            if (GameUtils.IsCharOwned(_cID))
            {
                var _cd = PlayerData.Instance.GetCharData(_cID);

                if (_cd.i_energyLeft == 0)
                {
                    Utils.SetActive(m_l_btns[i].go_energyBubble, true);
                }
                else
                {
                    Utils.SetActive(m_l_btns[i].go_energyBubble, false);
                }
            }
            else
            {
                Utils.SetActive(m_l_btns[i].go_energyBubble, false);
            }
        }

        //check for sale in char lvl up

        if (sale_char_lvl_up == null)
        {
            lbl_char_lvl_up_sale_time.Enable(false);
        }
        else
        {
            var time = TimeSpan.FromSeconds(sale_char_lvl_up.d_endTime - TimeController.Instance.d_currentTime);
            // Over 24 hours shows whole days, then whole hours, then minutes: 90000 s is 25 h and
            // gives "1d", 5400 s gives "1hr". The sale panel stays visible only while IsOnSale
            // still holds for that sale.
            if (time.TotalHours > 24)
            {
                lbl_char_lvl_up_sale_time.Enable(true);
                lbl_char_lvl_up_sale_time.text = string.Format("{0}d", (int)time.TotalDays);
            }
            else if (time.Hours > 0)
            {
                lbl_char_lvl_up_sale_time.Enable(true);
                lbl_char_lvl_up_sale_time.text = string.Format("{0}hr", (int)time.Hours);
            }
            else
            {
                lbl_char_lvl_up_sale_time.Enable(true);
                lbl_char_lvl_up_sale_time.text = string.Format("{0}m", (int)time.Minutes);
            }

            Utils.SetActive(go_char_lvl_up_sale, PriceController.Instance.IsOnSale(sale_char_lvl_up.ID));
        }

        if (sale_char_unlock == null)
        {
            lbl_char_unlock_sale_time.Enable(false);
        }
        else
        {
            // Same countdown as the level-up sale, but the hour suffix here is "h".
            var time = TimeSpan.FromSeconds(sale_char_unlock.d_endTime - TimeController.Instance.d_currentTime);
            if (time.TotalHours > 24)
            {
                lbl_char_unlock_sale_time.Enable(true);
                lbl_char_unlock_sale_time.text = string.Format("{0}d", (int)time.TotalDays);
            }
            else if (time.Hours > 0)
            {
                lbl_char_unlock_sale_time.Enable(true);
                lbl_char_unlock_sale_time.text = string.Format("{0}h", (int)time.Hours);
            }
            else
            {
                lbl_char_unlock_sale_time.Enable(true);
                lbl_char_unlock_sale_time.text = string.Format("{0}m", (int)time.Minutes);
            }

            Utils.SetActive(go_char_unlock_sale, PriceController.Instance.IsOnSale(sale_char_unlock.ID));
        }

        // The tutorial clock runs only while a step is active and the show animation has finished.
        if (i_tut > 0 && hasFinishedShowing)
        {
            f_tut_timer += Time.deltaTime;
        }
    }

    void LateUpdate()
    {
        // Handles the back button on LateUpdate for this view by going back, the same way as
        // btn_back.
        if (UIController.Instance.LateUpdate_BackBtn(UIView.MP_Char))
        {
            UIController.Instance.Back_Simu();
        }
    }
}
