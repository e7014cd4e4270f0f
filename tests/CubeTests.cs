/*
 * Checks picking, carrying and dropping the cube and its passage through a portal, each fact
 * starting a game with Rig.Play and driving it by frame counts and input strings such as "Mouse
 * X=-45". PickCube is the shared opening: one frame of turning faces the cube, a second frame lets
 * the "Pick" prompt show, and Fire1 then takes it.
 */
using UnityEngine;
using Xunit;

public class CubeTests
{
    // Faces the cube on its table, left of the start, and picks it.
    static GameScene PickCube()
    {
        GameScene g = Rig.Play();
        Rig.Run(1, "Mouse X=-45");
        Rig.Run(1);
        Assert.Contains("Pick", Rig.Texts);
        Rig.Press("Fire1");
        return g;
    }

    [Fact]
    public void Fire1PicksTheCubeItFollowsTheHandAndDropsWithThePlayersGravity()
    {
        GameScene g = PickCube();
        Assert.Equal(g.Cube.transform, g.Player.CubeInHand);
        Assert.Contains("Drop", Rig.Texts);

        // After ten frames of turning, the cube must sit at HandLocation, so it follows the hand
        // rather than staying where it was picked.
        Rig.Run(10, "Mouse X=9");
        Assert.True(Rig.Near(g.Cube.transform.position, g.Player.HandLocation.position));

        // The player is rolled 90 degrees about z before the drop; the dropped cube's gravity must
        // be down turned by that same roll, and its Rigidbody must no longer be kinematic.
        g.Player.ForceRotate(Quaternion.Euler(0, 0, 90));
        Rig.Press("Fire1");
        Assert.Null(g.Player.CubeInHand);
        Assert.True(Rig.Near(g.Cube.GravityVector, Quaternion.Euler(0, 0, 90) * Vector3.down));
        Assert.False(g.Cube.GetComponent<Rigidbody>().isKinematic);
    }

    [Fact]
    public void TheNearestBoxInViewIsPickedAndNoneBehindAWall()
    {
        // Runs twice with a small cube halfway between the manager and the game cube: with an
        // InteractBox it is the nearer box and is picked, and without one it only blocks, so
        // nothing is picked.
        foreach (bool wall in new[] { false, true })
        {
            GameScene g = Rig.Play();
            Rig.Run(1, "Mouse X=-45");
            GameObject between = GameObject.CreatePrimitive(PrimitiveType.Cube);
            between.transform.position = Vector3.Lerp(g.Manager.transform.position, g.Cube.transform.position, 0.5f);
            between.transform.localScale = Vector3.one * 0.2f;
            if (!wall) between.AddComponent<InteractBox>();
            Rig.Press("Fire1");
            Assert.Equal(wall ? null : between.transform, g.Player.CubeInHand);
        }
    }

    [Fact]
    public void ADropIntoSolidGeometryIsRefused()
    {
        GameScene g = PickCube();
        Rig.Run(20, "Vertical=1");

        Rig.Press("Fire1");

        Assert.Equal(g.Cube.transform, g.Player.CubeInHand);
        Assert.Same(g.Player.CubeCantPlaceSound, g.Player.GetComponent<AudioSource>().LastPlayed);
    }

    [Fact]
    public void ACubeCrossingAPortalComesOutOfItsTargetWithGravityAndVelocityTurned()
    {
        GameScene g = Rig.Play();
        Transform duplicate = g.Cube.GetDuplicated();
        Rig.Run(1);
        Assert.False(duplicate.gameObject.activeSelf);

        // At x 4.5 with gravity to the right, the cube's duplicate shows at z 13.5 with y kept at
        // 1.75; thirty frames later the cube itself is past the portal, with gravity and velocity
        // both pointing back.
        g.Cube.transform.position = new Vector3(4.5f, 1.75f, 0);
        g.Cube.GravityVector = Vector3.right;
        Rig.Run(1);
        Assert.True(duplicate.gameObject.activeSelf);
        Assert.True(Rig.Near(duplicate.position, new Vector3(0, 1.75f, 13.5f), 0.1f));

        Rig.Run(30);
        Vector3 p = g.Cube.transform.position;
        Assert.InRange(p.z, 10f, 12f);
        Assert.True(Rig.Near(g.Cube.GravityVector, Vector3.back));
        Assert.True(Rig.Near(g.Cube.GetComponent<Rigidbody>().velocity.normalized, Vector3.back));
        Assert.True(duplicate.gameObject.activeSelf);
    }
}
