/*
 * On every physics step, copies the force the attached Player reports for each of six body parts
 * into serialized fields, so the values can be watched in the Inspector; it needs a Player
 * component on the same GameObject.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace SBM.Shared
{
	public class PlayerForcesDebugger : MonoBehaviour
	{
		[Header("Forces on body")]
		[SerializeField] private float forceOnChest;
		[SerializeField] private float forceOnHead;
		[SerializeField] private float forceOnThighL;
		[SerializeField] private float forceOnThighR;
		[SerializeField] private float forceOnShinL;
		[SerializeField] private float forceOnShinR;

		private Player player;

		private void Awake()
		{
			this.player = GetComponent<Player>();
		}

		private void FixedUpdate()
		{
			this.forceOnChest = player.GetBodyPartForce(BodyPartType.Chest);
			this.forceOnHead = player.GetBodyPartForce(BodyPartType.Head);
			this.forceOnThighR = player.GetBodyPartForce(BodyPartType.ThighR);
			this.forceOnThighL = player.GetBodyPartForce(BodyPartType.ThighL);
			this.forceOnShinR = player.GetBodyPartForce(BodyPartType.ShinR);
			this.forceOnShinL = player.GetBodyPartForce(BodyPartType.ShinL);
		}
	}
}
