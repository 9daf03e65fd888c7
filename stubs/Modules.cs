// A plain stand-in for Unity's value types and modules (particles, gizmos, IMGUI), not part of the game.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }
    public enum TextureFormat { RGBA32 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear }

    public struct Vector3(float x, float y, float z)
    {
        public float x = x, y = y, z = z;

        /// <summary>
        /// A zero vector gives NaN components here, unlike Unity, which returns a zero vector when
        /// the length is too small.
        /// </summary>
        public Vector3 normalized => this * (1f / MathF.Sqrt(x * x + y * y + z * z));
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion(float x, float y, float z, float w)
    {
        public float x = x, y = y, z = z, w = w;

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);
        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 axis = new Vector3(q.x, q.y, q.z);
            Vector3 twice = Vector3.Cross(axis, v) * 2f;
            return v + twice * q.w + Vector3.Cross(axis, twice);
        }

        // Unity turns about z, then x, then y.
        public static Quaternion Euler(float x, float y, float z) => Turn(0f, 1f, 0f, y) * Turn(1f, 0f, 0f, x) * Turn(0f, 0f, 1f, z);

        static Quaternion Turn(float x, float y, float z, float degrees)
        {
            float half = degrees * MathF.PI / 360f;
            return new Quaternion(x * MathF.Sin(half), y * MathF.Sin(half), z * MathF.Sin(half), MathF.Cos(half));
        }

        // The rotation whose axes are right, up and forward, read off as a rotation matrix.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 f = forward.normalized, r = Vector3.Cross(upwards, f).normalized, u = Vector3.Cross(f, r);
            float trace = r.x + u.y + f.z;
            if (trace > 0f)
            {
                float s = MathF.Sqrt(trace + 1f) * 2f;
                return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4f);
            }

            if (r.x > u.y && r.x > f.z)
            {
                float s = MathF.Sqrt(1f + r.x - u.y - f.z) * 2f;
                return new Quaternion(s / 4f, (r.y + u.x) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }

            if (u.y > f.z)
            {
                float s = MathF.Sqrt(1f + u.y - r.x - f.z) * 2f;
                return new Quaternion((r.y + u.x) / s, s / 4f, (u.z + f.y) / s, (f.x - r.z) / s);
            }

            float t = MathF.Sqrt(1f + f.z - r.x - u.y) * 2f;
            return new Quaternion((f.x + r.z) / t, (u.z + f.y) / t, t / 4f, (r.y - u.x) / t);
        }
    }

    public struct Color(float r, float g, float b, float a)
    {
        public float r = r, g = g, b = b, a = a;

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color green => new Color(0f, 1f, 0f, 1f);
        public static Color red => new Color(1f, 0f, 0f, 1f);

        public static Color Lerp(Color from, Color to, float t)
        {
            t = Mathf.Clamp(t, 0f, 1f);
            return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
        }

        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct Rect(float x, float y, float width, float height)
    {
        public float x = x, y = y, width = width, height = height;
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
        public static int Clamp(int value, int min, int max) => Math.Max(min, Math.Min(max, value));
        public static int RoundToInt(float f) => (int)MathF.Round(f);
    }

    public static class Random
    {
        static readonly System.Random generator = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => generator.Next(minInclusive, maxExclusive);
        /// <summary>
        /// NextSingle stays below 1, so this never returns maxInclusive, unlike Unity, whose float
        /// Range can return the maximum.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + generator.NextSingle() * (maxInclusive - minInclusive);
    }

    public class Camera : Component
    {
        /// <summary>
        /// The first Camera found counts as main here, unlike Unity, which takes the first enabled
        /// camera tagged MainCamera.
        /// </summary>
        public static Camera main => FindFirstObjectByType<Camera>();
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play(bool withChildren) => SetPlaying(withChildren, true);
        /// <summary>
        /// Stop ignores stopBehavior, and Play and Stop only flip isPlaying on this system or its
        /// children; unlike Unity, no particle is ever emitted or cleared.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => SetPlaying(withChildren, false);

        void SetPlaying(bool withChildren, bool playing)
        {
            foreach (ParticleSystem system in withChildren ? gameObject.GetComponentsInChildren<ParticleSystem>(true) : new[] { this })
            {
                system.isPlaying = playing;
            }
        }
    }

    public static class Gizmos
    {
        public static Color color;
        public static readonly List<(Color color, Vector3 from, Vector3 to)> lines = new List<(Color, Vector3, Vector3)>();
        public static void DrawLine(Vector3 from, Vector3 to) => lines.Add((color, from, to));
    }

    public class Texture2D : Object
    {
        readonly int width;
        readonly Color[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;

        // There is no graphics card here to upload to: the pixels stay where SetPixel put them.
        public void Apply()
        {
        }
    }

    public static class Screen
    {
        // The size of the host's window.
        public static int width => 1920;
        public static int height => 1080;
    }

    public class GUIStyleState
    {
        public Texture2D background;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState(), onNormal = new GUIStyleState();

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            normal.background = other.normal.background;
            onNormal.background = other.onNormal.background;
        }
    }

    public class GUISkin
    {
        public GUIStyle window = new GUIStyle();
    }

    // Keeps what the last frame drew, for the host to show; a button is pressed in the frame after the host clicks its caption.
    public static class GUI
    {
        public delegate void WindowFunction(int id);
        public static readonly GUISkin skin = new GUISkin();
        public static readonly List<string> drawn = new List<string>();
        public static string clicked;

        public static void ModalWindow(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            drawn.Add(text);
            func(id);
        }
    }

    public static class GUILayout
    {
        public static void Label(string text) => GUI.drawn.Add(text);

        public static bool Button(string text)
        {
            GUI.drawn.Add($"[{text}]");
            return GUI.clicked == text;
        }

        // Layout only places the controls on a screen, which the host prints as a list.
        public static void FlexibleSpace()
        {
        }

        public static void BeginHorizontal()
        {
        }

        public static void EndHorizontal()
        {
        }
    }
}
