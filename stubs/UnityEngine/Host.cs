// The host's side of the headless engine (stand-in only, not Unity API): registers scenes, runs frames, presses keys,
// finds objects, reports errors and resets for a new boot.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Host
    {
        // Build index = order of registration; loading the scene calls build, and every root object created meanwhile
        // belongs to it. The first Frame loads build index 0 when nothing was loaded.
        public static void RegisterScene(string name, Action build) { Engine.RegisterScene(name, build); }

        // One frame of 1/60 s: pending loads, Start of new scripts, FixedUpdate, Update, coroutines, Invoke timers,
        // LateUpdate, WaitForEndOfFrame coroutines, destroys, pending scene loads; then pressed keys are released.
        public static void Frame() { Engine.Frame(); }

        // Frames for that many seconds of game time (stops early once the application quits).
        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / Time.FrameLength);
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        // The key is down during the next frame.
        public static void PressKey(KeyCode key) { Input.Press(key); }

        // Sends OnApplicationPause(paused) to the scripts, as when the app goes to or comes back from the background.
        public static void SetPaused(bool paused) { Engine.SendToAll("OnApplicationPause", paused); }

        // A prefab: a root object kept outside every scene (as a prefab asset is). It and its children are never active
        // in the hierarchy, so their scripts get no Awake or Update and Find does not see them; Instantiate copies it into
        // the scene as an active object. Scene loads keep it; Reset destroys it.
        public static GameObject NewPrefab(string name) { return Engine.NewPrefab(name); }

        // An object active in the hierarchy, by name or by path "a/b/c" (matched on the trailing names), hierarchy order;
        // the first that accept takes, when given.
        public static GameObject Find(string nameOrPath, Func<GameObject, bool> accept = null) { return Engine.Find(nameOrPath, accept); }

        // Every live root object in hierarchy order: scenes in load order, then the DontDestroyOnLoad ones.
        public static IEnumerable<GameObject> Roots() { return Engine.Roots(); }

        public static bool QuitRequested { get { return Engine.s_quitRequested; } }

        // Exceptions thrown by game callbacks: each was caught and logged; the engine went on.
        public static List<Exception> Errors { get { return Engine.s_errors; } }

        // For a new boot in the same process: destroys every object, forgets scenes, time to 0, input and errors
        // cleared, PlayerPrefs read again from the current GAME_DATA_DIR. Registered scene builders stay.
        public static void Reset() { Engine.Reset(); }
    }
}
