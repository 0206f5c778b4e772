/*
 * Forwards one Carrot's wormhole event to a UnityEvent set in the Inspector. It subscribes in
 * Awake and unsubscribes in OnDestroy, so the carrot does not call back into a destroyed
 * component.
 */
using SBM.Objects.Common.Carrot;
using UnityEngine;
using UnityEngine.Events;

namespace SBM.UI.Game.StoryMode
{
    public class UICarrotEvent : MonoBehaviour
    {
        [SerializeField]
        private UnityEvent OnCarrotSuckedIntoWormhole = default;

        private Carrot carrot;

        void Awake()
        {
            // Binds to whichever Carrot FindObjectOfType returns, so only one carrot per scene is
            // relayed.
            carrot = FindObjectOfType<Carrot>();
            carrot.OnSuckedIntoWormhole += CarrotSuckedIntoWormhole;
        }

        void OnDestroy()
        {
            if(carrot != null)
            {
                carrot.OnSuckedIntoWormhole -= CarrotSuckedIntoWormhole;
            }
        }
        
        void CarrotSuckedIntoWormhole()
        {
            OnCarrotSuckedIntoWormhole?.Invoke();
        }
    }
}
