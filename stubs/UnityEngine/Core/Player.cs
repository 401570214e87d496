// Stand-in for the Unity player: the frame loop, and the host's commands that play the input device and the screen.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Player
    {
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> s_PendingDestroy = new List<Object>();
        internal static int s_Frame;

        // Set by Application.Quit and the quit command; Run stops on it.
        public static bool QuitRequested { get; internal set; }

        // Start (before a behaviour's first Update), Update, coroutines, LateUpdate, WaitForEndOfFrame,
        // then the deferred Destroy calls; then Time.time moves on by 1/30 s.
        public static void RunFrame()
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(s_Context);
            MonoBehaviour[] list = s_Behaviours.ToArray();
            foreach (MonoBehaviour b in list)
            {
                if (!b.m_Started && Ready(b))
                {
                    b.m_Started = true;
                    if (b.Send(MonoBehaviour.kStart) is IEnumerator routine)
                    {
                        b.StartCoroutine(routine);
                    }
                }
            }
            Send(list, MonoBehaviour.kUpdate);
            Coroutine.Resume(false);
            s_Context.RunPosted();
            Send(list, MonoBehaviour.kLateUpdate);
            Coroutine.Resume(true);
            while (s_PendingDestroy.Count > 0)
            {
                Object[] pending = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object o in pending)
                {
                    if (o)
                    {
                        o.DestroyNow();
                    }
                }
            }
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            GameObject.s_Scene.RemoveAll(g => g.m_Destroyed);
            s_Frame++;
            SynchronizationContext.SetSynchronizationContext(previous);
        }

        // Unity's UnitySynchronizationContext: work posted from other threads (e.g. an async completion
        // event) runs on the main thread in the next frame, after the coroutines.
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> m_Posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => m_Posted.Enqueue((d, state));

            internal void RunPosted()
            {
                while (m_Posted.TryDequeue(out var work))
                {
                    work.Item1(work.Item2);
                }
            }
        }

        static readonly MainThreadContext s_Context = new MainThreadContext();

        static bool Ready(MonoBehaviour b) => !b.m_Destroyed && b.m_Awoken && b.m_Enabled && b.gameObject.activeInHierarchy;

        static void Send(MonoBehaviour[] list, int message)
        {
            foreach (MonoBehaviour b in list)
            {
                if (b.Msg[message] != null && b.m_Started && Ready(b))
                {
                    b.Send(message);
                }
            }
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !QuitRequested; i++)
            {
                RunFrame();
            }
        }

        // One command per line until the end of the input or a quit; then OnApplicationQuit is sent.
        public static void Run(TextReader commands)
        {
            QuitRequested = false;
            string line;
            while (!QuitRequested && (line = commands.ReadLine()) != null)
            {
                Execute(line);
            }
            if (QuitRequested)
            {
                foreach (MonoBehaviour b in s_Behaviours.ToArray())
                {
                    if (!b.m_Destroyed && b.m_Awoken)
                    {
                        b.Send(MonoBehaviour.kOnApplicationQuit);
                    }
                }
            }
        }

        // wait SECONDS | click PATH | tap X Y | drag X1 Y1 X2 Y2 | key NAME | screen | quit
        public static void Execute(string line)
        {
            string[] a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            float F(int i) => float.Parse(a[i], CultureInfo.InvariantCulture);
            // The events a command raises (a click) run on the main thread too.
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(s_Context);
            switch (a.Length == 0 ? "" : a[0])
            {
                case "":
                    break;
                case "wait":
                    RunFrames((int)Math.Round(F(1) * 30f));
                    break;
                case "click":
                    Click(line.Trim().Substring(5).Trim());
                    break;
                case "tap":
                    Vector2 p = new Vector2(F(1), F(2));
                    Pointer(TouchPhase.Began, p, Vector2.zero, true, false);
                    Pointer(TouchPhase.Ended, p, Vector2.zero, false, true);
                    break;
                case "drag":
                    Vector2 from = new Vector2(F(1), F(2)), to = new Vector2(F(3), F(4));
                    const int steps = 10;
                    Pointer(TouchPhase.Began, from, Vector2.zero, true, false);
                    for (int i = 1; i <= steps; i++)
                    {
                        Pointer(TouchPhase.Moved, Vector2.Lerp(from, to, i / (float)steps), (to - from) / steps, false, false);
                    }
                    Pointer(TouchPhase.Ended, to, Vector2.zero, false, true);
                    break;
                case "key":
                    KeyCode k = Enum.Parse<KeyCode>(a[1], true);
                    Input.s_Held.Add(k);
                    Input.s_Down.Add(k);
                    RunFrame();
                    Input.s_Held.Remove(k);
                    Input.s_Down.Clear();
                    Input.s_Up.Add(k);
                    RunFrame();
                    Input.s_Up.Clear();
                    break;
                case "screen":
                    PrintScreen();
                    break;
                case "quit":
                    QuitRequested = true;
                    break;
                default:
                    Debug.LogError("Unknown command: " + line);
                    break;
            }
            SynchronizationContext.SetSynchronizationContext(previous);
        }

        // One frame with one finger (id 0) and mouse button 0 at the same place.
        static void Pointer(TouchPhase phase, Vector2 pos, Vector2 delta, bool down, bool up)
        {
            Input.s_Touches = new[] { new Touch { fingerId = 0, position = pos, deltaPosition = delta, phase = phase } };
            Input.s_Mouse = pos;
            Input.s_MouseDown = down;
            Input.s_MouseUp = up;
            Input.s_MouseHeld = !up;
            RunFrame();
            Input.s_Touches = new Touch[0];
            Input.s_MouseDown = Input.s_MouseUp = Input.s_MouseHeld = false;
        }

        static IEnumerable<GameObject> Roots => GameObject.s_Scene.Where(g => !g.m_Destroyed && g.transform.m_Parent == null);

        // The pointer rests on the element for one frame (a Stationary touch: no gesture reaches the map),
        // and the element's event is raised as the event system would.
        static void Click(string path)
        {
            int slash = path.IndexOf('/');
            string rootName = slash < 0 ? path : path.Substring(0, slash);
            GameObject root = Roots.Where(g => g.name == rootName).OrderBy(g => g.activeInHierarchy ? 0 : 1).FirstOrDefault();
            Transform t = root == null ? null : slash < 0 ? root.transform : FindPath(root.transform, path.Substring(slash + 1));
            Selectable s = t == null ? null : (Selectable)t.GetComponent<Button>() ?? t.GetComponent<Toggle>();
            if (s == null || !s.gameObject.activeInHierarchy || !s.enabled || !s.interactable)
            {
                Debug.LogError("click: no active, interactable Button or Toggle at " + path);
                return;
            }
            Vector3 p = t.position;
            Input.s_Touches = new[] { new Touch { fingerId = 0, position = p, phase = TouchPhase.Stationary } };
            if (s is Button b)
            {
                b.onClick.Invoke();
            }
            else
            {
                ((Toggle)s).isOn = !((Toggle)s).isOn;
            }
            RunFrame();
            Input.s_Touches = new Touch[0];
        }

        // As Transform.Find, but a segment "Name#N" takes the N-th child of that name (1-based): the second of two lists.
        static Transform FindPath(Transform t, string path)
        {
            foreach (string part in path.Split('/'))
            {
                int hash = part.LastIndexOf('#');
                string name = hash < 0 ? part : part.Substring(0, hash);
                t = t.m_Children.Where(c => c.name == name).Skip(hash < 0 ? 0 : int.Parse(part.Substring(hash + 1)) - 1).FirstOrDefault();
                if (t == null)
                {
                    return null;
                }
            }
            return t;
        }

        static bool InCanvas(Transform t) => t != null && (t.gameObject.GetComponent<Canvas>() != null || InCanvas(t.m_Parent));

        // "ui" lines: the active objects under each top canvas, indented, with Text texts and Image sprite
        // names; a "camera" line; "map" lines: active objects with a Renderer or Collider, outside canvases,
        // whose position projects onto the screen.
        static void PrintScreen()
        {
            foreach (GameObject g in GameObject.s_Scene.ToArray())
            {
                if (!g.m_Destroyed && g.activeInHierarchy && g.GetComponent<Canvas>() != null && !InCanvas(g.transform.m_Parent))
                {
                    PrintUI(g, 0);
                }
            }
            Camera cam = Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);
            if (cam == null)
            {
                Console.Out.WriteLine("camera none");
                return;
            }
            Console.Out.WriteLine("camera " + cam.name + " " + cam.transform.position + " " + cam.transform.eulerAngles);
            foreach (GameObject g in GameObject.s_Scene.ToArray())
            {
                if (!g.m_Destroyed && g.activeInHierarchy && (g.GetComponent<Renderer>() != null || g.GetComponent<Collider>() != null) && !InCanvas(g.transform))
                {
                    Vector3 s = cam.WorldToScreenPoint(g.transform.position);
                    if (s.z > 0f && s.x >= 0f && s.x <= Screen.width && s.y >= 0f && s.y <= Screen.height)
                    {
                        Console.Out.WriteLine("map " + g.name + " " + s.ToString("F0"));
                    }
                }
            }
        }

        static void PrintUI(GameObject g, int depth)
        {
            string line = "ui " + new string(' ', 2 * depth) + g.name;
            Text text = g.GetComponent<Text>();
            if (text != null && text.enabled)
            {
                line += " \"" + text.text.Replace("\n", "\\n") + "\"";
            }
            Image image = g.GetComponent<Image>();
            if (image != null && image.enabled && image.sprite != null)
            {
                line += " [" + image.sprite.name + "]";
            }
            Console.Out.WriteLine(line);
            foreach (Transform c in g.transform.m_Children)
            {
                if (c.gameObject.m_Active)
                {
                    PrintUI(c.gameObject, depth + 1);
                }
            }
        }
    }
}
