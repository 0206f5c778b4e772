/*
 * Drives the water and fire components through the engine host by building water bodies, boxes,
 * burnable colliders or a player in code, stepping frames, and checking the results. The checks
 * cover mesh layout, wave motion, buoyancy, polygon clipping, submersion depth, burning and
 * spreading, wetting and drowning. Every fact except the pure clipping one starts from
 * EngineHost.Reset or SharedRig.Start. Private inspector fields are filled by reflection through
 * Set before the frames that read them run.
 */
using System;
using System.Linq;
using System.Reflection;
using SBM.Shared;
using SBM.Shared.Utilities.Fire;
using SBM.Shared.Utilities.Water;
using UnityEngine;
using Tests.Shared;
using Xunit;
using Fire = SBM.Shared.Utilities.Fire.Fire;

namespace Tests
{
    public class WaterFireTests
    {
        // Inspector values are the host's part: set by reflection.
        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

        /// <summary>
        /// Steps the host count times, so a count of zero or less steps nothing. Each step is one
        /// EngineHost.Frame call, and the timings below are counted in these steps.
        /// </summary>
        private static void FixedFrames(int count)
        {
            for (int i = 0; i < count; i++) EngineHost.Frame();
        }

        /// <summary>
        /// Builds a unit box with a collider and a body at the given point. It returns the
        /// Rigidbody so a fact can set or read its velocity directly.
        /// </summary>
        private static Rigidbody MakeBox(Vector3 position)
        {
            var go = new GameObject("Box");
            go.transform.position = position;
            go.AddComponent<BoxCollider>();
            return go.AddComponent<Rigidbody>();
        }

        [Fact]
        public void MeshIsBuiltAsSurfaceAndSinkStrip()
        {
            // Starts from a fresh host scene so objects from earlier facts do not enter the vertex
            // or particle checks.
            EngineHost.Reset();
            // Sets width 2 and height 1; the water's own defaults fill in the rest.
            var water = SharedRig.MakeWater(2, 1);
            var mesh = water.GetComponent<MeshFilter>().sharedMesh;

            // 2 units at 4 segments a unit: 9 points a row; front face bottom and top, then sink front and back.
            Assert.Equal(36, mesh.vertexCount);
            // There are two submeshes: index 0 is the front face and index 1 is the sink strip.
            Assert.Equal(2, mesh.subMeshCount);
            // Nine points a row make 8 segments, and each segment is one quad of two triangles
            // with 6 indices, so each strip has 48 indices.
            Assert.Equal(8 * 6, mesh.GetTriangles(0).Length);
            Assert.Equal(8 * 6, mesh.GetTriangles(1).Length);
            // The sink strip indexes only vertices 18 to 35, its own two rows, and none of the
            // front face's vertices 0 to 17.
            Assert.All(mesh.GetTriangles(1), i => Assert.True(i >= 18));
            // Vertex 17 ends the top front row (vertices 9 to 17) and sits at the water height of
            // 1.
            Assert.Equal(1f, mesh.vertices[17].y, 4);
            // Vertex 35 ends the sink back row, which is set 0.5 back in z.
            Assert.Equal(0.5f, mesh.vertices[35].z, 4);
        }

        [Fact]
        public void RandomWavesMoveTheSurfaceAndSettle()
        {
            EngineHost.Reset();
            // Starts from the rig's quiet config and changes only the wave timing and speed.
            var config = SharedRig.QuietConfig();
            // An interval of 0 lets random waves come with no wait. Setting min and max velocity
            // equal pins the wave speed at 0.05.
            config.TimeBetweenRandomWaves = 0;
            config.MinVelocity = config.MaxVelocity = 0.05f;
            var water = SharedRig.MakeWater(config: config);
            var mesh = water.GetComponent<MeshFilter>().sharedMesh;

            FixedFrames(5);
            // Takes the second row of 17 points, the top front edge of the default water. That
            // edge rests at y 2, as the submersion fact shows.
            float Highest() => mesh.vertices.Skip(17).Take(17).Max(v => v.y);
            // A highest point more than 0.01 above rest after five steps shows that a wave has
            // lifted the surface.
            Assert.True(Highest() > 2.01f);

            // A 1000 s interval keeps new waves from starting during the next 3000 steps, so the
            // surface can settle back to 2 within a tenth.
            config.TimeBetweenRandomWaves = 1000;
            FixedFrames(3000);
            Assert.Equal(2f, Highest(), 1);
        }

