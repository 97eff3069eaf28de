/*
 * Stand-in for the Unity engine's value types, static services and enums (Time, Input, Cursor,
 * Mathf, Vector2, Color, KeyCode and the like): the members the plug-in calls, with the engine's
 * numbers where it has them.
 */
using System;

namespace UnityEngine
{
    /// <summary>
    /// Only RunFrame sets this, to whatever the caller passes, so it reads 0 before the first
    /// frame; Unity measures the real time since the previous frame.
    /// </summary>
    public static class Time
    {
        /// <summary>Set by EngineLoop.RunFrame.</summary>
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            return EngineLoop.Pressed.Contains(key);
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
    }

    public enum KeyCode
    {
        None = 0,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        F13 = 294,
        F14 = 295,
        F15 = 296,
    }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideAndDontSave = 61,
    }

    public enum FindObjectsInactive
    {
        Exclude = 0,
        Include = 1,
    }

    public enum FindObjectsSortMode
    {
        None = 0,
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
    }

    public enum TextAnchor
    {
        MiddleCenter = 4,
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);

        public static Vector2 operator -(Vector2 v)
        {
            return new Vector2(-v.x, -v.y);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float Round(float f)
        {
            return (float)Math.Round(f);
        }

        /// <summary>Halves go to the even neighbour, as in the engine.</summary>
        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f);
        }

        public static float Max(float a, float b)
        {
            return a > b ? a : b;
        }
    }
}
