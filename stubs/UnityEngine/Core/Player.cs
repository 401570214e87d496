// Stand-in for the Unity player: the frame loop, and the host's commands that play the input device and the screen.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine.EventSystems;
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

        // Start (before a behaviour's first Update), Update, coroutines, LateUpdate, the layout, WaitForEndOfFrame,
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
            LayoutRebuilder.Rebuild();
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

        // wait SECONDS | click PATH | tap X Y | drag X1 Y1 X2 Y2 | pinch X Y D1 D2 | slide PATH VALUE | key NAME | screen | quit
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
                    // A tap on a Button or Toggle clicks it, as the event system does.
                    Vector2[] p = { new Vector2(F(1), F(2)) };
                    Selectable tapped = Target(p[0], out Transform _);
                    Pointer(TouchPhase.Began, p, new Vector2[1], true, false);
                    if ((tapped is Button || tapped is Toggle) && tapped.enabled && tapped.interactable)
                    {
                        Press(tapped);
                    }
                    Pointer(TouchPhase.Ended, p, new Vector2[1], false, true);
                    break;
                case "drag":
                    // A finger that starts on a scroll view's content scrolls it, as Unity's ScrollRect does.
                    Vector2 start = new Vector2(F(1), F(2)), end = new Vector2(F(3), F(4));
                    ScrollRect scroll = Under(start)?.GetComponentInParent<ScrollRect>();
                    Gesture(new[] { start }, new[] { end });
                    scroll?.Drag(end.y - start.y);
                    break;
                case "pinch":
                    // Two fingers on a horizontal line centred on X Y, D1 then D2 pixels apart.
                    Vector2 centre = new Vector2(F(1), F(2)), from = new Vector2(F(3) / 2f, 0f), to = new Vector2(F(4) / 2f, 0f);
                    Gesture(new[] { centre - from, centre + from }, new[] { centre - to, centre + to });
                    break;
                case "slide":
                    Slide(a[1], F(2));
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

        // One frame with the fingers (ids 0, 1, ...) at pos, and mouse button 0 where the first one is.
        static void Pointer(TouchPhase phase, Vector2[] pos, Vector2[] delta, bool down, bool up)
        {
            Input.s_Touches = pos.Select((q, i) => new Touch { fingerId = i, position = q, deltaPosition = delta[i], phase = phase }).ToArray();
            Input.s_Mouse = pos[0];
            Input.s_MouseDown = down;
            Input.s_MouseUp = up;
            Input.s_MouseHeld = !up;
            RunFrame();
            Input.s_Touches = new Touch[0];
            Input.s_MouseDown = Input.s_MouseUp = Input.s_MouseHeld = false;
        }

        // The fingers go down at from, move to to in ten frames, and are lifted there.
        static void Gesture(Vector2[] from, Vector2[] to)
        {
            const int steps = 10;
            Vector2[] delta = from.Select((f, k) => (to[k] - f) / steps).ToArray();
            Pointer(TouchPhase.Began, from, new Vector2[from.Length], true, false);
            for (int i = 1; i <= steps; i++)
            {
                Pointer(TouchPhase.Moved, from.Select((f, k) => Vector2.Lerp(f, to[k], i / (float)steps)).ToArray(), delta, false, false);
            }
            Pointer(TouchPhase.Ended, to, new Vector2[to.Length], false, true);
        }

        static IEnumerable<GameObject> Roots => GameObject.s_Scene.Where(g => !g.m_Destroyed && g.transform.m_Parent == null);

        // The element at the path that the pointer can reach: active, interactable, and the first Graphic
        // at its centre (the point returned) is its own or one of its children's; otherwise null, and why is logged.
        static Selectable Reach(string command, string path, out Vector2 point)
        {
            int slash = path.IndexOf('/');
            string rootName = slash < 0 ? path : path.Substring(0, slash);
            GameObject root = Roots.Where(g => g.name == rootName).OrderBy(g => g.activeInHierarchy ? 0 : 1).FirstOrDefault();
            Transform t = root == null ? null : slash < 0 ? root.transform : FindPath(root.transform, path.Substring(slash + 1));
            Selectable s = t == null ? null : command == "slide" ? t.GetComponent<Slider>() : (Selectable)t.GetComponent<Button>() ?? t.GetComponent<Toggle>();
            point = t is RectTransform r ? (Vector2)r.TransformPoint(r.rect.center) : Vector2.zero;
            if (s == null || !s.gameObject.activeInHierarchy || !s.enabled || !s.interactable)
            {
                Debug.LogError(command + ": no active, interactable " + (command == "slide" ? "Slider" : "Button or Toggle") + " at " + path);
                return null;
            }
            if (Target(point, out Transform hit) != s)
            {
                Debug.LogError(command + ": " + path + " is covered by " + (hit == null ? "nothing" : hit.name));
                return null;
            }
            Input.s_Touches = new[] { new Touch { fingerId = 0, position = point, phase = TouchPhase.Stationary } };
            return s;
        }

        // The Graphic that a pointer at the point reaches first, as the event system finds it.
        static Transform Under(Vector2 point)
        {
            List<RaycastResult> hits = new List<RaycastResult>();
            EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = point }, hits);
            return hits.Count > 0 ? hits[0].gameObject.transform : null;
        }

        // The element that the first Graphic at the point belongs to (it or its nearest parent with a Selectable).
        static Selectable Target(Vector2 point, out Transform hit)
        {
            hit = Under(point);
            Transform t = hit;
            while (t != null && t.GetComponent<Selectable>() == null)
            {
                t = t.m_Parent;
            }
            return t == null ? null : t.GetComponent<Selectable>();
        }

        // Raises the element's event as the event system does on a click.
        static void Press(Selectable s)
        {
            if (s is Button b)
            {
                b.onClick.Invoke();
            }
            else
            {
                ((Toggle)s).isOn = !((Toggle)s).isOn;
            }
        }

        // The pointer rests on the element for one frame (a Stationary touch: no gesture reaches the map),
        // and the element's event is raised as the event system would.
        static void Click(string path)
        {
            Selectable s = Reach("click", path, out Vector2 _);
            if (s == null)
            {
                return;
            }
            Press(s);
            RunFrame();
            Input.s_Touches = new Touch[0];
        }

        // The pointer presses the slider (its pointer-down handlers), moves its value to the target in ten
        // frames, and lets go (its pointer-up handlers).
        static void Slide(string path, float value)
        {
            Slider s = (Slider)Reach("slide", path, out Vector2 point);
            if (s == null)
            {
                return;
            }
            PointerEventData data = new PointerEventData(EventSystem.current) { position = point };
            foreach (IPointerDownHandler h in s.gameObject.GetComponents<IPointerDownHandler>())
            {
                h.OnPointerDown(data);
            }
            float from = s.value;
            for (int i = 1; i <= 10; i++)
            {
                s.value = Mathf.Lerp(from, value, i / 10f);
                RunFrame();
            }
            foreach (IPointerUpHandler h in s.gameObject.GetComponents<IPointerUpHandler>())
            {
                h.OnPointerUp(data);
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
                Vector3 scale = g.transform.lossyScale;
                if (!g.m_Destroyed && g.activeInHierarchy && scale.x * scale.y * scale.z != 0f && (g.GetComponent<Renderer>() != null || g.GetComponent<Collider>() != null) && !InCanvas(g.transform))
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
                // A texture made at run time has no name: its size stands for it.
                line += " [" + (string.IsNullOrEmpty(image.sprite.name) ? image.sprite.texture.width + "x" + image.sprite.texture.height : image.sprite.name) + "]";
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
