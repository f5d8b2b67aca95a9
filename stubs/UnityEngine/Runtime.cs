// Stand-in for the Unity engine, written for this project: time, input, screen, application, log and cursor.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Unity smooths this over recent frames, but this stub returns deltaTime unchanged.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float timeScale = 1f;

        internal static void Reset()
        {
            time = unscaledTime = deltaTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
        }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            unscaledTime += dt;
            time += deltaTime;
        }
    }

    /// <summary>Axes, buttons and keys share one table of held values that the host sets for each frame.</summary>
    public static class Input
    {
        static readonly Dictionary<string, float> held = new Dictionary<string, float>();
        static readonly HashSet<string> pressed = new HashSet<string>();

        internal static void Reset()
        {
            held.Clear();
            pressed.Clear();
        }

        internal static void Set(string name, float value, bool down)
        {
            held[name] = value;
            if (down && value != 0) pressed.Add(name);
        }

        internal static void EndFrame() { pressed.Clear(); }

        public static float GetAxis(string axisName)
        {
            float value;
            return held.TryGetValue(axisName, out value) ? value : 0f;
        }

        /// <summary>
        /// This stub returns only -1, 0 or 1, the sign of the held value, while Unity's raw axis
        /// keeps fractional values from analog devices.
        /// </summary>
        public static float GetAxisRaw(string axisName) { return Math.Sign(GetAxis(axisName)); }
        public static bool GetButtonDown(string buttonName) { return pressed.Contains(buttonName); }
        public static bool GetKey(KeyCode key) { return GetAxis(key.ToString()) != 0; }
        public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key.ToString()); }
    }

    public enum KeyCode { None, UpArrow, DownArrow, U }

    public static class Screen
    {
        /// <summary>
        /// This stub fixes the size at 1920 by 1080, while Unity reports the real screen size.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public static class Application
    {
        /// <summary>Tells the host to stop.</summary>
        public static void Quit() { Engine.QuitRequested = true; }
    }

    public static class Debug
    {
        public static void LogError(object message) { Console.Error.WriteLine(message); }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState;
    }
}
