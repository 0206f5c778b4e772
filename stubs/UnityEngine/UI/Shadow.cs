// Stand-in for Unity UI's Shadow and Outline mesh effects: hold the effect colour and distance.
namespace UnityEngine.UI
{
    public abstract partial class BaseMeshEffect : MonoBehaviour
    {
    }

    public partial class Shadow : BaseMeshEffect
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);
        public Color effectColor { get => m_EffectColor; set => m_EffectColor = value; }
        public Vector2 effectDistance { get => m_EffectDistance; set => m_EffectDistance = value; }
    }

    public partial class Outline : Shadow
    {
    }
}
