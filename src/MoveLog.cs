/// <summary>
/// Empty logging stubs: every call to either overload does nothing.
/// </summary>
public static class MoveLog
{
	public static void Log (string _s)
	{
	}

	public static void Log (object _s)
	{
	}
}
