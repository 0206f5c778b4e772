// Stand-in for Unity UI's Image: holds its sprite and colour.
namespace UnityEngine.UI
{
    public partial class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    }
}
