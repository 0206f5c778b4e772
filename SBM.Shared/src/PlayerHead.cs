/*
 * Kills the owning player with a broken neck when the neck joint is strained too hard. On each
 * physics step UpdateNeckBreaking counts down any invincibility window set by
 * SetNeckInvincibleForTime, then compares the joint's force and torque magnitudes against
 * thresholds, using a lower torque limit while the head is grabbed. OnKicked applies a still lower
 * kick limit when it is called.
 */
using UnityEngine;
using UnityEngine.Assertions;
using SBM.Shared;

namespace SBM.Shared
{
	public class PlayerHead : MonoBehaviour
	{
		[Header("Neck Breaking")]
		public bool NeckIsBreakable;
		[SerializeField] private float neckBreakForce = 250f;
		[SerializeField] private float neckBreakTorque = 15f;
		[SerializeField] private float neckBreakTorqueWhenGrabbed = 11f;
		[SerializeField] private float neckBreakTorqueWhenKicked = 5;
		
		[Header("Invincibility")]
		[SerializeField] private float invincibilityTime;
		
		[Header("Debug")]
		[SerializeField] private float currentForce;
		[SerializeField] private float currentTorque;
		[SerializeField] private float lastNeckBreakForce;
		[SerializeField] private float lastNeckBreakTorque;
		
		private readonly Vector3 defaultHeadPos = new Vector3(-0.386f, 0.000f, 0.0000f);
		private Player player;
		private Rigidbody rb;
		private ConfigurableJoint neckJoint;
		private BodyPart head;

		private bool headIsGrabbed;

		private float NeckForce => this.neckJoint.currentForce.magnitude;
		private float NeckTorque => this.neckJoint.currentTorque.magnitude;
		
		private void Awake()
		{
			this.rb = GetComponent<Rigidbody>();
			this.player = GetComponentInParent<Player>();
			this.neckJoint = rb.GetComponent<ConfigurableJoint>();
			this.head = GetComponent<BodyPart>();
		}

		private void FixedUpdate()
		{
			UpdateNeckBreaking();
			this.currentForce = this.NeckForce;
			this.currentTorque = this.NeckTorque;
		}

		private void UpdateNeckBreaking()
		{
			if (!this.NeckIsBreakable || !this.player.Alive || this.rb.isKinematic)
			{
				return;
			}

			// Counts down and floors at zero; any positive value skips all checks below.
			this.invincibilityTime = Mathf.Clamp(this.invincibilityTime - Time.fixedDeltaTime, 0f, float.MaxValue);
			if (this.invincibilityTime > 0f)
			{
				return;
			}

			// This is checked first because its limit is lower: a torque of 12 breaks a grabbed
			// neck but not a free one, whose limit is 15.
			if (this.head.GrabbedByPlayers.Count > 0 && this.NeckTorque > this.neckBreakTorqueWhenGrabbed)
			{
				BreakNeck();
				return;
			}

			if (this.NeckForce > this.neckBreakForce)
			{
				BreakNeck();
				return;
			}
			
			if (this.NeckTorque > this.neckBreakTorque)
			{
				BreakNeck();
				return;
			}
		}

		private void BreakNeck()
		{
			// Returns early when the player is already dead, which matters for OnKicked because it
			// does not check Alive itself.
			if (!this.player.Alive)
			{
				return;
			}

			// Readings are stored before Kill so the Inspector shows what caused the break.
			this.lastNeckBreakForce = this.NeckForce;
			this.lastNeckBreakTorque = this.NeckTorque;
			this.player.Kill(DeathType.BrokenNeck);
		}

		public void OnPlayerRespawn()
		{
			var t = this.transform;
			
			t.localEulerAngles = Vector3.zero;
			t.localPosition = this.defaultHeadPos; 
		}

		public void SetNeckInvincibleForTime(float duration)
		{
			this.invincibilityTime = duration;
		}

		public void OnKicked()
		{
			if (!this.NeckIsBreakable)
			{
				return;
			}

			if (this.NeckTorque > this.neckBreakTorqueWhenKicked)
			{
				BreakNeck();
			}
		}
	}
}
