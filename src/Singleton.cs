using UnityEngine;

/// <summary>
/// One instance of T for the whole run: the one in the scene, or else a new object that survives
/// scene loads.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T s_instance;

	public static T Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = FindObjectOfType<T>();
				if (s_instance == null)
				{
					GameObject _go = new GameObject(typeof(T).Name);
					DontDestroyOnLoad(_go);
					s_instance = _go.AddComponent<T>();
				}
			}
			return s_instance;
		}
	}
}
