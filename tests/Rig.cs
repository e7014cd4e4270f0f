using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

// Loads the example's scenes on a fresh engine state and runs frames with held input, as the host does.
static class Rig
{
    // Scene 1 (the game, returned) or 0 (the title), built but not yet run.
    public static GameScene Load(int scene = 1)
    {
        PlayerPrefs.DeleteAll();
        SceneManager.Requests.Clear();
        Application.QuitRequests = 0;
        Application.isPlaying = true;
        Application.isEditor = false;
        QualitySettings.SetQualityLevel(2);
        Input.ReleaseAll();
        Scenes.Load(scene);
        return Scenes.Game;
    }

    // The game scene after its first frames: the player spawned and standing.
    public static GameScene Play()
    {
        GameScene game = Load();
        Run(30);
        return game;
    }

    // Runs frames holding the named buttons and axes ("Vertical=1").
    public static void Run(int frames = 1, params string[] held)
    {
        Input.ReleaseAll();
        foreach (string h in held)
        {
            string[] axis = h.Split('=');
            if (axis.Length == 2) Input.SetAxis(axis[0], float.Parse(axis[1], System.Globalization.CultureInfo.InvariantCulture));
            else Input.SetButton(h, true);
        }
        for (int i = 0; i < frames; i++) FrameDriver.Frame();
    }

    // One frame with the inputs held, then one with nothing held.
    public static void Press(params string[] held)
    {
        Run(1, held);
        Run(1);
    }

    public static bool Near(Vector3 a, Vector3 b, float tolerance = 0.01f)
    {
        return (a - b).magnitude < tolerance;
    }

    public static string[] Texts { get { return GUI.Drawn.Select(d => d.Text).ToArray(); } }

    // A laser beam that builds its segments from a blank prefab; its spline is the caller's.
    public static SplineMesh Laser(string name)
    {
        GameObject segment = new GameObject("Segment");
        segment.AddComponent<MeshRenderer>().sharedMaterial = new Material(new Shader());
        SplineMesh laser = new GameObject(name).AddComponent<SplineMesh>();
        laser.MeshSegment = segment.transform;
        laser.ClearAllMeshes = false;
        return laser;
    }

    public static GameObject Trigger(string name, Vector3 position, Vector3 size)
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = size;
        return go;
    }
}
