/*
 * Tag marker made of a tag sprite with a type icon on top; the icon is chosen by theme and
 * IndicatorType.
 */
using UnityEngine;

public class ItemDropIndicator_Tag : ItemDropIndicator
{
    public SpriteRenderer spr_tag;
    public SpriteRenderer spr_type;

    public override void SetDepth(int _logicalDepth, int _index = 0)
    {
        int baseD = GameSettings.Instance.i_indicePerLogicalDepth * _logicalDepth;
        // The type icon sits one order above its tag, and each index step lowers both by 2. With
        // base 30 and index 1, the type gets 37 and the tag 36, so later tags draw behind earlier
        // ones.
        spr_type.sortingOrder = baseD + 9 - _index * 2;
        spr_tag.sortingOrder = baseD + 8 - _index * 2;
    }
    public override void SetType(string s_theme, IndicatorType _type)
    {
        // The enum value cast to int selects the tag sprite.
        spr_type.sprite = ResourceController.Instance.GetIndicatorTag(s_theme, (int)_type);
    }

    [ContextMenu("Debug")]
    void d_debug()
    {
    }
}
