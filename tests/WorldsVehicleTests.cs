/*
 * Checks how a jetski, a jetpack, a carrot, a dirt bike and a conveyor belt behave through a rig
 * that starts the game, scripts keys and steps physics frames. Each test builds its object by
 * hand: an inactive GameObject gets colliders, a Rigidbody and the component under test, private
 * fields are filled through Set, and only then is it activated, so the component starts up with
 * its wiring in place. Holding G makes player one grab whatever sits at the left lower arm.
 * Gravity is switched off on the measured bodies, so a velocity change over one frame shows only
 * the component's force, written as force per mass times Step.
 */
using SBM.Objects.Items;
using SBM.Objects.Common.Carrot;
using SBM.Objects.World4;
using SBM.Objects.World5;
using SBM.Objects.World5.DirtBike;
using SBM.Shared;
using SBM.Shared.Cameras;
using SBM.Shared.Utilities.Water;
using SplineMesh;
using Tests.Objects;
using Torviza.Networking.Physics.Objects;
using UnityEngine;
using Xunit;
using static Tests.Objects.ObjectsRig;
using static Tests.Shared.SharedRig;

namespace Tests
{
    public class WorldsVehicleTests
    {
        [Fact]
        public void JetskiDrivenByItsGrabbersPushesOnlyUnderWaterHarderWithAPassengerAndLetsTheCameraGoLater()
        {
            Start();
            Keys();
            Round<ObjectsGameManager>(c => c.RoundAutostartsAfterReset = true, players: 2);
            Player one = Player.GetByNumber(1), two = Player.GetByNumber(2);
            var go = new GameObject("Jetski");
            // Unity holds back Awake on an inactive object, so the Set calls below land before the
            // jetski reads its fields.
            go.SetActive(false);
            go.transform.position = one.ArmLowerL.transform.position;
            go.AddComponent<BoxCollider>().size = new Vector3(2, 2, 2);
            var rb = go.AddComponent<Rigidbody>();
            // A default Rigidbody has mass 1, so without gravity the x velocity gain per frame
            // equals the jet force times Step.
            rb.useGravity = false;
            go.AddComponent<WaterSubmersionChecker>();
            go.AddComponent<AudioSource>();
            var jetski = go.AddComponent<Jetski>();
            var jet = Child(go.transform, "Jet").transform;
            // Turns the jet's forward axis to world +x, the axis on which the pushes below are
            // measured.
            jet.localRotation = Quaternion.LookRotation(Vector3.right);
            Set(jetski, "JetForceTransform", jet);
            Set(jetski, "COM", Child(go.transform, "COM").transform);
            var camTarget = Child(go.transform, "CameraTarget").AddComponent<CameraTarget>();
            Set(jetski, "CamTarget", camTarget);
            var spray = Particles("Spray", go.transform);
            Set(jetski, "PS_JetSpray", spray);
            go.SetActive(true);
            MakeWater(6, 2, go.transform.position - new Vector3(3, 1.5f, 0));

            // Moves player two out of reach so only player one grabs at first.
            two.transform.position += new Vector3(10, 0, 0);
            Input.SetKey(KeyCode.G, true);
            Frames(3);
            Assert.True(one.Arms.IsGrabbing(rb));
            Assert.True(camTarget.TrackingEnabled);
            Assert.True(spray.isPlaying);
            float v = rb.velocity.x;
            Frames(1);
            // With one grabber, x velocity rises by 36 * Step each frame.
            Assert.Equal(36 * Step, rb.velocity.x - v, 3);

            // Moves player two's left lower arm onto player one's, so player two grabs player one
            // and rides along as a passenger.
            two.transform.position += one.ArmLowerL.transform.position - two.ArmLowerL.transform.position;
            Frames(2);
            Assert.Same(one, two.Arms.GetGrabbedPlayer());
            v = rb.velocity.x;
            Frames(1);
            // With the passenger the gain per frame is 54 * Step, one and a half times the
            // single-grabber push.
            Assert.Equal(54 * Step, rb.velocity.x - v, 3);

            // Lifting the jetski 3 units takes it out of the water: x velocity then holds over two
            // frames and the spray stops.
            go.transform.position += new Vector3(0, 3, 0);
            v = rb.velocity.x;
            Frames(2);
            Assert.Equal(v, rb.velocity.x, 3);
            Assert.False(spray.isPlaying);

            Input.SetKey(KeyCode.G, false);
            Frames(2);
            // Camera tracking outlives the release by a delay and is off once 1.5 seconds have
            // passed.
            Assert.True(camTarget.TrackingEnabled);
            Seconds(1.5f);
            Assert.False(camTarget.TrackingEnabled);
        }