        [Fact]
        public void SubmergedPartOfABoxPushesItUpAndSplashes()
        {
            EngineHost.Reset();
            var config = SharedRig.QuietConfig();
            // A flat curve of 10 over impact speeds 0 to 100 gives the same emission count at any
            // entry speed. The splash check therefore does not depend on how fast the box falls.
            config.ImpactSpeedVsParticleEmissionCount = new AnimationCurve(new Keyframe(0, 10), new Keyframe(100, 10));
            var water = SharedRig.MakeWater(config: config);
            // Centered at the surface height of 2, so half of the unit box is under water.
            var box = MakeBox(new Vector3(2, 2, 0));
            // The same kind of box, placed far outside the water, serves as the reference for
            // plain falling.
            var free = MakeBox(new Vector3(20, 2, 0));
            box.velocity = free.velocity = Vector3.down;
            // The trigger entry is delivered by message. The water's handling of the box starts
            // from this call.
            water.SendMessage("OnTriggerEnter", box.GetComponent<Collider>());

            EngineHost.Frame();
            // The static lookup reports, through its out argument, the water that the collider is
            // in.
            Assert.True(Water.ColliderIsInWater(box.GetComponent<Collider>(), out var found));
            Assert.Same(water, found);
            // Half of a unit box is under: 0.5 m² × density 0.5 × 9.81 lifts it against its weight.
            Assert.True(box.velocity.y > free.velocity.y + 0.02f);
            Assert.True(water.GetComponentInChildren<ParticleSystem>().particleCount > 0);

            // A modifier multiplier of 0 removes the lift. After both velocities are zeroed, the
            // two boxes gain the same vertical speed over one step.
            var modifier = box.gameObject.AddComponent<WaterBuoyancyModifier>();
            modifier.BuoyantForceMultiplier = 0;
            box.velocity = free.velocity = Vector3.zero;
            EngineHost.Frame();
            Assert.Equal(free.velocity.y, box.velocity.y, 3);
        }

        [Fact]
        public void ClippingKeepsThePartBelowTheSurface()
        {
            // The clip line runs along y 0 from x -10 to 10, and the part of a polygon below it is
            // kept.
            Vector2 left = new Vector2(-10, 0), right = new Vector2(10, 0);
            var square = new[] { new Vector2(0, 1), new Vector2(0, -1), new Vector2(2, -1), new Vector2(2, 1) };
            // Only the first count entries of the returned array are read.
            var part = WaterPolygonClipping.GetIntersectedPolygon(square, 4, left, right, out int count);
            Assert.Equal(4, count);
            // The square's top corners (0,1) and (2,1) are replaced by (0,0) and (2,0), where its
            // side edges cross y 0. The input order is kept.
            Assert.Equal(new[] { new Vector2(0, 0), new Vector2(0, -1), new Vector2(2, -1), new Vector2(2, 0) }, part.Take(4).ToArray());

            // Only (0,-0.5) lies below y 0. The two edges leading to it each cross the line, which
            // gives 3 points.
            var diamond = new[] { new Vector2(0, 1), new Vector2(-1, 0.5f), new Vector2(0, -0.5f), new Vector2(1, 0.5f) };
            part = WaterPolygonClipping.GetIntersectedPolygon(diamond, 4, left, right, out count);
            Assert.Equal(3, count);
            Assert.Contains(new Vector2(0, -0.5f), part.Take(3));

            // With the line at y -2 the square lies wholly above it, so nothing is kept and count
            // is 0.
            WaterPolygonClipping.GetIntersectedPolygon(square, 4, new Vector2(-10, -2), new Vector2(10, -2), out count);
            Assert.Equal(0, count);
        }

        [Fact]
        public void SubmersionCheckerGivesDepthUnderTheSurface()
        {
            EngineHost.Reset();
            // The default water's surface lies at y 2, so the depth at y 0.5 is 0.5 - 2 = -1.5.
            SharedRig.MakeWater();
            var under = new GameObject("Under").AddComponent<WaterSubmersionChecker>();
            under.transform.position = new Vector3(1, 0.5f, 0);
            var above = new GameObject("Above").AddComponent<WaterSubmersionChecker>();
            above.transform.position = new Vector3(1, 2.5f, 0);
            var beside = new GameObject("Beside").AddComponent<WaterSubmersionChecker>();
            // This checker is at the same height as the under checker but at x -1, outside the
            // water's span. It is therefore not submersed, even though it is below the surface
            // level.
            beside.transform.position = new Vector3(-1, 0.5f, 0);
            // One step lets each checker sample the water.
            EngineHost.Frame();

            Assert.True(under.IsSubmersed);
            Assert.Equal(-1.5f, under.Depth, 2);
            Assert.False(above.IsSubmersed);
            Assert.False(beside.IsSubmersed);
        }

