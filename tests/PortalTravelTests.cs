/*
 * Walks the player into the scene's portals and checks three things: the teleport, the toggling of
 * the wall collider and the render-only mode. Holding Vertical=1 walks along +x from the spawn
 * toward PortalA.
 */
using UnityEngine;
using Xunit;

public class PortalTravelTests
{
    /// <summary>
    /// Records where the camera object sits while it renders, which can differ from where the frame
    /// leaves it.
    /// </summary>
    class ViewProbe : MonoBehaviour
    {
        public Vector3 Seen;
        void OnPreRender() { Seen = transform.position; }
    }

    [Fact]
    public void WalkingIntoAPortalComesOutOfItsTargetTurnedWithThePendulum()
    {
        GameScene g = Rig.Play();
        Assert.Equal(1, g.PortalA.StencilValue);
        Assert.Equal(2, g.PortalB.StencilValue);

        Rig.Run(40, "Vertical=1");

        Vector3 p = g.Player.transform.position;
        Assert.InRange(p.x, -0.1f, 0.1f);
        Assert.InRange(p.z, 10.5f, 12f);
        Assert.True(Rig.Near(g.Player.transform.forward, Vector3.back));
        Assert.True(Rig.Near(g.Player.Pendulum, p, 3));
    }

    [Fact]
    public void TheWallBehindAPortalStopsCollidingOnlyWhileThePlayerIsNear()
    {
        GameScene g = Rig.Play();
        GameObject wall = g.PortalA.WallCollider;
        Assert.Equal(g.PortalA.transform.Find("PortalAWall").gameObject, wall);
        Assert.Equal(0, wall.layer);

        Rig.Run(26, "Vertical=1");
        // The wall is on layer 2 while the player is near, so the wall behind the portal stops
        // blocking him; walking back restores layer 0.
        Assert.Equal(2, wall.layer);

        Rig.Run(30, "Vertical=-1");
        Assert.Equal(0, wall.layer);
    }

    [Fact]
    public void APortalThatDoesNotReallyTeleportOnlyMovesTheViewForTheRender()
    {
        GameScene g = Rig.Play();
        g.PortalA.DontRealyTeleport = true;
        ViewProbe probe = g.Manager.gameObject.AddComponent<ViewProbe>();

        Rig.Run(38, "Vertical=1");

        // The body and the camera both end the frame near x 6, but the probe saw the camera near z
        // 11 during the render.
        Assert.InRange(g.Player.transform.position.x, 6.0f, 6.5f);
        Assert.InRange(probe.Seen.z, 11f, 12.5f);
        Assert.InRange(g.Manager.transform.position.x, 6.0f, 6.5f);
    }
}
