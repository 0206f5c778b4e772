/*
 * Compares the number of registered player profiles with cases set in the Inspector and fires
 * every case that holds, passing the count. Query can run on enable and, when
 * queryOnPlayerRosterEvent is set, after each player registration or deregistration. After the
 * cases, onNoCaseMatched fires if none held, and onQuery fires last on every call.
 */
using SBM.Shared;
using UnityEngine;
using UnityEngine.Events;

namespace SBM.UI.Game
{
    public class UIPlayerCountQuery : MonoBehaviour
    {
        [SerializeField]
        private bool queryOnEnable = false;
        [SerializeField]
        private bool queryOnPlayerRosterEvent = false;

        [SerializeField]
        private PlayerCountEvent onQuery = default;
        [SerializeField]
        private PlayerCountQuery[] cases = default;
        [SerializeField]
        private PlayerCountEvent onNoCaseMatched = default;

        void OnEnable()
        {
            if (queryOnEnable)
            {
                Query();
            }

            // Subscribes even when the flag is off; the handler checks the flag, so changing it at
            // runtime takes effect without re-enabling.
            PlayerRoster.OnRosterEvent += OnPlayerRosterEvent;
        }

        void OnDisable()
        {
            PlayerRoster.OnRosterEvent -= OnPlayerRosterEvent;
        }

        void OnPlayerRosterEvent(PlayerRoster.Event rEvent, PlayerRoster.Profile profile)
        {
            if (!queryOnPlayerRosterEvent)
                return;

            // Other roster event kinds are ignored.
            if (rEvent == PlayerRoster.Event.Registered || rEvent == PlayerRoster.Event.Deregistered)
            {
                Query();
            }
        }

        [ContextMenu("Query")]
        public void Query()
        {
            int playerCount = PlayerRoster.Profiles.Count;

            bool hasAMatchingCase = false;
            // Cases are independent. With 3 players, "GreaterThan 1" and "LessThanOrEqualTo 3"
            // both fire, in array order.
            for (int i = 0; i < cases.Length; i++)
            {
                PlayerCountQuery playerCountQuery = cases[i];

                int val = playerCountQuery.Value;

                bool flag = false;
                // Each Compare value reads as "player count is <op> Value"; a value outside these
                // six leaves flag false.
                switch (playerCountQuery.PlayerCountIs)
                {
                    case Compare.EqualTo:
                        if (playerCount == val)
                        {
                            flag = true;
                        }
                        break;
                    case Compare.NotEqualTo:
                        if (playerCount != val)
                        {
                            flag = true;
                        }
                        break;
                    case Compare.LessThan:
                        if (playerCount < val)
                        {
                            flag = true;
                        }
                        break;
                    case Compare.GreaterThan:
                        if (playerCount > val)
                        {
                            flag = true;
                        }
                        break;
                    case Compare.LessThanOrEqualTo:
                        if (playerCount <= val)
                        {
                            flag = true;
                        }
                        break;
                    case Compare.GreaterThanOrEqualTo:
                        if (playerCount >= val)
                        {
                            flag = true;
                        }
                        break;
                }

                if (flag)
                {
                    hasAMatchingCase = true;
                    playerCountQuery.Response?.Invoke(playerCount);
                }
            }

            // Fires only when no case matched, for example 0 players against a single
            // "GreaterThanOrEqualTo 1" case.
            if (!hasAMatchingCase)
            {
                onNoCaseMatched?.Invoke(playerCount);
            }

            // Raised after all case responses, whatever matched.
            onQuery?.Invoke(playerCount);
        }

        [System.Serializable]
        public class PlayerCountQuery
        {
            [SerializeField]
            public Compare PlayerCountIs = default;
            [SerializeField]
            public int Value = default;
            [SerializeField]
            public PlayerCountEvent Response = default;
        }

        /// <summary>
        /// Serialized by position, so reordering these members changes which comparison saved cases
        /// use.
        /// </summary>
        [System.Serializable]
        public enum Compare
        {
            EqualTo, NotEqualTo,
            LessThan, GreaterThan, LessThanOrEqualTo, GreaterThanOrEqualTo,
        }
    }

    /// <summary>
    /// Concrete subclass so Unity can serialize a UnityEvent with an int argument. It is declared
    /// at namespace level, outside UIPlayerCountQuery.
    /// </summary>
    [System.Serializable]
    public class PlayerCountEvent : UnityEvent<int> { }
}
