// A plain stand-in for the Unity engine, not Unity's code: frame time, input, keys and the log.
// Player sets what they read.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Input
    {
        /// <summary>
        /// Button names that go down, and KeyCodes and mouse buttons that go up, in this frame.
        /// </summary>
        internal static readonly HashSet<object> ThisFrame = new HashSet<object>();

        public static bool GetButtonDown(string buttonName) => ThisFrame.Contains(buttonName);

        public static bool GetKeyUp(KeyCode key) => ThisFrame.Contains(key);

        public static bool GetMouseButtonUp(int button) => ThisFrame.Contains(button);
    }

    public enum KeyCode
    {
        Space = 32
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }
}
