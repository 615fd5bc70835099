// Stand-in for Unity's Application, Screen and SystemInfo: a headless Android-like player whose data folder a setting chooses.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = Hugarian
    }

    public sealed class Application
    {
        // The folder named by the environment variable GAME_DATA_DIR (default "userdata"), created when needed.
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                dir = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "userdata" : dir);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        public static string dataPath { get { return Path.GetFullPath("."); } }

        /// <summary>
        /// Fixed in this stub whatever the host runs on, and isEditor is always false. Unity
        /// reports the platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate = -1;
        public static bool runInBackground;
        /// <summary>
        /// A plain field here that any code can set. In Unity it is a read-only property that
        /// reports the device's connection.
        /// </summary>
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage = SystemLanguage.English;

        public static void OpenURL(string url) { Console.WriteLine("[OpenURL] " + url); }
        public static void CaptureScreenshot(string filename) { Debug.Log("CaptureScreenshot " + filename + " (headless: nothing captured)"); }

        // Unity quits at the end of the frame: OnApplicationQuit, PlayerPrefs saved, the host loop stops.
        public static void Quit() { Engine.RequestQuit(); }

        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
        public static void LoadLevel(int index) { SceneManagement.SceneManager.LoadScene(index); }
    }

    public sealed class Screen
    {
        /// <summary>
        /// A fixed 720 by 1280 screen until SetResolution stores other values. Unity reports the
        /// real display or window.
        /// </summary>
        static int s_width = 720, s_height = 1280;
        public static int width { get { return s_width; } }
        public static int height { get { return s_height; } }
        public static float dpi { get { return 320f; } }
        public static bool fullScreen = true;
        public static int sleepTimeout = -2;
        public static void SetResolution(int width, int height, bool fullscreen) { s_width = width; s_height = height; fullScreen = fullscreen; }
    }

    public sealed class SystemInfo
    {
        public static string deviceModel { get { return "Headless Device"; } }
        public static int graphicsMemorySize { get { return 2048; } }
        public static bool graphicsMultiThreaded { get { return false; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static int processorFrequency { get { return 2400; } }
        public static int supportedRenderTargetCount { get { return 8; } }
        /// <summary>
        /// Every format counts as supported in this stub. Unity answers from the graphics device.
        /// </summary>
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }
    }
}
