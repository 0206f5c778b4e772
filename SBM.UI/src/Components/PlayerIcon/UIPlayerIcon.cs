using Torviza.Utilities;
using SBM.Shared;
using SBM.Shared.UI.Assets;
using UnityEngine.UI;

namespace SBM.UI.Components.PlayerIcon
{
    /// <summary>
    /// Sets the image sprite to the correct image based on the player number.
    /// </summary>
    public class UIPlayerIcon : UnityEngine.MonoBehaviour
    {
        [UnityEngine.SerializeField]
        private int playerNumber;

        private SpriteGroupAsset PlayerIcons
        {
            get
            {
                if (_ == null)
                {
                    _ = UnityEngine.Resources.Load<SpriteGroupAsset>("UI/PlayerIcons");
                }
                return _;
            }
        }

        private static SpriteGroupAsset _;
        private UnityEngine.UI.Image playerIcon;

        /// <summary>
        /// The player number used to determine the image asset.
        /// </summary>
        public int PlayerNumber
        {
            get => playerNumber;
            set => SetPlayerNumber(value);
        }

        // Inspector only function.
        // Manually sets our player icon.
        private void OnValidate()
        {
            SetPlayerNumber(playerNumber);
        }

        private void Start()
        {
            SetPlayerNumber(playerNumber);
        }

        protected void SetPlayerNumber(int number)
        {
            if (playerIcon == null)
            {
                playerIcon = GetComponent<UnityEngine.UI.Image>();
            }

            playerNumber = UnityEngine.Mathf.Clamp(number, 1, 4);
            playerIcon.sprite = PlayerIcons.Get(playerNumber - 1);
        }
    }
}
