/*
 * Each frame, shows the children of this object that overlap a clipped panel's visible area and
 * hides those that don't. It only recomputes when the child count or the panel's clip offset has
 * changed since the previous frame. The child list and the last clip offset are cached between
 * frames for that check. Both panel and grid must be assigned.
 */
using UnityEngine;
using System.Collections.Generic;

public class DisableGridItemIfNonOverlap : MonoBehaviour {

	public UIPanel panel;
	public UIGrid grid;
	private List<Transform> l_children = new List<Transform>();
	private Vector2 v2_lastClipOffset = new Vector2();

	public void addListeners() {

	}

	public void removeListeners() {

	}
	
	// Use this for initialization
	void Awake () {

	}

	// Use this for initialization
	void Start () {

		addListeners ();
		
	}
	
	void OnDestroy () {

		removeListeners ();

	}
	
	// Update is called once per frame
	void Update () {

		bool        b_updated = false;

		// Only a change in count rebuilds the cache, so children that are swapped or reordered at
		// the same count are not picked up.
		if (transform.childCount != l_children.Count) {

			l_children = new List<Transform>();

			for ( int i = 0 ; i < transform.childCount ; i++ ) {

				l_children.Add( transform.GetChild(i) );

			}

			b_updated = true;

		}

		if (v2_lastClipOffset != panel.clipOffset) {

			v2_lastClipOffset = new Vector2(panel.clipOffset.x, panel.clipOffset.y);

			b_updated = true;

		}





		if (b_updated == true) {

			// Lower-left corner comes from the final clip centre minus half its size, while width
			// and height come from the base clip region. For example, centre (0,100) with size
			// 400x600 gives x -200 and y -200.
			Rect outter = new Rect( panel.finalClipRegion.x - panel.finalClipRegion.z * 0.5f, panel.finalClipRegion.y - panel.finalClipRegion.w * 0.5f, panel.baseClipRegion.z, panel.baseClipRegion.w);

			for ( int i = 0 ; i < l_children.Count ; i++ ) {

				Vector3 v3_tempPos = panel.transform.InverseTransformPoint( l_children[i].position );

				// Each child counts as one grid cell centred on its position in panel space, so
				// the test uses the grid's cell size, not the child's own bounds.
				Rect inner = new Rect( v3_tempPos.x - grid.cellWidth * 0.5f, v3_tempPos.y - grid.cellHeight * 0.5f, grid.cellWidth, grid.cellHeight );

				bool b_overlaps = outter.Overlaps( inner );

				l_children[i].gameObject.SetActive( b_overlaps );

			}
		}

	}

	[ContextMenu("Debug")]
	void d_debug () {



	}
}
