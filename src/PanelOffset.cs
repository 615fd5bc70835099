using UnityEngine;

public class PanelOffset : MonoBehaviour {

	public UIPanel targetPanel;
	public UIPanel panel;
	public int i_offset;

	public void addListeners() {

	}

	public void removeListeners() {

	}

	// Use this for initialization
	void Awake () {

		// Falls back to the UIPanel on this object when none is assigned.
		if (panel == null) {

			panel = GetComponent<UIPanel>();

		}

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

		// Each frame, panel depth is kept at targetPanel depth plus i_offset. E.g. a target of 10
		// with offset 2 gives 12.
		if (targetPanel != null &&
		    panel != null &&
		    panel.depth != i_offset + targetPanel.depth) {

			panel.depth = i_offset + targetPanel.depth;

		}
	
	}

	[ContextMenu("Debug")]
	void d_debug () {



	}
}
