/*
 * Drives a ragdoll player's two legs: each extend or crouch command retargets the thigh and shin
 * hinge springs and limits, and the moment the legs start extending it probes a small sphere at
 * each intact foot for something to push against. A valid contact notifies IKickable components
 * and may feed the kick-flying counter. Together with water submersion and two cooldown timers, it
 * decides whether an upward impulse goes into the chest. PrePhysics ages the cooldowns, jump
 * strength and kick timestamps by the fixed timestep, so those values only change when it is
 * called. Breaking a leg weakens its springs and halves later jump forces, and with both broken no
 * jump happens.
 */
using System.Collections.Generic;
using System.Linq;
using Torviza.Utilities;
using Torviza.Utilities.LayerHelper;
using SBM.Shared.Audio;
using SBM.Shared.Interfaces;
using SBM.Shared.Utilities.Water;
using UnityEngine;

namespace SBM.Shared
{
	public class PlayerLegs : MonoBehaviour
	{
		public enum LegSide
		{
			Left, Right
		}
		
		[Header("Leg Parts")]
		[SerializeField] private HingeJoint thigh_L;
		[SerializeField] private HingeJoint thigh_R;
		[SerializeField] private HingeJoint shin_L;
		[SerializeField] private HingeJoint shin_R;
		
		[Header("Sound/Effects")]
		[SerializeField] private AudioSource audioSource_Jump;
		[SerializeField] private AudioClip SE_JumpSuccess;
		[SerializeField] private AudioClip SE_JumpFail;
		[SerializeField] private AudioClip SE_LegBreak;
		[SerializeField] private ParticleSystem jumpParticles;

		[Header("Jump Strength")]
		[SerializeField] private float jumpStrength = 1f;

		[Header("Kick-flying")]
		[SerializeField] private float kickFlyingThresholdSpeed = 10f;
		/// <summary>
		/// Number of kick-flying kicks within the last second that breaks both of this player's
		/// legs; with the default 3, the third such kick inside one second breaks them.
		/// </summary>
		[SerializeField] private int kicksPerSecondToBreakLegs = 3;
		
		[Header("Leg Breaking")]
		[SerializeField] private bool debugBreakLeg_L;
		[SerializeField] private bool debugBreakLeg_R;
		[SerializeField] private bool punishKickFlying;
		/// <summary>
		/// Ages in seconds of recent kick-flying kicks, newest at index 0; entries are aged and
		/// dropped at one second only while punishKickFlying is on.
		/// </summary>
		[SerializeField] private List<float> kickTimes;
		
		[Header("Runtime Joint Forces")]
		[SerializeField] private float debug_thigh_L_force;
		[SerializeField] private float debug_thigh_R_force;
		[SerializeField] private float debug_shin_L_force;
		[SerializeField] private float debug_shin_R_force;
		
		/// <summary>
		/// Extension state from the last SetExtended call, compared against the new state to detect
		/// the crouched-to-extended transition that triggers a kick.
		/// </summary>
		private bool extended_prev;
		private Player player;
		
		private WaterSubmersionChecker submersionChecker_L;
		private WaterSubmersionChecker submersionChecker_R;
		private Collider[] overlapColliders;
		/// <summary>
		/// Slot 0 holds the collider the left foot kicked on the current extension and slot 1 the
		/// right; both are cleared at the start of every kick attempt.
		/// </summary>
		private Collider[] kickedColliders; //Left, right
		private RaycastHit[] blockCheckHits;
		private RaycastHit[] concaveMeshColRaycastHits;

		/// <summary>
		/// Seconds since the last jump or swim window was consumed; SetExtended resets each one
		/// only once it has exceeded its cooldown.
		/// </summary>
		private float elapsed_JumpForceCooldown;
		private float elapsed_SwimForceCooldown;

		private bool legBroken_L;
		private bool legBroken_R;
		
