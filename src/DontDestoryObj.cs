/*
 * Keeps this object alive across scene loads by calling DontDestroyOnLoad in Awake.
 */
using UnityEngine;

public class DontDestoryObj : MonoBehaviour {

	void Awake() {

		DontDestroyOnLoad (gameObject);

	}

}
