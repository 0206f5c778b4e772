// Stand-in for Unity's Rigidbody: the depenetration speed setting, kept only (no contact solving).
namespace UnityEngine
{
    public partial class Rigidbody
    {
        public float maxDepenetrationVelocity { get; set; } = float.PositiveInfinity;
    }
}