        [Fact]
        public void JetpackUnderWaterBlowsBubblesAndPushesByItsUnderwaterShare()
        {
            Start();
            Keys();
            Jetpack(fuel: 5);
            Round<ObjectsGameManager>(c => c.RoundAutostartsAfterReset = true);
            var player = Player.GetByNumber(1);
            var chest = player.Chest.Rigidbody;
            chest.useGravity = false;
            var jetpack = PrefabHandler.GetPrefab("Prefabs/Items/ItemWearable_Jetpack").GetComponent<ItemWearableJetpack>();
            // With this multiplier the underwater push is half the push above water, which the two
            // asserts below compare.
            Set(jetpack, "JetForceUnderwaterMultiplier", 0.5f);
            jetpack.ItemOwner = player;
            var exhaust = Get<GameObject>(jetpack, "ExhaustPoint").transform.position;
            MakeWater(4, 4, exhaust - new Vector3(2, 3, 0));

            Input.SetKey(KeyCode.Space, true);
            Frames(4);
            // Measures one frame's velocity change along the player's up axis, the direction the
            // jetpack pushes the chest.
            float Push()
            {
                float v = Vector3.Dot(chest.velocity, player.transform.up);
                Frames(1);
                return Vector3.Dot(chest.velocity, player.transform.up) - v;
            }
            // Under water the push is 30 * 0.5 = 15 per chest mass per Step, and bubbles replace
            // smoke.
            Assert.Equal(15 / chest.mass * Step, Push(), 3);
            Assert.True(Get<ParticleSystem>(jetpack, "Particles_Bubbles_L").emission.enabled);
            Assert.False(Get<ParticleSystem>(jetpack, "Particles_Smoke_L").emission.enabled);

            // Raising the player 5 units leaves the water; one frame passes so the submersion
            // state updates before Push measures.
            player.transform.position += new Vector3(0, 5, 0);
            Frames(1);
            Assert.Equal(30 / chest.mass * Step, Push(), 3);
            Assert.False(Get<ParticleSystem>(jetpack, "Particles_Bubbles_L").emission.enabled);
            Assert.True(Get<ParticleSystem>(jetpack, "Particles_Smoke_L").emission.enabled);
            Input.SetKey(KeyCode.Space, false);
        }

        [Fact]
        public void CarrotFloatsHarderThanABoxAndKeepsItsLiftPerMassWhenHeld()
        {
            Start();
            Keys();
            Round<ObjectsGameManager>(c => c.RoundAutostartsAfterReset = true);
            var player = Player.GetByNumber(1);
            var go = new GameObject("Carrot");
            go.SetActive(false);
            go.transform.position = player.ArmLowerL.transform.position;
            var rb = go.AddComponent<Rigidbody>();
            // The carrot reads as a floating networked object, so WaterBuoyancyModifier has
            // something to act on.
            go.AddComponent<NObject>();
            go.AddComponent<WaterBuoyancyModifier>();
            var model = Child(go.transform, "Model");
            model.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
            var grab = model.AddComponent<GrabModifier>();
            grab.CanBeGrabbed = true;
            Set(go.AddComponent<Carrot>(), "grabModifiers", new[] { grab });
            go.SetActive(true);
            // A plain box of the same size gives the lift that ordinary buoyancy produces, for
            // comparison.
            var box = new GameObject("Box");
            box.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
            var boxRb = box.AddComponent<Rigidbody>();
            rb.useGravity = boxRb.useGravity = false;
            var start = go.transform.position;
            var water = MakeWater(4, 2, start - new Vector3(2, 2, 0));
            // Sending the trigger messages directly registers both colliders with the water
            // without waiting for the physics step.
            water.SendMessage("OnTriggerEnter", model.GetComponent<Collider>());
            water.SendMessage("OnTriggerEnter", box.GetComponent<Collider>());
            (float carrot, float box) Lift()
            {
                // Resets both bodies to rest, puts the carrot at its start and the box one unit
                // beside it, then steps one frame and returns the upward velocity each gained.
                rb.velocity = boxRb.velocity = Vector3.zero;
                box.transform.position = (go.transform.position = start) + new Vector3(1, 0, 0);
                Frames(1);
                return (rb.velocity.y, boxRb.velocity.y);
            }

            Input.SetKey(KeyCode.G, true);
            Frames(3);
            Assert.True(player.Arms.IsGrabbing(rb));
            // While held, the carrot's mass drops to 0.1, and it returns to 1 after release.
            Assert.Equal(0.1f, rb.mass, 3);
            var held = Lift();
            Input.SetKey(KeyCode.G, false);
            Frames(2);
            Assert.Equal(1f, rb.mass, 3);
            var free = Lift();
            Assert.True(free.box > 0.01f);
            // Free in water, the carrot gains 4.25 times the box's upward velocity.
            Assert.Equal(4.25f * free.box, free.carrot, 3);
            // Held at mass 0.1 it gains the same velocity as at mass 1, so its lift scales with
            // its mass.
            Assert.Equal(free.carrot, held.carrot, 3);
        }

