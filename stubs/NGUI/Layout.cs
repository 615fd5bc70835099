// Stand-in for NGUI's layout components (UIWidgetContainer, UIGrid, UITable, UIScrollView, UIAnchor): grids and tables really place their children.
using System.Collections.Generic;
using UnityEngine;

public class UIWidgetContainer : MonoBehaviour { }

/// What a grid and a table share: they lay out their (active) children at Start and when asked.
public abstract class UILayout : UIWidgetContainer
{
	public bool hideInactive = true;
	public bool repositionNow = false;
	public System.Action onReposition;

	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform c = transform.GetChild(i);
			if (!hideInactive || c.gameObject.activeSelf) list.Add(c);
		}
		return list;
	}

	void Start() { Reposition(); }

	void Update()
	{
		if (repositionNow) Reposition();
	}

	public abstract void Reposition();
}

/// Places children in cells of cellWidth x cellHeight, in child order, from the top-left going right
/// (Horizontal) or down (Vertical), wrapping after maxPerLine cells (0 = never).
public class UIGrid : UILayout
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public override void Reposition()
	{
		repositionNow = false;
		List<Transform> list = GetChildList();
		int x = 0, y = 0;
		for (int i = 0; i < list.Count; ++i)
		{
			Transform c = list[i];
			Vector3 pos = c.localPosition;
			pos = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, pos.z)
				: new Vector3(cellWidth * y, -cellHeight * x, pos.z);
			c.localPosition = pos;
			if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
		}
		if (onReposition != null) onReposition();
	}
}

/// Stacks children by the size of their widgets: left to right in up to `columns` columns
/// (0 = one row), rows going down, each cell as wide and tall as the largest in its column and row.
public class UITable : UILayout
{
	public int columns = 0;
	public Vector2 padding = Vector2.zero;
	public override void Reposition()
	{
		repositionNow = false;
		List<Transform> list = GetChildList();
		int cols = columns > 0 ? columns : Mathf.Max(1, list.Count);
		int rows = (list.Count + cols - 1) / cols;
		Bounds[] bounds = new Bounds[list.Count];
		float[] colWidth = new float[cols];
		float[] rowHeight = new float[rows];
		for (int i = 0; i < list.Count; ++i)
		{
			bounds[i] = NGUIMath.CalculateRelativeWidgetBounds(list[i], !hideInactive);
			Vector3 s = Vector3.Scale(bounds[i].size, list[i].localScale);
			colWidth[i % cols] = Mathf.Max(colWidth[i % cols], s.x);
			rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], s.y);
		}
		float y = padding.y;
		for (int r = 0; r < rows; ++r)
		{
			float x = padding.x;
			for (int c = 0; c < cols && r * cols + c < list.Count; ++c)
			{
				int i = r * cols + c;
				Transform t = list[i];
				Vector3 scale = t.localScale;
				Vector3 pos = t.localPosition;
				// The child's bounds start at the cell's left edge and top edge.
				t.localPosition = new Vector3(x - bounds[i].min.x * scale.x, -y - bounds[i].max.y * scale.y, pos.z);
				x += colWidth[c] + padding.x * 2f;
			}
			y += rowHeight[r] + padding.y * 2f;
		}
		if (onReposition != null) onReposition();
	}
}

/// A scrolled area: moving it shifts the panel and its clip offset the other way; nothing is dragged headless.
public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted }

	public Movement movement = Movement.Horizontal;

	public bool canMoveHorizontally { get { return movement != Movement.Vertical; } }
	public bool canMoveVertically { get { return movement != Movement.Horizontal; } }

	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		UIPanel p = panel;
		if (p != null) p.clipOffset = new Vector2(p.clipOffset.x - relative.x, p.clipOffset.y - relative.y);
	}

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }

	public void UpdateScrollbars(bool recalculateBounds) { }
	public void ResetPosition() { }
	public bool RestrictWithinBounds(bool instant) { return false; }
}

/// Pins its object to a side of the screen; with no screen the position is left as it is.
public class UIAnchor : MonoBehaviour
{
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }

	public Camera uiCamera;
	public Side side = Side.Center;
}
