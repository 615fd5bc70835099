/*
 * Purchase popup for an in-app bundle looked up by ID. Init fills the poster, title and
 * description art from ResourceController's bundle entry, the price from the store product and a
 * discount badge from the platform's purchase info. It then binds confirm and back, which
 * LateUpdate fires for the enter and back keys.
 */
using UnityEngine;
using System;

public class PopupPackageComponent : GenericMenuViewComponent
{
    public UITexture tex_poster;
    public UISprite spr_poster_title;

    [Space(20f)]
    public UILabel lbl_no;
    public UILabel lbl_ok;
    public GenericMenuViewBtn btn_no;
    public GenericMenuViewBtn btn_ok;

    [Space(20f)]
    public UILabel lbl_desc;
    public UISprite spr_desc;

    [Space(20f)]
    public GameObject go_discount;
    public UILabel lbl_discount;

    public Action _a_back;
    public Action _a_confirm;

    public void Init(string _ID, Action _a_yes, Action _a_no = null)
    {
        ResourceController.IAPBundleEntry entry = ResourceController.Instance.GetBundle(_ID);
        if (entry == null)
        {
            // An unknown ID leaves the popup untouched, including any callbacks bound by an
            // earlier Init.
            return;
        }

        tex_poster.mainTexture = entry.tex_poster;
        spr_poster_title.atlas = entry.atlas_poster_title;
        // Sprite names get a suffix from the current language, so the title and description art
        // are picked per language.
        spr_poster_title.spriteName = entry.s_poster_title + Ixnonia.Utils.LangToSuffix(Localization.language);
        spr_poster_title.MakePixelPerfect();

        if (entry.atlas_poster_desc != null)
        {
            Ixnonia.Utils.SetActive(spr_desc.gameObject, true);
            spr_desc.atlas = entry.atlas_poster_desc;
            spr_desc.spriteName = entry.s_poster_desc + Ixnonia.Utils.LangToSuffix(Localization.language);
        }
        else
        {
            Ixnonia.Utils.SetActive(spr_desc.gameObject, false);
        }

        // The text description is shown in every case, localized from the same key the description
        // sprite uses.
        Ixnonia.Utils.SetActive(lbl_desc.gameObject, true);
        lbl_desc.text = Localization.Get(entry.s_poster_desc);

        lbl_no.text = Localization.Get("cancel");
        lbl_ok.text = IAPController.GetInstance().getStoreKitProductByID(_ID).metadata.localizedPriceString;
        if (_a_no == null)
        {
            btn_no.SetCallback(UIController.Instance.Back);
            _a_back = UIController.Instance.Back;
        }
        else
        {
            btn_no.SetCallback(_a_no);
            _a_back = _a_no;
        }

        _a_confirm = _a_yes;
        btn_ok.SetCallback(_a_yes);

        InAppPurchaseInfo info = PlatformSettings.currentPlatform.getInAppPurchaseInfoByID(_ID);
        
        if (info.f_percent_off > 0)
        {
            Ixnonia.Utils.SetActive(go_discount, true);

            // The percentage is truncated by the int cast, so 33.9 shows as -33%.
            lbl_discount.text = "-" + (int)info.f_percent_off + "%";
        }
        else
        {
            Ixnonia.Utils.SetActive(go_discount, false);
        }
    }

    public void LateUpdate()
    {
        if (!isShowing)
        {
            return;
        }

        if (UIController.Instance.LateUpdate_BackBtn(UIView.Popup_Bundle))
        {
            _a_back();
        }
        if (UIController.Instance.LateUpdate_EnterBtn(UIView.Popup_Bundle))
        {
            _a_confirm();
        }
    }

    [ContextMenu("Debug")]
    void d_debug()
    {
    }
}
