/*
 * Portal rendering and post-process tests. A Views component on the portal camera records, before
 * each render, the camera pose, its viewport rect, the global stencil value and the clip-space
 * depth of a fixed point. At each render it also checks that this stencil value has reached the
 * portal camera's material, a registered dynamic material and portal 1's mask. Corridor and Filter
 * set up the recursive-portal and filter scenes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ViewTests
{
    class Views : MonoBehaviour
    {
        public List<(Vector3 Pos, Vector3 Fwd, Rect Rect, int Stencil, float ClipZ)> Seen = new List<(Vector3, Vector3, Rect, int, float)>();
        public Material Dyn;
        void OnPreRender()
        {
            Camera c = GetComponent<Camera>();
            int s = Shader.GetGlobalInt("_GlobalStencilVal");
            // The stencil must already be written to every tracked material before the camera
            // renders.
            Assert.Equal(s, GetComponent<PortalCam>().Mats[0].GetInt("_StencilVal"));
            Assert.Equal(s, Dyn.GetInt("_StencilVal"));
            Assert.Equal(s, PortalManager.Instance.Portals[1].MaskMat.GetInt("_StencilVal"));
            Vector3 p = c.worldToCameraMatrix.MultiplyPoint(new Vector3(1, 3, 11.7f));
            Vector4 q = c.projectionMatrix * new Vector4(p.x, p.y, p.z, 1);
            // The point (1,3,11.7) is taken through view and projection; q.z/q.w is its normalized
            // depth, which the first view test expects to be -1, the near-plane value.
            Seen.Add((transform.position, transform.forward, c.rect, s, q.z / q.w));
        }
    }

    static Views Watch(GameScene g)
    {
        Views v = g.OtherCam.gameObject.AddComponent<Views>();
        v.Dyn = new Material((Shader)null);
        // Registering Dyn makes the portal camera write the stencil value into it as well.
        v.GetComponent<PortalCam>().RegisterDynMat(v.Dyn);
        return v;
    }

    // PortalB moved behind the start, facing PortalA: an endless corridor, with a copy of PortalA.
    static Views Corridor(GameScene g, Vector3 copy)
    {
        // Turned 180 degrees at x=-6, PortalB faces PortalA, so each view sees the next portal
        // again.
        g.PortalB.transform.position = new Vector3(-6, 0, 0);
        g.PortalB.transform.rotation = Quaternion.Euler(0, 180, 0);
        g.PortalA.UsePerPortalDistance = true;
        // A per-portal distance of 1000 keeps distance from limiting recursion until a test turns
        // the option off.
        g.PortalA.PerPortalDistance = 1000;
        Object.Instantiate(g.PortalA.gameObject).transform.position = copy;
        // Thirty frames run before Watch, so Seen records only later frames.
        Rig.Run(30);
        return Watch(g);
    }

    [Fact]
    public void APortalInViewIsRenderedFromBeyondItsTargetWithItsStencilAndAClipPlaneOnTheExit()
    {
        GameScene g = Rig.Play();
        Views v = Watch(g);
        Rig.Run(1);

        // A single portal in view gives exactly one render per frame.
        var s = Assert.Single(v.Seen);
        Assert.True(Rig.Near(s.Pos, new Vector3(0, 2.12f, 18)));
        Assert.True(Rig.Near(s.Fwd, Vector3.back));
        Assert.True(Rig.Near(new Vector3(s.Rect.x, s.Rect.y, s.Rect.height), new Vector3(0.423f, 0.209f, 0.481f), 0.002f));
        Assert.Equal(1, s.Stencil);
        Assert.Equal(-1, s.ClipZ, 3);
        // After rendering, the global stencil and the dynamic material are both back to 0.
        Assert.Equal(0, Shader.GetGlobalInt("_GlobalStencilVal"));
        Assert.Equal(0, v.Dyn.GetInt("_StencilVal"));
        Assert.Equal("PortalDisplay", g.PortalA.MaskMat.shader.name);
    }

    [Fact]
    public void NestedViewsGoOneStencilDeeperInsideTheirParentsRectAndABusyViewHalvesTheDepth()
    {
        Views v = Corridor(Rig.Load(), new Vector3(6, 0, 1.5f));
        Rig.Run(1);

        var s = v.Seen;
        // Ten is the deepest stencil reached in one frame, with 51 to 100 views rendered.
        Assert.Equal(10, s.Max(x => x.Stencil));
        Assert.InRange(s.Count, 51, 100);
        for (int i = 0; i < s.Count; i++)
        {
            if (s[i].Stencil == 1) continue;
            // A parent view is recorded after its children, so it is the next later entry whose
            // stencil is one lower.
            Rect c = s[i].Rect, p = s.Skip(i).First(x => x.Stencil == s[i].Stencil - 1).Rect;
            // A child's rect must lie inside its parent's rect, within a 1e-4 tolerance.
            Assert.True(c.x >= p.x - 1e-4f && c.y >= p.y - 1e-4f);
            Assert.True(c.x + c.width <= p.x + p.width + 1e-4f && c.y + c.height <= p.y + p.height + 1e-4f);
        }
    }

    [Fact]
    public void RecursionSkipsPortalsBehindTheExitAndStopsAtTheQualityCapOrTheViewDistance()
    {
        GameScene g = Rig.Load();
        Views v = Corridor(g, new Vector3(-9, 0, 0));
        Rig.Run(1);
        // The copy at x=-9 is behind the exit and renders nothing: exactly one view per depth
        // remains, from the deepest at 10 up to 1.
        Assert.Equal(Enumerable.Range(1, 10).Reverse(), v.Seen.Select(x => x.Stencil));

        QualitySettings.SetQualityLevel(1);
        v.Seen.Clear();
        Rig.Run(1);
        // Quality level 1 lowers the cap to 6 views.
        Assert.Equal(6, v.Seen.Count);

        g.PortalA.UsePerPortalDistance = false;
        v.Seen.Clear();
        Rig.Run(1);
        // Without the per-portal distance, the view distance stops recursion at 4 views.
        Assert.Equal(4, v.Seen.Count);
    }

    static int Rerolls(Material m, int frames)
    {
        int n = 0;
        for (int i = 0; i < frames; i++)
        {
            Color c = m.GetColor("_Off1");
            Rig.Run(1);
            // Color comparison is exact, so any change at all counts as a reroll.
            if (!c.Equals(m.GetColor("_Off1"))) n++;
        }
        return n;
    }

    // The game with the saved Filter option and, on a second camera, a post process with one
    // external material; both reroll whenever their timer allows.
    static EuclidPostProcess Filter(int mode, bool draw)
    {
        GameScene g = Rig.Load();
        PlayerPrefs.SetInt("Option_Filter", mode);
        // A zero timer lets the manager's offsets reroll as often as their timer allows.
        g.Manager.VisTime2 = 0;
        GameObject go = new GameObject("FilterCam");
        go.AddComponent<Camera>();
        EuclidPostProcess e = go.AddComponent<EuclidPostProcess>();
        e.FinalPost = new Material((Shader)null);
        e.ExternalMats = new List<Material> { new Material((Shader)null) };
        e.VisTime2 = 0;
        e.DrawPostProcess = draw;
        Rig.Run(30);
        return e;
    }

    [Fact]
    public void TheFilterRerollsItsOffsetsOnTheirTimerWithTheChosenMask()
    {
        EuclidPostProcess e = Filter(2, true);
        GameScene g = Scenes.Game;
        Material ext = e.ExternalMats[0];

        Material m = g.Manager.FinalPost;
        Assert.Equal("Blank", m.GetTexture("_MaskTex").name);
        // In mode 2 the mask is the "Blank" texture at size 1080/64 = 16.875, and both materials
        // reroll 3 to 4 times in 20 frames.
        Assert.Equal(1080 / 64f, m.GetFloat("_maskSize"));
        Assert.InRange(Rerolls(m, 20), 3, 4);
        Assert.InRange(Rerolls(ext, 20), 3, 4);
        // The external material and the post process's own material get the same _Off2.
        Assert.Equal(ext.GetColor("_Off2"), e.FinalPost.GetColor("_Off2"));
    }

    [Fact]
    public void OddFiltersKeepTheirOffsetsStrokesUseTheStrokeMaskAndAFilterOffWritesNothing()
    {
        EuclidPostProcess e = Filter(1, false);
        GameScene g = Scenes.Game;
        Material ext = e.ExternalMats[0];

        Material m = g.Manager.FinalPost;
        // Mode 1 never rerolls and uses the "Strokes" mask at size 3.5.
        Assert.Equal(0, Rerolls(m, 20));
        Assert.Equal("Strokes", m.GetTexture("_MaskTex").name);
        Assert.Equal(3.5f, m.GetFloat("_maskSize"));
        Assert.NotEqual(default(Color), ext.GetColor("_Off1"));
        // With DrawPostProcess false, the external material still receives offsets but FinalPost
        // keeps its default color.
        Assert.Equal(default(Color), e.FinalPost.GetColor("_Off1"));

        g.Manager.IsEaster = true;
        Rig.Run(1);
        // Setting IsEaster changes the mask size to 5.
        Assert.Equal(5f, m.GetFloat("_maskSize"));

        g.Manager.DrawPostProcess = false;
        g.Manager.PostProcessMode = 0;
        m.SetFloat("_maskSize", 0);
        Assert.Equal(0, Rerolls(m, 20));
        // With the post process off and mode 0, the manager writes nothing: a hand-set size of 0
        // stays 0 and the offsets do not change.
        Assert.Equal(0f, m.GetFloat("_maskSize"));
    }
}
