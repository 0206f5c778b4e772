// Stand-in for Unity Localization's LocalizedMonoBehaviour: the base of localized components.
namespace UnityEngine.Localization.Components
{
    public abstract partial class LocalizedMonoBehaviour : MonoBehaviour
    {
    }
}
