/*
 * Score entry for one multiplayer player: a name, a score that counts up by tween, a crown for the
 * leader, and a position tweened toward a rank anchor.
 */
using UnityEngine;

public class ScoreView_mp : MonoBehaviour
{
    public Transform parent;
    public TweenTransform twn;
    public TweenLabel twn_score;

    [Space(20f)]
    public UILabel lbl_name;
    public UILabel lbl_score;
    public GameObject go_crown;

    [Space(20f)]
    public Transform trans_tile;
    public UI2DSprite spr_tile;
    public UI2DSprite spr_building;
    public UITweenerAnimation anim;

    public string ID;
    public int i_score;
    public Transform trans_to;
    public int i_tile;


    public void Init(string _id, string _name, Transform _to)
    {
        ID = _id;

        lbl_name.text = _name;
        go_crown.SetActive(false);
        lbl_score.text = "0";
        i_score = 0;

        SetRank(_to, false);

        i_tile = 1;
        SetTile(1, false);
    }

    public void UpdateName(string _name)
    {
        lbl_name.text = _name;
    }

    public void SetScore(int _score)
    {
        if (i_score != _score)
        {
            i_score = _score;

            int _from = 0;
            // The tween starts from the number currently on the label, which may be mid-tween; if
            // the text does not parse, it starts from 0.
            int.TryParse(lbl_score.text, out _from);

            twn_score.from = _from;
            twn_score.to = i_score;

            Ixnonia.Utils.ResetAndPlay(twn_score);
        }
    }

    public void SetRank(Transform _to, bool _first)
    {
        go_crown.SetActive(_first);

        // Positions are compared rather than transforms, so a new anchor at the same spot does not
        // restart the move; while trans_to is null the view always moves.
        if (trans_to == null || _to.position != trans_to.position)
        {
            trans_to = _to;
            twn.to = _to;
            // The tween starts from the current position, so a rank change during a move continues
            // from where the view is.
            twn.SetStartToCurrentValue();

            Ixnonia.Utils.ResetAndPlay(twn);
        }
    }

    public void SetTile(int _level, bool _animate = true)
    {
    }

    #region MonoBehavior Callbacks
    public void addListeners()
    {
    }

    public void removeListeners()
    {
    }

    void Awake()
    {
        
    }

    // Use this for initialization
    void Start()
    {
        addListeners();
    }

    void OnDestroy()
    {
        removeListeners();
    }

    // Update is called once per frame
    void Update()
    {
    }

    [ContextMenu("Debug")]
    void d_debug()
    {
    }
    #endregion
}
