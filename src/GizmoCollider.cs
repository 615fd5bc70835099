using UnityEngine;

[ExecuteInEditMode]
public class GizmoCollider : MonoBehaviour {

	public Color color = Color.red;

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
	
	}

	[ContextMenu("Debug")]
	void d_debug () {



	}
}
