/*
 * Builds totems, buttons, doors, plates and final triggers around the player, then checks the
 * saved keys, texts, glows, sounds and door heights they leave behind. The helpers give each lit
 * part its own material so Glow can read its emission. They also place triggers either where the
 * player already stands or where he can walk to. A closed ClosingDoor sits at its built height of
 * 1.5, and an open one 3 units higher, at 4.5.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.ImageEffects;
using Xunit;

public class ProgressTests
{
    static Transform Lit(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        // Each object gets a fresh material, so one part's emission change cannot show up on
        // another.
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(new Shader());
        return go.transform;
    }

    static Color Glow(Transform t) { return t.GetComponent<MeshRenderer>().sharedMaterial.GetColor("_EmissionColor"); }

    static float Height(Component c) { return c.transform.position.y; }

    static ClosingDoor Door(Vector3 position, bool inverted = false)
    {
        GameObject go = new GameObject("Door");
        go.transform.position = position;
        ClosingDoor door = go.AddComponent<ClosingDoor>();
        door.Inverted = inverted;
        return door;
    }

    static StoneTotem Totem(string key)
    {
        // The 2-unit trigger is centred on the spawn, so the player is inside it after the first
        // frames.
        GameObject go = Rig.Trigger("Totem", new Vector3(0, 1.5f, 0), Vector3.one * 2);
        go.AddComponent<AudioSource>();
        StoneTotem totem = go.AddComponent<StoneTotem>();
        totem.SaveString = key;
        totem.Lever = Lit("Lever", go.transform);
        totem.Laser = Lit("Laser", go.transform);
        totem.LaserGoal = Lit("Goal", go.transform);
        totem.ActivateSound = new AudioClip();
        totem.LaserSound = new AudioClip();
        return totem;
    }

    static PushButton Button(float z)
    {
        // Button(0) covers the spawn; Button(-3.2f) lies to the player's right, since he faces +x
        // at spawn.
        GameObject go = Rig.Trigger("Button", new Vector3(0, 1.5f, z), Vector3.one);
        go.AddComponent<AudioSource>().clip = new AudioClip();
        new GameObject("Fireworks").AddComponent<ParticleSystem>().transform.SetParent(go.transform, false);
        return go.AddComponent<PushButton>();
    }

    static bool LeverAt(StoneTotem totem, float angle)
    {
        // True when the lever's up equals world up turned by angle about x.
        return Rig.Near(totem.Lever.up, Quaternion.Euler(angle, 0, 0) * Vector3.up);
    }

    [Fact]
    public void ATotemSwingsItsLeverLightsItsLaserSavesItsKeyAndTheFourthKeyOpensTheFinalDoor()
    {
        GameScene g = Rig.Load();
        // Three keys are saved before the first frame, so saving Puz04 makes the fourth.
        foreach (string key in new[] { "Puz01", "Puz02", "Puz03" }) PlayerPrefs.SetInt(key, 1);
        PlayerPrefs.SetInt("EuclidPuzzleMess_2", 1);
        g.Manager.EuclidThird = new List<string> { "First line", "Second line" };
        ClosingDoor door = g.Manager.FinalDoor = Door(new Vector3(9, 1.5f, 5));
        StoneTotem totem = Totem("Puz04");
        AudioSource sound = totem.GetComponent<AudioSource>();
        Rig.Run(30);
        Assert.Contains("Activate", Rig.Texts);
        Assert.False(totem.Laser.gameObject.activeSelf);

        Rig.Press("Fire1");
        Assert.Same(totem.ActivateSound, sound.LastPlayed);
        Rig.Run(24);
        Assert.True(LeverAt(totem, -120));
        // Twenty-four frames in, the lever has swung only to -120 and the key is not yet saved;
        // both finish once the swing completes.
        Assert.False(PlayerPrefs.HasKey("Puz04"));

        Rig.Run(160);
        Assert.True(LeverAt(totem, -150));
        Assert.True(totem.Laser.gameObject.activeSelf);
        Assert.Equal(Color.black, Glow(totem.Lever));
        Assert.Equal(Color.white, Glow(totem.LaserGoal));
        Assert.True(sound.loop && sound.LastPlayed == totem.LaserSound);
        Assert.Equal(1, PlayerPrefs.GetInt("Puz04"));
        // Saving the key also moves the message flag from 1 to 2 and shows the second EuclidThird
        // line.
        Assert.Equal(2, PlayerPrefs.GetInt("EuclidPuzzleMess_2"));
        Assert.Contains(Rig.Texts, t => t.StartsWith("Second line<"));
        Assert.DoesNotContain("Activate", Rig.Texts);
        // The final door has opened from 1.5 to 4.5 now that all four keys are saved.
        Assert.Equal(4.5f, Height(door));
    }

    [Fact]
    public void ASavedTotemStartsLitAndThreeKeysLeaveTheFinalDoorShut()
    {
        GameScene g = Rig.Load();
        // Puz04 is already saved while Puz03 is missing, so the totem starts lit but only three
        // keys exist.
        foreach (string key in new[] { "Puz01", "Puz02", "Puz04" }) PlayerPrefs.SetInt(key, 1);
        ClosingDoor door = g.Manager.FinalDoor = Door(new Vector3(9, 1.5f, 5));
        StoneTotem totem = Totem("Puz04");
        Rig.Run(100);

        Assert.True(LeverAt(totem, -150));
        Assert.True(totem.Laser.gameObject.activeSelf);
        Assert.Equal(Color.white, Glow(totem.LaserGoal));
        Assert.Same(totem.LaserSound, totem.GetComponent<AudioSource>().LastPlayed);
        Assert.DoesNotContain("Activate", Rig.Texts);
        Assert.Equal(1.5f, Height(door));
    }

    [Fact]
    public void ButtonsCountArtefactsShowRemainingOverTotalAndTheLastOpensTheSpecialScenesDoor()
    {
        GameScene g = Rig.Load();
        g.Manager.IsEaster = true;
        ClosingDoor door = g.Manager.FinalDoor = Door(new Vector3(9, 1.5f, 5));
        PushButton first = Button(0);
        Button(-3.2f);
        ParticleSystem fireworks = first.GetComponentInChildren<ParticleSystem>();
        Rig.Run(30);
        Assert.Contains("Activate", Rig.Texts);
        Assert.False(fireworks.isPlaying);

        Rig.Press("Fire1");
        // The counter shows remaining over total: one of two buttons is left after the first
        // press.
        Assert.Contains("1/2", Rig.Texts);
        Assert.True(fireworks.isPlaying && first.GetComponent<AudioSource>().isPlaying);
        // Holding Horizontal=1 walks toward -z, onto the second button at z -3.2.
        Rig.Run(20, "Horizontal=1");
        Assert.Equal(1.5f, Height(door));

        Rig.Press("Fire1");
        Assert.Contains("0/2", Rig.Texts);
        Rig.Run(110);
        Assert.DoesNotContain("0/2", Rig.Texts);
        Assert.Equal(4.5f, Height(door));
    }

    [Fact]
    public void ThePlayerOnAPlateOpensItsDoorClosesItsInvertedDoorAndLightsItsLinkUntilHeLeaves()
    {
        GameScene g = Rig.Load();
        ClosingDoor inverted = Door(new Vector3(-8, 1.5f, 4), true);
        g.Plate.Targets.Add(inverted);
        SplineMesh link = Rig.Laser("Link");
        link.Spline = link.gameObject.AddComponent<BezierSpline>();
        link.Spline.points = new[] { Vector3.zero, Vector3.right, Vector3.right * 2, Vector3.right * 3 };
        g.Plate.Links.Add(link);
        // One frame in editor mode lets the link build its segment child; play mode is then
        // restored for the rest of the test.
        Application.isPlaying = false;
        Application.isEditor = true;
        FrameDriver.Frame();
        Application.isPlaying = true;
        Application.isEditor = false;
        Transform plate = g.Plate.transform.Find("MovingPlate");
        AudioSource sound = g.Plate.GetComponent<AudioSource>();
        Rig.Run(25);
        // With nobody on the plate, the inverted door rises 1 unit in 25 frames, so it reaches 4.5
        // after 100.
        Assert.Equal(2.5f, Height(inverted), 3);
        Rig.Run(75);
        Assert.Equal(4.5f, Height(inverted));

        // Vertical=-1 walks toward -x onto the plate; the extra 75 frames let both doors finish
        // their 3-unit travel.
        Rig.Run(25, "Vertical=-1");
        Rig.Run(75);
        Assert.Equal(4.5f, Height(g.Door));
        Assert.Equal(1.5f, Height(inverted));
        Assert.Equal(Color.white, Glow(link.transform.GetChild(0)));
        // A pressed plate sinks its moving part to -0.003 on local z.
        Assert.Equal(-0.003f, plate.localPosition.z);
        Assert.Same(g.Plate.OnSound, sound.LastPlayed);

        Rig.Run(25, "Vertical=1");
        Rig.Run(75);
        Assert.Equal(1.5f, Height(g.Door));
        Assert.Equal(4.5f, Height(inverted));
        Assert.Equal(Color.black, Glow(link.transform.GetChild(0)));
        Assert.Equal(0f, plate.localPosition.z);
        Assert.Same(g.Plate.OffSound, sound.LastPlayed);
    }

    [Fact]
    public void APlateStaysPressedUntilItsLastPlayerOrCubeLeavesAndIgnoresOtherBodies()
    {
        GameScene g = Rig.Play();
        AudioSource sound = g.Plate.GetComponent<AudioSource>();
        GameObject crate = GameObject.CreatePrimitive(PrimitiveType.Cube);
        // A kinematic crate sits on the plate next to the scene's cube, and the test expects only
        // the cube to hold the plate down.
        crate.AddComponent<Rigidbody>().isKinematic = true;
        crate.transform.position = new Vector3(-4, 0.5f, -0.7f);
        crate.transform.localScale = Vector3.one * 0.5f;
        g.Cube.transform.position = new Vector3(-4, 0.3f, 0.7f);
        Rig.Run(25, "Vertical=-1");
        Rig.Run(25, "Vertical=1");
        Assert.Same(g.Plate.OnSound, sound.LastPlayed);
        Assert.Equal(-0.003f, g.Plate.transform.Find("MovingPlate").localPosition.z);

        // Moving the cube away leaves just the crate, and the plate plays OffSound within 5
        // frames.
        g.Cube.transform.position = new Vector3(0, 0.3f, -5);
        Rig.Run(5);
        Assert.Same(g.Plate.OffSound, sound.LastPlayed);
    }

    [Fact]
    public void TheFinalTriggerFadesOutSavesTheChapterAndScrollsTheCreditsOnTrackZero()
    {
        GameScene g = Rig.Load();
        // The trigger lies 3 units along +x, so the player reaches it with Vertical=1.
        Rig.Trigger("Final", new Vector3(3, 1, 0), Vector3.one).AddComponent<FinalLaunch>();
        ScreenOverlay overlay = g.Manager.GetComponent<ScreenOverlay>();
        AudioSource[] music = g.Manager.GetComponents<AudioSource>();
        g.Manager.ChangeMusic(1, 1);
        Rig.Run(60);
        Assert.Equal(0f, overlay.intensity);

        Rig.Run(20, "Vertical=1");
        Rig.Run(120);
        // Midway through, the overlay has faded to about -1.5, and the chapter is saved only once
        // the overlay reaches -3.
        Assert.InRange(overlay.intensity, -1.6f, -1.4f);
        Assert.False(PlayerPrefs.HasKey("LastCompletedChapter"));

        Rig.Run(150);
        Assert.Equal(-3f, overlay.intensity);
        Assert.Equal(1, PlayerPrefs.GetInt("LastCompletedChapter"));
        Assert.Equal(1, PlayerPrefs.GetInt("MaxCompletedChapter"));
        Assert.Contains("By the way, you did not find the secret place near the beginning.", Rig.Texts);
        float y = GUI.Drawn.First(d => d.Text == "Made by").Rect.y;
        // Setting the key, even to 0, switches the credits to the found line.
        PlayerPrefs.SetInt("Easter01", 0);
        Rig.Run(50);
        // The credits scroll up 40 units over these 50 frames.
        Assert.Equal(y - 40, GUI.Drawn.First(d => d.Text == "Made by").Rect.y, 2);
        Assert.Contains("You found the secret place, yeah!", Rig.Texts);

        Rig.Run(200);
        // After the credits, track 0 plays again instead of track 1, and no scene is requested.
        Assert.True(music[0].isPlaying && !music[1].isPlaying);
        Assert.Empty(SceneManager.Requests);
    }

    /// <summary>
    /// Rows: an easter exit with IsEaster set loads scene 1 and records 1; without IsEaster it
    /// loads scene 3 and records 0; the ending exit loads scene 4 and leaves Easter01 unset, which
    /// reads as -1.
    /// </summary>
    [Theory]
    [InlineData(true, false, true, 1, 1)]
    [InlineData(true, false, false, 3, 0)]
    [InlineData(false, true, false, 4, -1)]
    public void TheSpecialExitsRecordTheSecretPlaceAndLoadTheirScene(bool easter, bool ending, bool inEaster, int scene, int found)
    {
        GameScene g = Rig.Load();
        g.Manager.IsEaster = inEaster;
        FinalLaunch exit = Rig.Trigger("Exit", new Vector3(0, 1.5f, 0), Vector3.one).AddComponent<FinalLaunch>();
        exit.GoToEaster = easter;
        exit.GoToEnding = ending;
        Rig.Run(240);
        // The exit waits past 240 frames before requesting its scene.
        Assert.Empty(SceneManager.Requests);
        Assert.Equal(easter && inEaster, Rig.Texts.Contains("You found the secret place"));

        Rig.Run(20);
        Assert.Equal(scene, SceneManager.Requests[0].Index);
        Assert.Equal(found, PlayerPrefs.GetInt("Easter01", -1));
        Assert.False(PlayerPrefs.HasKey("LastCompletedChapter"));
    }
}
