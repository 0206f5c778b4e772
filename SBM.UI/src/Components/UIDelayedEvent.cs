using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace SBM.UI.Components
{
    public class UIDelayedEvent : MonoBehaviour
    {
        [SerializeField] private UnityEvent delayedEvent;
        [SerializeField] private float delay;
        private Coroutine cInvokeAfterDelay;


        private void OnValidate() {
            delay = Mathf.Clamp(delay, 0, float.MaxValue);
        }


        /// <summary>
        /// Invokes the event after a predetermined amount of game time (seconds)
        /// has elapsed.
        /// </summary>
        public void InvokeAfterDelay() {
            if (cInvokeAfterDelay != null)
                StopCoroutine(cInvokeAfterDelay);
            cInvokeAfterDelay = StartCoroutine(_InvokeAfterDelay());
        }
        /// <summary>
        /// If the component is awaiting invocation of InvokeAfterDelay(),
        /// this cancels it before it invokes the event.
        /// </summary>
        public void Cancel() {
            if (cInvokeAfterDelay != null)
                StopCoroutine(cInvokeAfterDelay);
        }


        private IEnumerator _InvokeAfterDelay() {
            yield return new WaitForSecondsRealtime(delay);
            delayedEvent?.Invoke();
            cInvokeAfterDelay = null;
        }
    }
}
