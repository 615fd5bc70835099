/*
 * Feeds Time.time into the _uTime property of the assigned renderer's material every frame to
 * animate its shader.
 */
using UnityEngine;

public class WaterSurface : MonoBehaviour {

	public MeshRenderer renderer;

	public void addListeners( ) {

	}

	public void removeListeners () {

	}

	private void Awake ()
	{
		
	}
	private void Start ()
	{
		addListeners ();
	}
	private void OnDestroy () {
		removeListeners ();
	}

	void Update() {

		renderer.material.SetFloat ("_uTime", Time.time);

	}

	[ContextMenu("Debug")]
	void d_debug () {


	}
}
