/*
 * Exercises obstacles from worlds 1 to 5 in the host scene. Most facts assemble an object from
 * components and wire its private fields through SharedRig's Set while it is inactive. They then
 * activate it, step Frames or Seconds, and check joints, collision ignores, activation, materials
 * and audio. Collisions and animation events are delivered with SendMessage, and world resets go
 * through WorldsRig.ResetWorld. Private builders assemble the conveyor belt, the kart wheel and
 * the sea mine. Timings assume 0.02 s a frame, as the kart slow-down check spells out.
 */
using System.Linq;
using SBM.Objects.World1;
using SBM.Objects.World2.IceSled;
using SBM.Objects.World3;
using SBM.Objects.World3.Boulder;
using SBM.Objects.World3.Minecart;
using SBM.Objects.World4;
using SBM.Objects.World4.SeaMine;
using SBM.Objects.World5;
using SBM.Objects.World5.HotdogKart;
using SBM.Objects.World5.Rope;
using SBM.Objects.World5.Crowd;
using SBM.Objects.World5.Bumper;
using SBM.Shared.Utilities.Water;
using Torviza.Utilities;
using SBM.Shared;
using SBM.Shared.Utilities;
using UnityEngine;
using Xunit;
using static Tests.Shared.SharedRig;
using static Tests.Worlds.WorldsRig;
using Tree = SBM.Objects.World1.Tree;

namespace Tests
{
    public class WorldsTests
    {
        [Fact]
        public void TreeBushesIgnoreEachOtherAndTheTrunk()
        {
            EngineHost.Reset();
            // The tree starts inactive so TreeTrunk and TreeBushes are set before its startup
            // reads them.
            var tree = Inactive<Tree>("Tree");
            var trunk = tree.gameObject.AddComponent<BoxCollider>();
            var bushes = Enumerable.Range(0, 3).Select(_ => new GameObject("Bush").AddComponent<SphereCollider>()).Cast<Collider>().ToList();
            tree.TreeTrunk = trunk;
            tree.TreeBushes = bushes;
            tree.gameObject.SetActive(true);
            // After one frame each bush ignores every other bush and the trunk. A new, unrelated
            // box is not ignored by the trunk.
            Frames(1);

            Assert.True(UnityEngine.Physics.GetIgnoreCollision(bushes[0], bushes[2]));
            Assert.True(UnityEngine.Physics.GetIgnoreCollision(bushes[1], trunk));
            Assert.False(UnityEngine.Physics.GetIgnoreCollision(trunk, new GameObject().AddComponent<BoxCollider>()));
        }

        [Fact]
        public void SpikesGuideLetsOnlyTheIceSledThrough()
        {
            EngineHost.Reset();
            var guide = new GameObject("Guide");
            var col = guide.AddComponent<BoxCollider>();
            guide.AddComponent<IceSledSpikesGuide>();
            var sled = new GameObject("Sled").AddComponent<BoxCollider>();
            sled.gameObject.AddComponent<IceSled>();
            var crate = new GameObject("Crate").AddComponent<BoxCollider>();

            // Collisions are sent by message with the guide's collider first. Afterwards the crate
            // is ignored by the guide while the sled is not.
            guide.SendMessage("OnCollisionEnter", new Collision(col, sled));
            guide.SendMessage("OnCollisionEnter", new Collision(col, crate));
            Assert.False(UnityEngine.Physics.GetIgnoreCollision(col, sled));
            Assert.True(UnityEngine.Physics.GetIgnoreCollision(col, crate));
        }

        [Fact]
        public void BouldersSpawnOnceTheRoundStartsUpToThePoolSizeAndTheDeactivatorHidesThem()
        {
            Start();
            RegisterPlayerPrefabs();
            var prefab = new GameObject("Boulder");
            // The prefab stays inactive, so copies made from it start inactive.
            prefab.SetActive(false);
            prefab.AddComponent<SphereCollider>();
            prefab.AddComponent<Rigidbody>().useGravity = false;
            prefab.AddComponent<Boulder>();
            var spawner = Inactive<BoulderSpawner>("Spawner");
            spawner.transform.position = new Vector3(5, 5, 0);
            Set(spawner, "prefabSpawnedBoulder", prefab);
            Set(spawner, "TimeBetweenSpawns", 0.5f);
            Set(spawner, "MaxBoulders", 2);
            Set(spawner, "BoulderSize", 2f);
            Set(spawner, "InitialForce", new Vector3(3, 0, 0));
            // With this flag on, spawned boulders stay hidden until the round starts.
            Set(spawner, "preventSpawningUntilRoundStarts", true);
            spawner.gameObject.SetActive(true);
            var gm = NewGameManager<TestGameManager>(c => c.RoundAutostartsAfterReset = true);
            // The pool is filled at once up to MaxBoulders of 2, and every boulder stays inactive
            // while the round has not started.
            Frames(2);

            var boulders = spawner.GetComponentsInChildren<Boulder>(true);
            Assert.Equal(2, boulders.Length);
            Assert.All(boulders, b => Assert.False(b.gameObject.activeSelf));

            // Within 6 s the round autostarts and both boulders appear. Each is scaled by
            // BoulderSize 2 and moves at 3 along x from InitialForce.
            Seconds(6);
            Assert.Equal(RoundState.Started, gm.RoundState);
            Assert.All(boulders, b => Assert.True(b.gameObject.activeSelf));
            Assert.Equal(2 * Vector3.one, boulders[0].transform.localScale);
            Assert.Equal(3f, boulders[0].GetComponent<Rigidbody>().velocity.x, 3);

            var deactivator = new GameObject("Deactivator").AddComponent<BoulderDeactivator>();
            // The deactivator hides a boulder on trigger entry. 0.6 s later, past the 0.5 s
            // between spawns, it is back at the spawner's height with the same start velocity.
            deactivator.SendMessage("OnTriggerEnter", boulders[0].GetComponent<Collider>());
            Assert.False(boulders[0].gameObject.activeSelf);
            Seconds(0.6f);
            Assert.True(boulders[0].gameObject.activeSelf);
            Assert.Equal(spawner.transform.position.y, boulders[0].transform.position.y, 3);
            Assert.Equal(3f, boulders[0].GetComponent<Rigidbody>().velocity.x, 3);

            // A round reset hides every boulder again within 0.2 s.
            gm.ResetRound();
            Seconds(0.2f);
            Assert.All(boulders, b => Assert.False(b.gameObject.activeSelf));
        }

