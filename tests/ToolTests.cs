/*
 * xUnit tests that build small Unity scenes in code, advance them with Rig.Run and then assert on
 * the components, transforms, materials and scene requests that result. Most tests call Rig.Load
 * first. The helpers Bones and HexPortal build a parented bone chain and a portal object, and
 * HexLayout uses HexPortal to wire an enter portal, four hex rooms and an exit portal. The tests
 * cover portal chaining in hex rooms, physics and tentacle chains, a slideshow fade cycle, a scene
 * loader and light probe volume equality.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using SimpleLightProbePlacer;
using Xunit;

public class ToolTests
{
    // Bones one unit apart along x, under a holder under an arm.
    static Transform[] Bones(int count)
    {
        Transform arm = new GameObject("Arm").transform;
        Transform holder = new GameObject("Holder").transform;
        holder.SetParent(arm, false);
        // Bone 0 sits at the holder's origin, so it is at world (0,5,0), and bone i ends up at
        // (i,5,0). Each call makes a new arm, so two chains in one test never share a parent.
        arm.position = new Vector3(0, 5, 0);
        Transform[] bones = new Transform[count];
        for (int i = 0; i < count; i++)
        {
            bones[i] = new GameObject("Bone" + i).transform;
            // Each bone is parented to the previous one, so the one-unit local offsets add up
            // along the chain.
            bones[i].SetParent(i == 0 ? holder : bones[i - 1], false);
            bones[i].localPosition = i == 0 ? Vector3.zero : Vector3.right;
        }
        return bones;
    }

    static PortalLocation HexPortal(Vector3 at)
    {
        GameObject go = new GameObject("Hex");
        go.transform.position = at;
        // The "PortalLocation" and "PortalMask" children, and the mask's material, exist before
        // the PortalLocation component is added.
        new GameObject("PortalLocation").transform.SetParent(go.transform, false);
        GameObject mask = new GameObject("PortalMask");
        mask.transform.SetParent(go.transform, false);
        mask.AddComponent<MeshRenderer>().sharedMaterial = new Material(new Shader());
        return go.AddComponent<PortalLocation>();
    }

    // Enter portal, four rooms of six, exit portal: checks the links and returns them.
    static string HexLayout()
    {
        Rig.Load();
        HexBrancher brancher = new GameObject("Brancher").AddComponent<HexBrancher>();
        PortalLocation[][] groups = new PortalLocation[6][];
        for (int g = 0; g < 6; g++)
        {
            // Groups 0 and 5 hold one portal each (enter and exit), and groups 1 to 4 hold six.
            // They are placed at x=-20 and z=10g+j, so no two portals share a position.
            groups[g] = Enumerable.Range(0, g % 5 == 0 ? 1 : 6).Select(j => HexPortal(new Vector3(-20, 0, 10 * g + j))).ToArray();
            if (g % 5 == 0) continue;
            brancher.Rooms.Add(new GameObject("Room").AddComponent<HexRoom>());
            // Rooms are indexed g-1 because group 0 is the enter portal and not a room.
            brancher.Rooms[g - 1].Portals.AddRange(groups[g]);
        }
        brancher.EnterPortal = groups[0][0];
        brancher.ExitPortal = groups[5][0];
        Rig.Run(1);

        string layout = "";
        for (int g = 0; g < 6; g++)
        {
            int[] chainSides = new int[2];
            for (int j = 0; j < groups[g].Length; j++)
            {
                PortalLocation p = groups[g][j];
                // Links must be mutual: following a portal's target twice returns to the same
                // portal.
                Assert.Same(p, p.TargetPortal.TargetPortal);
                int h = Array.FindIndex(groups, x => x.Contains(p.TargetPortal));
                int k = Array.IndexOf(groups[h], p.TargetPortal);
                // A portal links either inside its own group or to an adjacent group, which forces
                // the chain enter, room 1, room 2, room 3, room 4, exit.
                Assert.True(Math.Abs(h - g) <= 1);
                // Slot 0 stores the side j+6 leading back to the previous group and slot 1 the
                // side leading on. The offset keeps both values apart from the default 0.
                if (h != g) chainSides[h < g ? 0 : 1] = j + 6;
                else Assert.True(Math.Abs(j - k) != 3, "link between opposite sides");
                // Each portal adds "hk " to the layout, for example "10 " when the enter portal
                // links to side 0 of group 1.
                layout += $"{h}{k} ";
            }
            // A room is entered and left by sides that do not face each other.
            if (g % 5 != 0) Assert.True((chainSides[0] - chainSides[1]) % 3 != 0, "entry opposite exit");
        }
        return layout;
    }

    [Fact]
    public void HexRoomPortalsChainFromEnterToExitNotStraightThroughTheSameOnEveryRun()
    {
        // Each HexLayout call reloads and rebuilds everything, so equal strings mean the linking
        // is the same on every run.
        Assert.Equal(HexLayout(), HexLayout());
    }

    [Fact]
    public void ABoneChainBecomesJointedBodiesUnderAKinematicRootAndATentacleFollowsItsTargets()
    {
        Rig.Load();
        Transform[] bones = Bones(3);
        bones[0].gameObject.AddComponent<PhysicChain>();
        Transform[] links = Bones(5);
        TentaculeChain tentacle = links[0].gameObject.AddComponent<TentaculeChain>();
        tentacle.LastLinkTarget = new GameObject("End").transform;
        tentacle.LastLinkTarget.position = new Vector3(3, 7, 0);
        tentacle.MidLinkTarget = new GameObject("Mid").transform;
        tentacle.MidLinkTarget.position = new Vector3(2, 6, 0);
        Rig.Run(1);

        Rigidbody[] bodies = bones.Select(b => b.GetComponent<Rigidbody>()).ToArray();
        // Only the root bone gets a kinematic body.
        Assert.Equal(new[] { true, false, false }, bodies.Select(b => b.isKinematic));
        // The jointed bones are moved up to the arm, the holder's parent, rather than left under
        // the previous bone.
        Assert.All(bones.Skip(1), b => Assert.Same(bones[0].parent.parent, b.parent));
        // A middle bone carries two joints: the first connects to the previous body and the second
        // to the next one.
        ConfigurableJoint[] joints = bones[1].GetComponents<ConfigurableJoint>();
        Assert.Same(bodies[0], joints[0].connectedBody);
        Assert.Same(bodies[2], joints[1].connectedBody);
        ConfigurableJoint last = bones[2].GetComponent<ConfigurableJoint>();
        Assert.Same(bodies[1], last.connectedBody);
        Vector3 mid = (bones[1].position + bones[2].position) / 2;
        // The last joint's anchor lies halfway between its bone and the previous one; with bones
        // at x=1 and x=2 it lands at x=1.5.
        Assert.True(Rig.Near(bones[2].TransformPoint(last.anchor), mid));

        Rig.Run(100);
        // After 100 frames the tentacle's end link sits exactly on its target, and link 2 lies
        // within 0.5 of the mid target.
        Assert.Equal(tentacle.LastLinkTarget.position, links[4].position);
        Assert.InRange((links[2].position - tentacle.MidLinkTarget.position).magnitude, 0, 0.5f);
        // Links keep roughly the one-unit spacing that Bones gave them.
        for (int i = 0; i < 4; i++) Assert.InRange((links[i + 1].position - links[i].position).magnitude, 0.9f, 1.1f);
    }

    [Fact]
    public void AChainStopsAtItsLinkCapAndCanPinItsLastLinkInsteadOfJointingIt()
    {
        Rig.Load();
        Transform[] bones = Bones(4);
        PhysicChain chain = bones[0].gameObject.AddComponent<PhysicChain>();
        chain.ChainMaxLinks = 2;
        chain.LastLinkKinematic = true;
        Transform[] shortBones = Bones(3);
        shortBones[0].gameObject.AddComponent<PhysicChain>().LastLinkKinematic = true;
        Rig.Run(1);

        // With ChainMaxLinks 2 the chain covers bones 0 to 2, so bone 2 is the pinned last link
        // and bone 3 gets no body at all.
        Assert.True(bones[2].GetComponent<Rigidbody>().isKinematic);
        Assert.Null(bones[2].GetComponent<ConfigurableJoint>());
        Assert.Null(bones[3].GetComponent<Rigidbody>());
        // A chain that ends before its cap pins its last bone.
        Assert.True(shortBones[2].GetComponent<Rigidbody>().isKinematic);
        Assert.Null(shortBones[2].GetComponent<ConfigurableJoint>());
    }

    [Fact]
    public void ASlideShowFadesEachScreenInHoldsAndFadesItOutInItsSlotThenStartsAgain()
    {
        Rig.Load();
        FrameDriver.Unload();
        GameObject quad = new GameObject("Quad");
        quad.AddComponent<MeshRenderer>().sharedMaterial = new Material(new Shader());
        ScreenDiapo show = new GameObject("Show").AddComponent<ScreenDiapo>();
        show.Prefab = quad.transform;
        show.Screens = new[] { new Texture(), new Texture() }.ToList();
        Rig.Run(1);

        // The screens become children of the show in order, and each child has its own material
        // instance.
        Material[] mats = Enumerable.Range(0, 2).Select(i => show.transform.GetChild(i).GetComponent<MeshRenderer>().material).ToArray();
        Assert.Same(show.Screens[1], mats[1].GetTexture("_MainTex"));
        int frame = 1;
        // Each tuple is (seconds, first screen transparency, second screen transparency), counted
        // at 50 frames per second. The first screen is half faded in at 1 s, fully shown at 4 s
        // and half faded out at 7 s; the second is half in at 9 s; at 17 s the cycle has begun
        // again with the first screen.
        foreach ((float s, float first, float second) in new[] { (1f, 0.5f, 0f), (4, 1, 0), (7, 0.5f, 0), (9, 0, 0.5f), (17, 0.5f, 0) })
        {
            // Only the frames since the last check are run; counting starts at 1 because one frame
            // has already run.
            Rig.Run((int)(s * 50) - frame);
            frame = (int)(s * 50);
            Assert.Equal(first, mats[0].GetFloat("_Transparency"), 0.02f);
            Assert.Equal(second, mats[1].GetFloat("_Transparency"), 0.02f);
        }
    }

    [Fact]
    public void ASceneLoaderAsksForSceneTwoOnTopOfTheCurrentOne()
    {
        Rig.Load();
        new GameObject("Loader").AddComponent<SceneLoader>();
        Rig.Run(1);
        // One frame yields exactly one request: build index 2, loaded additively.
        Assert.Equal(new[] { (2, LoadSceneMode.Additive) }, SceneManager.Requests);
    }

    [Fact]
    public void LightProbeVolumesAreEqualWhenOriginAndSizeAreNearlyEqual()
    {
        Volume v = new Volume(Vector3.one, new Vector3(2, 3, 4));
        // An origin that differs by 1e-6 still compares equal, while a one-unit difference in size
        // or origin does not.
        Assert.True(v == new Volume(Vector3.one * 1.000001f, new Vector3(2, 3, 4)));
        Assert.True(v != new Volume(Vector3.one, new Vector3(2, 3, 5)));
        Assert.True(v != new Volume(Vector3.zero, new Vector3(2, 3, 4)));
        // Comparing with an object that is not a Volume returns false rather than throwing.
        Assert.False(v.Equals("Origin"));
    }
}
