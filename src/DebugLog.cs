/*
 * Static wrappers that pass any object straight to Unity's console as a log, warning or error.
 */
using UnityEngine;

public static class DebugLog {

	public static void Log(object _o) {

		Debug.Log (_o);
	}
	public static void LogWarning(object _o) {

		Debug.LogWarning (_o);
	}
	public static void LogError(object _o) {

		Debug.LogError (_o);
	}

}
