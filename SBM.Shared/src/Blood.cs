/*
 * Shows or hides this object's particle renderer when the component is enabled, based on a boolean
 * custom setting.
 */
using UnityEngine;

namespace SBM.Shared
{
    public class Blood : MonoBehaviour
    {
        private const string SettingsKey = "blood";
        private const string SettingsDisplayName = "Blood";

        private void OnEnable()
        {
            var setting = Torviza.Settings.Settings.Custom.Get(SettingsKey) as Torviza.Settings.Setting<bool>;
            // If the setting is missing, it is created with a true default, and the flag below
            // also counts this first run as enabled.
            if (setting == null) Torviza.Settings.Settings.Custom.InitializeCustomSetting(SettingsDisplayName, SettingsKey, true);
            bool enabled = setting == null || setting.GetValue();
            
            var particles = GetComponent<ParticleSystemRenderer>();
            particles.enabled = enabled;
        }
    }
}