		private const float ThighSpring = 1000f;
		private const float ShinSpring = 1000f;
		private const float CrouchTargetThigh = 55f;
		private const float CrouchTargetShin = -90f;
		private const float StandTargetThigh = 13f;
		private const float StandTargetShin = -13f;
		private const float AngDragStanding = 20f;
		private const float AngDragCrouching = 5f;
		private const float JumpForce = 6.5f;
		private const float SwimForce = 7.5f;
		private const float JumpForceCooldown = 0.1f;
		private const float SwimForceCooldown = 0.02f;
		private const float FeetContactRadius = 0.2f;
		private const float FeetContactOffsetX = 0.052f;
		private const float FeetContactOffsetY = -0.234f;
		private const int MaxOverlapColliders = 30;
		private const int ConcaveMeshColRaycastCount = 16;
		private const float ConcaveMeshColRaycastAngleMin = 50f;
		private const float ConcaveMeshColRaycastAngleMax = 345f;
		/// <summary>
		/// Jump strength regained per second; from the 0.5 floor it takes 0.5 / 0.75, about 0.67 s,
		/// to reach full strength.
		/// </summary>
		private const float JumpStrengthRecoveryRate = 0.75f;
		private const float MinJumpStrength = 0.5f;
		private const float JumpStrengthWeakenAmount = 0.1f;
		private const float MaxExtinguishmentPerKick = 0.05f;
		private const float SpeedKickExtinguishmentFactor = 0.001f;
		private const float AngSpeedKickExtinguishmentFactor = 0f;
		private const float BrokenLegThighSpring = 100f;
		private const float BrokenLegShinSpring = 1f;
		private const float BrokenLegCrouchTargetThigh = 60f;
		private const float BrokenLegCrouchTargetShin = -20f;
		private const float BrokenLegStandTargetThigh = 20f;
		private const float BrokenLegStandTargetShin = 10f;
		private const float MinJumpPitchSuccess = 0.9f;
		private const float MaxJumpPitchSuccess = 1.15f;
		private const float MinJumpPitchFail = 0.9f;
		private const float MaxJumpPitchFail = 1.1f;
		private const float ControllerVibrationLevelJumpSuccess = 0.55f;
		private const float ControllerVibrationLevelJumpFail = 0.35f;
		private const float ControllerVibrationDurationJumpSuccess = 0.08f;
		private const float ControllerVibrationDurationJumpFail = 0.05f;

		public bool AreExtended => extended_prev;
		public bool LegIsBrokenL => legBroken_L;
		public bool LegIsBrokenR => legBroken_R;
		public bool HasBrokenLeg => legBroken_L || legBroken_R;
		public float ThighJointForceL => thigh_L.currentForce.magnitude;
		public float ThighJointForceR => thigh_R.currentForce.magnitude;
		public float ShinJointForceL => shin_L.currentForce.magnitude;
		public float ShinJointForceR => shin_R.currentForce.magnitude;
		/// <summary>
		/// Foot contact point: the shin position moved 0.234 units against the shin's local right
		/// axis and 0.052 along its forward axis. The kick probe is a 0.2-radius sphere around it.
		/// </summary>
		private Vector3 OverlapSphereCenterL
		{
			get
			{
				Transform t = shin_L.transform;
				return t.position + t.right * FeetContactOffsetY +
				       t.forward * FeetContactOffsetX;
			}
		}

		private Vector3 OverlapSphereCenterR
		{
			get
			{
				Transform t = shin_R.transform;
				return t.position + t.right * FeetContactOffsetY +
				       t.forward * FeetContactOffsetX;
			}
		}

		private void OnDrawGizmosSelected()
		{
			if (Application.isPlaying)
			{
				Gizmos.color = Color.magenta;
				Gizmos.DrawWireSphere(OverlapSphereCenterL, FeetContactRadius);
				Gizmos.DrawWireSphere(OverlapSphereCenterR, FeetContactRadius);
			}
		}

		/// <summary>
		/// Preallocated buffers let each kick use the NonAlloc physics queries; the overlap buffer
		/// holds at most 30 colliders per foot, so any overlaps past that are not examined.
		/// </summary>
		private void Awake()
		{
			player = GetComponent<Player>();
			submersionChecker_L = shin_L.GetComponent<WaterSubmersionChecker>();
			submersionChecker_R = shin_R.GetComponent<WaterSubmersionChecker>();
			overlapColliders = new Collider[MaxOverlapColliders];
			kickedColliders = new Collider[2];
			blockCheckHits = new RaycastHit[20];
			concaveMeshColRaycastHits = new RaycastHit[ConcaveMeshColRaycastCount];
		}

