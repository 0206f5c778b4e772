// Stand-in for Unity's joint setting structs (JointSpring, JointMotor, JointLimits, JointDrive, SoftJointLimit, SoftJointLimitSpring).
namespace UnityEngine
{
    public partial struct JointSpring { public float spring, damper, targetPosition; }
    public partial struct JointMotor { public float targetVelocity, force; public bool freeSpin; }
    public partial struct JointLimits
    {
        public float min, max, bounciness, bounceMinVelocity, contactDistance;
    }
    public partial struct JointDrive
    {
        public float positionSpring { get; set; }
        public float positionDamper { get; set; }
        public float maximumForce { get; set; }
        public bool useAcceleration { get; set; }
    }
    public partial struct SoftJointLimit
    {
        public float limit { get; set; }
        public float bounciness { get; set; }
        public float contactDistance { get; set; }
    }
    public partial struct SoftJointLimitSpring
    {
        public float spring { get; set; }
        public float damper { get; set; }
    }
}
