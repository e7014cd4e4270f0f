/*
 * Drives the title menu, loaded with Rig.Load(0), and the pause menu, opened by Cancel, reading
 * their state only from Rig.Texts, where the selected item is written as "- item -". Select steps
 * down with Vertical=-1 until that item is marked, and Open confirms it with Fire1. Effects are
 * checked in "Option_" PlayerPrefs keys, in the mixers' exposed floats, in the scene indices
 * recorded by SceneManager.Requests and in Application.QuitRequests.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests
{
    static void Select(string item)
    {
        // Presses nothing when the item is already marked; the cap of 15 presses turns a missing
        // item into a failed assertion instead of an endless loop.
        for (int i = 0; i < 15 && !Rig.Texts.Contains("- " + item + " -"); i++) Rig.Press("Vertical=-1");
        Assert.Contains("- " + item + " -", Rig.Texts);
    }

    static void Open(string item)
    {
        Select(item);
        Rig.Press("Fire1");
    }

    static GameScene Pause()
    {
        GameScene g = Rig.Play();
        Rig.Press("Cancel");
        return g;
    }

    static float Mixer(UnityEngine.Audio.AudioMixer mixer, string name)
    {
        Assert.True(mixer.GetFloat(name, out float v));
        return v;
    }

    /// <summary>
    /// Scene indices asked for so far, in order, with the load mode dropped.
    /// </summary>
    static int[] Asked() { return SceneManager.Requests.Select(r => r.Index).ToArray(); }

    [Fact]
    public void TheTitleMenuContinuesOrStartsANewGameKeepingOptionsAndCancelQuits()
    {
        Rig.Load(0);
        PlayerPrefs.SetInt("SpawnLocation", 1);
        PlayerPrefs.SetInt("SpawnScene", 3);
        PlayerPrefs.SetInt("Puz02", 1);
        PlayerPrefs.SetInt("EuclidMss_4_1", 1);
        PlayerPrefs.SetFloat("Option_Music", 5);
        Cursor.lockState = CursorLockMode.None;
        Rig.Run(1);
        // With a save present, Continue comes first and is marked; the first entry is empty and
        // the last is the version text. After one frame the cursor is locked and hidden although
        // it was unlocked before.
        Assert.Equal(new[] { "", "- Continue -", "New Game", "Options", "Controls", "Quit to desktop", "v1.2" }, Rig.Texts);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);

        // As LoadScene only records, the title stays up after Continue asks for scene 3, the saved
        // SpawnScene; New Game then adds scene 1, clears the save and puzzle keys and keeps the
        // music option.
        Rig.Press("Fire1");
        Open("New Game");
        Assert.Equal(new[] { 3, 1 }, Asked());
        foreach (string key in new[] { "SpawnLocation", "SpawnScene", "Puz02", "EuclidMss_4_1" })
            Assert.False(PlayerPrefs.HasKey(key));
        Assert.Equal(5, PlayerPrefs.GetFloat("Option_Music"));

        Rig.Press("Cancel");
        Assert.Equal(1, Application.QuitRequests);
    }

    [Fact]
    public void WithoutASaveTheTitleStartsOnNewGameWrapsToQuitAndItsOptionsWorkWithoutAGame()
    {
        Rig.Load(0);
        Rig.Run(1);
        Assert.Equal("- New Game -", Rig.Texts[1]);
        Assert.DoesNotContain("Continue", Rig.Texts);
        // Without a save New Game is first, and one step up wraps to Quit to desktop.
        Rig.Press("Vertical=1");
        Assert.Equal("- Quit to desktop -", Rig.Texts[4]);
        Rig.Press("Fire1");
        Assert.Equal(1, Application.QuitRequests);

        // One step down wraps back to New Game before Options is searched for; the Quality change
        // is applied and saved with no game running, and no scene is asked for.
        Rig.Press("Vertical=-1");
        Open("Options");
        Select("Quality");
        Rig.Press("Horizontal=1");
        Assert.Contains("Fast", Rig.Texts);
        Assert.Equal(0, QualitySettings.GetQualityLevel());
        Assert.Equal(0, PlayerPrefs.GetInt("Option_Quality"));
        Assert.Empty(Asked());
    }

    [Fact]
    public void ControlsFromTheTitleAndPauseMenusShowTheBindingsAndBackOrCancelReturns()
    {
        Rig.Load(0);
        Rig.Run(1);
        ShowControlsAndReturn();
        Assert.Equal(0, Application.QuitRequests);

        Pause();
        ShowControlsAndReturn();
        Assert.Contains("Menu", Rig.Texts);
    }

    static void ShowControlsAndReturn()
    {
        // Shown twice, leaving once through Back and once with Cancel; joining the texts with "|"
        // checks the bindings in order, the absence of Options shows the page replaced the menu,
        // and both ways must return with Controls marked.
        foreach (bool back in new[] { true, false })
        {
            Open("Controls");
            Assert.Contains("|- Move -|W A S D / Left stick|Look|Mouse / Right stick|Jump|Space / Y|Pick, drop, activate|Left click / A"
                + "|Reset|R / Left shift / X|Menu|Escape / B|Back|", string.Join("|", Rig.Texts) + "|");
            Assert.DoesNotContain("Options", Rig.Texts);
            if (back) Open("Back");
            else Rig.Press("Cancel");
            Assert.Contains("- Controls -", Rig.Texts);
        }
    }

    [Fact]
    public void OptionsChangedInThePauseMenuAreAppliedSavedRestoredAndReset()
    {
        GameScene g = Pause();
        Open("Options");
        // The first Horizontal=1 acts on the item Options opens with; the checks below expect
        // Enable Music saved as 0 and the music stopped, and fifty frames on Music reach 3 in
        // mixer and prefs.
        Rig.Press("Horizontal=1");
        Select("Music");
        Rig.Run(50, "Horizontal=1");
        Select("Quality");
        Rig.Press("Horizontal=-1");
        Select("Invert X");
        Rig.Press("Horizontal=1");
        Assert.Equal(3, Mixer(g.Manager.MusicMixer, "MusicVolume"), 3);
        Assert.Equal(3, PlayerPrefs.GetFloat("Option_Music"), 3);
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Assert.Equal(1, PlayerPrefs.GetInt("Option_Quality"));
        Assert.True(g.Player.InvertedX);
        Assert.Equal(1, PlayerPrefs.GetInt("Option_Invert X"));
        Assert.Equal(0, PlayerPrefs.GetInt("Option_Enable Music"));
        Assert.False(g.Manager.GetComponent<AudioSource>().isPlaying);
        Rig.Press("Cancel");
        Assert.Contains("- Options -", Rig.Texts);
        Assert.Contains("Menu", Rig.Texts);

        // A fresh load of scene 1 must restore inverted X, stopped music and the music volume from
        // the saved prefs.
        Scenes.Load(1);
        g = Scenes.Game;
        Rig.Run(1);
        Assert.True(g.Player.InvertedX);
        Assert.False(g.Manager.GetComponent<AudioSource>().isPlaying);
        Assert.Equal(3, Mixer(g.Manager.MusicMixer, "MusicVolume"), 3);
        Rig.Press("Cancel");
        Open("Options");
        Assert.Contains("|Music|57.5|", string.Join("|", Rig.Texts));
        Assert.Contains("|Invert X|On|", string.Join("|", Rig.Texts));

        // Reset to default undoes each change at once: inversion off, music playing again, volume
        // 0 in mixer and prefs.
        Open("Reset to default");
        Assert.False(g.Player.InvertedX);
        Assert.True(g.Manager.GetComponent<AudioSource>().isPlaying);
        Assert.Equal(0, Mixer(g.Manager.MusicMixer, "MusicVolume"));
        Assert.Equal(0, PlayerPrefs.GetFloat("Option_Music"));
        Assert.Contains("|Invert X|Off|", string.Join("|", Rig.Texts));
    }

    [Fact]
    public void OptionValuesStopAtTheirLimitsListsWrapAndBackReturns()
    {
        GameScene g = Rig.Load();
        // Values just inside the limits are stored before the first frames, so the game starts
        // from them; five steps each way must then stop at 20 and -10.
        PlayerPrefs.SetFloat("Option_Sfx", 19.9f);
        PlayerPrefs.SetFloat("Option_Mouse Speed", -9.9f);
        Rig.Run(30);
        Rig.Press("Cancel");
        Open("Options");
        Select("Sfx");
        Rig.Run(5, "Horizontal=1");
        Select("Mouse Speed");
        Rig.Run(5, "Horizontal=-1");
        Assert.Equal(20, Mixer(g.Manager.SfxMixer, "SfxVolume"));
        Assert.Equal(20, PlayerPrefs.GetFloat("Option_Sfx"));
        Assert.Equal(-10, g.Player.MouseViewSpeed);
        Assert.Equal(-10, PlayerPrefs.GetFloat("Option_Mouse Speed"));

        Select("Filter");
        // One step left on Filter gives mode 3, and with it FinalPost's _MaskTex becomes
        // BlankTexture.
        Rig.Press("Horizontal=-1");
        Assert.Equal(3, g.Manager.PostProcessMode);
        Assert.Same(g.Manager.BlankTexture, g.Manager.FinalPost.GetTexture("_MaskTex"));
        Select("Crosshair");
        Rig.Press("Horizontal=-1");
        Assert.False(g.Player.ShowCrosshair);

        Select("Enable Music");
        Rig.Press("Vertical=1");
        Open("Back");
        Assert.Contains("- Options -", Rig.Texts);
    }

    [Fact]
    public void ThePauseMenuFreesTheCursorResumesResetsAndQuits()
    {
        GameScene g = Rig.Play();
        // The cursor is unlocked by hand before pausing; the pause menu must leave it free, and
        // Resume must lock it again.
        Rig.Run(20, "Vertical=1");
        Cursor.lockState = CursorLockMode.None;
        Rig.Press("Cancel");
        Assert.Contains("- Resume -", Rig.Texts);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Rig.Press("Fire1");
        Assert.DoesNotContain("Menu", Rig.Texts);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        Rig.Press("Cancel");
        Open("Reset");
        Assert.True(Rig.Near(g.Player.transform.position, new Vector3(0, 2, 0), 0.05f));
        Assert.Same(g.Manager.ResetManualSound, g.Player.GetAudioSource().LastPlayed);
        Assert.DoesNotContain("Menu", Rig.Texts);

        Rig.Press("Cancel");
        // Quit game asks for scene 0; as that only records, the menu is still there for Quit to
        // desktop.
        Open("Quit game");
        Assert.Equal(new[] { 0 }, Asked());
        Open("Quit to desktop");
        Assert.Equal(1, Application.QuitRequests);
    }

    [Fact]
    public void AClickStillHeldAfterResumePicksNoCube()
    {
        GameScene g = Rig.Play();
        Rig.Run(1, "Mouse X=-45");
        Rig.Press("Cancel");
        // The Fire1 that resumes stays held for two more frames with the cube faced, and must not
        // pick it.
        Rig.Run(3, "Fire1");
        Assert.DoesNotContain("Menu", Rig.Texts);
        Assert.Null(g.Player.CubeInHand);
    }

    [Fact]
    public void WhileThePauseMenuShowsLookAndJumpAreOffAndCancelAtItsTopClosesIt()
    {
        GameScene g = Pause();
        // While paused, turning, looking up and jumping are all ignored: facing stays right and
        // height 1.52. Once Cancel closes the menu, the same Mouse X=45 turns the view from right
        // to back.
        Rig.Run(1, "Mouse X=45", "Mouse Y=20", "Jump");
        Rig.Run(10);
        Assert.True(Rig.Near(g.Player.transform.forward, Vector3.right));
        Assert.True(Rig.Near(g.Manager.transform.forward, Vector3.right));
        Assert.Equal(1.52f, g.Player.transform.position.y, 2);

        Rig.Press("Cancel");
        Assert.DoesNotContain("Menu", Rig.Texts);
        Rig.Run(1, "Mouse X=45");
        Assert.True(Rig.Near(g.Player.transform.forward, Vector3.back));
    }
}
