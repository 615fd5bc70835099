/*
 * Sets this object's UIWidget depth to a fixed offset from a reference widget, which is searched
 * from the parent upward when unset, once on the first Update where both exist.
 */
using UnityEngine;

public class WidgetDepthOffset : MonoBehaviour {

	public UIWidget widget;
	public int depthOffset = 0;

	UIWidget m_widget;
	bool b_inited = false;

	// Use this for initialization
	void Awake () {
		if(widget == null)
		{
			widget = NGUITools.FindInParents<UIWidget>(transform.parent);
		}
		m_widget = GetComponent<UIWidget>();
	}
	
	// Update is called once per frame
	void Update () {
		if(m_widget == null || widget == null)
			return;
		
		if(!b_inited)
		{
			b_inited = true;
			// For example, a reference depth of 10 and a depthOffset of 2 give 12.
			m_widget.depth = widget.depth + depthOffset;
		}
	}
}