		/// <summary>
		/// Writes spring and limits for one leg. The limits always span exactly between the crouch
		/// and stand targets, so the spring target lies inside them: healthy thigh 13..55 and shin
		/// -90..-13, broken thigh 20..60 and shin -20..10.
		/// </summary>
		private void UpdateLegJointProperties(LegSide legSide, bool extended)
		{
			HingeJoint thigh = thigh_L;
			HingeJoint shin = shin_L;

			if (legSide == LegSide.Right)
			{
				thigh = thigh_R;
				shin = shin_R;
			}

			float thighSpring = ThighSpring;
			float shinSpring = ShinSpring;
			float targetThigh = extended ? StandTargetThigh : CrouchTargetThigh;
			float minThigh = Mathf.Min(CrouchTargetThigh, StandTargetThigh);
			float maxThigh = Mathf.Max(CrouchTargetThigh, StandTargetThigh);
			float targetShin = extended ? StandTargetShin : CrouchTargetShin;
			float minShin = Mathf.Min(CrouchTargetShin, StandTargetShin);
			float maxShin = Mathf.Max(CrouchTargetShin, StandTargetShin);

			if (legSide == LegSide.Left ? legBroken_L : legBroken_R)
			{
				thighSpring = BrokenLegThighSpring;
				shinSpring = BrokenLegShinSpring;
				targetThigh = extended ? BrokenLegStandTargetThigh : BrokenLegCrouchTargetThigh;
				minThigh = Mathf.Min(BrokenLegCrouchTargetThigh, BrokenLegStandTargetThigh);
				maxThigh = Mathf.Max(BrokenLegCrouchTargetThigh, BrokenLegStandTargetThigh);
				targetShin = extended ? BrokenLegStandTargetShin : BrokenLegCrouchTargetShin;
				minShin = Mathf.Min(BrokenLegCrouchTargetShin, BrokenLegStandTargetShin);
				maxShin = Mathf.Max(BrokenLegCrouchTargetShin, BrokenLegStandTargetShin);
			}
			
			// JointSpring and JointLimits are structs read as copies, so each is edited and then
			// assigned back for the joint to take the change.
			JointSpring thighJointSpring = thigh.spring;
			thighJointSpring.targetPosition = targetThigh;
			thighJointSpring.spring = thighSpring;
			thigh.spring = thighJointSpring;
			
			JointSpring shinJointSpring = shin.spring;
			shinJointSpring.targetPosition = targetShin;
			shinJointSpring.spring = shinSpring;
			shin.spring = shinJointSpring;
			
			JointLimits thighJointLimits = thigh.limits;
			thighJointLimits.min = minThigh;
			thighJointLimits.max = maxThigh;
			thigh.limits = thighJointLimits;
			
			JointLimits shinJointLimits = shin.limits;
			shinJointLimits.min = minShin;
			shinJointLimits.max = maxShin;
			shin.limits = shinJointLimits;
		}

		/// <summary>
		/// Restores a healthy crouched pose: clears breaks and kick history, applies crouch joint
		/// settings and snaps the bones to fixed local transforms. The thighs mirror each other on
		/// local y, +0.114 left and -0.114 right.
		/// </summary>
		public void ResetLegs()
		{
			legBroken_L = false;
			legBroken_R = false;
		
			// Clearing extended_prev before SetExtended(false) means the call cannot register a
			// new extension, so a reset triggers no kick, sound or jump.
			extended_prev = false;
			SetExtended(false);
			elapsed_JumpForceCooldown = 0f;
			elapsed_SwimForceCooldown = 0f;
			jumpStrength = 1f;
			kickTimes.Clear();
			
			for (int i = 0; i < 2; i++)
			{
				HingeJoint thigh = i == 0 ? thigh_L : thigh_R;
				HingeJoint shin = i == 0 ? shin_L : shin_R;
				
				thigh.transform.localPosition = i == 0 ?
					new Vector3(-0.151f, 0.114f, 0f) :
					new Vector3(-0.151f, -0.114f, 0f);

				shin.transform.localPosition = new Vector3(-0.328f, 0f, 0f);
				thigh.transform.localEulerAngles = new Vector3(270f, CrouchTargetThigh, 0f);
				shin.transform.localEulerAngles = new Vector3(0f, 270f, 270f);
			}
			
			jumpParticles.Clear(true);
		}

