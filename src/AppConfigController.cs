using System;
using System.IO;
using Newtonsoft.Json.Linq;

/// <summary>
/// The app config: named values that tune the shop, the prices, the themes and the skill videos.
/// There is no remote config service here; the config is the project's data file
/// Data/appconfig.json beside the program, read at once and again when
/// RemoteServiceController.GetRemoteAppConfig completes.
/// </summary>
public class AppConfigController
{
	static AppConfigController s_instance;

	JObject config;

	public static string FilePath { get { return Path.Combine(AppContext.BaseDirectory, "Data", "appconfig.json"); } }

	public static AppConfigController GetInstance()
	{
		if (s_instance == null)
		{
			s_instance = new AppConfigController();
			s_instance.Load();
		}
		return s_instance;
	}

	/// <summary>
	/// Reads the data file; null when it is missing or not JSON (the config is then empty).
	/// </summary>
	public string Load()
	{
		try
		{
			config = JObject.Parse(File.ReadAllText(FilePath));
			return null;
		}
		catch (Exception _e)
		{
			config = null;
			return "app config not read: " + _e.Message;
		}
	}

	/// <summary>
	/// The value of that key, or default (null) when the config has none. A string is asked for
	/// as the value's JSON text (its readers parse it), or the text itself for a JSON string.
	/// </summary>
	public T getCustomData<T>(string _key)
	{
		JToken _token = config == null ? null : config[_key];
		if (_token == null || _token.Type == JTokenType.Null)
			return default(T);

		if (typeof(T) == typeof(string) && _token.Type != JTokenType.String)
			return (T)(object)_token.ToString(Newtonsoft.Json.Formatting.None);
		return _token.ToObject<T>();
	}
}
