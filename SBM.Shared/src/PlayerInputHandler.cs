/*
 * Samples a local player's controller every frame and stores the result as a compact
 * PlayerInputState, keeping the previous frame's state so callers can ask for held, pressed and
 * released buttons. Players whose roster profile is remote are skipped here. Roll is the
 * difference of the two roll axes, and editor or debug builds can force or latch inputs through
 * the debug flags.
 */
using UnityEngine;
using Rewired;
using SBM.Shared.Input;

namespace SBM.Shared
{
	public class PlayerInputHandler : MonoBehaviour
	{
		[Header("Player Input")]
		[SerializeField] private PlayerInputState CurrentState;
		[SerializeField] private PlayerInputState PreviousState;
		public bool AwaitJumpButtonUp;

		[Header("Debug")]
		[SerializeField] private bool debugJump;
		[SerializeField] private bool debugGrab;
		[SerializeField] private bool debugRollRight;
		[SerializeField] private bool debugRollLeft;

		private Player attachedPlayer;

		public bool DebugJump
		{
			get => debugJump;
			set => debugJump = value;
		}

		public bool DebugGrab
		{
			get => debugGrab;
			set => debugGrab = value;
		}

		public bool DebugRollRight
		{
			get => debugRollRight;
			set => debugRollRight = value;
		}

		public bool DebugRollLeft
		{
			get => debugRollLeft;
			set => debugRollLeft = value;
		}
		
		private void Awake()
		{
			this.attachedPlayer = GetComponent<Player>();
		}

		private void Update()
		{
			if (Time.timeScale <= 0f)
			{
				return;
			}
			
			PlayerRoster.Profile profile = PlayerRoster.GetProfile(this.attachedPlayer.Number);
			if (profile.IsRemote) return;

			// Copied before sampling so the edge queries below compare this frame with the last
			// one sampled.
			this.PreviousState = this.CurrentState;
			
			int deviceIndex = profile.InputDeviceIndex;
			
			float rollRight = InputSystem.GetInput(InputType.RollRight, InputValueType.AxisValue, deviceIndex); 
			float rollLeft = InputSystem.GetInput(InputType.RollLeft, InputValueType.AxisValue, deviceIndex);
			float roll = rollRight - rollLeft;
			bool jump = InputSystem.GetInput(InputType.Jump, InputValueType.ButtonHeld, deviceIndex) > 0f;
			bool grab = InputSystem.GetInput(InputType.Grab, InputValueType.ButtonHeld, deviceIndex) > 0f;
			
			// While this is set, all input reads as neutral until jump is released; input already
			// passes through on the frame of release.
			if (this.AwaitJumpButtonUp)
			{
				if (!jump)
				{
					this.AwaitJumpButtonUp = false;
				}
				else
				{
					roll = 0f;
					jump = false;
					grab = false;
				}
			}

			#region Debug-Only
			if (Application.isEditor || Debug.isDebugBuild)
			{
				if (grab)
				{
					// Grab-lock toggles only when LeftBracket is pressed while grab is held.
					if (InputSystem.GetKeyboardKeyDown(KeyCode.LeftBracket))
					{
						this.debugGrab = !this.debugGrab;
						Debug.Log($"{nameof(PlayerInputHandler)} (P{this.attachedPlayer.Number}): Grab-lock {(this.debugGrab ? "Enabled" : "Disabled")}");
					}
				}

				jump |= this.debugJump;
				grab |= this.debugGrab;
				if (this.debugRollLeft || this.debugRollRight)
				{
					roll = (this.debugRollLeft ? -1 : 0) + (this.debugRollRight ? 1 : 0);
				}
			}
			#endregion
			
			if (Time.timeScale <= 0f)
			{
				roll = 0f;
				jump = false;
				grab = false;
			}
			
			// Roll is quantised to a signed byte: 0.5 becomes 63.5, is truncated to 63, and reads
			// back as 63/127 ≈ 0.496; both roll axes fully pressed give 0.
			this.CurrentState.Roll = (sbyte)(Mathf.Clamp(roll, -1f, 1f) * 127);
			this.CurrentState.Jump = jump ? (byte)1u : (byte)0u;
			this.CurrentState.Grab = grab ? (byte)1u : (byte)0u;
		}

		private void OnDisable()
		{
			// Clears both states so no button stays held or fires an edge after the component is
			// re-enabled.
			this.CurrentState.Roll = 0;
			this.CurrentState.Jump = 0;
			this.CurrentState.Grab = 0;
			
			this.PreviousState.Roll = 0;
			this.PreviousState.Jump = 0;
			this.PreviousState.Grab = 0;
		}

		public float GetAxis_Roll() => (float)this.CurrentState.Roll / (float)127;
		/// <summary>
		/// True only on the Update where the state turned from 0 to 1.
		/// </summary>
		public bool GetButtonDown_Jump() => this.CurrentState.Jump == 1 && (this.PreviousState.Jump == 0);
		public bool GetButtonUp_Jump() => this.CurrentState.Jump == 0 && (this.PreviousState.Jump == 1);
		public bool GetButtonDown_Grab() => this.CurrentState.Grab == 1 && (this.PreviousState.Grab == 0);
		public bool GetButtonUp_Grab() => this.CurrentState.Grab == 0 && (this.PreviousState.Grab == 1);
		public bool GetButton_Jump() => this.CurrentState.Jump == 1;
		public bool GetButton_Grab() => this.CurrentState.Grab == 1;
	}
}
