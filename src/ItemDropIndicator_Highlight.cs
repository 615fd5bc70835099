/*
 * Highlight marker whose sprite is chosen by theme and index, and whose sorting order is derived
 * from the logical depth.
 */
using UnityEngine;

public class ItemDropIndicator_Highlight : ItemDropIndicator
{
    public SpriteRenderer spr_highlight;

    public override void SetDepth(int _logicalDepth, int _index = 0)
    {
        int baseD = GameSettings.Instance.i_indicePerLogicalDepth * _logicalDepth;
        // Sorting order is depth times a per-depth step, plus 6. For example, a step of 10 at
        // depth 3 gives 36.
        spr_highlight.sortingOrder = baseD + 6;
    }
    public override void SetIndex(string s_theme, int _index)
    {
        spr_highlight.sprite = ResourceController.Instance.GetIndicatorHighlight(s_theme, _index);
    }

    [ContextMenu("Debug")]
    void d_debug()
    {
    }
}
