/*
 * Runs a physics-driven player character: it reads input, applies roll torque and limb control,
 * handles hazards that kill it, and hands its body over to a separate ragdoll on death. Update
 * samples local input into PhysicsInput, or ApplyPhysicsInput sets it for network-controlled
 * players, and PrePhysics applies it each fixed step. FixedUpdate calls PrePhysics only outside a
 * network session; inside one, PrePhysics runs only when called from outside this class. Death
 * moves pose, velocities, effects and the network agent onto the ragdoll, and Respawn reverses
 * that. A static registry holds every generated player, and static events report generation, first
 * input, death, respawn, wormhole capture and destruction.
 */
using Torviza.Networking.Physics.Authority;
using Torviza.Utilities;
using SBM.Shared.Cameras;
using SBM.Shared.Interfaces;
using SBM.Shared.Networking;
using SBM.Shared.UI;
using SBM.Shared.Utilities;
using SBM.Shared.Utilities.Fire;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SBM.Shared
{
    public class Player : PlayerBody
    {
        /// <summary>
        /// Local offset assigned to the chest rigidbody in Awake. Setting centerOfMass replaces
        /// Unity's automatic value, so the chest pivots about a point 0.1 units above its origin.
        /// </summary>
        private static readonly Vector3 ChestCenterOfMass = new Vector3(0, 0.1f, 0);
        /// <summary>
        /// Players in the order Generate added them. Count, Index and every static lookup read this
        /// list, and OnDestroy removes entries from it.
        /// </summary>
        private static readonly List<Player> All = new List<Player>();

        // Input
        [Header("Input")]
        [SerializeField]
        private bool firstInputReceived = false;

        /// <summary>
        /// Input that PrePhysics applies on the next fixed step. PhysicsInputPrev is set to it once
        /// PrePhysics has passed it to the legs and arms.
        /// </summary>
        public PlayerPhysicsInput PhysicsInput;
        public PlayerPhysicsInput PhysicsInputPrev;
        public PlayerArms Arms { get; private set; }
        public PlayerLegs Legs { get; private set; }
        public PlayerHead PlayerHead { get; private set; }
        public PlayerRagdoll Ragdoll { get; private set; }

        [Header("Switches")]
        [SerializeField]
        private bool isInvincible = false;

        [SerializeField]
        private bool spawnWithJetpack = false;

        /// <summary>
        /// Starts false and becomes true only in Respawn, which Generate calls. Death sets it false
        /// once, and later kills are ignored until the next respawn.
        /// </summary>
        public bool Alive { get; private set; }
        public int DeathCount { get { return deathCount; } }
        public int RespawnCount { get { return respawnCount; } }
        public bool IsInvincible { get { return isInvincible; } set { isInvincible = value; } }
        public bool CapturedByWormhole { get; private set; }
        public DeathType LastDeathType { get; set; }
        public PlayerVoice Voice { get; private set; }
        public SBM.Shared.Cameras.CameraTarget CameraTarget { get; private set; }
        public PlayerInputHandler Input { get; set; }
        public List<PlayerPhysicsInput> PhysicsInputRecords { get; set; }
        public Vector3 SpawnPoint { get; set; }

        [Header("Drowning")]
        [SerializeField]
        private ParticleSystem mouthBubbles;

        [SerializeField]
        private GameObject mouthBubblesPrefab;

        /// <summary>
        /// Seconds the mouth must stay underwater without a break before drowning. The counter
        /// resets when the mouth surfaces and on respawn.
        /// </summary>
        private const float TimeToDrown = 10f;
        private float elapsedDrownTime = 0f;
        private bool mouthIsUnderwaterPrev = false;

        [SerializeField]
        private bool canDrown = true;

        [SerializeField]
        private bool canBurnToDeath = true;

        [Header("Stats")]
        [SerializeField]
        private int respawnCount = 0;

        [SerializeField]
        private int deathCount = 0;

        /// <summary>
        /// Respawn places the body 0.73 units above SpawnPoint and rolls it to 350 degrees about z,
        /// which is a 10 degree tilt the other way.
        /// </summary>
        private const float SpawnHeight = 0.73f;
        private const float SpawnAngle = 350f;
        /// <summary>
        /// Death ignores any kill that arrives within 0.25 s of a respawn, even impalement.
        /// timeSinceRespawn measures this and advances in Update.
        /// </summary>
        private const float RespawnInvincibilityTime = 0.25f;
        private const float PostRespawnInputDisabledTime = 0.1f;
        private Coroutine cSetInputEnabledAfterTime;
        private float timeSinceRespawn = 0f;

        /// <summary>
        /// Torque per unit of RollAmount per second. It is stronger when the legs are retracted.
        /// </summary>
        private const float RollTorqueCrouching = 35f;
        private const float RollTorqueStanding = 30f;
        private const float MaxAngularVelocity = 7.25f;

        /// <summary>
        /// The kick impulse is OnKickedForce times onKickedForceFactor. With recovery on, each kick
        /// from the player being grabbed lowers the factor by 0.3, to a floor of 0.1 (1 → 0.7 → 0.4
        /// → 0.1). It then climbs back by 0.5 per second, so going from 0.1 to 1 takes 1.8 s.
        /// </summary>
        private const float OnKickedForce = 20f;
        private const float OnKickedForceFactorMin = 0.1f;
        private float onKickedForceFactor = 1f;
        private const float OnKickedForceFactorRecoveryRate = 0.5f;
        private const float OnKickedForceFactorDecrement = 0.30f;
        private const float MinTimeBetweenKickForces = 0.1f;
        private bool useOnKickedForceRecovery = false;
        private float elapsedTimeSinceLastKickForce = 0f;

        static public int Count { get { return All.Count; } }
        static public int LivingPlayerCount { get { return All.Count(p => p.Alive == true); } }
        static public int DeadPlayerCount { get { return All.Count(p => p.Alive == false); } }
        /// <summary>
        /// Position in the registry, or -1 if this player is not registered. This is separate from
        /// Number.
        /// </summary>
        public int Index { get { return All.IndexOf(this); } }
        /// <summary>
        /// Looks up the roster profile on every call. Update, Kill and the kick handler depend on
        /// it.
        /// </summary>
        public bool IsNetworkControlled { get { return PlayerRoster.GetProfile(Number).IsRemote; } }

        /// <summary>
        /// After the first burn scream, each following scream waits a random 0.5 to 1.5 s.
        /// </summary>
        private const float MinTimeBetweenBurnScreams = 0.5f;
        private const float MaxTimeBetweenBurnScreams = 1.5f;
        private float timeUntilNextFireScream = 0f;
        private float elapsedFireScreamTime = 0f;

        static public event Action<Player> OnGenerated;
        static public event Action<Player> OnDestroyed;
        static public event Action<Player> OnRespawn;
        static public event Action<Player, DeathType> OnDeath;
        static public event Action<Player> OnFirstInput;
        static public event Action<Player> OnSuckedIntoWormhole;

        /// <summary>
        /// Caches sibling and child components. Other members use them without null checks, so the
        /// prefab must contain them.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            PhysicsInputRecords = new List<PlayerPhysicsInput>();
            Legs = GetComponent<PlayerLegs>();
            Arms = GetComponent<PlayerArms>();
            PlayerHead = GetComponentInChildren<PlayerHead>();
            Input = GetComponent<PlayerInputHandler>();
            Voice = GetComponentInChildren<PlayerVoice>();
            CameraTarget = GetComponentInChildren<SBM.Shared.Cameras.CameraTarget>();

            Chest.Rigidbody.centerOfMass = ChestCenterOfMass;
        }

        /// <summary>
        /// Removes this player from the registry so lookups and counts stop seeing it. It also
        /// destroys the ragdoll, which is a separate object.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            All.Remove(this);

            if (Ragdoll != null)
            {
                Destroy(Ragdoll.gameObject);
            }

            OnDestroyed?.Invoke(this);
        }

        /// <summary>
        /// Only local players read their devices here. Until first input, all inputs are forced to
        /// zero so the body stays still. A roll, or a new press of jump or grab (not a held
        /// button), then latches firstInputReceived and raises OnFirstInput.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if (!IsNetworkControlled)
            {
                if (firstInputReceived)
                {
                    PhysicsInput.RollAmount = Input.GetAxis_Roll();
                    PhysicsInput.LegsExtended = Input.GetButton_Jump();
                    PhysicsInput.Grabbing = Input.GetButton_Grab();
                }
                else
                {
                    PhysicsInput.RollAmount = 0;
                    PhysicsInput.LegsExtended = false;
                    PhysicsInput.Grabbing = false;

                    PhysicsInputPrev.RollAmount = 0;
                    PhysicsInputPrev.LegsExtended = false;
                    PhysicsInputPrev.Grabbing = false;

                    if (Mathf.Abs(Input.GetAxis_Roll()) > 0 ||
                        Input.GetButtonDown_Jump() ||
                        Input.GetButtonDown_Grab())
                    {
                        firstInputReceived = true;
                        OnFirstInput?.Invoke(this);
                    }
                }
            }

            // Uses frame time, so the 0.25 s grace after respawn is measured in rendered frames
            // rather than fixed steps.
            timeSinceRespawn += Time.deltaTime;
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            // Outside a session this player drives its own physics step.
            if (!NetworkSystem.IsInSession)
            {
                PrePhysics();
            }
        }

        protected override void OnBleed()
        {
            base.OnBleed();

            // Pain is voiced only while alive, so bleeding on a dead body stays silent.
            if (Alive)
                Voice.Play(VoiceType.Pain);
        }

        protected override void OnImpaled(BodyPart bp, Utilities.Impaler i, Vector3 point, Vector3 dir)
        {
            base.OnImpaled(bp, i, point, dir);

            // Impalement through the head, chest or hips kills. Other parts only give a strong
            // short vibration. The vibration runs even when Kill returns early for a
            // network-controlled player.
            switch (bp.PartType)
            {
                case BodyPartType.Head:
                case BodyPartType.Chest:
                case BodyPartType.Hips:
                    Kill(DeathType.Impalement);
                    VibrateController(0.2f, 0.6f);
                    break;
                default:
                    VibrateController(0.7f, 0.2f);
                    break;
            }
        }

        protected override void OnKicked(GameObject kicker, BodyPart bp, Vector3 point, Vector3 dir, Vector3 normal, float strength)
        {
            base.OnKicked(kicker, bp, point, dir, normal, strength);

            // In a session, only a machine whose local agents hold authority over the kicked
            // part's network object applies the kick response.
            if (NetworkSystem.IsInSession && !NetworkAgent.LocalAgentsHaveAuthorityOf(bp.NObject))
            {
                return;
            }

            if (Alive)
            {
                if (Agent.Type == AgentType.Local)
                {
                    VibrateController(0.6f, 0.1f);
                }

                // At most one impulse every 0.1 s, timed by PrePhysics. Example: with the factor
                // at 1 the chest gets an impulse of 20 along the kicker's down axis.
                if (elapsedTimeSinceLastKickForce >= MinTimeBetweenKickForces)
                {
                    if (useOnKickedForceRecovery)
                    {
                        // Lowers the factor only when the kicker is the player this one is
                        // grabbing.
                        if (Arms.GetGrabbedPlayer().gameObject == kicker)
                        {
                            onKickedForceFactor = Mathf.Clamp(onKickedForceFactor - OnKickedForceFactorDecrement, OnKickedForceFactorMin, 1);
                        }
                    }

                    elapsedTimeSinceLastKickForce = 0;
                    Chest.Rigidbody.AddForce(OnKickedForce * onKickedForceFactor * -kicker.transform.up, ForceMode.Impulse);
                }

                // A kick to the head reaches PlayerHead even when the impulse was skipped by the
                // 0.1 s limit.
                if (bp.PartType == BodyPartType.Head)
                {
                    PlayerHead.OnKicked();
                }
            }
        }

        protected override void OnBodyOutOfBounds()
        {
            base.OnBodyOutOfBounds();
            Kill(DeathType.Falling);
        }

        /// <summary>
        /// Turns off drowning and burning, and camera tracking after 3 s. Respawn turns all three
        /// back on.
        /// </summary>
        protected override void OnSuckedIntoWormholeStart()
        {
            base.OnSuckedIntoWormholeStart();
            CapturedByWormhole = true;
            CameraTarget.SetTrackingEnabledAfterTime(false, 3f);
            canDrown = false;
            canBurnToDeath = false;
            OnSuckedIntoWormhole?.Invoke(this);
        }

        protected override void OnChestImpact(float speed, Vector3 point)
        {
            base.OnChestImpact(speed, point);
            Voice.Impact(speed);
        }

        /// <summary>
        /// The guards run in this order. The respawn grace period blocks every death type.
        /// Invincibility blocks all but impalement. A dead player is ignored, so each life counts
        /// one death.
        /// </summary>
        private void Death(DeathType deathType)
        {
            if (timeSinceRespawn < RespawnInvincibilityTime)
            {
                return;
            }

            if (isInvincible && deathType != DeathType.Impalement)
            {
                return;
            }

            if (!Alive)
            {
                return;
            }

            Alive = false;
            ++deathCount;
            LastDeathType = deathType;

            Debug.Log($"Player {Number.ToString()}: killed by {deathType} at {transform.position.ToString()}");

            // Listeners run while the live body is still active, before the ragdoll takes over.
            OnDeath?.Invoke(this, deathType);

            SetRagdollMode(true);
            // Bubbles stop before SetRagdollMode moves them onto the ragdoll's mouth.
            mouthBubbles.Stop();

            switch (deathType)
            {
                case DeathType.Falling:
                    Voice.Play(VoiceType.NooooScreamLong);
                    break;
                case DeathType.Impalement:
                    Voice.Play(VoiceType.Death);
                    break;
                case DeathType.Drowning:
                    Voice.Play(VoiceType.NooooScreamShort);
                    break;
                case DeathType.BrokenNeck:
                    Voice.Stop();
                    PlayBoneBreakSound(BodyPartType.Head);
                    VibrateController(1, 0.2f, 1, OnKickedForceFactorDecrement);
                    break;
                case DeathType.Explosion:
                    Voice.Play(VoiceType.Death);
                    break;
                case DeathType.Burning:
                    Voice.Play(VoiceType.Death);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Always a broken neck, and unlike Kill(DeathType) it skips the network-controlled check.
        /// </summary>
        public void Kill()
        {
            Death(DeathType.BrokenNeck);
        }

        /// <summary>
        /// Network-controlled players ignore local kill requests. KillViaNetwork goes straight to
        /// Death without this check.
        /// </summary>
        public void Kill(DeathType deathType)
        {
            if (IsNetworkControlled)
            {
                return;
            }

            Death(deathType);
        }

        public void KillViaNetwork(DeathType deathType)
        {
            Death(deathType);
        }

        /// <summary>
        /// Keeps the latest 1000 inputs. When the list passes that size the oldest is dropped, and
        /// RemoveAt(0) shifts every remaining entry.
        /// </summary>
        public void RecordPrePhysicsInput()
        {
            PhysicsInputRecords.Add(PhysicsInput);

            if (PhysicsInputRecords.Count > 1000)
            {
                PhysicsInputRecords.RemoveAt(0);
            }
        }

        /// <summary>
        /// The kick timers recover on every step, even while dead. Torque and legs need the player
        /// alive and not frozen, while arms update always. Drowning, burning and fire screams then
        /// run in turn, each checking Alive again, so a kill in one block skips the blocks after it
        /// on the same step.
        /// </summary>
        public void PrePhysics()
        {
            elapsedTimeSinceLastKickForce += Time.fixedDeltaTime;
            onKickedForceFactor = Mathf.Clamp(onKickedForceFactor + OnKickedForceFactorRecoveryRate * Time.fixedDeltaTime, OnKickedForceFactorMin, 1);

            if (Alive && !Frozen)
            {
                // Torque
                float rollTorque = (PhysicsInput.LegsExtended ? RollTorqueStanding : RollTorqueCrouching) * -PhysicsInput.RollAmount * Time.fixedDeltaTime;
                // Example: RollAmount 1, legs extended, fixedDeltaTime 0.02 gives 30 × -1 × 0.02 =
                // -0.6 impulse about z. Positive input therefore spins toward negative z.
                Chest.Rigidbody.AddTorque(0, 0, rollTorque, ForceMode.Impulse);
                // Set every step, capping chest spin at 7.25 rad/s.
                Chest.Rigidbody.maxAngularVelocity = MaxAngularVelocity;

                // Legs
                Legs.PrePhysics();
                Legs.SetExtended(PhysicsInput.LegsExtended);
            }

            // Arms
            Arms.UpdateGrabbing(PhysicsInput.Grabbing);

            PhysicsInputPrev = PhysicsInput;

            // Drowning
            if (Alive && !CapturedByWormhole)
            {
                // Bubbles start only on the step the mouth goes under, not on every step it stays
                // under.
                if (MouthIsUnderwater)
                {
                    if (!mouthIsUnderwaterPrev)
                    {
                        mouthBubbles.Play();
                    }

                    if (canDrown)
                    {
                        // Inside a fixed step Unity reports fixedDeltaTime as deltaTime. At 0.02 s
                        // steps, drowning takes 500 steps underwater.
                        elapsedDrownTime += Time.deltaTime;

                        if (elapsedDrownTime >= TimeToDrown)
                        {
                            Kill(DeathType.Drowning);
                        }
                    }
                }
                else
                {
                    elapsedDrownTime = 0;

                    if (mouthBubbles.isPlaying)
                    {
                        mouthBubbles.Stop();
                    }
                }

                // Updated only while alive and not captured, so the first step after respawn can
                // count as newly submerged.
                mouthIsUnderwaterPrev = MouthIsUnderwater;
            }

            if (Alive && !CapturedByWormhole)
            {
                if (canBurnToDeath)
                {
                    // A burn factor of 1 or more kills, unless a wormhole or its capture has
                    // turned burning off.
                    if (CurrentBurnFactor >= 1)
                    {
                        Kill(DeathType.Burning);
                    }
                }
            }

            if (Alive && !CapturedByWormhole)
            {
                // Screams need at least one fire on the head or at least three on the chest.
                bool headOnFire = Fire.GetFireCountOn(BurnableCollider_Head) >= 1;
                bool chestOnFire = Fire.GetFireCountOn(BurnableCollider_Chest) >= 3;

                if (headOnFire || chestOnFire)
                {
                    elapsedFireScreamTime += Time.fixedDeltaTime;

                    // timeUntilNextFireScream is 0 after being cleared, so the first scream plays
                    // on the first burning step and later ones follow the random interval.
                    if (elapsedFireScreamTime >= timeUntilNextFireScream)
                    {
                        elapsedFireScreamTime = 0;
                        timeUntilNextFireScream = UnityEngine.Random.Range(MinTimeBetweenBurnScreams, MaxTimeBetweenBurnScreams);
                        Voice.Play(VoiceType.Pain);
                    }
                }
                else
                {
                    elapsedFireScreamTime = 0;
                    timeUntilNextFireScream = 0;
                }
            }
        }

        /// <summary>
        /// timeSinceRespawn is reset first so the grace period starts at once. The body stays
        /// hidden while it is moved and its parts reset, then leaves ragdoll mode and unfreezes.
        /// The neck gets 0.5 s of invincibility and input stays off for 0.1 s. OnRespawn fires
        /// last, after the player is visible again.
        /// </summary>
        public void Respawn()
        {
            SetVisible(false);
            timeSinceRespawn = 0f;
            transform.position = SpawnPoint + new Vector3(0, SpawnHeight, 0);
            transform.rotation = Quaternion.Euler(0, 0, SpawnAngle);
            Arms.ResetArms();
            Legs.ResetLegs();
            PlayerHead.OnPlayerRespawn();
            Ragdoll.OnPlayerRespawn();

            canDrown = true;
            elapsedDrownTime = 0;

            // Rebuilds the bubbles under the mouth when they were destroyed or left without a
            // parent. Otherwise it only stops them.
            if (mouthBubbles == null || mouthBubbles.transform.parent == null)
            {
                mouthBubbles = Instantiate(mouthBubblesPrefab, Mouth).GetComponent<ParticleSystem>();
            }
            else
            {
                mouthBubbles.Stop();
            }

            canBurnToDeath = true;
            CapturedByWormhole = false;

            CameraTarget.TrackingEnabled = true;

            elapsedTimeSinceLastKickForce = 0;
            onKickedForceFactor = 1;
            Input.AwaitJumpButtonUp = true;

            Alive = true;
            firstInputReceived = false;
            // Velocities are cleared before the live body takes over again from the ragdoll.
            ClearVelocities();
            SetRagdollMode(false);
            SetFrozen(false);
            PlayerHead.SetNeckInvincibleForTime(0.5f);

            EnableInput(PostRespawnInputDisabledTime);

            ++respawnCount;
            SetVisible(true);

            Debug.Log(name + " respawned");

            OnRespawn?.Invoke(this);
        }

        /// <summary>
        /// Entering ragdoll mode copies pose and velocities from the live body to the ragdoll, then
        /// moves over broken legs, bubbles, wetness, burn, blood, fires and wearables. It then
        /// hides and freezes the live body and swaps network agents. Leaving it hides, freezes and
        /// resets the ragdoll, brings the bubbles back, and gives the live body's agent high rank
        /// again.
        /// </summary>
        public void SetRagdollMode(bool isRagdollMode)
        {
            if (isRagdollMode)
            {
                Ragdoll.SetVisible(true);
                Ragdoll.SetFrozen(false);

                // Copy the position and rotation of each body part to the ragdoll
                this.transform.CopyTo(Ragdoll.transform);
                Head.transform.CopyTo(Ragdoll.Head.transform);
                ArmUpperR.transform.CopyTo(Ragdoll.ArmUpperR.transform);
                ArmUpperL.transform.CopyTo(Ragdoll.ArmUpperL.transform);
                ArmLowerR.transform.CopyTo(Ragdoll.ArmLowerR.transform);
                ArmLowerL.transform.CopyTo(Ragdoll.ArmLowerL.transform);
                Hips.transform.CopyTo(Ragdoll.Hips.transform);
                ThighR.transform.CopyTo(Ragdoll.ThighR.transform);
                ThighL.transform.CopyTo(Ragdoll.ThighL.transform);
                ShinR.transform.CopyTo(Ragdoll.ShinR.transform);
                ShinL.transform.CopyTo(Ragdoll.ShinL.transform);

                Ragdoll.SetBodyPartVelocities(BodyPartType.Head, Head.Rigidbody.velocity, Head.Rigidbody.angularVelocity);
                Ragdoll.SetBodyPartVelocities(BodyPartType.Chest, Chest.Rigidbody.velocity, Chest.Rigidbody.angularVelocity);
                Ragdoll.SetBodyPartVelocities(BodyPartType.ThighL, ThighL.Rigidbody.velocity, ThighL.Rigidbody.angularVelocity);
                Ragdoll.SetBodyPartVelocities(BodyPartType.ThighR, ThighR.Rigidbody.velocity, ThighR.Rigidbody.angularVelocity);
                Ragdoll.SetBodyPartVelocities(BodyPartType.ShinL, ShinL.Rigidbody.velocity, ShinL.Rigidbody.angularVelocity);
                Ragdoll.SetBodyPartVelocities(BodyPartType.ShinR, ShinR.Rigidbody.velocity, ShinR.Rigidbody.angularVelocity);
                // Arms and hips take the chest's velocity at their own position, as if fixed to
                // the chest while it turns, with no spin of their own.
                Ragdoll.SetBodyPartVelocities(BodyPartType.ArmUpperL, Chest.Rigidbody.GetPointVelocity(ArmUpperL.transform.position), Vector3.zero);
                Ragdoll.SetBodyPartVelocities(BodyPartType.ArmUpperR, Chest.Rigidbody.GetPointVelocity(ArmUpperR.transform.position), Vector3.zero);
                Ragdoll.SetBodyPartVelocities(BodyPartType.ArmLowerL, Chest.Rigidbody.GetPointVelocity(ArmLowerL.transform.position), Vector3.zero);
                Ragdoll.SetBodyPartVelocities(BodyPartType.ArmLowerR, Chest.Rigidbody.GetPointVelocity(ArmLowerR.transform.position), Vector3.zero);
                Ragdoll.SetBodyPartVelocities(BodyPartType.Hips, Chest.Rigidbody.GetPointVelocity(Hips.transform.position), Vector3.zero);

                Ragdoll.SetLegBroken(PlayerLegs.LegSide.Left, Legs.LegIsBrokenL);
                Ragdoll.SetLegBroken(PlayerLegs.LegSide.Right, Legs.LegIsBrokenR);

                mouthBubbles.transform.SetParent(Ragdoll.Mouth, false);
                Ragdoll.Wetness = Wetness;
                Ragdoll.CurrentBurnFactor = CurrentBurnFactor;

                TransferBloodParticles(Ragdoll);

                foreach (var bodyPart in BodyParts)
                {
                    // Any grip other players hold on the live body is released.
                    bodyPart.ClearGrabbedByPlayers();

                    var ragdollBodyPart = Ragdoll.GetBodyPart(bodyPart.PartType);

                    if (bodyPart.BurnableCollider != null)
                    {
                        Fire.TransferAttachedFires(bodyPart.BurnableCollider, ragdollBodyPart.BurnableCollider);
                    }
                }

                foreach (var wearable in GetComponentsInChildren<IWearable>())
                {
                    wearable.AttachToWearer(Ragdoll);
                }

                SetVisible(false);
                SetFrozen(true);

                // Both agents are refreshed before the ranks change and the swap.
                RefreshNetworkAgent();
                Ragdoll.RefreshNetworkAgent();

                Ragdoll.Agent.SetRank(AgentRankLevel.Medium);

                Agent.SwapWithAgent(Ragdoll.Agent);
            }
            else
            {
                Ragdoll.SetVisible(false);
                Ragdoll.SetFrozen(true);
                Ragdoll.RestoreLimbDefaultTransforms();
                Ragdoll.SetLegBroken(PlayerLegs.LegSide.Left, false);
                Ragdoll.SetLegBroken(PlayerLegs.LegSide.Right, false);

                mouthBubbles.transform.SetParent(Mouth, false);

                SetVisible(true);

                RefreshNetworkAgent();
                Ragdoll.RefreshNetworkAgent();

                // The ragdoll's agent is switched off and the live body's agent takes high rank.
                Ragdoll.Agent.enabled = false;
                Agent.SetRank(AgentRankLevel.High);
                Agent.enabled = true;
            }
        }

        /// <summary>
        /// Replaces the whole input. The first-input latch here checks held states and a roll not
        /// approximately zero, where Update checks new button presses.
        /// </summary>
        public void ApplyPhysicsInput(PlayerPhysicsInput input)
        {
            PhysicsInput = input;

            if (!firstInputReceived &&
                (!Mathf.Approximately(input.RollAmount, 0) ||
                input.LegsExtended ||
                input.Grabbing))
            {
                firstInputReceived = true;
                OnFirstInput?.Invoke(this);
            }
        }

        /// <summary>
        /// Starting again cancels any pending enable, so only the latest delay applies. Input goes
        /// off at once and comes back on after the delay.
        /// </summary>
        public void EnableInput(float delay = 0)
        {
            if (cSetInputEnabledAfterTime != null)
            {
                StopCoroutine(cSetInputEnabledAfterTime);
            }

            cSetInputEnabledAfterTime = StartCoroutine(SetInputEnabledAfterTime());

            IEnumerator SetInputEnabledAfterTime()
            {
                Input.enabled = false;
                yield return new WaitForSeconds(delay);
                Input.enabled = true;
            }
        }

        /// <summary>
        /// Number 0 means Count + 1. With players 1 and 3 present that gives 3, which already
        /// exists, so it throws. Numbers above 4 also throw, and both checks run before anything is
        /// fetched. Number is set before the player is registered and respawned.
        /// </summary>
        public static Player Generate(int playerNumber = 0)
        {
            if (playerNumber == 0)
            {
                playerNumber = Count + 1;
            }

            if (GetByNumber(playerNumber) != null)
            {
                throw new Exception($"{nameof(SBM)}.{nameof(Player)}: Can't generate player with number = {playerNumber.ToString()}. A player with this index already exists!");
            }

            if (playerNumber > 4)
            {
                throw new Exception($"{nameof(SBM)}.{nameof(Player)}: Can't generate player with number = {playerNumber.ToString()}. Max amount of players has already been created!");
            }

            var player = PrefabHandler.GetPrefab("Prefabs/Player/Player").GetComponent<Player>();
            player.Number = playerNumber;

            player.Ragdoll = PrefabHandler.GetPrefab("Prefabs/Player/PlayerRagdoll").GetComponent<PlayerRagdoll>();
            player.Ragdoll.Number = playerNumber;

            All.Add(player);

            // Respawn ends with the body visible, so the new player is hidden again until other
            // code shows it.
            player.Respawn();
            player.SetVisible(false);

            OnGenerated?.Invoke(player);
            return player;
        }

        /// <summary>
        /// Creates one player per roster profile, each with the number the roster gives for that
        /// slot.
        /// </summary>
        public static void RegenerateAll()
        {
            DestroyAll();

            for (int i = 0; i < PlayerRoster.Profiles.Count; i++)
            {
                Generate(PlayerRoster.GetPlayerNumber(i));
            }
        }

        public static void DestroyAll()
        {
            // Runs backward because DestroyImmediate triggers OnDestroy straight away, which
            // removes the entry from All. That removal does not shift entries not yet visited.
            for (int i = Count - 1; i >= 0; i--)
            {
                All[i].Destroy();
            }
        }

        public static bool Exists(int playerNumber)
        {
            for (int i = 0; i < All.Count; i++)
            {
                if (All[i].Number == playerNumber)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The list indexer throws when index is out of range.
        /// </summary>
        public static Player GetByIndex(int index)
        {
            return All[index];
        }

        public static Player GetByNumber(int number)
        {
            foreach (var p in All)
            {
                if (p.Number == number)
                {
                    return p;
                }
            }

            return null;
        }

        /// <summary>
        /// Checks only each live body's Colliders list, stopping at the first match.
        /// </summary>
        public static Player GetByCollider(Collider collider)
        {
            for (int i = 0; i < All.Count; i++)
            {
                if (All[i].Colliders.Contains(collider))
                {
                    return All[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Sets enabled directly and does not stop a pending EnableInput coroutine, which can still
        /// turn input back on later.
        /// </summary>
        public static void SetAllInputEnabled(bool enabled)
        {
            foreach (var player in All)
            {
                player.Input.enabled = enabled;
            }
        }

        public static void SetAllInputEnabledAfterTime(float time)
        {
            foreach (var player in All)
            {
                player.EnableInput(time);
            }
        }

        public static void SetAllFrozen(bool frozen)
        {
            foreach (var player in All)
            {
                player.SetFrozen(frozen);
            }
        }

        public static void SetAllCrunchyNecks(bool crunchyNecks)
        {
            foreach (var player in All)
            {
                player.PlayerHead.NeckIsBreakable = crunchyNecks;
            }
        }

        public static void SetAllSweatyHands(bool sweatyHands)
        {
            foreach (var player in All)
            {
                player.Arms.GrabStaminaEnabled = sweatyHands;
            }
        }

        public static void ShowTeamHeadbands()
        {
            for (int i = 0; i < Count; i++)
            {
                GetByIndex(i).ShowTeamHeadband();
            }
        }

        /// <summary>
        /// Red gets the red color and any other team gets blue. The same color goes on both the
        /// live body and the ragdoll.
        /// </summary>
        public void ShowTeamHeadband()
        {
            Team team = PlayerRoster.GetProfile(Number).Team;

            this.SetTeamColor(true, team == Team.Red ? UITheme.Color_Team_Red : UITheme.Color_Team_Blue);
            Ragdoll.SetTeamColor(true, team == Team.Red ? UITheme.Color_Team_Red : UITheme.Color_Team_Blue);
        }

        /// <summary>
        /// Bubbles that still hold particles are detached so they finish and then destroy
        /// themselves. Particle systems on both bodies are detached before the player and ragdoll
        /// objects are destroyed immediately.
        /// </summary>
        public void Destroy()
        {
            if (mouthBubbles.particleCount > 0)
            {
                mouthBubbles.DetachFromParent(true, ParticleSystemStopAction.Destroy);
            }

            DetachParticleSystems();
            Ragdoll.DetachParticleSystems();

            DestroyImmediate(this.gameObject);
            DestroyImmediate(Ragdoll.gameObject);
        }
    }
}
