using UnityEngine;

using SBM.UI.Components;
using SBM.Shared;
using SBM.Shared.Networking;

namespace SBM.UI.Game.StoryMode
{
    /// <summary>
    /// Component placed in the scene as a stand-in listener for events related to the Shared.SceneState system.
    /// </summary>
    public class UIStorySceneStateResponse : MonoBehaviour
    {
        [SerializeField] private ScreenFader screenFader;


        /// <summary>
        /// UI callback to handle when the remote user's scene state does not match the local user's.
        /// </summary>
        public void OnSceneStateDoesNotMatchRemoteUser(NetworkUserInfo info, SceneState sceneState) {
            if(sceneState.TargetSceneIndex > SceneSystem.TargetSceneIndex) {
                screenFader.FadeOutToScene(sceneState.TargetSceneIndex);
            }
        }
    }
}
