using System;
using System.Collections.Generic;

/// <summary>
/// Helpers reachable from every file without a using line.
/// </summary>
public static class GenericUtils
{
	/// <summary>Shuffles the list in place.</summary>
	public static void Shuffle<T>(List<T> _l)
	{
		for (int i = _l.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T _t = _l[i];
			_l[i] = _l[j];
			_l[j] = _t;
		}
	}

	/// <summary>Invokes the action when it is set.</summary>
	public static void Callback(this Action _a)
	{
		if (_a != null)
			_a();
	}
}
