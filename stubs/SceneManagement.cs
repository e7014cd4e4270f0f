// Stand-in for Unity's scene loading (UnityEngine.SceneManagement) and Standard Assets'
// ScreenOverlay image effect (UnityStandardAssets.ImageEffects). LoadScene only records what was
// asked, in Requests, for the host to act on; ScreenOverlay only holds its intensity.
// Left out: scene assets, asynchronous loading, the overlay's texture and blending.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static readonly List<(int Index, LoadSceneMode Mode)> Requests = new List<(int, LoadSceneMode)>();

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Requests.Add((sceneBuildIndex, mode));
        }
    }
}

namespace UnityStandardAssets.ImageEffects
{
    public class ScreenOverlay : UnityEngine.MonoBehaviour
    {
        public float intensity = 1.0f;
    }
}
