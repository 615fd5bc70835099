using UnityEngine;

public class MoveToTag : MonoBehaviour {

	public string s_tag;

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

		// The lookup runs once at Start, so later moves of the target are not followed. With no
		// match, the position is left unchanged.
		var t_tar = GameObject.FindGameObjectWithTag(s_tag);

		if( t_tar != null ) {

			transform.position = t_tar.transform.position;

		}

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
