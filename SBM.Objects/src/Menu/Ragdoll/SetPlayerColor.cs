/*
 * Sets one material on a renderer to the color for a configured player number, once in Awake.
 */
using SBM.Shared;
using UnityEngine;

namespace SBM.Objects.Menu.Ragdoll
{
    public class SetPlayerColor : MonoBehaviour
    {
        [SerializeField] private int playerNumber = 1;
        [SerializeField] private Renderer rendererToColor;
        [SerializeField] private int materialIndex;

        private void Awake()
        {
            // Accessing Renderer.materials gives this renderer its own material instances, so
            // other renderers sharing the material are not recolored.
            this.rendererToColor.materials[this.materialIndex].color = PlayerColors.GetPlayerColor(this.playerNumber);
        }
    }
}
