/*
 * On Awake, hides this object's first child; there must be at least one child.
 */
using UnityEngine;

public class DebugObject : MonoBehaviour {

	void Awake() {

		transform.GetChild (0).gameObject.SetActive (false);

	}

}
