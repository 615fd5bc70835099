/*
 * Fills one lobby slot either with a player's icon, name and border color, or with an empty
 * placeholder in the color of that slot's index. b_empty records that the slot was last empty, so
 * "animation_0" plays only when a player arrives in it, not on every refresh.
 */
using UnityEngine;

public class MPComponent_Lobby_PlayerDisplay : MonoBehaviour {
    public GameObject       go_icon_empty;
    public UITexture        tex_icon;

    public UISprite         spr_border;

    public UITweenerAnimation        anim;

    public UILabel          lbl_name;

    bool                    b_empty;

    public void Init(PlayerState _player) {
        Ixnonia.Utils.SetActive(tex_icon.gameObject, true);
        Ixnonia.Utils.SetActive(go_icon_empty, false);

        tex_icon.mainTexture = ResourceController.Instance.GetCharIcon(_player.s_cID, _player.s_sID);
        tex_icon.MakePixelPerfect();

        // The border color follows the player index, matching the color InitEmpty gives the same
        // index.
        spr_border.color = GameUtils.PlayerIndexToColor(_player.i_index);

        lbl_name.text = _player.s_name;

        if(b_empty) {
            b_empty = false;
            anim.Play("animation_0", true);
        }
    }

    public void InitEmpty(int _i) {
        Ixnonia.Utils.SetActive(tex_icon.gameObject, false);
        Ixnonia.Utils.SetActive(go_icon_empty, true);

        spr_border.color = GameUtils.PlayerIndexToColor(_i);

        lbl_name.text = string.Empty;

        b_empty = true;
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
    }
    #endregion
    [ContextMenu("Debug")]
    void d_debug() {
    }
}
