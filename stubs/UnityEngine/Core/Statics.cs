// Stand-in for Unity's static services: Time, Input, Screen, Application, Debug, Cursor, GUI, Random.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    // A fixed 1/30 s per frame, so runs are repeatable.
    public static class Time
    {
        internal const float k_Step = 1f / 30f;

        public static float time => (float)(Player.s_Frame / 30.0);
        public static float deltaTime => k_Step;
        public static float smoothDeltaTime => k_Step;
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        Space = 32,
        D = 100,
        Delete = 127,
        LeftShift = 304,
        LeftControl = 306
    }

    // Set by the Player's commands, frame by frame.
    public static class Input
    {
        internal static Touch[] s_Touches = new Touch[0];
        internal static Vector3 s_Mouse;
        internal static bool s_MouseHeld, s_MouseDown, s_MouseUp;
        internal static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();

        public static Touch[] touches => (Touch[])s_Touches.Clone();
        public static int touchCount => s_Touches.Length;
        public static Vector3 mousePosition => s_Mouse;

        public static bool GetMouseButton(int button) => button == 0 && s_MouseHeld;
        public static bool GetMouseButtonDown(int button) => button == 0 && s_MouseDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && s_MouseUp;
        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static float GetAxis(string axisName) => 0f;
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Application
    {
        public static string dataPath => Path.Combine(Directory.GetCurrentDirectory(), "Assets");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        // Ends the Player's loop.
        public static void Quit()
        {
            Player.QuitRequested = true;
        }
    }

    // One line per call on standard output; warnings and errors carry a prefix a test can look for.
    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(Text(message));
        public static void LogWarning(object message) => Console.Out.WriteLine("WARNING: " + Text(message));
        public static void LogError(object message) => Console.Out.WriteLine("ERROR: " + Text(message));

        public static void Break()
        {
        }

        // An exception thrown by a message or a coroutine, logged as Unity does, and the frame goes on.
        internal static void LogException(Exception e) => Console.Out.WriteLine("EXCEPTION: " + e);

        static string Text(object message) => message == null ? "Null" : message.ToString();
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class GUI
    {
        public static void DrawTexture(Rect position, Texture image)
        {
        }
    }

    // Seeded, so runs are repeatable.
    public static class Random
    {
        static readonly System.Random s_Random = new System.Random(1);

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)s_Random.NextDouble() * (maxInclusive - minInclusive);
    }
}
