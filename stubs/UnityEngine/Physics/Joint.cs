// Stand-in for Unity's Joint: keeps its settings; no joint solving. currentForce/currentTorque are what the run sets
// (the physics engine's part), and a run plays a break with OnJointBreak.
namespace UnityEngine
{
    public partial class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public Vector3 anchor { get; set; }
        public Vector3 connectedAnchor { get; set; }
        public Vector3 axis { get; set; } = Vector3.right;
        public bool autoConfigureConnectedAnchor { get; set; } = true;
        public float breakForce { get; set; } = float.PositiveInfinity;
        public float breakTorque { get; set; } = float.PositiveInfinity;
        public bool enableCollision { get; set; }
        public bool enablePreprocessing { get; set; } = true;
        public float massScale { get; set; } = 1f;
        public float connectedMassScale { get; set; } = 1f;
        public Vector3 currentForce { get; set; }
        public Vector3 currentTorque { get; set; }
    }
}
