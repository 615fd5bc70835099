/*
 * Shows one character choice as a round icon button, with a lock badge, a selection marker, and a
 * discount badge with a countdown when a locked character's unlock price is on sale. Init stores
 * the character ID and wires the click action. It must run before Refresh, which reads that ID.
 * Refresh sets the badges and caches the sale record in sale. Update reads that record every frame
 * to rewrite the countdown, and shows or hides the discount badge by whether the record's ID is
 * still on sale.
 */
using UnityEngine;
using System;

public class MPComponent_Char_Btn : MonoBehaviour {

    public UITexture        tex_icon;

    public GenericMenuViewBtn    btn_click;

    [Space(20f)]
    public GameObject       go_energyBubble;

    [Space(5f)]
    public GameObject       go_lockBubble;

    public GameObject       go_sale;
    public UILabel          lbl_sale;
    public UILabel          lbl_saleTimeLimit;

    /// <summary>
    /// Set only by Refresh, and only for a locked character whose "_buy" price is on sale.
    /// Otherwise it is null, which makes Update hide the countdown label.
    /// </summary>
    SaleData                sale;

    [Space(20f)]
    public GameObject       go_selected;

    [Space(20f)]
    public string           s_cID;

    public void Init(string _cID, Action _a_selected) {
        s_cID = _cID;

        tex_icon.mainTexture = ResourceController.Instance.GetCharCircleIcon(_cID, string.Empty);
        tex_icon.MakePixelPerfect();

        btn_click.s_sfx = "mp_change_btn";
        btn_click.SetCallback( _a_selected );
    }

    public void Refresh(bool _selected) {
        go_lockBubble.SetActive( GameUtils.IsCharLocked(s_cID) );

        go_selected.SetActive( _selected );

        if( GameUtils.IsCharLocked(s_cID) ) {

            go_lockBubble.SetActive(true);

            sale = null;

            // The sale key is the character ID with "_buy" appended. The same key fetches the
            // SaleData below.
            if( PriceController.Instance.IsOnSale(s_cID + "_buy") ) {
                go_sale.SetActive(true);

                PriceData d = PriceController.Instance.GetCharUnlockPrice(s_cID);
                lbl_sale.text = string.Format("-{0}%", d.f_discount_off_percent);

                sale = PriceController.Instance.GetSaleData(s_cID + "_buy");
            }
            else {
                go_sale.SetActive(false);
            }
        }
        else {
            go_lockBubble.SetActive(false);
            go_sale.SetActive(false);
            sale = null;
        }
    }

    #region UNITY
    public void addListeners() {
    }

    public void removeListeners() {
    }

    void Awake() {
    }

    void Start() {
        addListeners();
    }

    void OnDestroy() {
        removeListeners();
    }

    void Update() {
        if( sale == null ) {
            Ixnonia.Utils.Enable( lbl_saleTimeLimit, false );
        }
        else {
            // Seconds left until the sale ends, shown in one unit. Above 24 hours it shows whole
            // days: 90000 s is 25 h, which shows as "1d". Otherwise it shows the Hours component
            // when positive, and otherwise the Minutes component.
            TimeSpan diff = TimeSpan.FromSeconds(sale.d_endTime - TimeController.Instance.d_currentTime);
            if( diff.TotalHours > 24d ) {
                Ixnonia.Utils.Enable( lbl_saleTimeLimit, true );
                lbl_saleTimeLimit.text = string.Format("{0}d", (int)diff.TotalDays);
            }
            else if( diff.Hours > 0 ) {
                Ixnonia.Utils.Enable( lbl_saleTimeLimit, true );
                lbl_saleTimeLimit.text = string.Format("{0}hr", diff.Hours);
            }
            else {
                Ixnonia.Utils.Enable( lbl_saleTimeLimit, true );
                lbl_saleTimeLimit.text = string.Format("{0}m", diff.Minutes);
            }

            Ixnonia.Utils.SetActive( go_sale, PriceController.Instance.IsOnSale(sale.ID) );
        }
    }
    #endregion
    [ContextMenu("Debug")]
    void d_debug() {
    }
}
