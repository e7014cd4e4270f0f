// Stand-in for Unity's input (UnityEngine.Input) and for Standard Assets' CrossPlatformInputManager
// (UnityStandardAssets.CrossPlatformInput), which reads the same input as on a desktop. The host
// feeds the axes, buttons and keys held for the coming frame (SetAxis, SetButton, SetKey,
// ReleaseAll); a button or key is "down" only on the frame its press starts. Left out: devices,
// the input manager's settings (axis smoothing, gravity, dead zones), touch and virtual controls.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, O = 111, P = 112, R = 114, T = 116 }

    public static class Input
    {
        static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        static HashSet<string> Held = new HashSet<string>(), HeldLastFrame = new HashSet<string>();

        public static void SetAxis(string axisName, float value) { Axes[axisName] = value; }

        public static void SetButton(string buttonName, bool held)
        {
            if (held) Held.Add(buttonName); else Held.Remove(buttonName);
        }

        public static void SetKey(KeyCode key, bool held) { SetButton("KeyCode." + key, held); }

        public static void ReleaseAll()
        {
            Axes.Clear();
            Held.Clear();
        }

        public static float GetAxis(string axisName) { return Axes.TryGetValue(axisName, out float v) ? v : 0; }
        public static bool GetButton(string buttonName) { return Held.Contains(buttonName); }
        public static bool GetButtonDown(string buttonName) { return Held.Contains(buttonName) && !HeldLastFrame.Contains(buttonName); }
        public static bool GetKeyDown(KeyCode key) { return GetButtonDown("KeyCode." + key); }

        internal static void EndFrame() { HeldLastFrame = new HashSet<string>(Held); }
    }
}

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        public static float GetAxis(string name) { return UnityEngine.Input.GetAxis(name); }
        public static bool GetButton(string name) { return UnityEngine.Input.GetButton(name); }
        public static bool GetButtonDown(string name) { return UnityEngine.Input.GetButtonDown(name); }
    }
}