        [Fact]
        public void StalactiteWobblesWhenSomethingMovesBelowThenFallsAndResetsHanging()
        {
            EngineHost.Reset();
            var holder = new GameObject("Base");
            holder.transform.position = new Vector3(0, 10, 0);
            var go = new GameObject("Stalactite");
            go.SetActive(false);
            go.transform.SetParent(holder.transform, false);
            go.AddComponent<CapsuleCollider>();
            var rb = go.AddComponent<Rigidbody>();
            rb.constraints = RigidbodyConstraints.FreezeAll;
            go.AddComponent<AudioSource>();
            go.AddComponent<Impaler>();
            var stalactite = go.AddComponent<Stalagmite>();
            // The wobble curve raises the z rotation to 10 at 0.2 s and brings it back to 0 at 0.4
            // s.
            Set(stalactite, "PrefallTimeVsZRot", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.2f, 10), new Keyframe(0.4f, 0)));
            go.SetActive(true);

            var walker = new GameObject("Walker");
            walker.transform.position = new Vector3(0, 5, 0);
            walker.AddComponent<BoxCollider>();
            var walkerRb = walker.AddComponent<Rigidbody>();
            walkerRb.useGravity = false;
            // For these five frames the body below stays still, and the stalactite keeps hanging
            // from the holder.
            Frames(5);
            Assert.Same(holder.transform, go.transform.parent);

            // One frame of motion below starts the wobble. Ten frames after it, at about 0.2 s,
            // the angle is near the curve's peak of 10, and the stalactite still hangs.
            walkerRb.velocity = new Vector3(1, 0, 0);
            Frames(1);
            walkerRb.velocity = Vector3.zero;
            Frames(9);
            Assert.InRange(go.transform.localEulerAngles.z, 5f, 10.1f);
            Assert.Same(holder.transform, go.transform.parent);
            // Fifteen more frames carry it past the curve's end at 0.4 s, so it drops from the
            // holder with all constraints freed.
            Frames(15);
            Assert.Null(go.transform.parent);
            Assert.Equal(RigidbodyConstraints.None, rb.constraints);

            // The reset hangs it under the holder again, frozen.
            ResetWorld();
            Assert.Same(holder.transform, go.transform.parent);
            Assert.Equal(RigidbodyConstraints.FreezeAll, rb.constraints);

