/*
 * Checks Bezier curves, splines and what is built on them: walkers, decorators that lay out
 * copies, laser meshes whose segment materials carry each curve's control points, and editor aids.
 * Expected points are worked out from the control points. A change in the curve math, or in how a
 * spline splits t between curves, therefore shows up as a moved point.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SplineTests
{
    static BezierSpline Spline(GameObject go, params float[] xy)
    {
        BezierSpline s = go.AddComponent<BezierSpline>();
        // n pairs of x,y give n points on z = 0.
        s.points = Enumerable.Range(0, xy.Length / 2).Select(i => new Vector3(xy[2 * i], xy[2 * i + 1], 0)).ToArray();
        return s;
    }

    // Two curves: a bend, then a straight run along x, two units up.
    static SplineMesh Laser()
    {
        SplineMesh laser = Rig.Laser("Laser");
        laser.transform.position = new Vector3(0, 2, 0);
        laser.MeshWidth = new Vector2(4, 2);
        laser.Spline = Spline(laser.gameObject, 0, 0, 1, 0, 1, 1, 2, 1, 3, 1, 4, 1, 5, 1);
        return laser;
    }

    static void Near(Vector3 a, Vector3 b)
    {
        Assert.True(Rig.Near(a, b));
    }

    static Vector3 Xyz(Material m, string name)
    {
        Vector4 v = m.GetVector(name);
        return new Vector3(v.x, v.y, v.z);
    }

    [Fact]
    public void ASplineGivesPointsAndDirectionsWalkersFollowItAndADecoratorLinesCopiesAlongIt()
    {
        Rig.Load();
        GameObject go = new GameObject("Spline");
        go.transform.position = new Vector3(0, 0, 5);
        go.transform.rotation = Quaternion.Euler(0, 90, 0);
        // Seven points give two curves, so t 0.25 is the first curve at local 0.5. That point is
        // (1.375, 0.75, 0), which the 90-degree yaw turns toward -z, giving z = 5 - 1.375 = 3.625.
        BezierSpline s = Spline(go, 0, 0, 1, 1, 2, 1, 2, 0, 2, -1, 3, -2, 4, 0);
        Near(s.GetPoint(0), new Vector3(0, 0, 5));
        Near(s.GetPoint(0.25f), new Vector3(0, 0.75f, 3.625f));
        Near(s.GetPoint(0.5f), new Vector3(0, 0, 3));
        Near(s.GetPoint(1), new Vector3(0, 0, 1));
        // The start direction is 3(p1 - p0) = (3, 3, 0) normalised, which the yaw turns to (0, 1,
        // -1).
        Near(s.GetDirection(0), new Vector3(0, 1, -1).normalized);
        Near(s.GetDirection(0.5f), Vector3.down);
        Near(s.GetDirection(1), new Vector3(0, 2, -1).normalized);

        SplineWalker[] walkers = new SplineWalker[3];
        for (int m = 0; m < 3; m++)
        {
            walkers[m] = new GameObject("Walker").AddComponent<SplineWalker>();
            walkers[m].spline = s;
            walkers[m].duration = 1;
            // Modes 0, 1 and 2 are cast from their numbers; after 60 frames they are expected at
            // progress 1, 0.2 and 0.8.
            walkers[m].mode = (SplineWalkerMode)m;
        }
        walkers[0].lookForward = true;
        walkers[1].lookAhead = true;
        walkers[1].lookAheadAmount = 0.1f;
        SplineDecorator d = new GameObject("Decorator").AddComponent<SplineDecorator>();
        d.transform.position = new Vector3(3, 0, 0);
        d.spline = s;
        d.frequency = 2;
        d.lookForward = true;
        d.items = new[] { new GameObject("A").transform, new GameObject("B").transform };

        Rig.Run(60);

        float[] progress = { 1, 0.2f, 0.8f };
        for (int m = 0; m < 3; m++) Near(walkers[m].transform.position, s.GetPoint(progress[m]));
        Near(walkers[0].transform.forward, s.GetDirection(1));
        // Looking ahead by 0.1 faces from the point at 0.2 toward the point at 0.3.
        Near(walkers[1].transform.forward, (s.GetPoint(0.3f) - s.GetPoint(0.2f)).normalized);
        Assert.Equal(4, d.transform.childCount);
        for (int i = 0; i < 4; i++)
        {
            Transform c = d.transform.GetChild(i);
            Assert.Equal(i % 2 == 0 ? "A(Clone)" : "B(Clone)", c.name);
            // Frequency 2 with two items gives four copies, A and B alternating, spread over the
            // open spline at t = i/3. The copies sit on the spline's world points, not offset by
            // the decorator's own position.
            Near(c.position, s.GetPoint(i / 3f));
            Near(c.forward, s.GetDirection(i / 3f));
        }
    }

    [Fact]
    public void CurvesClampTheirPointsButTheQuadraticDerivativeExtrapolatesAndVelocityIgnoresTranslation()
    {
        Vector3 a = Vector3.zero, b = new Vector3(1, 2, 0), c = new Vector3(2, 0, 0), e = new Vector3(3, 3, 0);
        Near(Bezier.GetPoint(a, b, c, 0.5f), new Vector3(1, 1, 0));
        // Points clamp t to 1, so t = 2 returns c exactly.
        Assert.Equal(c, Bezier.GetPoint(a, b, c, 2));
        // The quadratic derivative uses t = 2 unclamped: 2(1 - t)(b - a) + 2t(c - b) = -2(1, 2, 0)
        // + 4(1, -2, 0) = (2, -12, 0).
        Near(Bezier.GetFirstDerivative(a, b, c, 2), new Vector3(2, -12, 0));
        Assert.Equal(e, Bezier.GetPoint(a, b, c, e, 3));
        // The cubic derivative clamps instead: at t = 1 it is 3(e - c) = (3, 9, 0).
        Near(Bezier.GetFirstDerivative(a, b, c, e, 2), new Vector3(3, 9, 0));

        BezierCurve curve = new GameObject("Curve").AddComponent<BezierCurve>();
        curve.transform.position = new Vector3(5, 0, 0);
        curve.transform.rotation = Quaternion.Euler(0, 90, 0);
        curve.points = new[] { a, b, c, e };
        Near(curve.GetPoint(1), new Vector3(5, 3, -3));
        // Velocity is 3(b - a) = (3, 6, 0), turned by the yaw to (0, 6, -3), with no offset for
        // the curve's position, unlike GetPoint above.
        Near(curve.GetVelocity(0), new Vector3(0, 6, -3));
    }

    static SplineDecorator Decorator(bool loop, params Transform[] items)
    {
        SplineDecorator d = new GameObject("Decorator").AddComponent<SplineDecorator>();
        d.spline = Spline(d.gameObject, 0, 0, 1, 0, 2, 0, 3, 0);
        d.spline.Loop = loop;
        d.frequency = 1;
        d.items = items;
        return d;
    }

    [Fact]
    public void ALoopedSplineLeavesAGapBeforeTheFirstCopyAndALoneCopySitsAtTheStart()
    {
        Rig.Load();
        Transform item = new GameObject("Item").transform;
        // Both decorators share one item; frequency 1 with three items gives three copies.
        SplineDecorator loop = Decorator(true, item, item, item), lone = Decorator(false, item);
        Rig.Run(1);

        Assert.Equal(3, loop.transform.childCount);
        // On the looped spline, the copies step a third each over the span from 0 to 3, landing at
        // x 0, 1 and 2 and leaving the gap before the start.
        for (int i = 0; i < 3; i++) Near(loop.transform.GetChild(i).position, new Vector3(i, 0, 0));
        Assert.Equal(Vector3.zero, lone.transform.GetChild(0).position);
    }

    [Fact]
    public void ALaserGetsASegmentPerCurveInTheEditorAndInPlayFollowsTheOtherCameraAndItsActivation()
    {
        Rig.Load();
        Application.isPlaying = false;
        Application.isEditor = true;
        SplineMesh laser = Laser();
        Rig.Run(1);

        Assert.Equal(2, laser.transform.childCount);
        Material[] mats = Enumerable.Range(0, 2).Select(i => laser.transform.GetChild(i).GetComponent<MeshRenderer>().sharedMaterial).ToArray();
        // Each curve's material carries its four control points in world space, offset by the
        // laser's position (0, 2, 0); the two curves share point 3.
        Assert.Equal(new[] { 0, 1, 2, 3, 3, 4, 5, 6 }.Select(i => laser.Spline.points[i] + new Vector3(0, 2, 0)),
            mats.SelectMany(m => new[] { "_p0", "_p1", "_p2", "_p3" }.Select(n => Xyz(m, n))));
        Assert.Equal(new Vector4(4, 2, 0, 1), mats[1].GetVector("_MeshWidth"));
        Near(Xyz(mats[0], "_MeshUp"), Vector3.forward);
        // The bending first curve has forward as its up, and the straight second curve has world
        // up.
        Assert.Equal(Vector3.up, Xyz(mats[1], "_MeshUp"));

        Application.isPlaying = true;
        foreach (Material m in mats) m.SetInt("_StencilVal", 9);
        // After one play frame, the materials read above show stencil 0 and a black glow, although
        // 9 was set on them.
        SplineMesh played = Object.Instantiate(laser);
        Rig.Run(1);
        void Glows(Color c) => Assert.All(mats, m => Assert.Equal(c, m.GetColor("_EmissionColor")));
        Assert.All(mats, m => Assert.Equal(0, m.GetInt("_StencilVal")));
        Glows(Color.black);

        played.SetActivation(true);
        Glows(Color.white);
        played.InvertActivation = true;
        // Once InvertActivation is set, SetActivation(true, true) leaves the glow black.
        played.SetActivation(true, true);
        Glows(Color.black);
    }

    [Fact]
    public void EditorAidsStretchALaserToItsTargetDrawAQuadPerStencilShaderAndOutlineGizmos()
    {
        GameScene g = Rig.Load();
        Application.isPlaying = false;
        Application.isEditor = true;
        PointingLaser pointer = new GameObject("Pointer").AddComponent<PointingLaser>();
        pointer.transform.position = new Vector3(0, 1, 0);
        pointer.UseGoalLocation = true;
        pointer.GoalLocation = new Vector3(10, 1, 0);
        StencilViewer viewer = g.Manager.gameObject.AddComponent<StencilViewer>();
        viewer._stencilViewers = new[] { new Shader(), new Shader() };
        viewer._colours = new[] { Color.red, Color.white };
        SplineMesh laser = Laser();
        GL.VertexCount = 0;
        Rig.Run(1);

        Near(pointer.transform.localScale, new Vector3(20, 20, 325));
        // Two stencil shaders give 8 vertices, four for each quad.
        Assert.Equal(8, GL.VertexCount);

        Gizmos.Drawn.Clear();
        laser.gameObject.SendMessage("OnDrawGizmosSelected");
        Application.isPlaying = true;
        GameObject box = new GameObject("KillBox");
        box.AddComponent<KillBox>();
        box.SendMessage("OnDrawGizmosSelected");
        // The two-curve laser draws a yellow wire cube and red ray pair for each curve; the kill
        // box then draws a light green mesh.
        Assert.Equal(new[] { ("WireCube", Color.yellow), ("Ray", Color.red), ("WireCube", Color.yellow), ("Ray", Color.red), ("Mesh", new Color(0.5f, 1, 0.5f)) }, Gizmos.Drawn);
    }
}