		/// <summary>
		/// Per-physics-step bookkeeping scaled by Time.fixedDeltaTime; for example, with a 0.02 s
		/// step jump strength rises 0.015 per call.
		/// </summary>
		public void PrePhysics()
		{
			elapsed_JumpForceCooldown += Time.fixedDeltaTime;
			elapsed_SwimForceCooldown += Time.fixedDeltaTime;
			
			//Increase/decrease jumpStrength
			jumpStrength = Mathf.Clamp(
				jumpStrength + JumpStrengthRecoveryRate * Time.fixedDeltaTime,
				MinJumpStrength, 1f);
			
			// Routes the jump sounds through the underwater mixer while the audio source sits in
			// water.
			audioSource_Jump.outputAudioMixerGroup = Water.GetWaterAtPoint(audioSource_Jump.transform.position) ? 
				AudioSystem.UnderwaterSoundMixer : AudioSystem.DefaultSoundMixer;
			
			// Inspector break toggles act once and switch themselves off; the force fields mirror
			// the current joint forces for viewing in the editor.
			if (Application.isEditor)
			{
				if (debugBreakLeg_L)
				{
					debugBreakLeg_L = false;
					BreakLeftLeg();
				}
				if (debugBreakLeg_R)
				{
					debugBreakLeg_R = false;
					BreakRightLeg();
				}
				
				debug_thigh_L_force = ThighJointForceL;
				debug_thigh_R_force = ThighJointForceR;
				debug_shin_L_force = ShinJointForceL;
				debug_shin_R_force = ShinJointForceR;
			}
			
			if (punishKickFlying)
			{
				// Iterates backwards so that RemoveAt does not skip the entry after a removed one.
				for (int i = kickTimes.Count - 1; i >= 0; i--)
				{
					kickTimes[i] += Time.fixedDeltaTime;
					if (kickTimes[i] >= 1f) kickTimes.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Update whether legs are _currently_ extended or not. Updates HingeJoint targets and AddForce's
		/// </summary>
		public void SetExtended(bool extended)
		{
			UpdateLegJointProperties(LegSide.Left, extended);
			UpdateLegJointProperties(LegSide.Right, extended);
			
			// Chest angular drag is higher standing (20) than crouched (5).
			player.Chest.Rigidbody.angularDrag = (extended) ? AngDragStanding : AngDragCrouching;
			
			// Only the false-to-true transition proceeds; keeping the legs extended across calls
			// does nothing further.
			bool startedExtend = extended && !extended_prev;
			extended_prev = extended;
			
			//Don't process further if we're not (just) extending legs
			if (!startedExtend) return;
			
			bool jumpedAgainstSurface = false;
			bool anySuppressor = false;
			for (int i = 0; i < kickedColliders.Length; i++) kickedColliders[i] = null;

			//Try kick left, then try kick right regardless of success
			for (int i = 0; i < 2; i++)
			{
				// A broken leg never probes, so it can neither kick nor ground a jump.
				if ((i == 0 && legBroken_L) ||
				    (i == 1 && legBroken_R))
					continue;

				HingeJoint shin = i == 0 ? shin_L : shin_R;
				Vector3 sphereCenter = i == 0 ? OverlapSphereCenterL : OverlapSphereCenterR;

				int count = Physics.OverlapSphereNonAlloc(sphereCenter, FeetContactRadius, overlapColliders,
					LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore);

				for (int j = 0; j < count; j++)
				{
					Collider col = overlapColliders[j];

					if (player.Colliders.Contains(col)) continue; //Ignore our own colliders
					if (col.GetComponent<PlayerKickScanIgnore>() != null) continue;

					Vector3 closestPoint = sphereCenter;
					
					bool isConcaveMeshCol = false;
					// Concave mesh colliders are handled with raycasts because
					// Collider.ClosestPoint only supports convex MeshColliders.
					if (col is MeshCollider meshCol)
					{
						isConcaveMeshCol = !meshCol.convex;
					}

					if (!isConcaveMeshCol)
					{
						closestPoint = col.ClosestPoint(sphereCenter);
					}
					else
					{
						// Casts 16 rays in the plane normal to world Z by rotating the shin's
						// right axis from 50° in steps of 295/16, about 18.4°, so the last ray
						// sits at about 326.6°. The nearest hit on this collider becomes the
						// contact point; if no ray hits it, the point stays at the sphere center.
						float maxRaycastAngleRange = ConcaveMeshColRaycastAngleMax - ConcaveMeshColRaycastAngleMin;
						float minRaycastDistance = float.MaxValue;
						for (int raycastIndex = 0; raycastIndex < ConcaveMeshColRaycastCount; raycastIndex++)
						{
							Vector3 raycastDirection = Quaternion.AngleAxis (
								ConcaveMeshColRaycastAngleMin + (raycastIndex / (float) ConcaveMeshColRaycastCount) * maxRaycastAngleRange,
								Vector3.forward) * shin.transform.right;
							
							int raycastCount = Physics.RaycastNonAlloc(sphereCenter, raycastDirection, concaveMeshColRaycastHits,
								FeetContactRadius, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore);

							for (int raycastHitIndex = 0; raycastHitIndex < raycastCount; raycastHitIndex++)
							{
								if (concaveMeshColRaycastHits[raycastHitIndex].collider == col)
								{
									float raycastDistance = Vector3.Distance(sphereCenter,
										concaveMeshColRaycastHits[raycastHitIndex].point);

									if (raycastDistance < minRaycastDistance)
									{
										minRaycastDistance = raycastDistance;
										closestPoint = concaveMeshColRaycastHits[raycastHitIndex].point;
									}
								}
							}
						}
					}
					
					//Find exact collider we should apply force to, by raycasting
					Vector3 raycastDir = (closestPoint - sphereCenter);
					Vector3 raycastNormal = raycastDir.normalized;

					// Casting toward the contact point finds whichever collider is nearest along
					// that line; if a different collider is closer, it blocks and this contact is
					// not treated as a kick.
					int blockCheckCount = Physics.RaycastNonAlloc(sphereCenter, raycastNormal, blockCheckHits,
						FeetContactRadius, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore);

					// Defaults used when the ray hits nothing: the kick lands on col, with a
					// normal pointing back toward the foot.
					Vector3 raycastHitNormal = -raycastNormal;
					Collider kickedCol = col;
					float minHitDist = float.MaxValue;

					for (int k = 0; k < blockCheckCount; k++)
					{
						if (blockCheckHits[k].distance < minHitDist)
						{
							minHitDist = blockCheckHits[k].distance;
							kickedCol = blockCheckHits[k].collider;
							raycastHitNormal = blockCheckHits[k].normal;
						}
					}

					// Only an unblocked contact counts. Several colliders can pass for one foot,
					// and each overwrites kickedColliders[i], so the last one is kept.
					if (col == kickedCol)
					{
						jumpedAgainstSurface = true;
						kickedColliders[i] = kickedCol;

						// One suppressing collider on either foot cancels the ground jump, though
						// a swim push can still happen.
						var suppressor = kickedCol.GetComponent<SuppressPlayerJumpForce>();

						if (suppressor != null && !anySuppressor && suppressor.SuppressJumpForce)
						{
							anySuppressor = true;
						}

						// Every IKickable on the collider is notified, with kick strength 0.5 when
						// either leg is broken and 1 otherwise.
						var interfaces = kickedCol.GetComponents(typeof(IKickable));
						foreach (var @interface in interfaces)
						{
							(@interface as IKickable)?.OnKicked(gameObject, closestPoint, -transform.up, raycastHitNormal,
								HasBrokenLeg ? 0.5f : 1);
						}
						
						Player otherPlayer = Player.GetByCollider(kickedCol);

						if (otherPlayer != null)
						{
							var us = player;
							
							// Kick-flying means this player kicks the player who is holding them
							// while both move at or above the threshold speed. Each such kick is
							// timestamped, and enough of them within a second break both of this
							// player's legs.
							if (otherPlayer.Arms.GetGrabbedPlayer() == us)
							{
								bool faster = us.Chest.Speed >= kickFlyingThresholdSpeed &&
								              otherPlayer.Chest.Speed >= kickFlyingThresholdSpeed;

								if (faster && punishKickFlying)
								{
									kickTimes.Insert(0, 0f);

									if (kickTimes.Count >= kicksPerSecondToBreakLegs)
									{
										us.Legs.BreakLeftLeg();
										us.Legs.BreakRightLeg();
									}
								}
							}
						}
					}
				}
			}
			
			// While grabbing, each foot that kicked the grabbed body cuts jump strength by 0.1
			// with a floor of 0.5, so both feet take 1.0 to 0.8. When nothing is grabbed, strength
			// returns to 1 at once.
			if (player.Arms.GetGrabbedRigidbody(out Rigidbody grabbedRb))
			{
				foreach (Collider col in kickedColliders)
				{
					if (col == null) continue;
					if (col.attachedRigidbody == grabbedRb)
					{
						jumpStrength = Mathf.Clamp(jumpStrength - JumpStrengthWeakenAmount,
							MinJumpStrength, 1);
					}
				}
			}
			else
			{
				jumpStrength = 1;
			}

			bool grounded = jumpedAgainstSurface;
			if (anySuppressor) grounded = false;
			
			// Within 0.1 s of the last consumed window ground jumps are refused and the timer
			// keeps running; otherwise the timer restarts, even when no surface was touched.
			if (elapsed_JumpForceCooldown <= JumpForceCooldown)
			{
				grounded = false;
			}
			else
			{
				elapsed_JumpForceCooldown = 0f;
			}
			
			// A swim push needs either shin submerged and more than 0.02 s since the last swim
			// window, following the same consume-on-expiry rule.
			bool isWatery = submersionChecker_L.IsSubmersed || submersionChecker_R.IsSubmersed;
			if (elapsed_SwimForceCooldown <= SwimForceCooldown)
			{
				isWatery = false;
			}
			else
			{
				elapsed_SwimForceCooldown = 0f;
			}

			// For example, grounded at strength 0.8 with one broken leg gives 6.5 * 0.8 / 2 = 2.6
			// impulse; swimming uses 7.5 in place of 6.5.
			float jumpForce = (isWatery ? SwimForce : JumpForce) * jumpStrength;

			if (legBroken_L || legBroken_R) jumpForce /= 2;
			
			bool areBothLegsBroken = legBroken_L && legBroken_R;
			// With both legs broken the impulse is blocked even in water, where foot contact is
			// otherwise not needed.
			bool shouldJump = (grounded || isWatery) && !areBothLegsBroken;
			
			if (shouldJump)
			{
				Rigidbody chestRb = player.Chest.Rigidbody;
				chestRb.AddForce(chestRb.transform.up * jumpForce, ForceMode.Impulse);
				jumpParticles.Play(true);
			}

			// Sound, voice and controller rumble play on every started extension, choosing success
			// or fail variants.
			audioSource_Jump.clip = (shouldJump) ? SE_JumpSuccess : SE_JumpFail;
			audioSource_Jump.pitch = (shouldJump) ?
				Random.Range(MinJumpPitchSuccess, MaxJumpPitchSuccess) : 
				Random.Range(MinJumpPitchFail, MaxJumpPitchFail);
			
			audioSource_Jump.Play();
			
			player.Voice.Play(shouldJump ? VoiceType.JumpSuccess : VoiceType.JumpFail);

			var vibrationLevel = shouldJump ? ControllerVibrationLevelJumpSuccess : ControllerVibrationLevelJumpFail;
			var vibrationDuration = shouldJump ? ControllerVibrationDurationJumpSuccess : ControllerVibrationDurationJumpFail;
			player.VibrateController(vibrationLevel, vibrationDuration);
		}

		/// <summary>
		/// broke_leftOrRight records whether this side was already broken before the flag is set.
		/// Pain effects and joint weakening therefore happen only on the first break of a living
		/// player, while for a dead player the ragdoll shin is loosened on every call.
		/// </summary>
		private void BreakLeg(LegSide legSide)
		{
			bool broke_leftOrRight = (legSide == LegSide.Left && legBroken_L) ||
			                         (legSide == LegSide.Right && legBroken_R);

			switch (legSide)
			{
				case LegSide.Left:
					legBroken_L = true;
					break;
				case LegSide.Right:
					legBroken_R = true;
					break;
			}
			
			if (player.Alive)
			{
				if (!broke_leftOrRight)
				{
					audioSource_Jump.pitch = Random.Range(MinJumpPitchFail, MaxJumpPitchFail);
					audioSource_Jump.PlayOneShot(SE_LegBreak);
					player.Voice.Play(VoiceType.PainExtreme);
					// Applies the broken-leg springs in their extended pose straight away.
					UpdateLegJointProperties(legSide, true);
				}
			}
			else
			{
				player.Ragdoll.SetLegBroken(legSide, true);
			}
		}

		public void BreakLeftLeg()
		{
			BreakLeg(LegSide.Left);
		}

		public void BreakRightLeg()
		{
			BreakLeg(LegSide.Right);
		}
	}
}
