/*
 * Checks world 4 and world 5 props in the host scene. Most facts build the object inactive, fill
 * its private inspector fields through SharedRig's Set, then activate it so its startup sees those
 * values. They then step Frames or Seconds and assert on joints, transforms, lights and audio.
 * Editor-only paths are reached by calling OnValidate or OnDrawGizmosSelected through reflection.
 * World resets go through WorldsRig.ResetWorld, which rescans resettables before resetting them.
 */
using System;
using System.Reflection;
using SBM.Objects.World4;
using SBM.Objects.World4.PalmTree;
using SBM.Objects.World5;
using SBM.Shared;
using SBM.Shared.Utilities.Water;
using Torviza.Utilities;
using UnityEngine;
using Xunit;
using static Tests.Shared.SharedRig;
using static Tests.Worlds.WorldsRig;

namespace Tests
{
    public class WorldsMoreTests
    {
        [Fact]
        public void BarrelRaftFollowsTheWaterSurfaceAndLetsGoAfterLeavingIt()
        {
            EngineHost.Reset();
            // Water 4 wide and 2 high at the origin, so its surface is at y 2.
            var water = MakeWater(4, 2);
            var raft = Inactive<BarrelRaft>("Raft");
            raft.transform.position = new Vector3(2, 1.9f, 0);
            raft.gameObject.AddComponent<BoxCollider>().size = new Vector3(1, 0.5f, 1);
            raft.gameObject.AddComponent<Rigidbody>().useGravity = false;
            var joint = raft.gameObject.AddComponent<ConfigurableJoint>();
            // The fields go in while the raft is inactive, so they are in place when it activates.
            Set(raft, "waterHeightOffset", 0.1f);
            Set(raft, "waterSurfaceYSpring", 50f);
            Set(raft, "waterSurfaceAngYZSpring", 20f);
            Set(raft, "timeToBreakSurface", 0.1f);
            raft.gameObject.SetActive(true);
            // The trigger entry is sent by message, so the raft counts as in the water before the
            // frames run.
            water.SendMessage("OnTriggerEnter", raft.GetComponent<Collider>());
            Frames(3);

            // The expected target is the raft height, minus the surface height, minus
            // waterHeightOffset: 1.9 - 2 - 0.1 = -0.2.
            Assert.Equal(1.9f - 2f - 0.1f, joint.targetPosition.y, 3);
            Assert.Equal(50f, joint.yDrive.positionSpring);
            Assert.Equal(20f, joint.angularYZDrive.positionSpring);

            // The raft is lifted to 2.6, above the surface, and frozen so physics cannot pull it
            // back. Eight frames (0.16 s) outlast timeToBreakSurface of 0.1, after which both
            // springs drop to 0.
            raft.transform.position = new Vector3(2, 2.6f, 0);
            raft.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
            Frames(8);
            Assert.Equal(0f, joint.yDrive.positionSpring);
            Assert.Equal(0f, joint.angularYZDrive.positionSpring);
        }

        [Fact]
        public void TrackingSpotlightFollowsPlayerOneOnlyInRange()
        {
            Start();
            Audio(out _, out _);
            RegisterPlayerPrefabs();
            PlayerRoster.RegisterLocalPlayer(1, 0);
            var player = Player.Generate(1);
            var light = new GameObject("Spot").AddComponent<Light>();
            // A range of 20 from height 10 reaches player 1 near the origin.
            light.range = 20;
            light.transform.position = new Vector3(0, 10, 0);
            light.gameObject.AddComponent<TrackingSpotlight>();
            Frames(2);

            Assert.True(light.enabled);
            var toPlayer = (player.transform.position - light.transform.position).normalized;
            // A dot product above 0.99 means the light's forward points at the player within about
            // 8 degrees.
            Assert.True(Vector3.Dot(light.transform.forward, toPlayer) > 0.99f);

            // At height 100 the player is out of range, and the next frame switches the light off.
            light.transform.position = new Vector3(0, 100, 0);
            Frames(1);
            Assert.False(light.enabled);
        }

