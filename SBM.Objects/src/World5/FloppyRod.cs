/*
 * Sets up a floppy rod's base as either a hinge or a half dome and restores its recorded rest pose
 * on world reset. The base type shows the matching base object and configures the base
 * ConfigurableJoint. A hinge gets no angular spring and the hinge anchor offset; a half dome gets
 * baseSpringStrength and its own anchor, both along local X. OnValidate applies this while
 * editing, and Awake applies it at runtime.
 */
using UnityEngine;
using Torviza.Utilities;
using Torviza.Networking.Physics;
using SBM.Shared;
using SBM.Shared.Interfaces;

namespace SBM.Objects.World5
{
    public class FloppyRod : MonoBehaviour, IWorldResettable
    {
        [Header("Config")]
        [SerializeField] private FloppyRodBaseType baseType;
        [SerializeField] private float baseSpringStrength;
        [SerializeField] private float baseAnchorHalfDome;
        [SerializeField] private float baseAnchorHinge;

        [Header("Components")]
        [SerializeField] private GameObject baseHinge;
        [SerializeField] private GameObject baseHalfDome;
        [SerializeField] private ConfigurableJoint baseJoint;
        
        private RestPoseRecorder restPoseRecorder;

        public enum FloppyRodBaseType { Hinge, HalfDome }
        
        private void OnValidate()
        {
            bool isHinge = baseType == FloppyRodBaseType.Hinge;
            
            baseHinge.SetActive(isHinge);
            baseHalfDome.SetActive(!isHinge);

            ApplyPhysicsConfig();
        }
        
        private void Awake()
        {
            restPoseRecorder = GetComponent<RestPoseRecorder>();
            ApplyPhysicsConfig();
        }
        
        void IWorldResettable.OnWorldReset()
        {
            restPoseRecorder.RestoreAll();
        }

        private void ApplyPhysicsConfig()
        {
            bool isHinge = baseType == FloppyRodBaseType.Hinge;
            
            JointDrive jd = baseJoint.angularYZDrive;
            // With a spring of 0, the drive exerts no pull toward its target rotation.
            jd.positionSpring = isHinge ? 0 : baseSpringStrength;
            baseJoint.angularYZDrive = jd;

            baseJoint.anchor = new Vector3(isHinge ? baseAnchorHinge : baseAnchorHalfDome, 0, 0);
        }
    }
}
