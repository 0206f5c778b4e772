/*
 * Tracks which players hold this object and tells listeners about each grab and release through
 * player-typed events.
 */
using System;
using System.Collections.Generic;
using Torviza.Utilities;
using SBM.Shared.Interfaces;
using UnityEngine;

namespace SBM.Shared
{
    [RequireComponent(typeof(Collider))] //Need triggert collider to test for grabbables
    public class GrabModifier : MonoBehaviour, IGrabbable
    {
        public bool CanBeGrabbed = false;
        
        public event Action<Player> OnGrabbedByPlayer;
        public event Action<Player> OnReleasedByPlayer;
        
        public readonly List<Player> GrabbingPlayers = new List<Player>();

        void IGrabbable.OnGrabbed(GameObject grabbedBy)
        {
            var player = grabbedBy.GetComponent<Player>();
            // When CanBeGrabbed is false, a grab still raises the event but the player is not
            // added. A release removes the player and notifies either way.
            if (CanBeGrabbed) GrabbingPlayers.AddDistinct(player);
            OnGrabbedByPlayer?.Invoke(player);
        }
        
        void IGrabbable.OnGrabReleased(GameObject releasedBy)
        {
            var player = releasedBy.GetComponent<Player>();
            GrabbingPlayers.Remove(player);
            OnReleasedByPlayer?.Invoke(player);
        }
    }
}