        /// <summary>
        /// Puts the material, a box collider and the burnable collider on one object. It also hands
        /// back the material, for burn-factor checks.
        /// </summary>
        private static BurnableCollider MakeBurnable(Vector3 position, out BurnableMaterial material)
        {
            var go = new GameObject("Burnable");
            go.transform.position = position;
            material = go.AddComponent<BurnableMaterial>();
            go.AddComponent<BoxCollider>();
            return go.AddComponent<BurnableCollider>();
        }

        [Fact]
        public void FireBurnsItsColliderAndSpreadsOnIt()
        {
            EngineHost.Reset();
            var burnable = MakeBurnable(Vector3.zero, out var material);
            // The new fire is parented under the burnable it burns and is counted on it.
            var fire = Fire.BurnCollider(burnable.GetComponent<Collider>(), Vector3.zero, 100, 0.5f);
            Assert.Same(burnable.transform, fire.transform.parent);
            Assert.Equal(1, Fire.GetFireCountOn(burnable));

            // After 300 steps the material has burnt past 0.2, and the one fire has spread to
            // three on the collider.
            FixedFrames(300);
            Assert.True(material.BurnFactor > 0.2f);
            Assert.Equal(3, Fire.GetFireCountOn(burnable));

            var other = MakeBurnable(new Vector3(10, 0, 0), out _);
            // Transfer moves every fire off the first burnable onto the other. Fire centers
            // follow, so the first fire's center goes to the other's x of 10.
            Fire.TransferAttachedFires(burnable, other);
            Assert.Equal(0, Fire.GetFireCountOn(burnable));
            Assert.Equal(3, Fire.GetFireCountOn(other));
            Assert.Equal(10f, fire.Center.x, 3);
        }

        [Fact]
        public void WetColliderDoesNotCatchFireAndPutsItsFiresOut()
        {
            EngineHost.Reset();
            var burnable = MakeBurnable(Vector3.zero, out var material);
            var fire = Fire.BurnCollider(burnable.GetComponent<Collider>(), Vector3.zero, 100, 0.5f);
            // One step runs with the fire lit before its collider is wetted.
            EngineHost.Frame();

            // With flammability at 0, the fire is gone within two steps, and a new BurnCollider
            // call returns null instead of a fire.
            burnable.FlammabilityFactor = 0;
            EngineHost.Frame();
            EngineHost.Frame();
            // The comparison uses Unity's overloaded equality, which is true for a destroyed
            // object.
            Assert.True(fire == null);
            Assert.Null(Fire.BurnCollider(burnable.GetComponent<Collider>(), Vector3.zero, 100, 0.5f));

            // Unburnt, the material recovers.
            material.BurnFactor = 0.5f;
            // Ten steps with no fire bring the burn factor below the 0.5 set above.
            FixedFrames(10);
            Assert.True(material.BurnFactor < 0.5f);
        }

        [Fact]
        public void PermanentFireRelightsUnlessToldNot()
        {
            EngineHost.Reset();
            // A bare fire object; isPermanent and relightDelay are private fields, so they are set
            // by reflection.
            var fire = new GameObject("Fire").AddComponent<Fire>();
            Set(fire, "isPermanent", true);
            Set(fire, "relightDelay", 0.5f);

            // Extinguish(false, ...) leaves a permanent fire free to relight. After 60 steps (1.2
            // s at the host's 0.02 s step), which outlasts the 0.5 s delay, it is active again.
            fire.Extinguish(false, Vector3.up);
            Assert.Equal(Fire.FireState.Extinguished, fire.State);
            FixedFrames(60);
            Assert.Equal(Fire.FireState.Active, fire.State);

            // Extinguish(true) keeps the fire out through the same 60 steps.
            fire.Extinguish(true);
            FixedFrames(60);
            Assert.Equal(Fire.FireState.Extinguished, fire.State);
        }

