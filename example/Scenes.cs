// The host's part: builds the two scenes the scripts expect, wired as a Unity scene would hold
// them (scene 0 the title, scene 1 the game), with blank placeholder materials, textures, sounds
// and fonts.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// References to the objects BuildGame wires up. Of these, Program reads only Player, to print
/// where the player stands.
/// </summary>
public class GameScene
{
    public FPSControler Player;
    public PortalManager Manager;
    public Camera OtherCam;
    public PortalLocation PortalA, PortalB;
    public SpawnPoint Checkpoint;
    public DuplicateObj Cube;
    public PushPlate Plate;
    public ClosingDoor Door;
}

public static class Scenes
{
    // The game scene last built, for the host's printout.
    public static GameScene Game;

    /// <summary>
    /// FrameDriver.Unload destroys every live object first, so the previous scene's scripts get no
    /// more messages. Game goes back to null so the title scene prints no player position. Index 0
    /// builds the title menu and any other index builds the game scene. Nothing here runs Awake or
    /// Start; the next FrameDriver.Frame does that.
    /// </summary>
    public static void Load(int index)
    {
        FrameDriver.Unload();
        Game = null;
        if (index == 0)
            new GameObject("Menu").AddComponent<IntroMenu>().TextFont = new Font { name = "Text" };
        else
            Game = BuildGame();
    }

    /// <summary>
    /// A placeholder that holds only a name. The GUI stub records a drawn texture by this name, so
    /// the printout shows which texture was drawn.
    /// </summary>
    static T Asset<T>(string name) where T : Object, new()
    {
        return new T { name = name };
    }

    static Material Mat(string name)
    {
        return new Material(Asset<Shader>(name)) { name = name };
    }

    /// <summary>
    /// Passing false to SetParent keeps the local pose, so localPosition is measured from the
    /// parent.
    /// </summary>
    static GameObject Child(string name, Transform parent, Vector3 localPosition)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    /// <summary>
    /// With no parent the position is in world space. Each box gets its own material, named after
    /// the box.
    /// </summary>
    static GameObject Box(string name, Vector3 position, Vector3 scale, Transform parent = null)
    {
        GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        go.name = name;
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        go.transform.localScale = scale;
        go.GetComponent<MeshRenderer>().sharedMaterial = Mat(name);
        return go;
    }

