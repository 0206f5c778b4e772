using SBM.Shared.Interfaces;
using Torviza.Utilities;
using UnityEngine;

namespace SBM.Shared.Utilities.Fire
{
    /// <summary>
    /// How burnt an object is, from 0 to 1. Fires on its BurnableColliders raise it; it recovers
    /// while nothing burns it and is cleared on world reset. Once SetColors is called, its
    /// renderer's colour goes from the default to the burnt colour.
    /// </summary>
    public class BurnableMaterial : MonoBehaviour, IWorldResettable
    {
        [SerializeField] private int materialIndex;
        [SerializeField] private float recoveryRate = 0.2f;

        private Renderer rend;
        private Color colorDefault;
        private Color colorBurnt;
        private float burnFactor;
        private bool burntThisStep;

        public float BurnFactor
        {
            get => burnFactor;
            set
            {
                burnFactor = Mathf.Clamp01(value);
                if (rend != null)
                {
                    rend.SetColor(materialIndex, Color.Lerp(colorDefault, colorBurnt, burnFactor));
                }
            }
        }

        public void SetColors(Color colorDefault, Color colorBurnt)
        {
            this.colorDefault = colorDefault;
            this.colorBurnt = colorBurnt;
            rend = GetComponent<Renderer>();
            BurnFactor = burnFactor;
        }

        internal void Burn(float amount)
        {
            BurnFactor += amount;
            burntThisStep = true;
        }

        private void FixedUpdate()
        {
            if (!burntThisStep && burnFactor > 0)
            {
                BurnFactor -= recoveryRate * Time.fixedDeltaTime;
            }
            burntThisStep = false;
        }

        void IWorldResettable.OnWorldReset()
        {
            BurnFactor = 0;
        }
    }
}