        [Fact]
        public void DirtBikeGrabbedRunsItsRearWheelFreeInTheAirAndDrivesOffWhatItTouches()
        {
            Start();
            Keys();
            Round<ObjectsGameManager>(c => c.RoundAutostartsAfterReset = true);
            var player = Player.GetByNumber(1);
            var go = new GameObject("DirtBike");
            go.SetActive(false);
            go.transform.position = player.ArmLowerL.transform.position;
            go.AddComponent<BoxCollider>();
            var rb = go.AddComponent<Rigidbody>();
            var bike = go.AddComponent<DirtBike>();
            // Adds a child with a box collider at the given local offset.
            Collider Part(string name, Vector3 at) => Child(go.transform, name, at).AddComponent<BoxCollider>();
            Collider seat = Part("Seat", new Vector3(-1.2f, 1.2f, 0)), rider = Part("Rider", new Vector3(0, 2, 0));
            Set(bike, "seatCollider", seat);
            Set(bike, "tankCollider", Part("Tank", new Vector3(1.2f, 1.2f, 0)));
            Set(bike, "riderColliders", new[] { rider });
            var swingArm = Child(go.transform, "SwingArm", new Vector3(-2, 0, 0)).AddComponent<Rigidbody>();
            Set(bike, "swingArm", swingArm);
            var wheelGo = Child(go.transform, "RearWheel", new Vector3(-3, 0, 0));
            wheelGo.AddComponent<SphereCollider>().radius = 1;
            var wheel = wheelGo.AddComponent<Rigidbody>();
            wheelGo.AddComponent<GrabModifier>();
            Set(bike, "wheelRear", wheelGo.AddComponent<DirtBikeRearWheel>());
            var camTarget = Child(go.transform, "CameraTarget").AddComponent<CameraTarget>();
            rb.useGravity = swingArm.useGravity = wheel.useGravity = false;
            go.SetActive(true);

            Input.SetKey(KeyCode.G, true);
            Frames(4);
            Assert.True(player.Arms.IsGrabbing(rb));
            Assert.True(camTarget.TrackingEnabled);
            // In the air, the grabbed bike spins its rear wheel about negative z while the swing
            // arm stays at rest.
            Assert.True(wheel.angularVelocity.z < -0.05f);
            Assert.Equal(Vector3.zero, swingArm.velocity);

            var ground = new GameObject("Ground");
            // A box of height 1 centred one unit below the wheel centre spans from 1.5 to 0.5
            // below it, so it overlaps the lower half unit of the radius-1 wheel.
            ground.transform.position = wheelGo.transform.position + new Vector3(0, -1, 0);
            ground.AddComponent<BoxCollider>().size = new Vector3(3, 1, 1);
            var groundRb = ground.AddComponent<Rigidbody>();
            groundRb.useGravity = false;
            Frames(2);
            // Once the wheel touches the box, the swing arm moves in +x and the box is pushed in
            // -x, the reaction to the wheel's drive.
            Assert.True(swingArm.velocity.x > 0.1f);
            Assert.True(groundRb.velocity.x < -0.01f);

            // The ground contact makes the rider colliders ignore the ground, and the contact with
            // the player's hips makes the seat ignore the player's left shin, while the rider
            // colliders still collide with the hips.
            go.SendMessage("OnCollisionEnter", new Collision(ground.GetComponent<Collider>()));
            go.SendMessage("OnCollisionEnter", new Collision(player.Hips.Collider));
            Assert.True(Physics.GetIgnoreCollision(rider, ground.GetComponent<Collider>()));
            Assert.True(Physics.GetIgnoreCollision(seat, player.ShinL.Collider));
            Assert.False(Physics.GetIgnoreCollision(rider, player.Hips.Collider));

            Input.SetKey(KeyCode.G, false);
            Frames(2);
            var v = swingArm.velocity;
            Frames(2);
            // After release the swing arm's velocity holds over two frames, so the drive has
            // stopped.
            Assert.Equal(v, swingArm.velocity);
        }

