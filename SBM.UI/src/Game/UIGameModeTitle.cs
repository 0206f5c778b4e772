/*
 * Writes the localized name of a game mode into a Text. In play mode the mode comes from
 * GameMode.Current at Start. In the editor, OnValidate refreshes the text from the serialized
 * currentGameModeType, so the preview follows that field.
 */
using SBM.Shared;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace SBM.UI.Game
{
    public class UIGameModeTitle : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField]
        private Text text = default;

        [Header("Localization")]
        [SerializeField]
        private LocalizedString locString_GameMode_Story = default;
        [SerializeField]
        private LocalizedString locString_GameMode_Deathmatch = default;
        [SerializeField]
        private LocalizedString locString_GameMode_Basketball = default;
        [SerializeField]
        private LocalizedString locString_GameMode_CarrotGrab = default;

        [Header("Runtime")]
        [SerializeField]
        private GameModeType currentGameModeType = default;

        void OnValidate()
        {
            // Skipped in play mode so Inspector edits do not reread GameMode during a game.
            if (Application.isPlaying)
                return;

            RefreshText();
        }

        void Start()
        {
            RefreshText();
        }

        /// <summary>
        /// Sets the text.
        /// </summary>
        void RefreshText()
        {
            if (Application.isPlaying)
            {
                currentGameModeType = GameMode.Current;
            }

            // Modes not listed below leave the text empty.
            string str = "";
            switch (currentGameModeType)
            {
                // Story and co-op story share the same title.
                case GameModeType.Story:
                case GameModeType.CoopStory:
                    str = locString_GameMode_Story.GetLocalizedString();
                    break;
                case GameModeType.Deathmatch:
                    str = locString_GameMode_Deathmatch.GetLocalizedString();
                    break;
                case GameModeType.Basketball:
                    str = locString_GameMode_Basketball.GetLocalizedString();
                    break;
                case GameModeType.CarrotGrab:
                    str = locString_GameMode_CarrotGrab.GetLocalizedString();
                    break;
            }

            text.text = str;
        }
    }
}