            // a hit from a body drops it at once
            stalactite.SendMessage("OnCollisionEnter", new Collision(go.GetComponent<Collider>(), walker.GetComponent<Collider>()));
            Assert.Null(go.transform.parent);
        }

        [Fact]
        public void BeachballBurstsWhenAPlayerHitsItAndPushesWhatIsNear()
        {
            EngineHost.Reset();
            var go = new GameObject("Beachball");
            go.SetActive(false);
            var col = go.AddComponent<SphereCollider>();
            var rb = go.AddComponent<Rigidbody>();
            go.AddComponent<MeshRenderer>();
            go.AddComponent<GrabModifier>();
            var ball = go.AddComponent<Beachball>();
            go.SetActive(true);
            var near = new GameObject("Crate");
            near.transform.position = new Vector3(1, 0, 0);
            near.AddComponent<BoxCollider>();
            var nearRb = near.AddComponent<Rigidbody>();
            nearRb.useGravity = false;
            rb.useGravity = false;

            var crate = new GameObject("NotAPlayer");
            crate.AddComponent<BoxCollider>();
            crate.AddComponent<Rigidbody>();
            // A hit from a body with no Player component leaves the ball whole.
            go.SendMessage("OnCollisionEnter", new Collision(col, crate.GetComponent<Collider>()));
            Assert.True(col.enabled);

            var playerGo = new GameObject("Player");
            // The player object stays inactive, so its startup does not run; its Player component
            // and collider are enough for the hit to burst the ball.
            playerGo.SetActive(false);
            playerGo.AddComponent<Rigidbody>();
            playerGo.AddComponent<Player>();
            var playerCol = playerGo.AddComponent<BoxCollider>();
            go.SendMessage("OnCollisionEnter", new Collision(col, playerCol));
            // Bursting turns the collider off, makes the body kinematic and stops grabbing. One
            // frame later the crate 1 away has been pushed outwards along +x.
            Assert.False(col.enabled);
            Assert.True(rb.isKinematic);
            Assert.False(go.GetComponent<GrabModifier>().CanBeGrabbed);
            Frames(1);
            Assert.True(nearRb.velocity.x > 0);
            // After 0.3 s the burst shader value has reached 1.
            Seconds(0.3f);
            var block = new MaterialPropertyBlock();
            go.GetComponent<MeshRenderer>().GetPropertyBlock(block);
            Assert.Equal(1f, block.GetFloat("_BurstAmount"));

            // The player is destroyed before the reset, which restores the collider, the body and
            // a burst value of 0.
            Object.DestroyImmediate(playerGo);
            ResetWorld();
            Assert.True(col.enabled);
            Assert.False(rb.isKinematic);
            go.GetComponent<MeshRenderer>().GetPropertyBlock(block);
            Assert.Equal(0f, block.GetFloat("_BurstAmount"));
        }
            [Fact]
        public void SeaMineDetonatesOnAHitAndItsAnimationEventsBreakItApartPushAndEjectSpikes()
        {
            EngineHost.Reset();
            // BuildSeaMine returns the mine together with its head, one spike and one fracture
            // cell.
            var mine = BuildSeaMine(out var head, out var spike, out var cell);
            var animator = mine.GetComponent<Animator>();
            var crate = new GameObject("Crate");
            crate.transform.position = new Vector3(1, 0, 0);
            crate.AddComponent<BoxCollider>();
            var crateRb = crate.AddComponent<Rigidbody>();
            crateRb.useGravity = false;
            crateRb.mass = 2;

            // hits within a second of a reset are ignored
            Frames(1);
            head.SendMessage("OnCollisionEnter", new Collision(head.GetComponent<Collider>(), crate.GetComponent<Collider>()));
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"));
            // The same hit after a further 1.1 s moves the animator to Detonate.
            Seconds(1.1f);
            head.SendMessage("OnCollisionEnter", new Collision(head.GetComponent<Collider>(), crate.GetComponent<Collider>()));
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Detonate"));

            // The detonation's animation events are sent by hand: break apart, push, then eject
            // spikes.
            mine.SendMessage("ActivateExplosionPhysicsModel");
            mine.SendMessage("ApplyExplosionForce");
            mine.SendMessage("EjectSpikes");
            Frames(1);
            // The head is hidden and loses its joint, while the spike and the cell are shown.
            Assert.False(head.gameObject.activeSelf);
            Assert.True(spike.gameObject.activeSelf && cell.gameObject.activeSelf);
            Assert.Null(head.GetComponent<ConfigurableJoint>());
            // impulse = min(100 * (1 - 1/2), 10 * mass) = 20 on a body of mass 2
            Assert.Equal(10f, crateRb.velocity.x, 2);
            // The spike leaves at 5 along y, matching its EjectionForce of 5 on a body of default
            // mass 1.
            Assert.Equal(5f, spike.velocity.y, 2);

            // The reset brings the head back at its local origin with a joint and hides the spike
            // again.
            ResetWorld();
            Frames(1);
            Assert.True(head.gameObject.activeSelf);
            Assert.False(spike.gameObject.activeSelf);
            Assert.Equal(Vector3.zero, head.transform.localPosition);
            Assert.NotNull(head.GetComponent<ConfigurableJoint>());
        }

        [Fact]
        public void MasherFollowsItsCurveAndCrushesAHeadWhileAnEjectedSpikeImpalesOne()
        {
            Start();
            SpawnPoint(0);
            SpawnPoint(5);
            PlayerRoster.RegisterLocalPlayer(1, 0);
            PlayerRoster.RegisterLocalPlayer(2, 1);
            RegisterPlayerPrefabs();
            NewGameManager<TestGameManager>(c => c.RoundAutostartsAfterReset = true);
            Frames(3);
            Seconds(0.3f);
            var crushed = Player.GetByNumber(1);
            var impaled = Player.GetByNumber(2);
            Set(impaled.Head, "isCritical", true);

            var root = new GameObject("Masher");
            root.SetActive(false);
            var spikes = new GameObject("Spikes");
            spikes.SetActive(false);
            spikes.transform.SetParent(root.transform);
            spikes.AddComponent<SBM.Objects.Common.Spikes.Spikes>();
            var end = new GameObject("End").AddComponent<Rigidbody>();
            end.transform.SetParent(root.transform);
            var joint = end.gameObject.AddComponent<ConfigurableJoint>();
            var masher = root.AddComponent<Masher>();
            Set(masher, "MasherEnd", end);
            Set(masher, "MasherJoint", joint);
            Set(masher, "NormalizedLengthVsTime", new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1)));
            var audio = root.AddComponent<AudioSource>();
            audio.clip = Clip("Mash");
            Set(masher, "masherAudioSource", audio);
            Set(masher, "masherLaunchSoundStartTime", 0.5f);
            // The squish box is centered on the crushed player's head, which makes that head the
            // one the masher reaches.
            Set(masher, "squishBoundsTransform", crushed.Head.transform);
            Set(masher, "squishBoundsSize", new Vector3(0.3f, 0.3f, 0.3f));
            Set(masher, "masherKillSpeed", 100f);
            Set(masher, "legBreakCrushForce", float.MaxValue);
            Set(masher, "backBreakCrushForce", float.MaxValue);
            root.SetActive(true);

            // Three frames (0.06 s) along the linear curve give a target of (0.06 - 0.5) * 2 =
            // -0.88. The launch sound waits for time 0.5.
            Frames(3);
            Assert.True(crushed.Alive);
            Assert.Equal((0.06f - 0.5f) * 2f, joint.targetPosition.y, 3);
            Assert.False(audio.isPlaying);
            // Twenty-five more frames reach 0.56 s. That is past the launch sound time, and the
            // head has been crushed.
            Frames(25);
            Assert.True(audio.isPlaying);
            Assert.False(crushed.Alive);
            Assert.Equal(DeathType.Crushed, crushed.LastDeathType);

            // a sea mine spike within 0.2 s of its ejection
            var spike = new GameObject("Spike");
            spike.SetActive(false);
            spike.AddComponent<Rigidbody>().useGravity = false;
            var spikeCol = spike.AddComponent<CapsuleCollider>();
            Particles("Bubbles", spike.transform);
            var seaMineSpike = spike.AddComponent<SeaMineSpike>();
            spike.SetActive(true);
            // A hit before Eject leaves the player alive.
            spike.SendMessage("OnCollisionEnter", new Collision(spikeCol, impaled.Head.Collider));
            Assert.True(impaled.Alive);
            seaMineSpike.Eject();
            // A hit 0.3 s after ejecting also leaves the player alive.
            Seconds(0.3f);
            spike.SendMessage("OnCollisionEnter", new Collision(spikeCol, impaled.Head.Collider));
            Assert.True(impaled.Alive);
            // After the spike is re-enabled and ejected again, an immediate hit kills by
            // impalement.
            spike.SetActive(false);
            spike.SetActive(true);
            seaMineSpike.Eject();
            spike.SendMessage("OnCollisionEnter", new Collision(spikeCol, impaled.Head.Collider));
            Assert.False(impaled.Alive);
            Assert.Equal(DeathType.Impalement, impaled.LastDeathType);
        }

        [Fact]
        public void ConveyorBeltDrivesContactsAndTheHotdogKartWheelsThatRideIt()
        {
            EngineHost.Reset();
            // Belt speed 2, over a collider spanning x 0 to 3 and y -0.5 to 0.5.
            var belt = BuildConveyorBelt(speed: 2f, out var beltCollider);
            Frames(1);
            Assert.Equal(1, ConveyorBelt.CountInScene);
            // Bounds around x 1.5 overlap the belt; bounds at x 10 do not.
            Assert.True(ConveyorBelt.ExistsWithinBounds(new Bounds(new Vector3(1.5f, 0, 0), Vector3.one), out var found));
            Assert.Same(belt, found);
            Assert.False(ConveyorBelt.ExistsWithinBounds(new Bounds(new Vector3(10, 0, 0), Vector3.one), out _));
            // The top surface moves +2 along x and the bottom -2, so the belt runs as a loop.
            Assert.Equal(2f, belt.GetBeltVelocityAtPoint(new Vector3(1.5f, 0.5f, 0)).x, 3);
            Assert.Equal(-2f, belt.GetBeltVelocityAtPoint(new Vector3(1.5f, -0.5f, 0)).x, 3);

            // a box on the top of the belt is carried along it
            var box = new GameObject("Box").AddComponent<BoxCollider>();
            // A contact on the belt's top face at x 1.5, with its normal pointing up.
            var boxContact = new ModifiableContact(new Vector3(1.5f, 0.5f, 0), Vector3.up);

            // the kart's wheel on the belt gets the wheel friction and spins with the belt
            var kartGo = new GameObject("Kart");
            kartGo.SetActive(false);
            kartGo.AddComponent<Rigidbody>();
            // The wheel's collider comes from Wheel, whose mesh bounds give a radius of 0.5.
            var wheel = new HotdogKart.Wheel { Collider = Wheel(kartGo.transform), Model = new GameObject("Model").AddComponent<MeshRenderer>() };
            var bun = new GameObject("Bun").AddComponent<MeshCollider>();
            var kart = kartGo.AddComponent<HotdogKart>();
            Set(kart, "wheels", new[] { wheel });
            Set(kart, "wheelFrictionOnConveyorBelt", 2f);
            Set(kart, "ungroundedWheelSlowRate", 100f);
            Set(kart, "bunSideColliders", new[] { bun });
            kartGo.SetActive(true);
            var wheelContact = new ModifiableContact(new Vector3(1, 0.5f, 0), Vector3.up);
            // Contact modification hands both pairs to the components; note the belt comes first
            // in one pair and second in the other. The box contact gets the belt velocity as its
            // target. The wheel contact gets wheelFrictionOnConveyorBelt as its dynamic friction.
            EngineHost.ModifyContacts(new ModifiableContactPair(beltCollider, box, boxContact), new ModifiableContactPair(wheel.Collider, beltCollider, wheelContact));
            Assert.Equal(2f, boxContact.targetVelocity.x, 3);
            Assert.Equal(2f, wheelContact.dynamicFriction);

            // A stay collision with the belt grounds the wheel. Its spin becomes belt speed over
            // circumference: 2 / (2π · 0.5) · 360, about 229.2 degrees a second.
            kartGo.SendMessage("OnCollisionStay", new Collision(wheel.Collider, beltCollider));
            Assert.True(wheel.IsGrounded);
            float spin = 2f / (2 * Mathf.PI * 0.5f) * 360f;
            Assert.Equal(spin, Mathf.Abs(wheel.AngularSpeed), 2);
            // With no stay message in the next frame, the wheel slows by ungroundedWheelSlowRate
            // times the step: 100 * 0.02 = 2, to about 227.2. Its model has turned.
            Frames(1);
            Assert.Equal(Mathf.Abs(wheel.AngularSpeed), spin - 100f * 0.02f, 2);
            Assert.NotEqual(0f, wheel.Model.transform.localEulerAngles.z);

            // a sausage that touches the kart passes through the bun sides
            var sausage = new GameObject("Sausage").AddComponent<CapsuleCollider>();
            sausage.gameObject.AddComponent<HotdogSausageSegment>();
            // A sausage segment touching the kart is made to ignore the bun side colliders.
            sausage.SendMessage("OnCollisionEnter", new Collision(sausage, wheel.Collider));
            Assert.True(UnityEngine.Physics.GetIgnoreCollision(bun, sausage));

            // Destroy takes effect at the end of the frame, so the count reaches 0 after one
            // frame.
            Object.Destroy(belt.gameObject);
            Frames(1);
            Assert.Equal(0, ConveyorBelt.CountInScene);
        }

        /// <summary>
        /// Builds a wheel collider whose mesh bounds span 1 by 1 by 0.2. It is parented to the
        /// given transform and then placed at (1,1,0) in world space.
        /// </summary>
        private static MeshCollider Wheel(Transform parent)
        {
            var mesh = new Mesh { vertices = new[] { new Vector3(-0.5f, -0.5f, -0.1f), new Vector3(0.5f, 0.5f, 0.1f) } };
            mesh.RecalculateBounds();
            var col = new GameObject("Wheel").AddComponent<MeshCollider>();
            col.sharedMesh = mesh;
            col.transform.SetParent(parent, false);
            col.transform.position = new Vector3(1, 1, 0);
            return col;
        }

        /// <summary>
        /// Assembles the belt inactive with its spline child, collider mesh, skinned renderer and
        /// cogs, then sets the private fields. It is activated last so it starts with those values.
        /// beltCollider is handed back for building contact pairs.
        /// </summary>
        private static ConveyorBelt BuildConveyorBelt(float speed, out MeshCollider beltCollider)
        {
            var go = new GameObject("ConveyorBelt");
            go.SetActive(false);
            new GameObject("Spline").AddComponent<SplineMesh.Spline>().transform.SetParent(go.transform, false);
            var mesh = new Mesh { vertices = new[] { new Vector3(0, -0.5f, -0.5f), new Vector3(3, 0.5f, 0.5f) } };
            mesh.RecalculateBounds();
            beltCollider = new GameObject("Belt").AddComponent<MeshCollider>();
            beltCollider.sharedMesh = mesh;
            beltCollider.transform.SetParent(go.transform, false);
            var renderer = beltCollider.gameObject.AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMaterial = new Material((Shader)null);
            var belt = go.AddComponent<ConveyorBelt>();
            Set(belt, "speed", speed);
            Set(belt, "meshCollider", beltCollider);
            Set(belt, "meshRenderer", renderer);
            Set(belt, "LeftCog", new GameObject("CogL").transform);
            Set(belt, "RightCog", new GameObject("CogR").transform);
            go.SetActive(true);
            return belt;
        }

        [Fact]
        public void MinecartJointLocksOntoTheRailBelowAndLetsGoWhenItLeaves()
        {
            EngineHost.Reset();
            var railGo = new GameObject("Rail");
            var spline = railGo.AddComponent<SplineMesh.Spline>();
            // A straight rail from the origin to x 4.
            spline.AddNode(new SplineMesh.SplineNode(Vector3.zero, new Vector3(1, 0, 0)));
            spline.AddNode(new SplineMesh.SplineNode(new Vector3(4, 0, 0), new Vector3(5, 0, 0)));
            var mesh = new Mesh { vertices = new[] { new Vector3(-0.1f, -0.1f, -0.5f), new Vector3(4.1f, 0, 0.5f) } };
            mesh.RecalculateBounds();
            railGo.AddComponent<MeshCollider>().sharedMesh = mesh;
            railGo.AddComponent<MinecartRail>();

            var cart = new GameObject("Cart");
            // The cart sits 1 above the rail at x 2.5, within railCheckDistanceMax of 2.
            cart.transform.position = new Vector3(2.5f, 1, 0);
            var jointGo = new GameObject("RailJoint");
            jointGo.SetActive(false);
            jointGo.transform.SetParent(cart.transform, false);
            jointGo.AddComponent<Rigidbody>().useGravity = false;
            var joint = jointGo.AddComponent<ConfigurableJoint>();
            // Builds a wheel under the cart, with a sphere collider on a child object.
            MinecartWheel Wheel(string name)
            {
                var w = new GameObject(name);
                w.transform.SetParent(cart.transform, false);
                new GameObject("Collider").AddComponent<SphereCollider>().transform.SetParent(w.transform, false);
                return w.AddComponent<MinecartWheel>();
            }
            var left = Wheel("WheelL");
            var railJoint = jointGo.AddComponent<MinecartRailJoint>();
            Set(railJoint, "wheel_L", left);
            Set(railJoint, "wheel_R", Wheel("WheelR"));
            Set(railJoint, "heightOffset", 0.5f);
            Set(railJoint, "railCheckDistanceMax", 2f);
            Set(railJoint, "railCheckAngleRange", 30f);
            // The joint object is activated last, so the rail joint starts with both wheels and
            // its settings in place.
            jointGo.SetActive(true);
            Frames(2);

            // The joint is locked onto the rail: y motion is locked and the anchor is at x 2.5,
            // heightOffset 0.5 above the rail's y of 0. The axis runs along the rail's +x, and the
            // wheels ignore the rail collider.
            Assert.True(railJoint.IsConnectedToRail);
            Assert.Equal(ConfigurableJointMotion.Locked, joint.yMotion);
            Assert.Equal(2.5f, joint.connectedAnchor.x, 1);
            Assert.Equal(0.5f, joint.connectedAnchor.y, 3);
            Assert.Equal(1f, joint.axis.x, 3);
            var wheelCollider = left.Colliders[0];
            Assert.True(UnityEngine.Physics.GetIgnoreCollision(wheelCollider, railGo.GetComponent<Collider>()));

            // At y 5 the rail is 5 below, past the check distance of 2. The joint lets go, frees y
            // and restores collisions between wheels and rail.
            cart.transform.position = new Vector3(2.5f, 5, 0);
            Frames(1);
            Assert.False(railJoint.IsConnectedToRail);
            Assert.Equal(ConfigurableJointMotion.Free, joint.yMotion);
            Assert.False(UnityEngine.Physics.GetIgnoreCollision(wheelCollider, railGo.GetComponent<Collider>()));
        }

        [Fact]
        public void RopeBuiltInTheEditorHangsItsSwingAndFeedsItsSegmentsToTheTube()
        {
            EngineHost.Reset();
            var go = new GameObject("Rope");
            go.SetActive(false);
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<MeshRenderer>();
            go.AddComponent<MeshFilter>();
            var tube = go.AddComponent<TubeRenderer>();
            var maker = go.AddComponent<SplineMaker>();
            var rope = go.AddComponent<Rope>();
            rope.Segments = 3;
            rope.SegmentHeight = 0.5f;
            // These constant curves give a mass of 2 and a bend limit of 20 at any length.
            rope.LengthVsMass = new AnimationCurve(new Keyframe(0, 2));
            rope.LengthVsMaxBendAngle = new AnimationCurve(new Keyframe(0, 20));
            var pendulum = new GameObject("Pendulum");
            pendulum.AddComponent<ConfigurableJoint>();
            var swing = go.AddComponent<RopeSwing>();
            Set(swing, "RopeSwingPendulum", pendulum);
            Set(swing, "PendulumOffset", 0.1f);

            // The editor flag variable is set only around the regeneration call and cleared right
            // after, so later frames run as outside the editor.
            System.Environment.SetEnvironmentVariable("STANDIN_IS_EDITOR", "1");
            rope.EDITOR_RegenerateRope();
            System.Environment.SetEnvironmentVariable("STANDIN_IS_EDITOR", null);
            var segments = go.GetComponentsInChildren<RopeSegment>(true).ToList();
            // There are three segments. Each joint connects to the previous segment with a 20
            // degree limit, except the first, which turns freely about z.
            Assert.Equal(3, segments.Count);
            var joint = segments[2].GetComponent<ConfigurableJoint>();
            Assert.Same(segments[1].GetComponent<Rigidbody>(), joint.connectedBody);
            Assert.Equal(20f, joint.angularZLimit.limit);
            Assert.Equal(ConfigurableJointMotion.Free, segments[0].GetComponent<ConfigurableJoint>().angularZMotion);
            Assert.Equal(20f, segments[1].GetComponent<AddForceOnKicked>().Force);
            Assert.Equal(0.1f, tube.radius);

            // On activation the pendulum joins the last segment and hangs at y -1 - 0.6 - 0.5 =
            // -2.1.
            go.SetActive(true);
            Frames(1);
            Assert.Same(segments[2].GetComponent<Rigidbody>(), pendulum.GetComponent<ConfigurableJoint>().connectedBody);
            Assert.Equal(-1f - 0.6f - 0.5f, pendulum.transform.position.y, 3);
            // Moving the last segment to (1,-1) puts the final spline point 0.5 below it, one
            // segment height. The tube then reads the maker's own point array.
            segments[2].transform.localPosition = new Vector3(1, -1, 0);
            Frames(1);
            Assert.Same(maker.points, tube.points);
            Assert.Equal(new Vector3(1, -1.5f, 0), maker.anchorPoints[3]);
            Assert.Equal(new Vector3(1, -1.5f, 0), tube.points[tube.points.Length - 1]);
        }

        [Fact]
        public void LoopedAmbienceFollowsItsCurvesAndRestartsOnReset()
        {
            EngineHost.Reset();
            // Slope 100 between (0,0) and (0.5,50) makes this a straight line, with value 100
            // times the time.
            var curve = new AnimationCurve(new Keyframe(0, 0, 100, 100), new Keyframe(0.5f, 50, 100, 100));
            var chest = Inactive<TreasureChest>("Chest");
            var lid = new GameObject("Lid");
            Set(chest, "TreasureChestLid", lid);
            Set(chest, "LidRotVsTime", curve);
            chest.gameObject.SetActive(true);
            var ring = Inactive<RingOfFire>("RingOfFire");
            var light = new GameObject("Fire").AddComponent<Light>();
            Set(ring, "FireLights", new[] { light });
            Set(ring, "TimeVsFireLightIntensity", curve);
            ring.gameObject.SetActive(true);

            // Ten frames (0.2 s) put both the lid and the light at 20.
            Frames(10);
            Assert.Equal(20f, lid.transform.localEulerAngles.x, 2);
            Assert.Equal(20f, light.intensity, 2);
            // At 0.6 s the 0.5 s loop has wrapped to 0.1, giving about 10. The lower bound of 7.9
            // allows for one frame less.
            Frames(20);
            Assert.InRange(lid.transform.localEulerAngles.x, 7.9f, 10.1f);
            Assert.InRange(light.intensity, 7.9f, 10.1f);
            // The reset restarts the loop, so one frame later the lid is at 2.
            ResetWorld();
            Frames(1);
            Assert.Equal(2f, lid.transform.localEulerAngles.x, 2);
        }

        [Fact]
        public void CrowdFillsWithVariedMembersAndTheManagerSetsTheExcitement()
        {
            EngineHost.Reset();
            var material = new Material((Shader)null);
            var single = new GameObject("CrowdSingle");
            single.AddComponent<MeshRenderer>();
            var crowd = Inactive<Crowd>("Crowd");
            Set(crowd, "Prefab_CrowdSingle", single);
            // Three members are made from the single prefab and colored from the crowd's own
            // colors.
            Set(crowd, "CrowdSize", 3);
            Set(crowd, "CrowdMaterial", material);
            crowd.CrowdColors = new[] { Color.red };
            crowd.gameObject.SetActive(true);
            var manager = Inactive<CrowdManager>("CrowdManager");
            Set(manager, "CrowdMaterial", material);
            Set(manager, "CrowdColors", new[] { Color.blue });
            manager.CrowdExcitementFactor = 3f;
            manager.gameObject.SetActive(true);
            Frames(1);

            Assert.Equal(3, crowd.transform.childCount);
            var block = new MaterialPropertyBlock();
            crowd.transform.GetChild(2).GetComponent<Renderer>().GetPropertyBlock(block);
            Assert.Equal(Color.red, block.GetColor("_Color"));
            Assert.InRange(block.GetFloat("_JumpHeight"), 0.1f, 1f);
            // Members are spaced 1 apart along x, so the third is at 2, and each has a jump height
            // between 0.1 and 1.
            Assert.Equal(new Vector3(2, 0, 0), crowd.transform.GetChild(2).localPosition);
            // The manager writes its excitement factor into the shared material.
            Assert.Equal(3f, material.GetFloat(Shader.PropertyToID("_ExcitementFactor")));

            // Regenerating from the manager keeps the count of 3 and recolors the members with the
            // manager's blue.
            manager.RegenerateAllCrowds();
            Assert.Equal(3, crowd.transform.childCount);
            crowd.transform.GetChild(0).GetComponent<Renderer>().GetPropertyBlock(block);
            Assert.Equal(Color.blue, block.GetColor("_Color"));
        }

        [Fact]
        public void FlipBlockTurnsItsJointTargetByWorldTimeSteps()
        {
            Start();
            RegisterPlayerPrefabs();
            var gm = NewGameManager<TestGameManager>(c => c.RoundAutostartsAfterReset = true);
            var block = Inactive<FlipBlock>("FlipBlock");
            var joint = block.gameObject.AddComponent<ConfigurableJoint>();
            Set(block, "timeBetweenFlips", 0.5f);
            Set(block, "timeOffset", 0.25f);
            Set(block, "degreesPerFlip", 90f);
            Set(block, "flipSpringForce", 7f);
            Set(block, "direction", FlipBlock.FlipDirection.Left);
            block.gameObject.SetActive(true);
            // After 5 s the block has flipped floor((WorldTime + 0.25) / 0.5) times.
            Seconds(5);

            int flips = (int)((gm.WorldTime + 0.25f) / 0.5f);
            Assert.True(flips > 0);
            // A left flip turns the target -90 degrees about z per flip. The check compares euler
            // z values so that wraparound matches.
            Assert.Equal(Quaternion.Euler(0, 0, -90f * flips).eulerAngles.z, joint.targetRotation.eulerAngles.z, 1);
            Assert.Equal(7f, joint.angularYZDrive.positionSpring);
            // The reset restores identity however the block was turned.
            block.transform.rotation = Quaternion.Euler(0, 0, 30);
            ResetWorld();
            Assert.Equal(Quaternion.identity, block.transform.rotation);
        }

        [Fact]
        public void PistonPlatformDrivesItsJointByTheCurveWithParticlesInTheirWindow()
        {
            EngineHost.Reset();
            var piston = Inactive<PistonPlatform>("Piston");
            piston.transform.position = new Vector3(0, 2, 0);
            var rod = new GameObject("Rod").AddComponent<Rigidbody>();
            rod.transform.SetParent(piston.transform, false);
            var joint = rod.gameObject.AddComponent<ConfigurableJoint>();
            var audio = piston.gameObject.AddComponent<AudioSource>();
            audio.clip = Clip("Launch");
            var particles = Particles("Steam", piston.transform);
            Set(piston, "piston", rod);
            Set(piston, "particles", particles);
            Set(piston, "audioSource", audio);
            Set(piston, "pistonMaxTravel", 2f);
            Set(piston, "pistonSpring", 50f);
            Set(piston, "useTargetSpring", true);
            Set(piston, "movement", true);
            Set(piston, "normalizedLengthVsTime", new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1)));
            Set(piston, "launchSoundStartTime", 0.5f);
            Set(piston, "particlesOnTimeNormalized", 0.2f);
            Set(piston, "particlesOffTimeNormalized", 0.4f);
            piston.gameObject.SetActive(true);

            // Five frames (0.1 s) on the linear curve give a target y of -(0.1 - 0.5) * 2 = 0.8,
            // with the connected anchor at (0,3,0).
            Frames(5);
            Assert.Equal(-(0.1f - 0.5f) * 2f, joint.targetPosition.y, 3);
            Assert.Equal(new Vector3(0, 3, 0), joint.connectedAnchor);
            Assert.Equal(50f, joint.yDrive.positionSpring);
            Assert.False(particles.emission.enabled);
            // At 15 frames (0.3 s) the time is inside the particle window of 0.2 to 0.4 and before
            // the 0.5 launch sound. At 30 frames (0.6 s) the sound plays and particles are off.
            Frames(10);
            Assert.True(particles.emission.enabled);
            Assert.False(audio.isPlaying);
            Frames(15);
            Assert.True(audio.isPlaying);
            Assert.False(particles.emission.enabled);

            // The reset stops the audio and puts the target at curve time 0: -(0 - 0.5) * 2 = 1.
            ResetWorld();
            Assert.False(audio.isPlaying);
            Assert.Equal(1f, joint.targetPosition.y, 3);
        }

        [Fact]
        public void JumboBumperSpinnerHidesItsSpikesFromItselfAndSpinsOnAFreeJoint()
        {
            EngineHost.Reset();
            var spinner = Inactive<BumperSpinnerJumbo>("Spinner");
            var self = spinner.gameObject.AddComponent<BoxCollider>();
            spinner.gameObject.AddComponent<Rigidbody>().centerOfMass = Vector3.one;
            var spikes = new GameObject("Spikes");
            spikes.transform.SetParent(spinner.transform);
            var spikeCollider = spikes.AddComponent<BoxCollider>();
            spikes.AddComponent<SBM.Objects.Common.Spikes.Spikes>();
            var anchor = new GameObject("Anchor").AddComponent<Rigidbody>();
            Set(spinner, "IsJointed", true);
            Set(spinner, "ConnectedBody", anchor);
            // Activation alone, with no frames, does all of this. The spikes are hidden and
            // ignored by the spinner's own collider, the center of mass is zeroed, and a joint to
            // ConnectedBody is added, free about z and locked about x.
            spinner.gameObject.SetActive(true);

            Assert.False(spikes.activeSelf);
            Assert.True(UnityEngine.Physics.GetIgnoreCollision(self, spikeCollider));
            Assert.Equal(Vector3.zero, spinner.GetComponent<Rigidbody>().centerOfMass);
            var joint = spinner.GetComponent<ConfigurableJoint>();
            Assert.Same(anchor, joint.connectedBody);
            Assert.Equal(ConfigurableJointMotion.Free, joint.angularZMotion);
            Assert.Equal(ConfigurableJointMotion.Locked, joint.angularXMotion);
        }

        [Fact]
        public void SeeSawTakesItsMassAndSpringsFromItsWidthIgnoresStaticsAtThePivotAndResetsItsPose()
        {
            EngineHost.Reset();
            var seeSaw = Inactive<SeeSaw>("SeeSaw");
            var rb = seeSaw.gameObject.AddComponent<Rigidbody>();
            var joint = seeSaw.gameObject.AddComponent<ConfigurableJoint>();
            seeSaw.gameObject.AddComponent<RestPoseRecorder>();
            var pivot = new GameObject("Pivot");
            pivot.transform.SetParent(seeSaw.transform, false);
            var pivotCollider = pivot.AddComponent<SphereCollider>();
            var platform = new GameObject("Platform");
            platform.transform.SetParent(seeSaw.transform, false);
            for (int i = -1; i <= 1; i++) platform.AddComponent<BoxCollider>().center = new Vector3(i, 0, 0);
            Set(seeSaw, "platform", platform);
            Set(seeSaw, "pivot", pivot);
            Set(seeSaw, "platformSize", new Vector3(4, 0.2f, 1));
            Set(seeSaw, "angularCenteringSpringFactor", 0.5f);
            Set(seeSaw, "linearCenteringSpringFactor", 2f);
            Set(seeSaw, "linearCenteringSpringLimit", 0.1f);
            Set(seeSaw, "useMotor", true);
            Set(seeSaw, "motorSpeed", 3f);
            // From platformSize width 4, activation sets a mass of 2, an angular spring of 0.5 × 2
            // × 30 = 30 and a linear limit spring of 2 × 2 × 30 = 120. It also limits y motion and
            // sets a motor target of -3 about z from motorSpeed 3.
            seeSaw.gameObject.SetActive(true);

            Assert.Equal(2f, rb.mass);
            Assert.Equal(0.5f * 2f * 30f, joint.angularYZDrive.positionSpring);
            Assert.Equal(2f * 2f * 30f, joint.linearLimitSpring.spring);
            Assert.Equal(ConfigurableJointMotion.Limited, joint.yMotion);
            Assert.Equal(-3f, joint.targetAngularVelocity.z);

            var ground = new GameObject("Ground") { isStatic = true }.AddComponent<BoxCollider>();
            var crate = new GameObject("Crate").AddComponent<BoxCollider>();
            // A static ground touching the pivot is ignored from then on; a movable crate is not.
            seeSaw.SendMessage("OnCollisionEnter", new Collision(pivotCollider, ground));
            seeSaw.SendMessage("OnCollisionEnter", new Collision(pivotCollider, crate));
            Assert.True(UnityEngine.Physics.GetIgnoreCollision(pivotCollider, ground));
            Assert.False(UnityEngine.Physics.GetIgnoreCollision(pivotCollider, crate));

            // The reset puts back the recorded pose and zeroes the velocity.
            seeSaw.transform.position = new Vector3(0, 3, 0);
            rb.velocity = Vector3.one;
            ResetWorld();
            Assert.Equal(Vector3.zero, seeSaw.transform.position);
            Assert.Equal(Vector3.zero, rb.velocity);
        }

        [Fact]
        public void FloppyRodSetsItsBaseSpringAndAnchorAndFloppyObstaclesRestoreTheirPose()
        {
            EngineHost.Reset();
            var rod = Inactive<FloppyRod>("FloppyRod");
            var rodRb = rod.gameObject.AddComponent<Rigidbody>();
            rod.gameObject.AddComponent<RestPoseRecorder>();
            var joint = rod.gameObject.AddComponent<ConfigurableJoint>();
            Set(rod, "baseType", FloppyRod.FloppyRodBaseType.HalfDome);
            Set(rod, "baseSpringStrength", 40f);
            Set(rod, "baseAnchorHalfDome", 0.3f);
            Set(rod, "baseJoint", joint);
            // The HalfDome base gets spring 40 and an anchor at x 0.3, from baseAnchorHalfDome.
            rod.gameObject.SetActive(true);
            Assert.Equal(40f, joint.angularYZDrive.positionSpring);
            Assert.Equal(new Vector3(0.3f, 0, 0), joint.anchor);

            var obstacle = Inactive<FloppyObstacle>("FloppyObstacle");
            obstacle.gameObject.AddComponent<RestPoseRecorder>();
            var arm = new GameObject("Arm").AddComponent<Rigidbody>();
            arm.transform.SetParent(obstacle.transform, false);
            arm.transform.localPosition = new Vector3(1, 0, 0);
            // The arm's pose (1,0,0) is taken at activation. The moves after it, and the rod's
            // move, are undone by the reset.
            obstacle.gameObject.SetActive(true);
            arm.transform.localPosition = new Vector3(5, 5, 0);
            rodRb.transform.position = new Vector3(0, 2, 0);
            ResetWorld();
            Assert.Equal(new Vector3(1, 0, 0), arm.transform.localPosition);
            Assert.Equal(Vector3.zero, rodRb.transform.position);
        }

        [Fact]
        public void BumperBarDrivesItsShaftJointByItsCurvesAndResetsToTheStartPose()
        {
            EngineHost.Reset();
            var bar = Inactive<BumperBar>("BumperBar");
            var upper = new GameObject("ShaftUpper");
            upper.transform.SetParent(bar.transform, false);
            var lower = new GameObject("ShaftLower");
            lower.transform.SetParent(bar.transform, false);
            lower.AddComponent<Rigidbody>().useGravity = false;
            var joint = lower.AddComponent<ConfigurableJoint>();
            Set(bar, "ShaftUpper", upper);
            Set(bar, "ShaftLower", lower);
            Set(bar, "Freespinning", false);
            Set(bar, "FreeExtending", false);
            Set(bar, "TargetAngleVsTime", new AnimationCurve(new Keyframe(0, 0, 90, 90), new Keyframe(1, 90, 90, 90)));
            Set(bar, "ExtensionVsTime", new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1)));
            bar.gameObject.SetActive(true);

            // 25 frames (0.5 s) on the angle curve with slope 90 give 45 degrees, and the joint's
            // y target is 0. Both drives get a spring of 400, since the bar neither spins nor
            // extends freely.
            Frames(25);
            Assert.Equal(45f, joint.targetRotation.eulerAngles.z, 1);
            Assert.Equal(0f, joint.targetPosition.y, 2);
            Assert.Equal(400f, joint.angularYZDrive.positionSpring);
            Assert.Equal(400f, joint.yDrive.positionSpring);

            // A rotation time offset of 0.5 puts the bar at 135 degrees on reset. cos 135° is
            // about -0.707, so local x and y both come to about 2.12.
            Set(bar, "TimeOffsetRotation", 0.5f);
            ResetWorld();
            // 45 degrees at the shortest length, 3
            Assert.Equal(-3f * Mathf.Cos(135f * Mathf.Deg2Rad), lower.transform.localPosition.x, 3);
            Assert.Equal(3f * Mathf.Sin(135f * Mathf.Deg2Rad), lower.transform.localPosition.y, 3);
            Assert.Equal(135f, lower.transform.localEulerAngles.z, 1);
        }

        /// <summary>
        /// Builds the mine inactive: a kinematic chain link; a visible head with a submersion
        /// checker, a collision redirector and a joint; one hidden spike with bubbles and ejection
        /// force 5; and one hidden fracture cell. It then wires the private fields and activates
        /// the mine.
        /// </summary>
        private static SeaMine BuildSeaMine(out Rigidbody head, out Rigidbody spike, out Rigidbody cell)
        {
            var root = new GameObject("SeaMine");
            root.SetActive(false);
            root.AddComponent<Animator>();
            Rigidbody Part(string name, bool active)
            {
                var go = new GameObject(name);
                go.transform.SetParent(root.transform, false);
                go.SetActive(active);
                go.AddComponent<SphereCollider>();
                var rb = go.AddComponent<Rigidbody>();
                rb.useGravity = false;
                return rb;
            }
            // The chain link is kinematic, while the other parts are free bodies without gravity.
            var link = Part("ChainLink", true);
            link.isKinematic = true;
            head = Part("Head", true);
            head.gameObject.AddComponent<WaterSubmersionChecker>();
            head.gameObject.AddComponent<CollisionEventRedirector>();
            head.gameObject.AddComponent<ConfigurableJoint>();
            spike = Part("Spike", false);
            Particles("Bubbles", spike.transform);
            var spikeScript = spike.gameObject.AddComponent<SeaMineSpike>();
            Set(spikeScript, "EjectionForce", 5f);
            cell = Part("Cell", false);
            var mine = root.AddComponent<SeaMine>();
            Set(mine, "seaMineHead", head);
            Set(mine, "chainLinks", new[] { link });
            Set(mine, "seaMineSpikes", new[] { spike });
            Set(mine, "fractureCells", new[] { cell });
            Set(mine, "detonationEffects", new GameObject("Effects"));
            Set(mine, "audioSource_explosion", root.AddComponent<AudioSource>());
            Set(mine, "explosionForce", 100f);
            Set(mine, "explosionRadius", 2f);
            Set(mine, "maxForcePerRBMass", 10f);
            root.SetActive(true);
            return mine;
        }
    }
}
