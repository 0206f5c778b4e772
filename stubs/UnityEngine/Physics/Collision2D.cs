// Stand-in for Unity's Collision2D: only named by 2D message handlers.
namespace UnityEngine
{
    public partial class Collision2D
    {
        public Collider2D collider { get; set; }
        public GameObject gameObject => collider ? collider.gameObject : null;
    }
}
