/*
 * Drives one animated entry showing a name, a score that counts up, a level and a marker plus line
 * that slide along a track by a goal fraction. UpdateEntry is meant to be called repeatedly:
 * i_score, i_lvl and f_goal remember the last values so only changed parts animate, and b_inited
 * makes the first call set things up differently.
 */
using UnityEngine;
using System;
using DG.Tweening;

public class DebugMPView : MonoBehaviour 
{
    #region "Enums"

    #endregion

    #region "Events"

    #endregion

    #region "Public: Variables"

    [Space(20)]
    public float f_goal;
    [Space(20)]
    public int i_score;
    public string s_name;
    public int i_lvl;

    [Space(20)]
    public UILabel lbl_score;
    public UILabel lbl_name;
    public UI2DSprite spr_tile;
    public UI2DSprite spr_building;
    public UISprite spr_power;
    public UISprite spr_line;
    public UISprite spr_bg;

    [Space(20)]
    public Transform trans_line;
    public Transform trans_tag;

    [Space(20)]
    public TweenLabel twn_score;
    public UITweenerAnimation twn;

    [Space(20)]
    public TweenPosition twn_pos_line;
    public TweenPosition twn_pos;

    #endregion

    #region "Protected: Variables"

    #endregion

    #region "Private: Variables"

    #endregion

    #region "Properties"

    #endregion

    #region "Public: Functions"

    /// <summary>
    /// False until the first UpdateEntry finishes; every change check below treats an uninitialised
    /// entry as changed.
    /// </summary>
    public bool b_inited;

    public void UpdateEntry(string _name, Color _color, int _score, int _lvl, float _goal, Vector3 _v3_from, Vector3 _v3_to, Vector3 _v2_from_line, Vector3 _v3_to_line)
    {
        lbl_name.text = _name;
        spr_line.color = spr_bg.color = _color;
        
        if (i_score != _score || !b_inited)
        {
            i_score = _score;
            if (!b_inited)
            {
                // On the first call the label is set directly, so the parse below reads back the
                // same value and the count tween runs from the score to itself.
                lbl_score.text = _score.ToString();
            }

            int _f = 0;
            // The count starts from whatever number is shown: a label at "120" with a new score of
            // 150 counts 120 to 150. Unparsable text starts it from 0.
            int.TryParse(lbl_score.text, out _f);

            twn_score.from = _f;
            twn_score.to = i_score;
            Ixnonia.Utils.ResetAndPlay(twn_score);
        }
        if (i_lvl != _lvl || !b_inited)
        {
            // Merge plays only when the level rises after initialisation, not on the first call or
            // when the level drops.
            if (_lvl > i_lvl && b_inited)
            {
                twn.Play("Merge");
            }

            i_lvl = _lvl;
        }

        if( f_goal != _goal || !b_inited)
        {
            twn_pos.worldSpace = true;
            twn_pos_line.worldSpace = true;

            twn_pos_line.SetStartToCurrentValue();
            twn_pos.SetStartToCurrentValue();

            // _goal is a fraction along each track; 0.5 aims the marker halfway between _v3_from
            // and _v3_to, and Vector3.Lerp clamps values outside 0 to 1.
            twn_pos.to = Vector3.Lerp(_v3_from, _v3_to, _goal);
            twn_pos_line.to = Vector3.Lerp(_v2_from_line, _v3_to_line, _goal);

            if (!b_inited)
            {
                Ixnonia.Utils.ResetTween(twn_pos, 1.0f);
                Ixnonia.Utils.ResetTween(twn_pos_line, 1.0f);
            }
            else
            {
                Ixnonia.Utils.ResetAndPlay(twn_pos);
                Ixnonia.Utils.ResetAndPlay(twn_pos_line);
            }

            f_goal = _goal;
        }

        b_inited = true;
    }
    /// <summary>
    /// The same useItem clip plays whatever _type is passed.
    /// </summary>
    public void PlayUseItem(GC.GC_Power.Type _type)
    {
        twn.Play("useItem");
    }

    #endregion

    #region "Protected: Functions"

    #endregion

    #region "Private: Functions"

    private void Awake()
    {

    }

    private void Start()
    {
        this.addListeners();
    }

    void OnDestroy()
    {
        this.removeListeners();
    }

    void Update()
    {

    }

    public void addListeners()
    {

    }
    public void removeListeners()
    {

    }

    [ContextMenu("Debug")]
    private void d_debug()
    {

    }

    #endregion

    #region "Getter or Setter: Functions"

    #endregion
}
