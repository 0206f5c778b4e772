/*
 * Base for color receivers. It adds ColorAsset overloads that pass the asset's Color to the
 * abstract methods.
 */
using UnityEngine;
using SBM.Shared.UI.Assets;

namespace SBM.UI.Utilities.Color
{
    public abstract class UIColorTargetable : MonoBehaviour
    {
        public abstract void SetColorImmediate(UnityEngine.Color color);
        public abstract void SetTargetColor(UnityEngine.Color color);

        public void SetColorImmediate(ColorAsset asset)
        {
            SetColorImmediate(asset.Color);
        }
        public void SetTargetColor(ColorAsset asset)
        {
            SetTargetColor(asset.Color);
        }
    }
}
