/*
 * Checks where the player and cubes respawn: the saved spawn index on load, checkpoints that save
 * themselves, manual resets by R, Fire3 or the pause menu, and kill boxes that either reset or
 * only warn. Start is the scene's starting point and Check is its checkpoint, both as spawn
 * positions.
 */
using UnityEngine;
using Xunit;

public class SpawnTests
{
    static readonly Vector3 Start = new Vector3(0, 2, 0), Check = new Vector3(0, 2, 7);

    static AudioClip Heard(GameScene g) { return g.Player.GetAudioSource().LastPlayed; }

    /// <summary>
    /// The MeshRenderer lets a test see whether the box is shown.
    /// </summary>
    static KillBox Box(Vector3 at, Vector3 size)
    {
        GameObject go = Rig.Trigger("KillBox", at, size);
        go.AddComponent<MeshRenderer>();
        return go.AddComponent<KillBox>();
    }

    [Fact]
    public void PlayerSpawnsAtTheStartACheckpointSavesItselfAndAResetPutsPlayerAndCubesBack()
    {
        GameScene g = Rig.Play();
        Assert.True(Rig.Near(g.Player.transform.forward, Vector3.right));
        Rig.Run(30);
        Assert.Contains("Find the way through", Rig.Texts);

        Rig.Run(10, "Vertical=1");
        // From the +x facing, Horizontal=-1 walks toward +z, into the checkpoint at z 7.
        Rig.Run(40, "Horizontal=-1");
        Rig.Run(60);
        Assert.Equal(1, PlayerPrefs.GetInt("SpawnLocation"));
        Assert.Equal(1, PlayerPrefs.GetInt("SpawnScene"));
        Assert.Contains("Checkpoint reached", Rig.Texts);

        // The cube is moved first so that the reset visibly returns it to its start.
        g.Cube.transform.position = new Vector3(3, 0.3f, -3);
        Rig.Press("Fire3");
        Assert.True(Rig.Near(g.Player.transform.position, Check));
        Assert.True(Rig.Near(g.Player.transform.forward, Vector3.back));
        Assert.True(Rig.Near(g.Cube.transform.position, new Vector3(0, 2.06f, 2.5f), 0.02f));
        Assert.Same(g.Manager.ResetManualSound, Heard(g));
    }

    static Vector3 SpawnedAt(int saved, bool noStartingPoint = false)
    {
        GameScene g = Rig.Load();
        g.Checkpoint.name = "A";
        PlayerPrefs.SetInt("SpawnLocation", saved);
        // Awaken runs before the first frame, so CurrentSpawn can be cleared before the frame that
        // places the player.
        FrameDriver.Awaken();
        if (noStartingPoint) g.Manager.CurrentSpawn = null;
        Rig.Run(1);
        return g.Player.transform.position;
    }

    [Fact]
    public void TheSavedSpawnIndexIsUsedOnlyWithinTheListElseTheStartingPointElseTheFirst()
    {
        // Saved index 0 picks the renamed checkpoint. Index 2 is outside the list and -1 is
        // negative, so both fall back to the starting point. With no starting point, -1 falls to
        // the list's first entry, the checkpoint.
        Assert.Equal(Check, SpawnedAt(0));
        Assert.Equal(Start, SpawnedAt(2));
        Assert.Equal(Start, SpawnedAt(-1));
        Assert.Equal(Check, SpawnedAt(-1, true));
    }

    [Fact]
    public void ACheckpointIsIgnoredWhileAnOverridingSpawnIsCurrentAndShowsItsMessageOnlyOnChange()
    {
        GameScene g = Rig.Play();
        Transform p = g.Player.transform;
        // With the current spawn listed as overriding, entering the checkpoint saves nothing and
        // shows no message.
        g.Checkpoint.Overriding.Add(g.Manager.CurrentSpawn);
        p.position = new Vector3(0, 1.52f, 7);
        Rig.Run(60);
        Assert.False(PlayerPrefs.HasKey("SpawnLocation"));
        Assert.DoesNotContain("Checkpoint reached", Rig.Texts);

        g.Checkpoint.Overriding.Clear();
        // One frame away from the checkpoint and back again makes a fresh entry.
        p.position = Vector3.up * 1.52f;
        Rig.Run(1);
        p.position = new Vector3(0, 1.52f, 7);
        Rig.Run(60);
        Assert.Same(g.Checkpoint, g.Manager.CurrentSpawn);
        Assert.Contains("Checkpoint reached", Rig.Texts);

        Rig.Run(250);
        p.position = Vector3.up * 1.52f;
        Rig.Run(1);
        p.position = new Vector3(0, 1.52f, 7);
        Rig.Run(60);
        // Re-entering the checkpoint that is already current shows no message.
        Assert.DoesNotContain("Checkpoint reached", Rig.Texts);
    }

