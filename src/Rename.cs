using UnityEngine;
using System.Collections.Generic;

public class Rename : MonoBehaviour {
	public List<GameObject> l_go;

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

		for ( int i = 0 ; i < l_go.Count ; i++ ) {

			// Names are 1-based in list order: the first becomes c_1 and the third c_3.
			l_go[i].name = "c_" + (i+1);

		}

	}
}
