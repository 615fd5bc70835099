/*
 * One player's slot in the survival HUD. Assign fills in the player's icons, name and seat color.
 * Update then polls that player's state by ID each frame. Once the player finishes in place 2 or
 * later, it shows the finish marker and dims the slot.
 */
using Ixnonia;
using UnityEngine;






public class MPView_Surv : MonoBehaviour
{
    public UITexture tex_char;
    public UISprite spr_color;
    public UILabel lbl_name;
    public UITweenerAnimation anim;

    public GameObject go_finish;

    public UITweenerAnimation anim_skill;
    public UITexture tex_skill;
    public UISprite spr_skill;


    public UIPanel panel_color;

    /// <summary>
    /// Key into the multiplayer player list. Until Assign sets it, Update finds no player and does
    /// nothing.
    /// </summary>
    public string ID;

    public void Assign(string _ID, PlayerState _player)
    {
        ID = _ID;
        tex_char.mainTexture = ResourceController.Instance.GetCharCircleIcon(_player.s_cID, _player.s_sID);
        tex_char.MakePixelPerfect();

        tex_skill.mainTexture = ResourceController.Instance.GetCharIcon(_player.s_cID, _player.s_sID);
        tex_skill.MakePixelPerfect();

        spr_color.color = GameUtils.PlayerIndexToColor(_player.i_index);
        lbl_name.text = _player.s_name;
        spr_skill.color = GameUtils.PlayerIndexToColor(_player.i_index);
        // Called with GameOver so a slot handed to a new player starts from that animation's reset
        // state.
        anim.Reset("GameOver");
    }


    /// <summary>
    /// Plays the same Start animation whatever skill ID is passed.
    /// </summary>
    public void PlayUseSkill(string _ID)
    {
        anim_skill.Play("Start");
    }





    public void addListeners()
    {

    }

    public void removeListeners()
    {
    }

    void Awake()
    {
        if (go_finish != null)
        {
            go_finish.SetActive(false);
        }
        if (panel_color != null)
        {
            // Starts clear so that the first qualifying finish seen in Update triggers the dim and
            // GameOver.
            panel_color.color = Color.clear;
        }

        anim.Reset("GameOver");
    }

    void Start()
    {
        addListeners();
    }

    void OnDestroy()
    {
        removeListeners();
    }

    void Update()
    {
        if (!GameController.Instance.gc_multiplayer.HasPlayerByID(ID))
        {
            return;
        }

        PlayerState m_meta = GameController.Instance.gc_multiplayer.GetPlayerByID(ID);
        if (go_finish != null)
        {
            // Only a finished player with i_place of 2 or more gets the marker; any other state
            // hides it.
            if (m_meta.b_finished && m_meta.i_place >= 2 )
            {
                if (!go_finish.activeSelf)
                {
                    go_finish.SetActive(true);
                }
            }
            else if (go_finish.activeSelf)
            {
                go_finish.SetActive(false);
            }
        }

        if (panel_color!=null)
        {
            if (m_meta.b_finished && m_meta.i_place >=2)
            {
                // Panel alpha doubles as a flag: zero means not yet dimmed. GameOver therefore
                // plays once per finish, and clearing the panel lets it play again.
                if (panel_color.color.a == 0f)
                {
                    panel_color.color = new Color(0.25f, 0.25f, 0.25f, 0.5f);
                    anim.Play("GameOver");
                }
            }
            else if (panel_color.color.a > 0f)
            {
                panel_color.color = Color.clear;
            }
        }
    }

    [ContextMenu("Debug")]
    void d_debug()
    {
    }
}
