/*
 * Animates the rows of a single-column NGUI table one after another, moving each child from its
 * laid-out position plus "from" to plus "to". CalculateItemInfos rebuilds the per-child lists and
 * sets the tween's duration from how many rows overlap the panel's clip region. OnUpdate calls it
 * every frame, then maps the shared factor through Value into each row's own time window. Rows
 * outside the clip snap to the end for the current direction, and only visible rows take a stagger
 * slot.
 */
using UnityEngine;
using System.Collections.Generic;
using Ixnonia;


public class TweenTable : UITweener {

    public AnimationCurve perCurve = new AnimationCurve(new Keyframe[] { new Keyframe(0f,0f,0f,1f), new Keyframe(1f,1f,1f,0f)});
    /// <summary>
    /// Called with the child index on the first frame that child's eased progress is strictly
    /// between 0 and 1.
    /// </summary>
    public System.Action<int> OnItemStarted;
    public Vector3 from;
    public Vector3 to;
    public float f_perDelay;
    public float f_perDuration;
    public bool b_disableAtZero;
    public bool b_disableAtOne;
    UITable m_table;
    UIPanel m_panel;

    List<bool> _l_visible = new List<bool>();
    List<Vector3> _l_from = new List<Vector3>();
    List<Vector3> _l_to = new List<Vector3>();

    public UITable cachedTable
    {
        get {
            if(m_table == null)
            {
                m_table = GetComponent<UITable>();
                // Only single-column tables are handled; any other column count logs an error, but
                // the table is still used.
                if(m_table.columns != 1) Debug.LogError("Does not support column != 1");
            }
            return m_table;
        }
    }

    public UIPanel  cachedPanel
    {
        get {
            if(m_panel == null)
            {
                m_panel = cachedTable.transform.FindInParents<UIPanel>();
            }
            return m_panel;
        }
    }

    /// <summary>
    /// Remaps the whole-tween factor to one item's window. Example: f_perDelay 0.1, f_perDuration
    /// 0.5, duration 1 and index 2 give a window of 0.2 to 0.7, so factor 0.45 becomes 0.5. That
    /// value then goes through perCurve and blends _from toward _to.
    /// </summary>
    public float Value(float _factor, int _index, Vector3 _from, Vector3 _to, out Vector3 v3)
    {
        // With both durations zero there is no window, so the item goes straight to its end.
        if(f_perDuration == 0 && duration == 0)
        {
            v3 = _to;
            return 1;
        }
        
        float fBegin = _index * f_perDelay / duration;
        float fEnd = (_index * f_perDelay + f_perDuration) / duration;

        float f_result;
        
        if(fEnd != fBegin )
            f_result = Mathf.Clamp01((_factor - fBegin) / (fEnd - fBegin));
        else
            f_result = _factor >= fBegin ? 1f : 0f;
        
        f_result = perCurve.Evaluate(f_result);
        
        v3 = _from * (1-f_result) + _to * f_result;
        return f_result;
    }

    private List<Transform> _l = new List<Transform>();
    private List<Vector3> _l_pos = new List<Vector3>();

    private List<bool> _l_started = new List<bool>();

    public void CalculateItemInfos(ref float _f_duration,
            bool _b_reposition=true ,bool _b_testVisible=true , bool _restart=true
        )
    {
        _l = cachedTable.GetChildList();
        // Null children are removed so every list built below shares the same indices.
        _l.RemoveAll(__x=>__x==null);
        
        if(_b_reposition)
            cachedTable.Reposition();

        Vector4 rect = cachedPanel.finalClipRegion;
        Bounds bounds = new Bounds(new Vector3(rect.x, rect.y, 0), new Vector3(rect.z, rect.w, 0));

        _l_visible.Clear();
        _l_from.Clear();
        _l_to.Clear();
        _l_pos.Clear();

        // Mid-tween recalculations keep the started flags, so OnItemStarted fires once per item
        // per run.
        if(_restart)
            _l_started.Clear();

        for(int i = 0; i < _l.Count; ++i)
        {
            _l_pos.Add(_l[i].localPosition);
        }

        int i_visibleCount = 0;

        for(int i = 0; i < _l.Count; ++i)
        {
            Vector3 v3_Init = _l_pos[i];
            _l_to.Add(v3_Init +  to);
            _l_from.Add(v3_Init + from);

            

            bool b_visible = false;

            if(_b_testVisible) {
                Bounds b = NGUIMath.CalculateRelativeWidgetBounds(_l[i], !cachedTable.hideInactive);
                // Offsets the row's bounds by the table's and the row's local positions so they
                // can be tested against the clip rectangle. Without clipping, every row counts as
                // visible.
                b.center += cachedTable.transform.localPosition + _l[i].localPosition;
                if (cachedPanel.hasClipping || cachedPanel.hasCumulativeClipping)
                {
                    b_visible = b.Intersects(bounds);
                }
                else
                {
                    b_visible = true;
                }
                _l_visible.Add(b_visible);    
            }
            
            if(b_visible)
                ++i_visibleCount;


            if(_restart)
                _l_started.Add(false);
        }

        if(_l.Count == 0)
            _f_duration = 0;
        else
            _f_duration = i_visibleCount * f_perDelay + f_perDuration;

    }

    protected override void OnUpdate (float factor, bool isFinished)
    {
        if(tweenFactor == 0 || tweenFactor == 1)
        {
            CalculateItemInfos(ref duration);
        }
        else
        {
            CalculateItemInfos(ref duration, true, true, false);
        }

        int index = 0;

        for(int i = 0; i < _l.Count; ++i)
        {
            if(i >= _l_from.Count || i >= _l_to.Count || i >= _l.Count) continue;

            if(_l[i] == null) continue;
            Vector3 v3_from = _l_from[i] ;
            Vector3 v3_to = _l_to[i];
            Vector3 v3_result = Vector3.zero;
            float f_result = 0;

            if(!_l_visible[i])
            {
                // Off-screen rows are placed at the end for the current play direction.
                f_result = Value(amountPerDelta > 0 ? 1 : 0, index, v3_from, v3_to, out v3_result);
            }
            else
            {
                f_result = Value(factor, index, v3_from, v3_to, out v3_result);
                if(f_result > 0 && f_result < 1 && i < _l_started.Count && !_l_started[i] )
                {
                    _l_started[i] = true;
                    if(OnItemStarted != null )
                        OnItemStarted(i);
                }
                ++index;
            }
            
            _l[i].localPosition = v3_result;


            // && binds tighter than ||, so the row is hidden when it is at 0 with b_disableAtZero
            // or at 1 with b_disableAtOne.
            _l[i].gameObject.SetActive(!(b_disableAtZero && f_result == 0 || b_disableAtOne && f_result == 1));
        }

    }

    public float GetTotalDuration()
    {
        // Runs without repositioning the table, and also stores the result in duration.
        CalculateItemInfos(ref duration,false);
        return duration;
    }

    public void addListeners() {
        ;
    }

    public void removeListeners() {
        ;
    }

    void Awake()
    {
        
    }

    void Start() {
        addListeners();
    }

    void OnDestroy()
    {
        removeListeners();
    }

    public override float totalDuration
    {
        get { return delay + GetTotalDuration();}
    }




    [ContextMenu("Debug")]
    private void d_debug() {
        
    }
}
