/*
 * Switches a grabbable rigidbody between a light carried state and a heavier world state, keeping
 * spring-trap and water forces scaled to match. Awake collects the rigidbody, its NObject and the
 * child force modifiers, and subscribes to each serialized GrabModifier. Grab and release events
 * adjust a shared holder count, which drives SetPickedUp. A world reset restores visibility, Z
 * locking, unit scale and grabbability, while the start of a wormhole suck-in disables grabbing
 * and raises OnSuckedIntoWormhole. While LockZPosition is set, Update pins the position to Z zero.
 */
using System;
using System.Linq;
using UnityEngine;
using Torviza.Utilities.LayerHelper;
using SBM.Shared;
using SBM.Shared.Utilities.Water;
using SBM.Shared.Interfaces;
using SBM.Objects.Common.SpringTrap;

using Torviza.Networking.Physics.Objects;

namespace SBM.Objects.Common.Carrot
{
    public class Carrot : MonoBehaviour, IWorldResettable, IWormholeSuckable
    {
        [Header("Components")]
        [SerializeField] private GrabModifier[] grabModifiers = default;

        /// <summary>
        /// Number of players currently holding the carrot. The grab handlers clamp it, and every
        /// SetPickedUp(false) call sets it to zero, so a reset clears any leftover holds.
        /// </summary>
        private int grabbingPlayersCount;

        [HideInInspector] public Rigidbody rb = default;

        [Header("Physics")]
        [SerializeField] private float WorldMass = 1;
        [SerializeField] private float PickedUpMass = 0.1f;

        public bool LockZPosition;

        SpringTrapForceModifier[] springTrapForceModifiers = default;
        WaterBuoyancyModifier waterLiftModifier = default;

        NObject nObject = default;

        const float waterFactor_Buoyancy = 4.25f;
        const float waterFactor_Drag = 2;
        
        public event Action OnSuckedIntoWormhole;

        void Awake()
        {
            rb = this.GetComponent<Rigidbody>();
            nObject = rb.GetComponent<NObject>();

            springTrapForceModifiers = GetComponentsInChildren<SpringTrapForceModifier>();
            waterLiftModifier = GetComponentInChildren<WaterBuoyancyModifier>();

            foreach (GrabModifier grabModifier in grabModifiers)
            {
                grabModifier.OnGrabbedByPlayer += OnGrabbed;
                grabModifier.OnReleasedByPlayer += OnGrabReleased;
            }
        }

        void Update()
        {

            if (LockZPosition)
            {
                var t = this.transform;
                var pos = t.position;
                pos = new Vector3(pos.x, pos.y, 0);
                t.position = pos;
            }
        }

        public void SetPickedUp(bool isPickedUp)
        {
            if (!isPickedUp)
                grabbingPlayersCount = 0;
            
            // With the defaults, 0.1 / 1 gives 0.1. While held, the mass becomes 0.1, the
            // spring-trap modifiers 0.1, buoyancy 4.25 × 0.1 = 0.425 and drag 2 × 0.1 = 0.2. On
            // release every factor returns to 1, restoring a mass of 1, buoyancy 4.25 and drag 2.
            float massFactor = (PickedUpMass / WorldMass);
            rb.mass = isPickedUp ? PickedUpMass : WorldMass;

            for (int i = 0; i < springTrapForceModifiers.Length; i++)
            {
                springTrapForceModifiers[i].Modifier = isPickedUp ? massFactor : 1;
            }
            
            waterLiftModifier.BuoyantForceMultiplier = waterFactor_Buoyancy * (isPickedUp ? massFactor : 1);
            waterLiftModifier.DragForceMultiplier = waterFactor_Drag * (isPickedUp ? massFactor : 1);
        }

        /// <summary>
        /// Undoes the changes made by OnSuckInStart, so a carrot sucked into a wormhole can be
        /// grabbed again after the reset.
        /// </summary>
        void IWorldResettable.OnWorldReset()
        {
            LayerHelper.SetHidden(gameObject, false);
            LockZPosition = true;
            SetPickedUp(false);

            for (int i = 0; i < grabModifiers.Length; i++)
            {
                grabModifiers[i].CanBeGrabbed = true;
            }

            this.transform.localScale = Vector3.one;

            nObject.DeauthorizeWhenMotionless = true;
        }

        private void OnGrabbed(Player player)
        {
            grabbingPlayersCount++;
            // Clamping keeps the count between zero and Shared.Player.Count, so an extra grab or
            // release event cannot push it below zero or past that limit.
            grabbingPlayersCount = Mathf.Clamp(grabbingPlayersCount, 0, Shared.Player.Count);

            SetPickedUp(grabbingPlayersCount > 0);
        }
        private void OnGrabReleased(Player player)
        {
            grabbingPlayersCount--;
            grabbingPlayersCount = Mathf.Clamp(grabbingPlayersCount, 0, Shared.Player.Count);

            SetPickedUp(grabbingPlayersCount > 0);
        }

        void IWormholeSuckable.OnSuckInStart()
        {
            for (int i = 0; i < grabModifiers.Length; i++)
            {
                grabModifiers[i].CanBeGrabbed = false;
            }

            nObject.DeauthorizeWhenMotionless = false;

            OnSuckedIntoWormhole?.Invoke();
        }

        void IWormholeSuckable.OnSuckInEnd() { }

    }
}
