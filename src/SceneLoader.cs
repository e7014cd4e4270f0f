using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour {

    // Use this for initialization
    void Awake() {
        // Scene at build index 2 is added alongside this one rather than replacing it.
        SceneManager.LoadScene(2, LoadSceneMode.Additive);
    }
}
