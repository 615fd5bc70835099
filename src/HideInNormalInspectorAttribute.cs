/*
 * Field marker attribute derived from PropertyAttribute; it holds no data or settings.
 */
using UnityEngine;

public class HideInNormalInspectorAttribute : PropertyAttribute
{
	public HideInNormalInspectorAttribute ( )
	{

	}
}
