// Stand-in for Unity UI's Text (continued): holds its font.
namespace UnityEngine.UI
{
    public partial class Text
    {
        [SerializeField] private Font m_Font;
        public Font font { get => m_Font; set => m_Font = value; }
    }
}
