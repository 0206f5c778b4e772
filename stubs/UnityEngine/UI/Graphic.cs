// Stand-in for Unity UI's Graphic: the base of drawn UI elements; holds its colour, draws nothing.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
    }

    public abstract partial class MaskableGraphic : Graphic
    {
    }
}