        [Fact]
        public void PalmTreeSwaysInTheWindAndItsLeafBreaksOffOnlyAfterASecondAndHangsAgainOnReset()
        {
            EngineHost.Reset();
            var tree = new GameObject("PalmTree");
            tree.SetActive(false);
            tree.AddComponent<RestPoseRecorder>();
            var top = new GameObject("TrunkTop");
            top.transform.SetParent(tree.transform, false);
            top.transform.localPosition = new Vector3(0, 5, 0);
            var topRb = top.AddComponent<Rigidbody>();
            topRb.useGravity = false;
            var leaf = new GameObject("Leaf");
            leaf.transform.SetParent(top.transform, false);
            leaf.transform.localPosition = new Vector3(1, 0, 0);
            leaf.AddComponent<Rigidbody>().useGravity = false;
            leaf.AddComponent<Torviza.Networking.Physics.Objects.NObject>();
            var sound = leaf.AddComponent<AudioSource>();
            sound.clip = Clip("LeafBreak");
            leaf.AddComponent<PalmTreeLeaf>();
            // The trunk top is given as the only trunk body, and it is the body the leaf's joint
            // connects to.
            Set(tree.AddComponent<PalmTree>(), "trunkRigidbodies", new[] { topRb });
            tree.SetActive(true);
            // After activation and a world reset, the leaf has a joint to the trunk top with its z
            // rotation limited.
            ResetWorld();

            var joint = leaf.GetComponent<ConfigurableJoint>();
            Assert.Same(topRb, joint.connectedBody);
            Assert.Equal(ConfigurableJointMotion.Limited, joint.angularZMotion);
            // During the first 10 frames the joint cannot break. After one more second its break
            // torque is 100.
            Frames(10);
            Assert.Equal(float.PositiveInfinity, joint.breakTorque);
            // The wind has pushed the trunk top along +x.
            Assert.True(topRb.velocity.x > 0);
            Seconds(1);
            Assert.Equal(100f, joint.breakTorque);

            // Removing the joint plays the role of the leaf breaking off. On the next frame the
            // leaf leaves its parent and its break sound plays.
            UnityEngine.Object.DestroyImmediate(joint);
            Frames(1);
            Assert.Null(leaf.transform.parent);
            Assert.True(sound.isPlaying);

            // The reset hangs the leaf under the trunk top again and gives it a new joint.
            ResetWorld();
            Assert.Same(top.transform, leaf.transform.parent);
            Assert.NotNull(leaf.GetComponent<ConfigurableJoint>());
        }

        [Fact]
        public void SeaweedBonesSwayOnTheirSineAndTheCrowdBobsOnItsLoopedCurve()
        {
            EngineHost.Reset();
            var weed = Inactive<Seaweed>("Seaweed");
            var bone = new GameObject("Bone").transform;
            // The per-bone arrays each hold one entry, for the single bone.
            Set(weed, "Bones", new[] { bone });
            Set(weed, "SwayPeriod", 2f);
            Set(weed, "BonesSwayPeriodOffset", new[] { 0.5f });
            Set(weed, "BonesSwayAmplitude", new[] { 10f });
            weed.gameObject.SetActive(true);
            var crowd = Inactive<W5_Crowd>("Crowd");
            crowd.transform.localPosition = new Vector3(3, 1, 0);
            // Keys at (0,0) and (1,1) with slope 1 make this curve the straight line y = t.
            Set(crowd, "upDownAnim", new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1)));
            Set(crowd, "normalizedStartTime", 0.25f);
            crowd.gameObject.SetActive(true);

