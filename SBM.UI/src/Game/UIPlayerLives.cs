/*
 * Shows one player's remaining lives and pulses the text when they change. Start shows the current
 * count from the GameManager singleton and subscribes to its lives-changed event, reacting only to
 * the configured playerNumber.
 */
using SBM.Shared;
using SBM.UI.Scaler;
using UnityEngine;
using UnityEngine.UI;

namespace SBM.UI.Game
{
    public class UIPlayerLives : MonoBehaviour
    {
        [SerializeField]
        private int playerNumber = default;

        private Text livesText;
        private UIScaler scaler;

        void Start()
        {
            livesText = GetComponent<Text>();
            scaler = GetComponent<UIScaler>();

            GameManager gm = Shared.GameManager.Instance;
            gm.OnPlayerLivesChanged += (Player p, int livesRemaining) =>
            {
                // The event fires for every player; other players are ignored.
                if (p.Number == playerNumber)
                {
                    SetLivesText(livesRemaining);
                    scaler.PositivePulse();
                }
            };

            int playerLives = gm.GetPlayerLives(playerNumber);
            SetLivesText(playerLives);
        }

        void SetLivesText(int lives)
        {
            livesText.text = lives.ToString();
        }
    }
}
