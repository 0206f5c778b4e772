/*
 * Integration tests for the game's level objects and game modes, each running real components in a
 * fresh engine. They cover deathmatch pickups, jetpacks, basketball, carrot baskets and spawners,
 * camera volumes, spikes, spring traps, wormholes, story completion, clouds, magnet gloves, menu
 * objects and the Easter check. Objects are built inactive, have private fields set through Set
 * and are then activated; Round is started afterwards wherever players are needed. Triggers and
 * collisions are delivered with SendMessage, and time is advanced with Frames and Seconds before
 * each assertion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SBM.Objects.Common;
using SBM.Objects.Common.Carrot;
using SBM.Objects.Common.Spikes;
using SBM.Objects.Common.Wormhole;
using SBM.Objects.Common.SpringTrap;
using SBM.Objects.GameModes.Basketball;
using SBM.Objects.GameModes.CarrotGrab;
using SBM.Objects.GameModes.Deathmatch;
using SBM.Objects.GameModes.Story;
using SBM.Objects.Items;
using SBM.Shared;
using SBM.Shared.Cameras;
using SBM.Shared.Interfaces;
using SBM.Shared.Level;
using SBM.Shared.Save;
using SBM.Shared.Utilities;
using UnityEngine;
using Xunit;
using Tests.Objects;
using static Tests.Objects.ObjectsRig;
using static Tests.Shared.SharedRig;

namespace Tests
{
    public class ObjectsTests
    {
        /// <summary>
        /// Builds a carrot pickup as a registered prefab. The consumable item and the pickup
        /// particles are inactive templates registered under their own Tests paths and referenced
        /// from the pickup, whose model shrinks from scale 1 to 0 over 0.2 s when taken. The
        /// returned component belongs to the object registered as Tests/Pickup_Carrot.
        /// </summary>
        private static ItemPickupTrigger CarrotPickup()
        {
            var item = new GameObject("ItemCarrot");
            item.SetActive(false);
            item.AddComponent<ItemConsumableCarrot>();
            var particles = new GameObject("PickupParticles");
            particles.SetActive(false);
            particles.AddComponent<ParticleSystem>();

            var go = new GameObject("Pickup_Carrot");
            go.SetActive(false);
            go.AddComponent<SphereCollider>().isTrigger = true;
            var pickup = go.AddComponent<ItemPickupTrigger>();
            Set(pickup, "Prefab_Item", Prefab("Tests/ItemCarrot", item).GetComponent<Item>());
            Set(pickup, "Model", Child(go.transform, "Model"));
            Set(pickup, "OnPickup_ModelScaleVsTime", Curve(0, 1, 0.2f, 0));
            Set(pickup, "SE_Pickup", Clip("Pickup"));
            Set(pickup, "Prefab_PickupParticles", Prefab("Tests/PickupParticles", particles));
            return Prefab("Tests/Pickup_Carrot", go).GetComponent<ItemPickupTrigger>();
        }

        [Fact]
        public void DeathmatchSpawnsPickupsOnFreePointsAndTheCarrotGivesItsTakerALife()
        {
            Start();
            var point = new GameObject("ItemSpawnPoint").AddComponent<ItemSpawnPoint>();
            point.transform.position = new Vector3(4, 1, 0);
            // Built before the round so the manager's spawn data can name it.
            var pickupPrefab = CarrotPickup();
            var gm = Round<GameManagerDeathmatch>(c => { c.MaxPlayerLives = 3; c.RoundAutostartsAfterReset = true; }, g =>
            {
                // Fast spawn rate with the carrot pickup as the only spawn entry, so anything that
                // spawns must be this pickup.
                Set(g, "itemSpawnRate", DeathmatchItemSpawnRate.Fast);
                Set(g, "ItemsSpawnData", new List<ItemSpawnData> { new ItemSpawnData { Prefab = pickupPrefab, SpawnPriority = 1 } });
            });
            Assert.True(GameManagerDeathmatch.Exists);
            // Just over ten seconds of play is allowed for the first item to appear on the free
            // point.
            Seconds(10.1f);
            var pickup = point.OccupyingItemPickupTrigger;
            Assert.NotNull(pickup);
            Assert.Equal(point.transform.position, pickup.transform.position);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<ItemPickupTrigger>());

            var player = Player.GetByNumber(1);
            Assert.Equal(3, gm.GetPlayerLives(1));
            // Two parts of the same player touch the pickup, yet lives go from 3 to 4, not 5. One
            // pickup gives one life however many parts of its taker enter it.
            pickup.SendMessage("OnTriggerEnter", player.Chest.Collider);
            pickup.SendMessage("OnTriggerEnter", player.PlayerHead.GetComponent<Collider>());
            Seconds(0.3f);
            Assert.Equal(4, gm.GetPlayerLives(1));
            // After 0.3 s, past the 0.2 s shrink, the pickup is gone and the point is free again.
            Assert.True(pickup == null);
            Assert.True(point.OccupyingItemPickupTrigger == null);
            // The pickup sound's object lasts the clip's second.
            Assert.NotNull(GameObject.Find("WearableItemPickup_SoundEffect"));
            // At 0.3 + 0.8 = 1.1 s after the pickup, past the clip's second, the sound object is
            // gone.
            Seconds(0.8f);
            Assert.Null(GameObject.Find("WearableItemPickup_SoundEffect"));
        }

        [Fact]
        public void JetpackReplacesTheOneWornAndThrustsWhileTheLegsAreOutUntilItsFuelIsGone()
        {
            Start();
            Keys();
            // Registers the jetpack item with 0.3 of fuel before the round. Each GetPrefab call
            // below then yields a separate jetpack.
            Jetpack(fuel: 0.3f);
            Round<ObjectsGameManager>(c => c.RoundAutostartsAfterReset = true);
            var player = Player.GetByNumber(1);
            // Gravity is off on the chest so any upward velocity comes from the jetpack alone.
            player.Chest.Rigidbody.useGravity = false;

            var first = PrefabHandler.GetPrefab("Prefabs/Items/ItemWearable_Jetpack").GetComponent<ItemWearableJetpack>();
            first.ItemOwner = player;
            Assert.Equal(player.transform, first.transform.parent);
            // Giving the player a second jetpack destroys the first at once; no frame runs before
            // the check.
            var jetpack = PrefabHandler.GetPrefab("Prefabs/Items/ItemWearable_Jetpack").GetComponent<ItemWearableJetpack>();
            jetpack.ItemOwner = player;
            Assert.True(first == null);
            Frames(2);
            Assert.False(jetpack.IsActivated);

            // Holding Space activates the jetpack, and five frames later the chest moves along the
            // player's up at more than 0.5.
            Input.SetKey(KeyCode.Space, true);
            Frames(5);
            Assert.True(jetpack.IsActivated);
            Assert.True(Vector3.Dot(player.Chest.Rigidbody.velocity, player.transform.up) > 0.5f);
            // 0.6 s of thrust outlasts the 0.3 of fuel. After release, the empty jetpack is
            // destroyed and a particle system is left among the player's children (inactive ones
            // included).
            Seconds(0.6f);
            Input.SetKey(KeyCode.Space, false);
            Frames(2);
            Assert.True(jetpack == null);
            Assert.NotNull(player.GetComponentInChildren<ParticleSystem>(true));
        }

        private static Basketball Ball()
        {
            var go = new GameObject("Basketball");
            go.SetActive(false);
            // Small, gravity-free and grabbable, so the ball only moves where the test places it.
            go.AddComponent<SphereCollider>().radius = 0.1f;
            go.AddComponent<Rigidbody>().useGravity = false;
            go.AddComponent<AudioSource>();
            go.AddComponent<GrabModifier>();
            go.AddComponent<MeshRenderer>().materials = new[] { new Material(Shader.Find("Standard")) };
            var ball = go.AddComponent<Basketball>();
            // Respawn grows the ball from 0 to full scale, and despawn shrinks it to 0, each over
            // 0.2 s.
            Set(ball, "RespawnTimeVsScale", Curve(0, 0, 0.2f, 1));
            Set(ball, "DespawnTimeVsScale", Curve(0, 1, 0.2f, 0));
            go.SetActive(true);
            return ball;
        }

        private static BasketballHoop Hoop(float x)
        {
            var go = new GameObject("Hoop");
            go.SetActive(false);
            go.transform.position = new Vector3(x, 0, 0);
            go.AddComponent<AudioSource>();
            var hoop = go.AddComponent<BasketballHoop>();
            // The ring sits 3 above the hoop's base, which is y = 3 for these hoops.
            Set(hoop, "hoop", Child(go.transform, "Ring", new Vector3(0, 3, 0)).transform);
            Set(hoop, "ScoreParticles_A", Child(go.transform, "ScoreA"));
            Set(hoop, "ScoreParticles_B", Child(go.transform, "ScoreB"));
            go.SetActive(true);
            return hoop;
        }

        [Fact]
        public void BasketballScoresForTheHoopsTeamOnlyFromAboveAndTheBallComesBack()
        {
            Start();
            var left = Hoop(-5);
            var right = Hoop(5);
            var ball = Ball();
            var oob = new GameObject("OOB").AddComponent<OutOfBoundsTrigger>();
            // No players are needed. Teams are on, and the score limit of 5 is not reached in this
            // test.
            var gm = Round<GameManagerBasketball>(c => { c.TeamsEnabled = true; c.ScoreLimit = 5; c.RoundAutostartsAfterReset = true; }, players: 0);
            Seconds(0.3f);
            Assert.Equal(gm.RightTeam, right.Team);
            Assert.Equal(gm.LeftTeam, left.Team);
            Assert.False(ball.rb.isKinematic);

            // Moves the ball past the right hoop's ring (x = 5, y = 3) in two steps of two frames
            // each: first to 3 + 4·dy, then to 3 + dy/2. dy = 0.1 gives 3.4 then 3.05, a downward
            // move; dy = -0.1 gives 2.6 then 2.95, an upward one.
            void Through(float dy)
            {
                ball.transform.position = new Vector3(5, 3 + dy * 4, 0);
                Frames(2);
                ball.transform.position = new Vector3(5, 3 + dy / 2, 0);
                Frames(2);
            }
            // Coming up from below does not score.
            Through(-0.1f);
            Assert.Equal(0, gm.GetTeamScore(gm.RightTeam));
            // The ball is lifted well clear of the ring before the scoring pass.
            ball.transform.position = new Vector3(5, 6, 0);
            Frames(2);
            // Coming down through the ring scores one point, and only for the right hoop's team.
            Through(0.1f);
            Assert.Equal(1, gm.GetTeamScore(gm.RightTeam));
            Assert.Equal(0, gm.GetTeamScore(gm.LeftTeam));
            // After a score the ball despawns (turns kinematic). About 1.6 s after the score it is
            // back at the origin and simulated again.
            Seconds(0.3f);
            Assert.True(ball.rb.isKinematic);
            Seconds(1.3f);
            Assert.False(ball.rb.isKinematic);
            Assert.Equal(Vector3.zero, ball.transform.position);

            // Going out of bounds also despawns the ball.
            oob.SendMessage("OnTriggerEnter", ball.collider);
            Seconds(0.3f);
            Assert.True(ball.rb.isKinematic);
        }

        [Fact]
        public void CarrotGrabScoresTheCarrotsInEachTeamsBasketAndArmsPlayersWithJetpacks()
        {
            Start();
            // The jetpack item is registered so the carrot-grab round can arm players with it.
            Jetpack(fuel: 1f);
            // Two baskets at x = -5 and 5, each reaching 2 units in every direction. A carrot at
            // (5.5, 0, 0) is inside the right one, and one at (0, 5, 0) is in neither.
            var baskets = new[] { -5f, 5f }.Select(x =>
            {
                var go = new GameObject("Basket");
                go.SetActive(false);
                go.transform.position = new Vector3(x, 0, 0);
                var basket = go.AddComponent<CarrotGrabBasket>();
                Set(basket, "volumeExtents", new Vector3(2, 2, 2));
                go.SetActive(true);
                return basket;
            }).ToArray();
            var carrot = Carrot(new Vector3(0, 5, 0));
            var gm = Round<GameManagerCarrotGrab>(c => { c.TeamsEnabled = true; c.RoundAutostartsAfterReset = true; });
            Assert.Equal(gm.RightTeam, baskets[1].Team);
            // Carrot grab gives the player a jetpack with infinite fuel.
            var jetpack = Player.GetByNumber(1).GetComponentInChildren<ItemWearableJetpack>();
            Assert.True(jetpack.InfiniteFuel);

            carrot.transform.position = new Vector3(5.5f, 0, 0);
            Frames(2);
            Assert.Equal(1, gm.CarrotsInBasketR);
            Assert.Equal(1, gm.GetTeamScore(gm.RightTeam));
            Assert.Equal(0, gm.GetTeamScore(gm.LeftTeam));
            // Taking the carrot out of the basket takes the point away again: the score follows
            // the carrots currently inside.
            carrot.transform.position = new Vector3(0, 5, 0);
            Frames(2);
            Assert.Equal(0, gm.GetTeamScore(gm.RightTeam));
        }

        [Fact]
        public void HeldCarrotIsLighterAndGetsItsFullSpringForceBackWhenDropped()
        {
            Start();
            var carrot = Carrot(Vector3.zero);
            Round<ObjectsGameManager>(c => c.RoundAutostartsAfterReset = true);
            var player = Player.GetByNumber(1).gameObject;
            // The grab interface lives on the carrot's Grab child.
            IGrabbable grab = carrot.GetComponentInChildren<GrabModifier>();
            var spring = carrot.GetComponent<SpringTrapForceModifier>();

            // Called directly with the player object, with no physics contact. While held, the
            // carrot's mass and spring modifier both drop to 0.1, compared to four decimals.
            grab.OnGrabbed(player);
            Assert.Equal(0.1f, carrot.rb.mass, 4);
            Assert.Equal(0.1f, spring.Modifier, 4);
            // Releasing the carrot restores both values to 1.
            grab.OnGrabReleased(player);
            Assert.Equal(1f, carrot.rb.mass);
            Assert.Equal(1f, spring.Modifier);
        }

        [Fact]
        public void CarrotSpawnerKeepsItsCarrotCountAndTheDestroyerFreesASlot()
        {
            Start();
            // An inactive template registered as a prefab. FindObjectsOfType skips inactive
            // objects, so only spawned carrots are counted.
            var prefab = Carrot(Vector3.zero, prefab: true);
            var go = new GameObject("CarrotSpawner");
            go.SetActive(false);
            var spawner = go.AddComponent<CarrotSpawner>();
            Set(spawner, "CarrotPrefab", prefab.gameObject);
            Set(spawner, "TimeVsRot", Curve(0, -20, 2, 20));
            Set(spawner, "MinRandomSpawnDelay", 0.1f);
            Set(spawner, "MaxRandomSpawnDelay", 0.2f);
            Set(spawner, "MaxCarrots", 2);
            Set(spawner, "InitialForce", 3f);
            go.SetActive(true);

            // One second covers several 0.1–0.2 s spawn delays, so the cap of two is reached and
            // held. Both carrots end above y = 0.5, having been launched with force 3 and having
            // no gravity.
            Seconds(1f);
            var carrots = UnityEngine.Object.FindObjectsOfType<Carrot>();
            Assert.Equal(2, carrots.Length);
            Assert.All(carrots, c => Assert.True(c.transform.position.y > 0.5f));

            var destroyer = new GameObject("CarrotDestroyer").AddComponent<CarrotDestroyer>();
            // The destroyer removes one carrot. Within 0.5 s, more than the longest 0.2 s delay,
            // the freed slot is filled again.
            destroyer.SendMessage("OnTriggerEnter", carrots[0].GetComponent<Collider>());
            Frames(1);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<Carrot>());
            Seconds(0.5f);
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<Carrot>().Length);

            // a collider on a child takes its whole carrot
            destroyer.SendMessage("OnTriggerEnter", carrots[1].GetComponentInChildren<SphereCollider>());
            Frames(1);
            Assert.True(carrots[1] == null);
        }

        [Fact]
        public void CameraTargetVolumeTracksWhileAPlayerIsInsideAndLetsGoAfterItsDelay()
        {
            Start();
            var target = new GameObject("VolumeTarget").AddComponent<CameraTarget>();
            var go = new GameObject("CameraTargetVolume");
            go.SetActive(false);
            // A volume centred at x = 20, reaching 4 units each way, with a 0.5 s delay before
            // tracking turns off once the volume is empty.
            go.transform.position = new Vector3(20, 0, 0);
            var volume = go.AddComponent<CameraTargetVolume>();
            Set(volume, "cameraTarget", target);
            Set(volume, "volumeExtents", new Vector3(4, 4, 4));
            Set(volume, "disableTime", 0.5f);
            go.SetActive(true);
            Round<ObjectsGameManager>(c => c.RoundAutostartsAfterReset = true);
            var player = Player.GetByNumber(1);
            // Gravity is off so the player stays where it is put.
            player.Chest.Rigidbody.useGravity = false;
            Assert.False(target.TrackingEnabled);

            // Placing the player inside turns tracking on within two frames.
            player.transform.position = new Vector3(20, 0, 0);
            Frames(2);
            Assert.True(target.TrackingEnabled);
            // Moving out starts the 0.5 s delay: tracking is still on at 0.3 s and off by 0.7 s.
            player.transform.position = Vector3.zero;
            var timed = new GameObject("TimedTarget").AddComponent<CameraTarget>();
            // A second target that switches itself off after 0.5 s. It runs on the same clock and
            // shows that its pending flag is up during the wait.
            timed.SetTrackingEnabledAfterTime(enabled: false, time: 0.5f);
            Seconds(0.3f);
            Assert.True(target.TrackingEnabled);
            Assert.True(timed.TrackingChangePending);
            Seconds(0.4f);
            Assert.False(target.TrackingEnabled);
            // a change that has run is no longer pending
            Assert.False(timed.TrackingEnabled || timed.TrackingChangePending);
        }

        [Fact]
        public void SpikesImpaleACriticalPartUnlessItResistsThem()
        {
            Start();
            var go = new GameObject("Spikes");
            go.SetActive(false);
            go.AddComponent<BoxCollider>().isTrigger = true;
            go.AddComponent<AudioSource>();
            var mesh = Child(go.transform, "Mesh").AddComponent<MeshCollider>();
            var spikes = go.AddComponent<Spikes>();
            go.SetActive(true);
            Round<ObjectsGameManager>(c => c.RoundAutostartsAfterReset = true);
            var player = Player.GetByNumber(1);
            var head = player.PlayerHead.GetComponent<BodyPart>();
            // Only a critical part is impaled, so the head is made critical by hand.
            Set(head, "isCritical", true);
            Seconds(0.3f);

            // With ResistSpikes on the head, the same trigger leaves the player alive.
            var resist = head.gameObject.AddComponent<ResistSpikes>();
            spikes.SendMessage("OnTriggerEnter", head.Collider);
            Assert.True(player.Alive);

            // DestroyImmediate removes the component before the next message. The head then
            // touches the spikes again moving down at a speed of 5.
            UnityEngine.Object.DestroyImmediate(resist);
            head.Rigidbody.velocity = new Vector3(3, -4, 0);
            spikes.SendMessage("OnTriggerEnter", head.Collider);
            Assert.False(player.Alive);
            Assert.Equal(DeathType.Impalement, player.LastDeathType);
            // The impaled head ignores collisions with the spike mesh while it is inside the
            // trigger, and leaving the trigger restores them.
            var impaled = player.Ragdoll.GetBodyPartCollider(BodyPartType.Head);
            Assert.True(UnityEngine.Physics.GetIgnoreCollision(impaled, mesh));
            spikes.SendMessage("OnTriggerExit", impaled);
            Assert.False(UnityEngine.Physics.GetIgnoreCollision(impaled, mesh));
        }

        [Fact]
        public void SpringTrapLaunchesAlongItsForwardScaledByTheModifierAndSkipsIgnoredColliders()
        {
            Start();
            var go = new GameObject("SpringTrap");
            go.SetActive(false);
            go.AddComponent<AudioSource>();
            var trap = go.AddComponent<SpringTrap>();
            Set(trap, "Spring", Child(go.transform, "Spring"));
            // The platform curve stays flat at 0 for 2 s. With the trap's forward turned to world
            // up below, a launch shows in velocity.y.
            Set(trap, "PlatformHeightVsTime", Curve(0, 0, 2, 0));
            go.transform.rotation = Quaternion.LookRotation(Vector3.up);
            go.SetActive(true);

            var box = new GameObject("Box");
            var col = box.AddComponent<BoxCollider>();
            var rb = box.AddComponent<Rigidbody>();
            rb.useGravity = false;
            rb.mass = 2f;
            box.AddComponent<IgnoreSpringTrap>();
            // Each call builds a new collision naming the box's collider, with a contact at the
            // box's position and an up normal.
            Collision Hit() => new Collision(col, Vector3.zero, Vector3.zero, new ContactPoint(box.transform.position, Vector3.up, col, null));
            // IgnoreSpringTrap makes the trap skip the box, so there is no velocity after a frame.
            trap.SendMessage("OnCollisionEnter", Hit());
            Frames(1);
            Assert.Equal(Vector3.zero, rb.velocity);

            // Without IgnoreSpringTrap, and with a force modifier of 0.5 on the 2-unit-mass box,
            // the launch gives 25 along y to three decimals.
            UnityEngine.Object.DestroyImmediate(box.GetComponent<IgnoreSpringTrap>());
            box.AddComponent<SpringTrapForceModifier>().Modifier = 0.5f;
            trap.SendMessage("OnCollisionEnter", Hit());
            Frames(1);
            Assert.Equal(25f, rb.velocity.y, 3);
        }

        /// <summary>
        /// Counts the suck-in calls a wormhole makes on the body's components.
        /// </summary>
        private class SuckInProbe : MonoBehaviour, IWormholeSuckable
        {
            public int Starts, Ends;
            public void OnSuckInStart() => Starts++;
            public void OnSuckInEnd() => Ends++;
        }

        [Fact]
        public void WormholeOpensPullsBodiesInSucksTheirModelsAndClosesAfterwards()
        {
            Start();
            // Layer 8 is named Hidden; sucked-in bodies are moved onto it.
            EngineHost.SetLayerName(8, "Hidden");
            var wormhole = Wormhole();
            var body = new GameObject("Body");
            // A body 2 units from the wormhole, inside the 3-unit attractor range, with gravity
            // off so only the pull moves it.
            body.transform.position = new Vector3(2, 0, 0);
            body.AddComponent<SphereCollider>().radius = 0.2f;
            body.AddComponent<Rigidbody>().useGravity = false;
            var probe = body.AddComponent<SuckInProbe>();
            var model = Child(body.transform, "Model");
            // The model child gets a mesh and renderer, and that renderer is hidden while the body
            // is sucked in.
            model.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            var renderer = model.AddComponent<MeshRenderer>();
            var suckable = model.AddComponent<WormholeSuckable>();
            // The wormhole starts opening as soon as it is built.
            Assert.True(wormhole.IsOpening);

            // After 0.3 s the 0.2 s opening curves are done, and the body is being pulled toward x
            // = 0.
            Seconds(0.3f);
            Assert.True(wormhole.IsOpen);
            Assert.True(body.GetComponent<Rigidbody>().velocity.x < -0.5f);

            // Entering the trigger starts the suck-in at once. Asking to Close while it is sucking
            // leaves the wormhole sucking in.
            wormhole.SendMessage("OnTriggerEnter", body.GetComponent<Collider>());
            wormhole.Close();
            Assert.Equal(1, probe.Starts);
            Assert.True(wormhole.IsSuckingIn);
            Assert.Equal(8, body.layer);
            Assert.False(renderer.enabled);
            // The suck-in ends within 0.3 s: the body is recorded as sucked in and closing begins.
            // 1.5 s later the wormhole is closed.
            Seconds(0.3f);
            Assert.Equal(1, probe.Ends);
            Assert.True(wormhole.HasSuckedInObj(suckable));
            Assert.True(wormhole.IsClosing);
            Seconds(1.5f);
            Assert.True(wormhole.IsClosed);

            // After a scan, a world reset reopens the wormhole and puts the body back on layer 0
            // with its renderer shown.
            WorldResetHandler.ScanForResettables();
            WorldResetHandler.ResetWorld();
            Assert.True(wormhole.IsOpen);
            Assert.Equal(0, body.layer);
            Assert.True(renderer.enabled);
        }

        [Fact]
        public void StoryStartsOnFirstInputAndTheWormholeCompletesTheLevelWithItsBadgesAndRecord()
        {
            // Builds its own engine instead of calling Start. It has a single build scene,
            // Level_1, whose loader creates a LevelSystem with one World; the engine then boots
            // with a fresh save.
            EngineHost.Reset();
            PlayerRoster.Clear();
            EngineHost.SetBuildScenes("Level_1");
            EngineHost.RegisterScene("Level_1", () =>
            {
                var go = new GameObject("LevelSystem");
                go.SetActive(false);
                var worlds = new[] { new World() };
                Set(go.AddComponent<LevelSystem>(), "Worlds", worlds);
                go.SetActive(true);
            });
            EngineHost.Boot();
            FreshSave();
            Keys();
            EngineHost.SetLayerName(8, "Hidden");
            var wormhole = Wormhole();
            // An uncollected carrot at (-3, 0, 0) keeps the carrot badge locked.
            Carrot(new Vector3(-3, 0, 0));
            var gm = Round<GameManagerStory>(c => { c.TimerEnabledOnRoundStart = true; c.TimerCountType = TimerCount.Up; });
            var player = Player.GetByNumber(1);
            // The player's model can be sucked in, so the wormhole can finish the level through
            // it.
            player.transform.Find("Model").gameObject.AddComponent<WormholeSuckable>();
            // Without input, the story round stays in Reset.
            Seconds(0.5f);
            Assert.Equal(RoundState.Reset, gm.RoundState);

            // A first input, here a tap of D, starts the round.
            Tap(KeyCode.D);
            Frames(2);
            Assert.Equal(RoundState.Started, gm.RoundState);
            Seconds(1f);
            // Touching the wormhole ends the round, and two seconds later the level's results are
            // saved.
            wormhole.SendMessage("OnTriggerEnter", player.Chest.Collider);
            Frames(2);
            Assert.Equal(RoundState.Ended, gm.RoundState);
            Seconds(2f);
            var level = LevelSystem.CurrentStoryLevel;
            Assert.Equal("Level_1", level.Name);
            Assert.True(SaveSystem.Story.Badges.IsUnlocked(level.CompletionBadge));
            Assert.False(SaveSystem.Story.Badges.IsUnlocked(level.CarrotBadge));
            // The allowed range brackets the one second, plus a few frames, between the start and
            // the wormhole touch.
            Assert.InRange(SaveSystem.Story.GetTimeRecord(level), 900, 1500);
        }

        [Fact]
        public void CloudSpawnerFillsTheSkyBetweenItsBoundsAndWrapsDriftingClouds()
        {
            Start();
            // Clouds are placed on layer 9, named RenderClouds.
            EngineHost.SetLayerName(9, "RenderClouds");
            var cloud = new GameObject("Cloud");
            cloud.SetActive(false);
            Prefab("Tests/Cloud", cloud);
            var go = new GameObject("CloudSpawner");
            go.SetActive(false);
            var spawner = go.AddComponent<SBM.Objects.Common.Cloud.CloudSpawner>();
            // The start and end bounds are 2-unit boxes at x = -10 and 10. Clouds drift toward +x
            // and wrap back to x = -10.
            var start = Child(go.transform, "Start", new Vector3(-10, 0, 0)).AddComponent<BoxCollider>();
            var end = Child(go.transform, "End", new Vector3(10, 0, 0)).AddComponent<BoxCollider>();
            start.size = end.size = new Vector3(2, 2, 2);
            Set(spawner, "CloudPrefabs", new List<GameObject> { cloud });
            Set(spawner, "StartBounds", start);
            Set(spawner, "EndBounds", end);
            Set(spawner, "MaxClouds", 5);
            spawner.CloudMoveSpeed = 10f;
            go.SetActive(true);
            // One frame fills the sky up to MaxClouds.
            Frames(1);

            var clouds = Get<List<GameObject>>(spawner, "SpawnedClouds");
            Assert.Equal(5, clouds.Count);
            Assert.All(clouds, c => Assert.Equal(9, c.layer));
            var x = clouds.Select(c => c.transform.position.x).ToArray();
            // At speed 10, one frame moves each cloud 0.2 along x, which implies a 0.02 s frame
            // step. A cloud that passed the end reappears at exactly -10 instead.
            Frames(1);
            for (int i = 0; i < 5; i++)
            {
                float now = clouds[i].transform.position.x;
                Assert.True(Mathf.Abs(now - (x[i] + 0.2f)) < 1e-3f || now == -10f);
            }
            // 3 s of drifting is about 30 units, so every cloud has wrapped and still lies within
            // -10 to 10.
            Seconds(3f);
            Assert.All(clouds, c => Assert.InRange(c.transform.position.x, -10f, 10f));
        }

        [Fact]
        public void MagnetGlovesPullMagneticBodiesWhileGrabIsHeldInsteadOfGrabbing()
        {
            Start();
            Keys();
            Round<ObjectsGameManager>(c => c.RoundAutostartsAfterReset = true);
            var player = Player.GetByNumber(1);
            var go = new GameObject("MagnetGloves");
            go.SetActive(false);
            go.AddComponent<AudioSource>();
            var gloves = go.AddComponent<ItemWearableMagnetGloves>();
            gloves.OffsetPosition = new Vector3(0, 0, 0.5f);
            foreach (var side in new[] { "R", "L" })
            {
                var glove = Child(go.transform, "Glove" + side);
                var beam = Child(glove.transform, "Beam" + side).AddComponent<MeshRenderer>();
                beam.materials = new[] { new Material(Shader.Find("Standard")) };
                Set(gloves, "MagnetGlove_" + side, glove);
                Set(gloves, "MagnetBeam_" + side, beam);
            }
            // Pull strength is 10 at every distance from 0 to 10.
            Set(gloves, "DistanceVsPullForce", Curve(0, 10, 10, 10));
            go.SetActive(true);
            var arm = player.GetBodyPartCollider(BodyPartType.ArmUpperR).transform;
            var target = new GameObject("Magnetic");
            // A wide 4 x 4 x 1 magnetic box 3 units along z from the right upper arm, with gravity
            // off so only the pull moves it.
            target.transform.position = arm.position + new Vector3(0, 0, 3);
            target.AddComponent<BoxCollider>().size = new Vector3(4, 4, 1);
            var rb = target.AddComponent<Rigidbody>();
            rb.useGravity = false;
            target.AddComponent<Magnetic>();

            // On equip, the right glove hangs from the right upper arm, and wearing the gloves
            // turns normal grabbing off.
            gloves.ItemOwner = player;
            Assert.Equal(arm, Get<GameObject>(gloves, "MagnetGlove_R").transform.parent);
            Frames(2);
            Assert.False(player.Arms.GrabbingEnabled);
            // Nothing is pulled until the grab key is held.
            Assert.Equal(Vector3.zero, rb.velocity);

            // Holding G activates the gloves and draws the box back along -z toward the player.
            Input.SetKey(KeyCode.G, true);
            Frames(3);
            Assert.True(gloves.IsActivated);
            Assert.True(rb.velocity.z < -0.1f);
            Input.SetKey(KeyCode.G, false);
            // Destroying the gloves gives grabbing back after one frame.
            UnityEngine.Object.Destroy(go);
            Frames(1);
            Assert.True(player.Arms.GrabbingEnabled);
        }

        [Fact]
        public void MenuWormholeSpinsLoopsItsAmbienceUntilToldToCloseAndReportsItsAnimatorState()
        {
            Start();
            var go = new GameObject("MenuWormhole");
            go.SetActive(false);
            var animator = go.AddComponent<Animator>();
            var source = go.AddComponent<AudioSource>();
            var menuWormhole = go.AddComponent<SBM.Objects.Menu.MenuWormhole>();
            var armature = Child(go.transform, "Armature").transform;
            var ambient = Clip("Ambient");
            Set(menuWormhole, "Armature", armature);
            Set(menuWormhole, "SE_WormholeAmbient", ambient);
            Set(menuWormhole, "SE_WormholeClose", Clip("Close"));
            go.SetActive(true);
            // The animator is put in its SuckingIn state and one frame runs at time scale 0.
            // Time.timeScale is global, so it is restored straight after.
            animator.Play("SuckingIn");
            Time.timeScale = 0f;
            Frames(1);
            Time.timeScale = 1f;

            // The wormhole reports sucking-in from its animator state and loops its ambient clip.
            // Its armature has also turned by more than a degree, even in that zero-scale frame.
            Assert.True(menuWormhole.IsSuckingIn);
            Assert.False(menuWormhole.IsIdle);
            Assert.Same(ambient, source.clip);
            Assert.True(source.loop && source.isPlaying);
            Assert.True(Quaternion.Angle(Quaternion.identity, armature.rotation) > 1f);
            // Asking for the close sound swaps the clip to Close and stops looping within a frame.
            menuWormhole.PlayCloseSound = true;
            Frames(1);
            Assert.Equal("Close", source.clip.name);
            Assert.False(source.loop);
        }

        [Fact]
        public void RagdollDancerStandsOnEnableFadesItsVoiceAndFreezesOnDisable()
        {
            Start();
            var go = new GameObject("RagdollDancer");
            go.SetActive(false);
            var source = go.AddComponent<AudioSource>();
            var dancer = go.AddComponent<SBM.Objects.Menu.Ragdoll.RagdollDancer>();
            var head = Child(go.transform, "Head", new Vector3(0, 1, 0)).AddComponent<Rigidbody>();
            var arm = Child(go.transform, "Arm", new Vector3(0.3f, 0.5f, 0)).AddComponent<Rigidbody>();
            // The arm starts kinematic so the test can show that enabling the dancer unfreezes its
            // freezable bodies, while the head becomes kinematic.
            arm.isKinematic = true;
            Set(dancer, "head", head);
            Set(dancer, "RagdollHead", head.gameObject);
            Set(dancer, "FreezableRBs", new List<Rigidbody> { arm });
            Set(dancer, "voiceConfig", VoiceConfig());
            go.SetActive(true);
            Assert.True(head.isKinematic);
            Assert.False(arm.isKinematic);

            // The volume fades from 1 to 0 over 0.5 s: it is partway down at 0.3 s and exactly 0
            // by 0.6 s.
            dancer.PlayVoiceSound();
            dancer.FadeVoiceVolume(1f, 0f, 0.5f);
            Seconds(0.3f);
            Assert.InRange(source.volume, 0.1f, 0.9f);
            Seconds(0.3f);
            Assert.Equal(0f, source.volume);
            // Disabling the dancer freezes its freezable bodies again.
            go.SetActive(false);
            Assert.True(arm.isKinematic);
        }

        [Fact]
        public void EasterPeriodIsAWeekEitherSideOfTheTabledDate()
        {
            // The private static method is found by reflection and invoked with a null target, and
            // Days unboxes its int result. No engine is started because no scene object is
            // involved.
            var days = typeof(SBM.Objects.Common.Easter.Easter).GetMethod("CalculateDaysUntilEaster", BindingFlags.NonPublic | BindingFlags.Static);
            int Days(int y, int m, int d) => (int)days.Invoke(null, new object[] { new DateTime(y, m, d) });
            Assert.Equal(0, Days(2024, 3, 31));
            Assert.Equal(7, Days(2026, 3, 29));
            Assert.Equal(3, Days(2027, 3, 31));
            Assert.Equal(int.MaxValue, Days(2040, 4, 1));
        }
    }
}
