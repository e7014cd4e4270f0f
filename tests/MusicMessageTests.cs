/*
 * Covers music triggers, timed and typed-out messages and MeshSwitcher's message handlers. Tracks
 * puts a MusicSwitch on a trigger box at x, turned 90 degrees about y, set to go from track 0 to
 * track 1 of the manager's AudioSources. Framed picks the shown text ending in a closing color
 * tag, and Typed builds its expected form, with the part still to type inside a transparent color.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MusicMessageTests
{
    static AudioSource[] Tracks(GameScene g, MusicSwitch.SwitchType type, float x)
    {
        MusicSwitch s = Rig.Trigger("Music", new Vector3(x, 1, 0), new Vector3(1, 2, 1)).AddComponent<MusicSwitch>();
        s.transform.rotation = Quaternion.Euler(0, 90, 0);
        s.SwitchMethod = type;
        s.MusicIndexToLaunch = 1;
        s.SecondMusic = 0;
        // FrontBack checks wait only ten idle frames after a move, and this switch gets a 0.1
        // transition; InsideOutside uses 1.
        s.TransitionDuration = type == MusicSwitch.SwitchType.FrontBack ? 0.1f : 1;
        return g.Manager.GetComponents<AudioSource>();
    }

    [Fact]
    public void AMusicTriggerCrossFadesToItsTrackOnEnteringAndBackOnLeaving()
    {
        GameScene g = Rig.Play();
        AudioSource[] m = Tracks(g, MusicSwitch.SwitchType.InsideOutside, 3);
        Assert.False(m[1].isPlaying);

        Rig.Run(15, "Vertical=1");
        // Inside the box, midway through the fade, both tracks play near half volume; thirty
        // frames later track 0 has stopped and track 1 is at full. Walking out again fades back to
        // track 0.
        Rig.Run(25);
        Assert.True(m[0].isPlaying && m[1].isPlaying);
        Assert.InRange(m[0].volume, 0.45f, 0.55f);
        Assert.InRange(m[1].volume, 0.45f, 0.55f);

        Rig.Run(30);
        Assert.False(m[0].isPlaying);
        Assert.Equal(1, m[1].volume);

        Rig.Run(9, "Vertical=1");
        Rig.Run(60);
        Assert.True(m[0].isPlaying);
        Assert.False(m[1].isPlaying);
    }

    [Fact]
    public void AFrontBackTriggerSwitchesByTheSideLeftAndMusicCanBeTurnedOff()
    {
        GameScene g = Rig.Play();
        AudioSource[] m = Tracks(g, MusicSwitch.SwitchType.FrontBack, 2);
        // Entering alone changes nothing; leaving by the far side starts track 1, leaving back out
        // the near side restores track 0, and SetEnableMusic(false) then stops it.
        Rig.Run(12, "Vertical=1");
        Rig.Run(10);
        Assert.False(m[1].isPlaying);

        Rig.Run(8, "Vertical=1");
        Rig.Run(10);
        Assert.True(m[1].isPlaying);
        Assert.False(m[0].isPlaying);

        Rig.Run(20, "Vertical=-1");
        Rig.Run(10);
        Assert.True(m[0].isPlaying);
        Assert.False(m[1].isPlaying);

        g.Manager.SetEnableMusic(false);
        Rig.Run(10);
        Assert.False(m[0].isPlaying);
    }

    static string Typed(string shown, string hidden = "")
    {
        return shown + "<color=#00000000>" + hidden + "</color>";
    }

    static string Framed()
    {
        return Rig.Texts.FirstOrDefault(t => t.EndsWith("</color>"));
    }

    [Fact]
    public void SpawnMessagesShowFromOneToFiveSecondsAndFramedOnesTypeOutThenClose()
    {
        GameScene g = Rig.Load();
        // The spawn message appears between frames 45 and 60 and is gone between frames 240 and
        // 260.
        Rig.Run(45);
        Assert.DoesNotContain("Find the way through", Rig.Texts);
        Rig.Run(15);
        Assert.Contains("Find the way through", Rig.Texts);
        Rig.Run(180);
        Assert.Contains("Find the way through", Rig.Texts);
        Rig.Run(20);
        Assert.DoesNotContain("Find the way through", Rig.Texts);

        g.Manager.DrawEuclidMessage("Hello world!", 0.5f, 1);
        // The framed message is absent after 24 frames, shows "Hell" typed after 36 with
        // EuclidMumbleSound played, is fully typed after 100 and closed after 110.
        Rig.Run(24);
        Assert.Null(Framed());
        Rig.Run(12);
        Assert.Equal(Typed("Hell", "o world!"), Framed());
        Assert.Same(g.Manager.EuclidMumbleSound, g.Player.GetAudioSource().LastPlayed);
        Rig.Run(64);
        Assert.Equal(Typed("Hello world!"), Framed());
        Rig.Run(10);
        Assert.Null(Framed());
    }

    [Fact]
    public void PuzzleMessagesGoThroughTheirListOnceCountingInPrefs()
    {
        GameScene g = Rig.Play();
        g.Manager.EuclidSecond.AddRange(new[] { "One", "Two" });
        g.Manager.EuclidFirst.Add("First");
        foreach (string t in new[] { "One", "Two", null })
        {
            // Index 1 takes EuclidSecond's entries in order and shows nothing once they run out,
            // yet all three calls, the empty one too, are counted in EuclidPuzzleMess_1; index 7
            // draws from EuclidFirst.
            g.Manager.DrawEuclidMessagePuzzle(1, 0);
            Rig.Run(10);
            Assert.Equal(t == null ? null : Typed(t), Framed());
            Rig.Run(160);
        }
        Assert.Equal(3, PlayerPrefs.GetInt("EuclidPuzzleMess_1"));
        g.Manager.DrawEuclidMessagePuzzle(7, 0);
        Rig.Run(15);
        Assert.Equal(Typed("First"), Framed());
    }

    [Fact]
    public void MeshSwitcherActionsSwapTheMeshPlayASoundShowAMessageAndEndTheGame()
    {
        GameScene g = Rig.Play();
        GameObject go = new GameObject("Switcher");
        AudioSource a = go.AddComponent<AudioSource>();
        MeshSwitcher s = go.AddComponent<MeshSwitcher>();
        s.Target = g.Cube.transform;
        s.NewMesh = new Mesh();
        AudioClip clip = new AudioClip();
        Rig.Run(1);

        // Each action is sent by name with SendMessage; the sound plays on the switcher's own
        // AudioSource, and the message shows with nothing played on the player's source.
        go.SendMessage("SwitchMesh");
        go.SendMessage("PlaySound", clip);
        go.SendMessage("EuclidMessage", "Hi");
        Assert.Same(s.NewMesh, g.Cube.GetComponent<MeshFilter>().sharedMesh);
        Assert.Same(clip, a.LastPlayed);
        Rig.Run(50);
        Assert.Equal(Typed("Hi"), Framed());
        Assert.Null(g.Player.GetAudioSource().LastPlayed);
        Rig.Run(10);
        Assert.Null(Framed());

        // FinishGame is checked through the manager's flag.
        go.SendMessage("FinishGame");
        Assert.True(g.Manager.FinishGame);
    }
}