        [Fact]
        public void WaterParticlesPutOutFiresAndWetWhatTheyTouch()
        {
            EngineHost.Reset();
            var burnable = MakeBurnable(new Vector3(0, 0, 0), out _);
            var fire = Fire.BurnCollider(burnable.GetComponent<Collider>(), Vector3.zero, 100, 0.5f);
            var wettable = new GameObject("Wettable");
            wettable.transform.position = new Vector3(5, 0, 0);
            wettable.AddComponent<BoxCollider>();
            var wet = wettable.AddComponent<WettableMaterial>();

            var hose = new GameObject("Hose");
            var ps = hose.AddComponent<ParticleSystem>();
            var main = ps.main;
            // A zero start speed keeps emitted particles at their spawn points. One batch lands on
            // the fire at the origin and one on the top face of the wettable box at y 0.5.
            main.startSpeed = 0;
            main.startSize = 0.5f;
            hose.AddComponent<WaterParticles>();
            ps.Emit(new ParticleSystem.EmitParams { position = Vector3.zero }, 20);
            ps.Emit(new ParticleSystem.EmitParams { position = new Vector3(5, 0.5f, 0) }, 20);

            // Two steps let the particles act. TimeSinceWet near 0 shows that the wetting has only
            // just happened.
            EngineHost.Frame();
            EngineHost.Frame();
            Assert.True(fire == null);
            Assert.True(wet.Wetness > 0);
            Assert.Equal(0, wet.TimeSinceWet, 1);
        }

        // A registered player standing frozen at the origin before the round starts.
        private static Player FrozenPlayer()
        {
            SharedRig.Start();
            SharedRig.SpawnPoint(0);
            PlayerRoster.RegisterLocalPlayer(1, 0);
            SharedRig.RegisterPlayerPrefabs();
            // The empty configure callback leaves the round's autostart unset, so the round does
            // not begin.
            SharedRig.NewGameManager<TestGameManager>(c => { });
            // Two frames let player 1 spawn at spawn point 0 before it is looked up.
            SharedRig.Frames(2);
            return Player.GetByNumber(1);
        }

        [Fact]
        public void PlayerUnderWaterGetsWetCannotCatchFireAndDrowns()
        {
            var player = FrozenPlayer();
            // Water 4 wide and 3 high from (-2,-1,0) covers the player standing at the origin.
            SharedRig.MakeWater(4, 3, new Vector3(-2, -1, 0));
            SharedRig.Set(player, "inflammableDurationUponExitedWater", 1f);

            // After one second in the water, mouth and chest are under and wetness is full. The
            // chest also refuses a new fire.
            SharedRig.Seconds(1);
            Assert.True(player.MouthIsUnderwater && player.ChestIsUnderwater);
            Assert.Equal(1f, player.Wetness, 2);
            var chest = player.GetBodyPartCollider(BodyPartType.Chest);
            Assert.Null(Fire.BurnCollider(chest, chest.transform.position, 100, 0.1f));
            Assert.True(player.Alive);

            // After 10.5 s in all under water, the player dies by drowning and the ragdoll carries
            // the wetness over.
            SharedRig.Seconds(9.5f);
            Assert.False(player.Alive);
            Assert.Equal(DeathType.Drowning, player.LastDeathType);
            Assert.True(player.Ragdoll.Wetness > 0.9f);
        }

        [Fact]
        public void BurningPlayerDiesAndItsFiresMoveToTheRagdoll()
        {
            var player = FrozenPlayer();
            var chest = player.GetBodyPartCollider(BodyPartType.Chest);
            // The fire is put on the live player's chest collider.
            var fire = Fire.BurnCollider(chest, chest.transform.position, 100, 0.1f);

            SharedRig.Seconds(1);
            Assert.True(player.CurrentBurnFactor > 0);
            // Steps up to 1500 frames, 30 s at 0.02 s a step, and stops as soon as the player
            // dies.
            for (int i = 0; i < 1500 && player.Alive; i++) SharedRig.Frames(1);
            Assert.Equal(DeathType.Burning, player.LastDeathType);
            // The same fire object now hangs under the ragdoll's chest, so fires are moved across
            // on death.
            var ragdollChest = player.Ragdoll.GetBodyPart(BodyPartType.Chest).BurnableCollider;
            Assert.True(Fire.GetFireCountOn(ragdollChest) > 0);
            Assert.Same(ragdollChest.transform, fire.transform.parent);
        }
    }
}
