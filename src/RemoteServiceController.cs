using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Fetches the app config. There is no remote service here: the fetch reads the project's data
/// file (AppConfigController) and completes on the next frame, or fails when the file cannot be
/// read.
/// </summary>
public class RemoteServiceController : MonoBehaviour
{
	public static Action OnGetRemoteAppConfigCompleted;
	public static Action<string> OnGetRemoteAppConfigFailed;

	static RemoteServiceController s_instance;
	static bool b_fetching;

	public static void GetRemoteAppConfig()
	{
		if (s_instance == null)
		{
			GameObject _go = new GameObject("RemoteServiceController");
			_go.hideFlags = HideFlags.HideInHierarchy;
			DontDestroyOnLoad(_go);
			s_instance = _go.AddComponent<RemoteServiceController>();
		}
		b_fetching = true;
		// The startup overlay shows when the config was asked for and when it came.
		if (StartupTest.Instance != null)
			StartupTest.Instance.f_time_atStartup_GetAppConfig = Time.realtimeSinceStartup;
		s_instance.StartCoroutine(_Fetch());
	}

	/// <summary>
	/// Gives up a fetch still under way: it counts as failed.
	/// </summary>
	public static void ForceGetRemoteAppConfigFailed()
	{
		if (!b_fetching)
			return;
		b_fetching = false;
		if (s_instance != null)
			s_instance.StopAllCoroutines();
		if (OnGetRemoteAppConfigFailed != null)
			OnGetRemoteAppConfigFailed("app config: timed out");
	}

	static IEnumerator _Fetch()
	{
		yield return null;
		b_fetching = false;
		if (StartupTest.Instance != null)
			StartupTest.Instance.f_time_atStartup_FinishGetAppConfig = Time.realtimeSinceStartup;

		string _error = AppConfigController.GetInstance().Load();
		if (_error == null)
		{
			if (OnGetRemoteAppConfigCompleted != null)
				OnGetRemoteAppConfigCompleted();
		}
		else
		{
			Debug.LogWarning(_error);
			if (OnGetRemoteAppConfigFailed != null)
				OnGetRemoteAppConfigFailed(_error);
		}
	}
}
