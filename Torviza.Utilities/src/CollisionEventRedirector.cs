/*
 * Re-broadcasts the 3D and 2D collision and trigger messages Unity sends to this GameObject as C#
 * events, so code elsewhere can subscribe without a script on this object. Each message method
 * passes its argument unchanged to the matching event and does nothing when no handler is
 * attached. There are twelve events, one per message: enter, stay and exit for 3D collisions, 2D
 * collisions, 3D triggers and 2D triggers.
 */
using UnityEngine;

namespace Torviza.Utilities
{
    public class CollisionEventRedirector : MonoBehaviour
    {
        #region delegates
        /// <summary>
        /// One delegate type per message, with parameters matching Unity's message signatures:
        /// Collision or Collider for 3D, Collision2D or Collider2D for 2D.
        /// </summary>
        public delegate void Delegate_OnCollisionEnter(Collision collision);
        public delegate void Delegate_OnCollisionStay(Collision collision);
        public delegate void Delegate_OnCollisionExit(Collision collision);

        public delegate void Delegate_OnCollisionEnter2D(Collision2D collision);
        public delegate void Delegate_OnCollisionStay2D(Collision2D collision);
        public delegate void Delegate_OnCollisionExit2D(Collision2D collision);

        public delegate void Delegate_OnTriggerEnter(Collider collider);
        public delegate void Delegate_OnTriggerStay(Collider collider);
        public delegate void Delegate_OnTriggerExit(Collider collider);

        public delegate void Delegate_OnTriggerEnter2D(Collider2D collider);
        public delegate void Delegate_OnTriggerStay2D(Collider2D collider);
        public delegate void Delegate_OnTriggerExit2D(Collider2D collider);

        #endregion

        #region events
        /// <summary>
        /// Being events, only this class can raise them; outside code can only add handlers with +=
        /// or remove them with -=.
        /// </summary>
        public event Delegate_OnCollisionEnter d_OnCollisionEnter;
        public event Delegate_OnCollisionExit d_OnCollisionExit;
        public event Delegate_OnCollisionStay d_OnCollisionStay;

        public event Delegate_OnTriggerEnter d_OnTriggerEnter;
        public event Delegate_OnTriggerExit d_OnTriggerExit;
        public event Delegate_OnTriggerStay d_OnTriggerStay;

        public event Delegate_OnCollisionEnter2D d_OnCollisionEnter2D;
        public event Delegate_OnCollisionExit2D d_OnCollisionExit2D;
        public event Delegate_OnCollisionStay2D d_OnCollisionStay2D;

        public event Delegate_OnTriggerEnter2D d_OnTriggerEnter2D;
        public event Delegate_OnTriggerExit2D d_OnTriggerExit2D;
        public event Delegate_OnTriggerStay2D d_OnTriggerStay2D;

        #endregion

        #region instance methods
        /// <summary>
        /// Called by Unity for 3D physics contacts; the null-conditional invoke skips the call when
        /// there are no subscribers.
        /// </summary>
        private void OnCollisionEnter(Collision collision)
        {
            d_OnCollisionEnter?.Invoke(collision);
        }
        private void OnCollisionStay(Collision collision)
        {
            d_OnCollisionStay?.Invoke(collision);
        }
        private void OnCollisionExit(Collision collision)
        {
            d_OnCollisionExit?.Invoke(collision);
        }

        /// <summary>
        /// The 2D variants are called by the 2D physics system for Collider2D contacts, never for
        /// 3D ones.
        /// </summary>
        private void OnCollisionEnter2D(Collision2D collision)
        {
            d_OnCollisionEnter2D?.Invoke(collision);
        }
        private void OnCollisionStay2D(Collision2D collision)
        {
            d_OnCollisionStay2D?.Invoke(collision);
        }
        private void OnCollisionExit2D(Collision2D collision)
        {
            d_OnCollisionExit2D?.Invoke(collision);
        }

        /// <summary>
        /// Trigger messages pass the other Collider rather than a Collision, since a trigger
        /// contact carries no contact data.
        /// </summary>
        private void OnTriggerEnter(Collider col)
        {
            d_OnTriggerEnter?.Invoke(col);
        }
        private void OnTriggerExit(Collider col)
        {
            d_OnTriggerExit?.Invoke(col);
        }
        private void OnTriggerStay(Collider col)
        {
            d_OnTriggerStay?.Invoke(col);
        }

        /// <summary>
        /// Forwards 2D trigger enter, exit and stay to their events in the same way as the 3D
        /// trigger methods.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D col)
        {
            d_OnTriggerEnter2D?.Invoke(col);
        }
        private void OnTriggerExit2D(Collider2D col)
        {
            d_OnTriggerExit2D?.Invoke(col);
        }
        private void OnTriggerStay2D(Collider2D col)
        {
            d_OnTriggerStay2D?.Invoke(col);
        }
        #endregion
    }
}