            // Ten frames are 0.2 s, so the expected bone angle is 10 * sin(2 * 0.2 + 0.5) = 10 *
            // sin(0.9), about 7.83.
            Frames(10);
            Assert.Equal(10f * Mathf.Sin(2f * 0.2f + 0.5f), bone.localEulerAngles.z, 2);
            // The crowd's offset is curve(0.25 + 0.2) = 0.45, added to its start y of 1.
            Assert.Equal(1.45f, crowd.transform.localPosition.y, 2);
            Frames(30);
            // Thirty more frames bring the time to 0.25 + 0.8 = 1.05, which loops to 0.05, so y is
            // 1.05. x is untouched.
            Assert.Equal(1.05f, crowd.transform.localPosition.y, 2);
            Assert.Equal(3f, crowd.transform.localPosition.x);
        }

        [Fact]
        public void StiffRodRegeneratedInTheEditorPlacesItsPadAndSetsMassAndKickForceFromItsLength()
        {
            EngineHost.Reset();
            var rod = Inactive<StiffRod>("StiffRod");
            var rb = rod.gameObject.AddComponent<Rigidbody>();
            var kick = rod.gameObject.AddComponent<SBM.Shared.Utilities.AddForceOnKicked>();
            var pad = new GameObject("Pad").AddComponent<MeshSliceAndStretch>();
            pad.transform.SetParent(rod.transform, false);
            Set(rod, "Pad", pad);
            Set(rod, "length", 3f);
            // regenerateNow asks OnValidate to rebuild the rod, and the flag is cleared once the
            // rebuild runs.
            Set(rod, "regenerateNow", true);
            rod.gameObject.SetActive(true);
            // OnValidate is private and Unity calls it only in the editor, so it is invoked by
            // reflection after activation.
            rod.GetType().GetMethod("OnValidate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(rod, null);

            // From a length of 3, the test expects a pad 3 tall at local y -2, a mass of 1.2 and a
            // kick force of 12.
            Assert.Equal(3f, pad.Size.y);
            Assert.Equal(-2f, pad.transform.localPosition.y, 3);
            Assert.Equal(1.2f, rb.mass, 3);
            Assert.Equal(12f, kick.Force, 3);
            Assert.False(Get<bool>(rod, "regenerateNow"));
        }

        [Fact]
        public void WaterTankRegeneratedInTheEditorSizesItsTankAndTheWaterInside()
        {
            EngineHost.Reset();
            var water = MakeWater(1, 1);
            var tank = Inactive<WaterTank>("WaterTank");
            var glass = new GameObject("Tank");
            glass.AddComponent<MeshFilter>();
            glass.AddComponent<MeshCollider>();
            var stretch = glass.AddComponent<MeshSliceAndStretch>();
            glass.transform.SetParent(tank.transform, false);
            // Both the glass and the water hang under the tank, so the sizes and positions below
            // are in the tank's local space.
            water.transform.SetParent(tank.transform, false);
            Set(tank, "tank", stretch);
            Set(tank, "water", water);
            Set(tank, "tankSize", new Vector2(6, 4));
            Set(tank, "tankMargins", new Vector2(1, 0.5f));
            Set(tank, "waterEdgeInset", 0.25f);
            Set(tank, "waterTopInset", -0.5f);
            Set(tank, "regenerateNow", true);
            tank.gameObject.SetActive(true);
            // As with the rod, the private OnValidate is invoked by reflection.
            tank.GetType().GetMethod("OnValidate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tank, null);

            // For a 6 by 4 tank with margins 1 and 0.5, the glass is stretched to 5 by 3.5 and
            // centered at (3,2). The water inside is 4.5 by 3, placed at (0.75,0.25).
            Assert.Equal(new Vector3(5, 3.5f, 1.15f), stretch.Size);
            Assert.Equal(new Vector3(3, 2, 0), glass.transform.localPosition);
            Assert.Equal(4.5f, water.Width, 3);
            Assert.Equal(3f, water.Height, 3);
            Assert.Equal(new Vector3(0.75f, 0.25f, 0), water.transform.localPosition);
            Assert.Equal(1.05f, water.transform.localScale.z, 3);
        }

        [Fact]
        public void HopBarsSelectedInTheEditorStretchEachBarFromItsStartToItsEnd()
        {
            EngineHost.Reset();
            var bars = Inactive<HopBars>("HopBars");
            // Creates a transform at a world point and stores it in the HopBars field of the same
            // name, so each name passed must match a field.
            Transform Point(string name, Vector3 at)
            {
                var t = new GameObject(name).transform;
                t.position = at;
                Set(bars, name, t);
                return t;
            }
            var front = Point("Bar_Front", Vector3.zero);
            Point("BarFront_Start", new Vector3(1, 0, 0));
            Point("BarFront_End", new Vector3(4, 4, 0));
            var rear = Point("Bar_Rear", Vector3.zero);
            Point("BarRear_Start", new Vector3(0, 0, 1));
            Point("BarRear_End", new Vector3(0, 2, 1));
            // The bars are placed inside OnDrawGizmosSelected, so that method is called directly
            // by reflection.
            bars.GetType().GetMethod("OnDrawGizmosSelected", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(bars, null);

            // The front bar runs from (1,0,0) to (4,4,0): a length of sqrt(9 + 16) = 5 along
            // (0.6,0.8,0). It sits at its start, has y scaled to 5, and points up along that line.
            Assert.Equal(new Vector3(1, 0, 0), front.position);
            Assert.Equal(5f, front.localScale.y, 3);
            Assert.True(Vector3.Dot(front.up, new Vector3(0.6f, 0.8f, 0)) > 0.999f);
            // The rear bar runs 2 straight up, from (0,0,1) to (0,2,1).
            Assert.Equal(2f, rear.localScale.y, 3);
            Assert.True(Vector3.Dot(rear.up, Vector3.up) > 0.999f);
        }

        [Fact]
        public void ScaffoldPanelDestroyerRemovesOnlyThePanelsInsideItsBox()
        {
            EngineHost.Reset();
            GameObject Panel(Vector3 at)
            {
                var go = new GameObject("Panel");
                go.transform.position = at;
                go.AddComponent<BoxCollider>();
                go.AddComponent<SBM.Objects.World5.Scaffolding.ScaffoldPanel>();
                return go;
            }
            // Scaled to 4 at the origin, the destroyer's box reaches the panel at 0 but not the
            // one at x 10. The crate inside has no ScaffoldPanel, so it stays.
            var inside = Panel(new Vector3(0, 0, 0));
            var outside = Panel(new Vector3(10, 0, 0));
            var crate = new GameObject("Crate").AddComponent<BoxCollider>();
            var destroyer = new GameObject("Destroyer").AddComponent<SBM.Objects.World5.Scaffolding.ScaffoldPanelDestroyer>();
            destroyer.transform.localScale = new Vector3(4, 4, 4);

            // Returns how many panels it destroyed. Unity's null check then shows which object is
            // gone.
            Assert.Equal(1, destroyer.DestroyContainedPanels());
            Assert.True(inside == null);
            Assert.False(outside == null);
            Assert.False(crate == null);
        }

        [Fact]
        public void AutosizeSnapsPanelsAndShortensThemOnlyAtPanelsAcrossOrCornersBeside()
        {
            EngineHost.Reset();
            Transform Panel(Vector3 at, float yaw, bool corner = false)
            {
                var go = new GameObject("Panel");
                go.transform.SetPositionAndRotation(at, Quaternion.Euler(0, yaw, 0));
                // Each panel starts with an x scale of 2 and a tiny collider, so the sizes checked
                // below are written by the autosize.
                go.transform.localScale = new Vector3(2, 1, 1);
                go.AddComponent<MeshRenderer>();
                go.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 0.1f);
                go.AddComponent<SBM.Objects.World5.Scaffolding.ScaffoldPanel>().IsCorner = corner;
                return go.transform;
            }
            // The panel under test has a panel across it at x 0.9, turned 90 degrees, and a corner
            // beside it at x -1. The row at z 3 has only a parallel neighbour.
            var panel = Panel(new Vector3(0.2f, 0, 0), 0);
            var across = Panel(new Vector3(0.9f, 0, 0), 90);
            Panel(new Vector3(-1, 0, 0), 90, corner: true);
            var inRow = Panel(new Vector3(0, 0, 3), 0);
            Panel(new Vector3(1, 0, 3), 0);

            SBM.Objects.World5.Scaffolding.ScaffoldPanel.AutosizeAllPanels();

            // The panel is shortened to 1 - 0.15 - 0.05 = 0.8 and moved to (0.05, 0.04, 0). The
            // crossing panel snaps to (1, 0.04, 0) at scale one. The row panel, with only a
            // parallel neighbour, keeps scale one.
            Assert.Equal(1 - 0.15f - 0.05f, panel.localScale.x, 4);
            Assert.True(Vector3.Distance(new Vector3(0.05f, 0.04f, 0), panel.position) < 1e-4f);
            Assert.Equal(Vector3.one, across.localScale);
            Assert.True(Vector3.Distance(new Vector3(1, 0.04f, 0), across.position) < 1e-4f);
            Assert.Equal(Vector3.one, inRow.localScale);
        }

        [Fact]
        public void ForwardPipeRemoverFindsOnlyPipesThatReachIntoItsBox()
        {
            EngineHost.Reset();
            var remover = new GameObject("Remover").AddComponent<SBM.Objects.World5.Scaffolding.ScaffoldForwardPipeRemover>();
            remover.transform.position = new Vector3(0, 0, 5);
            remover.transform.localScale = new Vector3(2, 2, 2);

            // The box is centered at z 5 with scale 2. The segment to z 10 passes through it, the
            // segment to z 3 stops short of it, and the segment at x 5 passes beside it.
            Assert.True(remover.LineIntersectsBounds(Vector3.zero, new Vector3(0, 0, 10)));
            Assert.False(remover.LineIntersectsBounds(Vector3.zero, new Vector3(0, 0, 3)));
            Assert.False(remover.LineIntersectsBounds(new Vector3(5, 0, 0), new Vector3(5, 0, 10)));
        }
    }
}
