// Stand-in for Unity's player loop (UnityEngine): the one piece no script calls. It keeps the live
// objects and sends them Unity's messages by name, private ones too, only to enabled scripts on
// active objects: Awake for all before any Start, Start once before a script's first Update, then
// each frame the fixed steps (FixedUpdate and the physics step), Update, LateUpdate, each enabled
// camera's OnPreCull/OnPreRender/OnPostRender/OnRenderImage, and OnGUI. With
// Application.isPlaying false (edit mode) only [ExecuteInEditMode] scripts get messages and physics
// does not step. Left out: coroutines, Invoke, OnEnable/OnDisable, script execution order settings.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class FrameDriver
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> Methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly RenderTexture Source = new RenderTexture(), Destination = new RenderTexture();
        static float FixedTime;

        static MethodInfo Find(Type type, string name, int argCount)
        {
            if (Methods.TryGetValue((type, name, argCount), out MethodInfo found)) return found;
            for (Type t = type; found == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == argCount) { found = m; break; }
            return Methods[(type, name, argCount)] = found;
        }

        // A script on an active object, allowed in the current mode; Awake ignores enabled.
        static bool Live(Component c)
        {
            return c is MonoBehaviour && !c.destroyed && c.gameObject.activeInHierarchy
                && (Application.isPlaying || c.GetType().IsDefined(typeof(ExecuteInEditMode), true));
        }

        static bool Runs(Component c) { return Live(c) && ((Behaviour)c).enabled; }

        static void Call(Component c, string message, object[] args)
        {
            MethodInfo m = Find(c.GetType(), message, args.Length);
            if (m == null) return;
            try
            {
                m.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        internal static void SendTo(GameObject go, string message, params object[] args)
        {
            foreach (Component c in go.components.ToArray())
                if (Runs(c)) Call(c, message, args);
        }

        static void SendAll(string message)
        {
            foreach (GameObject go in GameObject.Live.ToArray()) SendTo(go, message);
        }

        // Awake on every script of the active objects that has not had it, then Start on those
        // that have not started; objects made during this get theirs too.
        public static void Awaken()
        {
            for (bool again = true; again;)
            {
                again = false;
                foreach (GameObject go in GameObject.Live.ToArray())
                    foreach (Component c in go.components.ToArray())
                        if (!c.awoken && Live(c))
                        {
                            c.awoken = again = true;
                            Call(c, "Awake", new object[0]);
                        }
            }
            foreach (GameObject go in GameObject.Live.ToArray())
                foreach (Component c in go.components.ToArray())
                    if (c.awoken && !c.started && Runs(c))
                    {
                        c.started = true;
                        Call(c, "Start", new object[0]);
                    }
        }

        public static void Frame(float deltaTime = 0.02f)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.timeSinceLevelLoad += deltaTime;
            Awaken();
            if (Application.isPlaying)
            {
                for (FixedTime += deltaTime; FixedTime >= Time.fixedDeltaTime - 1e-5f; FixedTime -= Time.fixedDeltaTime)
                {
                    Time.deltaTime = Time.fixedDeltaTime;
                    SendAll("FixedUpdate");
                    Physics.Simulate(Time.fixedDeltaTime);
                }
                Time.deltaTime = deltaTime;
            }
            SendAll("Update");
            SendAll("LateUpdate");
            foreach (GameObject go in GameObject.Live.ToArray())
            {
                Camera cam = go.GetComponent<Camera>();
                if (cam == null || !cam.enabled || !go.activeInHierarchy) continue;
                cam.Render();
                SendTo(go, "OnRenderImage", Source, Destination);
            }
            GUI.Drawn.Clear();
            SendAll("OnGUI");
            Input.EndFrame();
        }

        // Destroys every live object, as loading a new scene does.
        public static void Unload()
        {
            foreach (GameObject go in GameObject.Live.ToArray())
                if (go) Object.DestroyImmediate(go);
            Physics.Forget();
            Time.timeSinceLevelLoad = 0;
        }
    }
}
