// Stand-in for Unity's Time: fixed frames of 1/60 s of game time, advanced by the host; nothing waits on the wall clock.
namespace UnityEngine
{
    public sealed class Time
    {
        public const float FrameLength = 1f / 60f;
        static float s_timeScale = 1f;
        internal static float s_levelLoadTime;

        static double s_time, s_unscaledTime;     // summed in double so that long runs do not drift

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get { return (float)s_time; } }
        public static float unscaledTime { get { return (float)s_unscaledTime; } }
        /// <summary>
        /// In this stub realtimeSinceStartup is the unscaled game time, which moves only when
        /// Advance runs; Unity reads the real clock, which also runs between frames.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float fixedUnscaledTime { get { return unscaledTime; } }
        public static float timeSinceLevelLoad { get { return time - s_levelLoadTime; } }
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get { return s_timeScale; } set { s_timeScale = value < 0f ? 0f : value; } }

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = FrameLength;
            deltaTime = FrameLength * s_timeScale;
            s_unscaledTime += 1.0 / 60.0;
            s_time += s_timeScale / 60.0;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = s_levelLoadTime = 0f;
            s_time = s_unscaledTime = 0.0;
            frameCount = 0;
            s_timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