        [Fact]
        public void ConveyorBeltSlidesAStaticGrabAlongItsTopUntilTheGrabPullsTooHard()
        {
            Start();
            Keys();
            Round<ObjectsGameManager>(c => c.RoundAutostartsAfterReset = true);
            var player = Player.GetByNumber(1);
            // Stills every player body part so only the belt moves the grab point.
            foreach (var part in player.GetComponentsInChildren<Rigidbody>())
            {
                part.useGravity = false;
                part.velocity = Vector3.zero;
            }
            // Takes a point a quarter unit back along the arm's right axis as the hand.
            Vector3 Hand(BodyPart arm) => arm.transform.position - arm.transform.right * 0.25f;
            var hands = Vector3.Lerp(Hand(player.ArmLowerL), Hand(player.ArmLowerR), 0.5f);
            var go = new GameObject("ConveyorBelt");
            go.SetActive(false);
            // The mesh bounds, centred 1.5 units along x and 1.2 tall, then span 1.5 units on
            // either side of the hands in x, with the top surface 0.1 above them.
            go.transform.position = new Vector3(hands.x - 1.5f, hands.y - 0.5f, 0);
            var belt = go.AddComponent<ConveyorBelt>();
            Set(belt, "speed", 2f);
            Set(belt, "grabJointBreakForce", 50f);
            var collider = go.AddComponent<MeshCollider>();
            collider.sharedMesh = new Mesh { bounds = new Bounds(new Vector3(1.5f, 0, 0), new Vector3(3, 1.2f, 1)) };
            Set(belt, "meshCollider", collider);
            var skin = go.AddComponent<SkinnedMeshRenderer>();
            skin.materials = new[] { new Material((Shader)null) };
            Set(belt, "meshRenderer", skin);
            Set(belt, "LeftCog", Child(go.transform, "LeftCog").transform);
            Set(belt, "RightCog", Child(go.transform, "RightCog").transform);
            Child(go.transform, "Spline").AddComponent<Spline>();
            go.SetActive(true);

            Input.SetKey(KeyCode.G, true);
            Frames(3);
            Assert.True(player.Arms.IsGrabbingAnything());
            // The belt is grabbed without a rigidbody, as a static grab.
            Assert.False(player.Arms.GetGrabbedRigidbody(out _));
            var from = player.Arms.GetGrabPoint();
            Frames(5);
            var to = player.Arms.GetGrabPoint();
            // At speed 2 the grab point slides about 0.2 in +x over five frames, while its height
            // stays at the hands.
            Assert.InRange(to.x - from.x, 0.18f, 0.22f);
            Assert.Equal(hands.y, to.y, 2);

            var joint = player.GetComponent<ConfigurableJoint>();
            // A force of 60 exceeds the break force of 50 set above, so the grab joint breaks on
            // the next frame.
            joint.currentForce = new Vector3(60, 0, 0);
            Frames(1);
            // Unity's == reports a destroyed object as null, so this checks that the joint is
            // gone.
            Assert.True(joint == null);
            Input.SetKey(KeyCode.G, false);
        }
    }
}
