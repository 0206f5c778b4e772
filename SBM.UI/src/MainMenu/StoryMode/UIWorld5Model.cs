/*
 * Each time it is enabled, shows the world-index-4 model as locked or unlocked according to the
 * saved badges. When locked, it puts lockedMaterial in every material slot of the child renderers
 * and shows the extra locked-only objects. Particle systems are shown only when unlocked.
 */
using SBM.Shared.Level;
using SBM.Shared.Save;
using System.Linq;
using UnityEngine;

namespace SBM.UI.MainMenu.StoryMode
{
    public class UIWorld5Model : MonoBehaviour
    {
        [SerializeField] private Material lockedMaterial;
        [SerializeField] private GameObject[] showIfWorld5IsLocked;

        private Renderer[] renderers;
        private ParticleSystem[] particleSystems;

        private void Awake()
        {
            // Both arrays include inactive children and are gathered once, so children added later
            // are not affected.
            renderers = GetComponentsInChildren<Renderer>(true);
            particleSystems = GetComponentsInChildren<ParticleSystem>(true);
        }

        private void OnEnable()
        {
            // Zero-based index 4, the fifth world.
            bool unlocked = !SaveSystem.Story.Badges.WorldIsLocked(LevelSystem.GetWorld(4));

            if (!unlocked)
            {
                foreach (Renderer r in renderers)
                {
                    // Renderer.materials gives this renderer its own material array, so the swap
                    // affects only this object's renderers.
                    var mats = r.materials;
                    for (int i = 0; i < r.materials.Length; ++i)
                    {
                        mats[i] = lockedMaterial;
                    }
                    r.SetMaterials(mats.ToList());
                }
            }

            foreach (var ps in particleSystems)
            {
                ps.gameObject.SetActive(unlocked);
            }

            foreach (var obj in showIfWorld5IsLocked)
            {
                obj.SetActive(!unlocked);
            }
        }
    }
}