    // A portal at floor level whose player side is its local -x, with a wall behind it.
    static PortalLocation Portal(string name, Vector3 position, float yaw)
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        // Yaw 0 leaves local -x as world -x, so PortalA faces back toward the start at x 0. At yaw
        // -90 local -x becomes world (0, 0, -1), so PortalB faces toward the checkpoint, and its
        // wall at local (0.6, 2, 0) lands at world (0, 2, 12.6).
        go.transform.rotation = Quaternion.Euler(0, yaw, 0);
        Child("PortalLocation", go.transform, new Vector3(0, 1.75f, 0));
        Child("PortalMask", go.transform, new Vector3(0, 1.75f, 0)).AddComponent<MeshRenderer>().sharedMaterial = Mat("PortalMask");
        Box(name + "Wall", new Vector3(0.6f, 2, 0), new Vector3(0.2f, 4, 3), go.transform);
        return go.AddComponent<PortalLocation>();
    }

    static SpawnPoint Spawn(string name, Vector3 position, float yaw, string message)
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        go.transform.rotation = Quaternion.Euler(0, yaw, 0);
        SpawnPoint spawn = go.AddComponent<SpawnPoint>();
        spawn.Message = message;
        // The spawn starts with empty Overriding and SaveCubes lists rather than none.
        spawn.Overriding = new List<SpawnPoint>();
        spawn.SaveCubes = new List<SpawnPoint.SaveCube>();
        return spawn;
    }

    static GameScene BuildGame()
    {
        GameScene scene = new GameScene();
        // Scaled 40 by 1 by 40 at y -0.5, the floor's top face is at y 0 and it reaches 20 units
        // each way from the origin.
        Box("Floor", new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40));

        // The player stands on a layer of its own, so its casts with mask 1 << 0 see only the world.
        GameObject player = new GameObject("Player");
        player.layer = 8;
        // This is the same position as Spawn0, so the player starts on the starting spawn.
        player.transform.position = new Vector3(0, 2, 0);
        scene.Player = player.AddComponent<FPSControler>();
        scene.Player.FootStepsSfx = new[] { Asset<AudioClip>("Step1"), Asset<AudioClip>("Step2") };
        scene.Player.JumpSound = Asset<AudioClip>("Jump");
        scene.Player.LandSound = Asset<AudioClip>("Land");
        scene.Player.CubePickSound = Asset<AudioClip>("CubePick");
        scene.Player.CubeDropSound = Asset<AudioClip>("CubeDrop");
        scene.Player.CubeCantPlaceSound = Asset<AudioClip>("CubeCantPlace");
        scene.Player.TargetTexture = Asset<Texture>("Crosshair");
        player.AddComponent<AudioSource>();
        player.AddComponent<AudioSource>();
        CapsuleCollider capsule = player.AddComponent<CapsuleCollider>();
        capsule.radius = 0.25f;
        player.AddComponent<Rigidbody>().isKinematic = true;
        Child("HandLocation", player.transform, new Vector3(0, 0.5f, 1.1f));

        GameObject view = Child("FirstPersonCharacter", player.transform, new Vector3(0, 0.6f, 0));
        view.AddComponent<Camera>();
        view.AddComponent<ScreenOverlay>();
        foreach (string track in new[] { "Music0", "Music1" })
            view.AddComponent<AudioSource>().clip = Asset<AudioClip>(track);

        // The frame driver renders only enabled cameras, so this one stays out of the frame loop
        // until a script enables or renders it.
        GameObject other = new GameObject("OtherCamera");
        scene.OtherCam = other.AddComponent<Camera>();
        scene.OtherCam.enabled = false;
        PortalCam portalCam = other.AddComponent<PortalCam>();
        portalCam.MainCamera = view.transform;
        portalCam.Mats = new List<Material> { Mat("World") };

        // The manager sits on the view object, beside its enabled Camera. The frame driver sends
        // OnRenderImage only to objects that carry an enabled camera.
        PortalManager manager = scene.Manager = view.AddComponent<PortalManager>();
        manager.Controler = scene.Player;
        manager.OtherCam = scene.OtherCam;
        manager.FinalPost = Mat("FinalPost");
        manager.ClearZBuff = Mat("ClearZBuff");
        manager.PortalMaskIncr = Mat("PortalMaskIncr");
        manager.PortalMaskDec = Mat("PortalMaskDec");
        manager.PortalDisplayShader = Asset<Shader>("PortalDisplay");
        manager.PortalDisplay2Shader = Asset<Shader>("PortalDisplay2");
        manager.StrokeTexture = Asset<Texture>("Strokes");
        manager.BlankTexture = Asset<Texture>("Blank");
        manager.GUIEuclidBack = Asset<Texture>("EuclidBack");
        manager.TextFont = Asset<Font>("Text");
        manager.EuclidTextFont = Asset<Font>("EuclidText");
        manager.MusicMixer = Asset<AudioMixer>("Music");
        manager.SfxMixer = Asset<AudioMixer>("Sfx");
        manager.EuclidMumbleSound = Asset<AudioClip>("Mumble");
        manager.ResetKillSound = Asset<AudioClip>("ResetKill");
        manager.ResetManualSound = Asset<AudioClip>("ResetManual");
        manager.ResetCubeSound = Asset<AudioClip>("ResetCube");

        // Walking into A (ahead of the start) comes out of B, turned a quarter.
        scene.PortalA = Portal("PortalA", new Vector3(6, 0, 0), 0);
        scene.PortalB = Portal("PortalB", new Vector3(0, 0, 12), -90);
        // Each portal names the other, so the link works both ways.
        scene.PortalA.TargetPortal = scene.PortalB;
        scene.PortalB.TargetPortal = scene.PortalA;

        // Yaw 90 turns the spawn's forward to world +x, facing PortalA at x 6.
        Spawn("Spawn0", new Vector3(0, 2, 0), 90, "Find the way through").IsStartingPoint = true;
        // Yaw 180 faces world -z, the way out of PortalB. The 4 by 4 by 2 trigger added below is
        // centred on this spawn, so it spans x -2 to 2, y 0 to 4 and z 6 to 8, across that path.
        scene.Checkpoint = Spawn("Spawn1", new Vector3(0, 2, 7), 180, "Checkpoint reached");
        BoxCollider zone = scene.Checkpoint.gameObject.AddComponent<BoxCollider>();
        zone.isTrigger = true;
        zone.size = new Vector3(4, 4, 2);

        // The cube rests on a table to the left of the start, at eye height.
        Box("Table", new Vector3(0, 0.9f, 2.5f), new Vector3(1, 1.8f, 1));
        // The table's top is at y 1.8. The half-unit cube centred at 2.06 has its bottom at 1.81,
        // just above the table.
        GameObject cube = Box("Cube", new Vector3(0, 2.06f, 2.5f), Vector3.one * 0.5f);
        // DuplicateObj.Start reads this Rigidbody and the box's MeshFilter and MeshRenderer. All
        // of them must be on the object before the next frame runs Start.
        cube.AddComponent<Rigidbody>();
        scene.Cube = cube.AddComponent<DuplicateObj>();
        cube.AddComponent<InteractBox>().Owner = scene.Cube;

        // The plate lies behind the start and holds the door further back.
        GameObject plate = new GameObject("Plate");
        // The start faces +x, so x -4 is behind it. The trigger is centred 1 above the plate and
        // is 2 units on each side, so it covers x -5 to -3, y 0 to 2 and z -1 to 1.
        plate.transform.position = new Vector3(-4, 0, 0);
        BoxCollider pressZone = plate.AddComponent<BoxCollider>();
        pressZone.isTrigger = true;
        pressZone.center = new Vector3(0, 1, 0);
        pressZone.size = new Vector3(2, 2, 2);
        plate.AddComponent<AudioSource>();
        Child("MovingPlate", plate.transform, Vector3.zero);
        scene.Plate = plate.AddComponent<PushPlate>();
        scene.Plate.OnSound = Asset<AudioClip>("PlateOn");
        scene.Plate.OffSound = Asset<AudioClip>("PlateOff");
        // The door is 3 tall and centred at y 1.5, so it spans the floor to y 3. ClosingDoor
        // records this as its closed pose. At the default OpenOffset of 3 up and Speed 2, it takes
        // 1.5 seconds, 75 frames of 0.02, to move fully open.
        scene.Door = Box("Door", new Vector3(-8, 1.5f, 0), new Vector3(0.3f, 3, 3)).AddComponent<ClosingDoor>();
        scene.Plate.Targets.Add(scene.Door);
        return scene;
    }
}
