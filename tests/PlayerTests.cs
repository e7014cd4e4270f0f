/*
 * Drives the first-person player with held axes and buttons, then checks three things: where its
 * body ends up, where the manager's camera faces and which clip its audio source played last. Most
 * tests start from Rig.Play, which has already run 30 frames, so the player is standing at its
 * spawn.
 */
using UnityEngine;
using Xunit;

public class PlayerTests
{
    /// <summary>
    /// Last clip handed to the player's AudioSource, which tells a landing, a step and a jump
    /// apart.
    /// </summary>
    static AudioClip Heard(GameScene g) { return g.Player.GetComponent<AudioSource>().LastPlayed; }

    [Fact]
    public void WalkingMovesAlongTheBodyStopsASkinShortOfAWallAndStepsWithCrosshairAndPrompt()
    {
        GameScene g = Rig.Play();
        Assert.Contains(GUI.Drawn, d => d.Kind == "Texture" && d.Text == "Crosshair");

        // Forty frames of strafing end against a wall, and the expected point sits just short of
        // the wall rather than on it.
        Rig.Run(40, "Horizontal=-1");

        Assert.True(Rig.Near(g.Player.transform.position, new Vector3(0, 1.52f, 1.525f)));
        Assert.Equal("Step1", Heard(g).name);
        Rig.Run(1, "Mouse X=-45");
        // Rig.Run releases every input first, so this frame holds nothing and the prompt belongs
        // to the turned view.
        Rig.Run(1);
        Assert.Contains("Pick", Rig.Texts);
    }

    [Fact]
    public void LookFollowsTheSpeedOptionsAndInversionAndPitchStopsAt90Degrees()
    {
        GameScene g = Rig.Load();
        // Rig.Load has cleared PlayerPrefs and run no frame, so these options are stored before
        // the player's first frame.
        PlayerPrefs.SetFloat("Option_Mouse Speed", 10);
        PlayerPrefs.SetFloat("Option_Pad Speed", 20);
        PlayerPrefs.SetInt("Option_Invert X", 1);
        Rig.Run(30);
        Transform cam = g.Manager.transform;

        // Under these speeds and the X inversion, the mouse turn and both pad turns net out to the
        // starting facing.
        Rig.Run(1, "Mouse X=10");
        Rig.Run(10, "Xbox360ControllerRightX=0.04");
        Rig.Run(15, "Xbox360ControllerRightX=1");
        Assert.True(Rig.Near(g.Player.transform.forward, Vector3.forward));

        // Pitch is checked on the manager's camera: an input of 40 already reaches straight up,
        // and an inverted 70 stops at straight down instead of going past it.
        Rig.Run(1, "Mouse Y=40");
        Assert.True(Rig.Near(cam.forward, Vector3.up));
        g.Player.InvertedY = true;
        Rig.Run(1, "Mouse Y=70");
        Assert.True(Rig.Near(cam.forward, Vector3.down));
    }

    [Fact]
    public void DiagonalWalkIsCappedAndSlidesAlongAWall()
    {
        GameScene g = Rig.Play();
        Rig.Run(1, "Mouse X=-45");
        Rig.Run(20, "Vertical=1");

        Rig.Run(5, "Vertical=1", "Horizontal=1");

        Vector3 p = g.Player.transform.position;
        // Five diagonal frames at a capped step of 0.16 give 0.16 / sqrt 2, about 0.113 per axis,
        // so x reaches about 0.566 while z stays held at the wall.
        Assert.Equal(5 * 0.16f / Mathf.Sqrt(2), p.x, 0.01f);
        Assert.InRange(p.z, 1.5f, 1.6f);
    }

    [Fact]
    public void GravityPullsAlongTheBodysDownAndLandingSoundsFollowTheFallSpeed()
    {
        GameScene g = Rig.Play();
        g.Player.transform.position = new Vector3(0, 10, 0);
        Rig.Run(100);
        Assert.Same(g.Player.LandSound, Heard(g));

        // Pitching the body by -90 turns its down toward +z, so the player falls that way; this
        // short fall lands with a step clip, not LandSound.
        g.Player.ForceRotate(Quaternion.Euler(-90, 0, 0));
        Rig.Run(50);

        Assert.True(Rig.Near(g.Player.transform.position, new Vector3(0, 1.5f, 0.5f), 0.05f));
        Assert.StartsWith("Step", Heard(g).name);
    }

    static bool Jumps(FPSControler player, float lift, int wait)
    {
        Rig.Run(100);
        float start = (player.transform.position += Vector3.up * lift).y;
        Rig.Run(wait);
        Rig.Press("Jump");
        Rig.Run(40);
        return player.transform.position.y > start;
    }

    [Fact]
    public void AJumpPressCountsWithin02SecondsEitherSideOfTouchingTheGround()
    {
        GameScene g = Rig.Play();
        Assert.True(Jumps(g.Player, 1, 3));
        Assert.False(Jumps(g.Player, 3, 15));
        Assert.True(Jumps(g.Player, 3, 33));
        Assert.Same(g.Player.JumpSound, Heard(g));
    }

    [Fact]
    public void InACinematicTheBodyEasesToCinePosOverASecondWithLookOff()
    {
        GameScene g = Rig.Play();
        Rig.Run(1, "Mouse Y=10");
        Transform cine = new GameObject("Cine").transform;
        cine.position = new Vector3(-2, 1.52f, -2);
        cine.rotation = Quaternion.Euler(0, 180, 0);
        g.Player.CinePos = cine;
        g.Player.IsInCine = true;

        Rig.Run(5, "Mouse X=10", "Mouse Y=10");
        Assert.True(g.Player.transform.position.x > -1);
        Rig.Run(45, "Mouse X=10", "Mouse Y=10");

        Assert.True(Rig.Near(g.Player.transform.position, cine.position));
        Assert.True(Rig.Near(g.Manager.transform.forward, Vector3.back));
        Assert.DoesNotContain(GUI.Drawn, d => d.Kind == "Texture");
    }
}
