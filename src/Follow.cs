using UnityEngine;

public class Follow : MonoBehaviour {

	public Transform trans;
	
	// Update is called once per frame
	void Update () {
	
		if( trans != null) {

			// Copies world position only; rotation and scale stay as they are.
			transform.position = trans.position;

		}

	}
}