    [Fact]
    public void RFire3AndThePauseMenuResetButNothingResetsDuringTheEndOrACinematic()
    {
        GameScene g = Rig.Play();
        Transform p = g.Player.transform;
        Box(new Vector3(-3, 1, -3), Vector3.one * 2);
        // Each case moves the player off the start, runs one input and reports whether he is back
        // within 0.1 of Start.
        System.Func<System.Action, bool> resets = press =>
        {
            p.position = new Vector3(3, 1.52f, -3);
            press();
            return Rig.Near(p.position, Start, 0.1f);
        };
        g.Manager.FinishGame = true;
        Assert.False(resets(() => Rig.Press("Fire3")));
        g.Manager.FinishGame = false;
        g.Player.IsInCine = true;
        Assert.False(resets(() => Rig.Press("Fire3")));
        // The blocked reset in a cinematic also plays no sound.
        Assert.Null(Heard(g));
        // Even entering the kill box does not reset the player during a cinematic.
        Assert.False(resets(() => { p.position = new Vector3(-3, 1.52f, -3); Rig.Run(1); }));
        g.Player.IsInCine = false;

        // The R key is set directly, and one raw frame runs before Rig.Run releases input.
        Assert.True(resets(() => { Input.SetKey(KeyCode.R, true); FrameDriver.Frame(); Rig.Run(1); }));
        Assert.True(resets(() => Rig.Press("Fire3")));
        // Pause with Cancel, move one entry down with Vertical=-1 and confirm with Fire1.
        Assert.True(resets(() => { Rig.Press("Cancel"); Rig.Press("Vertical=-1"); Rig.Press("Fire1"); }));
    }

    [Fact]
    public void EnteringAKillBoxResetsThePlayer()
    {
        GameScene g = Rig.Play();
        Box(new Vector3(0, 1, -4), Vector3.one * 2);

        // Horizontal=1 walks toward -z, into the box centred at z -4.
        Rig.Run(18, "Horizontal=1");
        Rig.Run(60);

        Assert.True(Rig.Near(g.Player.transform.position, new Vector3(0, 1.52f, 0), 0.05f));
        Assert.Contains("You got lost too far", Rig.Texts);
        Assert.Same(g.Manager.ResetKillSound, Heard(g));
    }

    [Fact]
    public void AKillBoxShowsAndActsOnlyForItsGravitySideAndAWarningBoxAlternatesItsLines()
    {
        GameScene g = Rig.Play();
        KillBox box = Box(new Vector3(0, 1.5f, 1.2f), new Vector3(2, 2, 1));
        box.KillIfPlayerUp = false;
        box.KillIfNotPlayerUp = box.DontkillButWarn = true;
        MeshRenderer shown = box.GetComponent<MeshRenderer>();
        Transform p = g.Player.transform;
        p.position = new Vector3(0, 1.52f, 1.2f);
        Rig.Run(60);
        Assert.False(shown.enabled);
        Assert.DoesNotContain("Wandering around is fine", Rig.Texts);

        p.position = Vector3.up * 1.52f;
        Rig.Run(1);
        // Pitching the body so its down points along +z makes the player fall into the box, where
        // he no longer counts as up.
        g.Player.ForceRotate(Quaternion.Euler(-90, 0, 0));
        Rig.Run(75);
        Assert.True(shown.enabled);
        Assert.Contains("Wandering around is fine", Rig.Texts);
        // The warning alternates: the first line shows at 75 frames, the second after 50 more, and
        // the first again after another 100.
        Rig.Run(50);
        Assert.Contains("But if you are lost, press 'R'", Rig.Texts);
        Rig.Run(100);
        Assert.Contains("Wandering around is fine", Rig.Texts);

        p.position = new Vector3(0, 1.52f, -3);
        Rig.Run(1);
        Assert.DoesNotContain("Wandering around is fine", Rig.Texts);
        // With both kill flags off, the box hides again.
        box.KillIfNotPlayerUp = false;
        Rig.Run(60);
        Assert.False(shown.enabled);
        Assert.DoesNotContain("Wandering around is fine", Rig.Texts);
    }

    [Fact]
    public void ACubeFallingIntoAKillBoxGoesBackToItsStartOrSavedPlace()
    {
        GameScene g = Rig.Play();
        Box(new Vector3(0, 1, -4), Vector3.one * 2);
        Transform saved = new GameObject("Saved").transform;
        saved.position = new Vector3(3, 0.25f, 3);

        g.Cube.transform.position = new Vector3(0, 3, -4);
        Rig.Run(30);
        Assert.True(Rig.Near(g.Cube.transform.position, new Vector3(0, 2.06f, 2.5f), 0.02f));
        Assert.Same(g.Manager.ResetCubeSound, Heard(g));

        // A SaveCubes entry on the current spawn sends the cube to its own saved place instead of
        // its start.
        g.Manager.CurrentSpawn.SaveCubes.Add(new SpawnPoint.SaveCube { Cube = g.Cube, SaveLocation = saved });
        g.Cube.transform.position = new Vector3(0, 3, -4);
        Rig.Run(30);
        Assert.True(Rig.Near(g.Cube.transform.position, saved.position, 0.02f));
    }
}
