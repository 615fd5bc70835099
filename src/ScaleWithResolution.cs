/*
 * Shrinks this object uniformly when the screen's aspect ratio is narrower than the design
 * resolution; otherwise it leaves the scale at 1. It recomputes in Awake, on each scene load, and
 * whenever Update sees a new screen size. After a size change it notifies UICamera one frame
 * later.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ScaleWithResolution : MonoBehaviour {

	// Use this for initialization
	void Awake () {

		calScreenRatio ();
		SceneManager.sceneLoaded += onSceneLoaded;

	}
	
	// Update is called once per frame
	void Update () {

		// A flag set on a size change is handled on the next Update, so UICamera.onScreenResize
		// runs one frame after the rescale.
		if (b_resized) {
			b_resized = false;
			UICamera.onScreenResize ();
		}

		if( v2_screen != new Vector2(Screen.width, Screen.height) ) {

			calScreenRatio();
			b_resized = true;

		}

	}

	void OnDestroy() {

		// Unsubscribes so the static sceneLoaded event no longer calls this destroyed component.
		SceneManager.sceneLoaded -= onSceneLoaded;

	}

	private void calScreenRatio() {

		float orgRatio = v2_orgResolution.x / v2_orgResolution.y;

		float curRatio = (float)Screen.width / (float)Screen.height;

		// For example, a 640x960 design (0.667) shown on 750x1334 (0.562) gives 0.843; wider
		// screens clamp to 1.
		float sca = Mathf.Clamp01( curRatio / orgRatio );

		gameObject.transform.localScale = new Vector3( sca, sca, sca );

		v2_screen = new Vector2( Screen.width, Screen.height );

	}

	private void onSceneLoaded( UnityEngine.SceneManagement.Scene _s, LoadSceneMode _m ) {

		calScreenRatio ();

	}

	private void onScreenResize() {

		calScreenRatio ();

	}

	public bool b_resized;

	public Vector2 v2_orgResolution = new Vector2(640f, 960f);

	public Vector2 v2_screen = new Vector2(0f, 0f);

}
