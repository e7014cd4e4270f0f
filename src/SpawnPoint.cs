/*
 * A checkpoint component. At Start each instance registers itself in PortalManager's shared Spawns
 * list and re-sorts that list by object name; an instance marked as the starting point becomes the
 * current spawn. When the manager's controller enters its trigger, the checkpoint saves its index
 * and scene to PlayerPrefs and becomes current. It can also put its listed cubes back at their
 * saved transforms.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnPoint : MonoBehaviour {

    #region Variables publiques
    [System.Serializable]
    public class SaveCube
    {
        public DuplicateObj Cube;
        public Transform SaveLocation;
    }

    public int SpawnScene = 1;
    public Transform SpawnLocation;
    public bool IsStartingPoint = false;
    public string Message;

    public List<SpawnPoint> Overriding;
    public List<SaveCube> SaveCubes;
    #endregion

    private void Start()
    {
        PortalManager.Instance.Spawns.Add(this);
        // Sorting by name after each registration keeps the indices stable no matter which Start
        // runs first, so a saved index still finds the same checkpoint.
        PortalManager.Instance.Spawns.Sort((i1, i2) => i1.name.CompareTo(i2.name));
        if (IsStartingPoint)
        {
            PortalManager.Instance.CurrentSpawn = this;
        }
    }

    void ActiveSpawn()
    {
        int spawnLocation = PortalManager.Instance.GetSpawnIndex(this);
        // The stored value is this checkpoint's position in the name-sorted Spawns list, not an
        // object reference.
        PlayerPrefs.SetInt("SpawnLocation", spawnLocation);
        PlayerPrefs.SetInt("SpawnScene", SpawnScene);
    }

    public void OnReset()
    {
        foreach (var cube in SaveCubes)
        {
            if (cube.Cube != null && cube.SaveLocation != null)
            {
                cube.Cube.Reset(cube.SaveLocation);
            }
        }
    }

    public void VerifyResetCube(DuplicateObj CubeToReset)
    {
        if (CubeToReset == null)
        {
            return;
        }
        // Only entries holding this exact cube are reset; if it is listed twice, it is reset once
        // for each entry.
        foreach (var cube in SaveCubes)
        {
            if (cube.Cube == CubeToReset && cube.SaveLocation != null)
            {
                cube.Cube.Reset(cube.SaveLocation);
            }
        }
    }

    private void OnTriggerEnter(Collider Other)
    {
        // Only the manager's controller object counts, and only after HasBeenSpawn is set.
        if (Other.gameObject == PortalManager.Instance.Controler.gameObject &&
            PortalManager.Instance.HasBeenSpawn)
        {
            if (PortalManager.Instance.CurrentSpawn != null)
            {
                foreach (var spawn in Overriding)
                {
                    // If the current spawn is in this checkpoint's Overriding list, entering here
                    // changes nothing, so that listed checkpoint keeps precedence.
                    if (spawn != null && spawn == PortalManager.Instance.CurrentSpawn) return;
                }
            }
            ActiveSpawn();
            // The message is shown only when the current spawn changes, so entering the current
            // checkpoint again shows nothing.
            if (PortalManager.Instance.CurrentSpawn != this)
            {
                PortalManager.Instance.DrawMessage(Message);
            }
            PortalManager.Instance.CurrentSpawn = this;
        }
    }
}
