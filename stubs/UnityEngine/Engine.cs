// Stand-in for the game engine: the frame loop, time, input, logging and the screen print.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>(host) The engine's own part: the scene, the frames and the screen.</summary>
    public static class Engine
    {
        internal const float FrameTime = 1 / 60f;
        internal static List<GameObject> roots = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> routines = new List<Coroutine>();
        internal static List<Object> destroyQueue = new List<Object>();
        internal static int frame;

        public static bool QuitRequested { get; internal set; }
        public static IList<GameObject> Roots { get { return roots.AsReadOnly(); } }

        /// <summary>Empties the scene and starts time again from 0.</summary>
        public static void Reset()
        {
            roots.Clear(); behaviours.Clear(); routines.Clear(); destroyQueue.Clear();
            frame = 0;
            Time.time = 0;
            QuitRequested = false;
            Input.Reset();
        }

        internal static IEnumerable<GameObject> Everything()
        {
            return roots.ToList().SelectMany(Tree);
        }

        static IEnumerable<GameObject> Tree(GameObject g)
        {
            return new[] { g }.Concat(g.transform.Cast<Transform>().SelectMany(t => Tree(t.gameObject)));
        }

        static bool Live(MonoBehaviour b) { return !b.pending && b.gameObject.activeInHierarchy; }

        /// <summary>New behaviours' Start, every Update, routines whose wait is over, the frame's Destroy calls; then time moves on.</summary>
        public static void RunFrame()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour b in behaviours.ToList().Where(b => !b.started && Live(b)))
                {
                    b.started = any = true;
                    Call(b, "Start");
                }
            }
            foreach (MonoBehaviour b in behaviours.ToList().Where(b => b.started && Live(b)))
                Call(b, "Update");
            foreach (Coroutine c in routines.ToList().Where(c => c.Ready))
                c.Step();
            foreach (Object o in destroyQueue.ToList()) Object.DestroyImmediate(o);
            destroyQueue.Clear();
            behaviours.RemoveAll(b => b.destroyed);
            routines.RemoveAll(c => c.done || c.owner.destroyed);
            Input.EndFrame();
            frame++;
            Time.time += FrameTime;
        }

        /// <summary>Runs frames for that span of game time, or until Quit.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1e-3));
            for (int i = 0; i < frames && !QuitRequested; i++) RunFrame();
        }

        internal static void Call(MonoBehaviour b, string method)
        {
            for (Type t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(b, null); }
                catch (TargetInvocationException e) { Console.WriteLine(e.InnerException); }
                return;
            }
        }

        /// <summary>The tree from that object, one object a line, with what a person would see of it.</summary>
        public static string Show(GameObject root)
        {
            var sb = new StringBuilder();
            Show(sb, root, 0);
            return sb.ToString();
        }

        static void Show(StringBuilder sb, GameObject g, int depth)
        {
            sb.Append(' ', depth * 2).Append(g.name);
            if (!g.activeSelf) sb.Append(" [inactive]");
            foreach (Component c in g.components)
            {
                if (c is Image i) sb.Append(" image ").Append(i.color).Append(i.sprite == null ? " no sprite" : $" sprite {i.sprite.texture.width}x{i.sprite.texture.height}");
                else if (c is TMP_Text text) sb.Append($" text \"{text.text.Replace("\r\n", " / ")}\"");
                else if (c is TMP_InputField field) sb.Append($" input \"{field.text}\"");
                else if (c is Button b) sb.Append(b.interactable ? " button" : " button (disabled)");
                else if (c is Toggle toggle) sb.Append(toggle.isOn ? " toggle on" : " toggle off").Append(toggle.interactable ? "" : " (disabled)");
                else if (c is Slider s) sb.Append($" slider {s.value:0.###}");
                else if (c is MeshRenderer r)
                {
                    Texture2D tex = r.material.GetTexture("_MainTex");
                    sb.Append(r.enabled ? " renderer" : " renderer (disabled)")
                      .Append(tex == null ? " no texture" : $" texture {tex.width}x{tex.height} first pixel {tex.FirstPixel()}")
                      .Append(" scale ").Append(r.material.mainTextureScale);
                }
            }
            Transform t = g.transform;
            if (g.GetComponent<Camera>() != null || g.GetComponentsInChildren<MeshRenderer>(true).Length > 0)
                sb.Append(" at ").Append(t.position).Append(" rotation ").Append(t.rotation).Append(" scale ").Append(t.localScale);
            sb.AppendLine();
            foreach (Transform child in t) Show(sb, child.gameObject, depth + 1);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Always one 60th of a second, where Unity gives the real time since the last frame.
        /// </summary>
        public static float deltaTime { get { return Engine.FrameTime; } }
    }

    public static class Application
    {
        public static bool isMobilePlatform { get { return false; } }
        /// <summary>
        /// Only sets the flag, on which Run stops, where Unity closes the application.
        /// </summary>
        public static void Quit() { Engine.QuitRequested = true; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    /// <summary>
    /// Six keys only, with numbers of their own; Unity's KeyCode has many more, with other values.
    /// </summary>
    public enum KeyCode { A, D, W, S, Q, E }

    public static class Input
    {
        static HashSet<int> held = new HashSet<int>(), down = new HashSet<int>(), up = new HashSet<int>();
        static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static Vector3 position, moved;
        static float wheel;

        public static bool GetMouseButtonDown(int button) { return down.Contains(button); }
        public static bool GetMouseButtonUp(int button) { return up.Contains(button); }
        public static bool GetMouseButton(int button) { return held.Contains(button); }
        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
        public static Vector3 mousePosition { get { return position; } }

        /// <summary>"Mouse X" / "Mouse Y": the pointer's movement in this frame times 0.1; "Mouse ScrollWheel": the wheel's turn.</summary>
        public static float GetAxis(string axis)
        {
            switch (axis)
            {
                case "Mouse X": return moved.x * 0.1f;
                case "Mouse Y": return moved.y * 0.1f;
                case "Mouse ScrollWheel": return wheel;
                // An axis that is not defined gives 0 in this stub, unlike Unity, which throws.
                default: return 0;
            }
        }

        // (host) what the person does; it holds for the next frame.
        public static void SetMouseButton(int button, bool pressed)
        {
            if (pressed && held.Add(button)) down.Add(button);
            if (!pressed && held.Remove(button)) up.Add(button);
        }

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed) keys.Add(key); else keys.Remove(key);
        }

        public static void MoveMouse(Vector3 to)
        {
            moved = moved + (to - position);
            position = to;
        }

        public static void Scroll(float turn) { wheel += turn; }

        internal static void EndFrame()
        {
            down.Clear(); up.Clear();
            moved = new Vector3(0, 0, 0);
            wheel = 0;
        }

        internal static void Reset()
        {
            EndFrame();
            held.Clear(); keys.Clear();
            position = new Vector3(0, 0, 0);
        }
    }
}
