using UnityEngine;

public class DisableCameraIfNotFirstCamera : MonoBehaviour {

	public void addListeners() {

	}

	public void removeListeners() {

	}

	// Use this for initialization
	void Awake () {

		// Only the camera on the UICamera.eventHandler object stays enabled; every other copy
		// disables its own Camera.
		if (UICamera.eventHandler.gameObject != gameObject) {
			
			GetComponent<Camera>().enabled = false;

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
	
	}

	[ContextMenu("Debug")]
	void d_debug () {



	}
}
