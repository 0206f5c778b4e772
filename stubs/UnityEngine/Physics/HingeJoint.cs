// Stand-in for Unity's HingeJoint: keeps its settings; angle and velocity are the run's (no joint solving).
namespace UnityEngine
{
    public partial class HingeJoint : Joint
    {
        public JointSpring spring { get; set; }
        public JointMotor motor { get; set; }
        public JointLimits limits { get; set; }
        public bool useSpring { get; set; }
        public bool useMotor { get; set; }
        public bool useLimits { get; set; }
        public bool extendedLimits { get; set; }
        public bool useAcceleration { get; set; }
        public float angle { get; set; }
        public float velocity { get; set; }
    }
}
