/*
 * Component whose Start and OnDestroy call listener setup and teardown methods, both with empty
 * bodies.
 */
using UnityEngine;
using DG.Tweening;

public class DropIndicator : MonoBehaviour
{
	public DropIndicator () { }

#region Functions
	public void addListeners () { }

	public void removeListeners () { }

#endregion

	void Awake () {
	
	}

	void Start () {
		addListeners ();
	}

	void OnDestroy () {
		removeListeners ();
	}

	void Update () {
		
	}

	[ContextMenu ("Debug")]
	void d_debug(){
		
	}
}
