using Torviza.Utilities;
using SBM.Shared;
using SBM.Shared.Interfaces;
using SBM.Shared.Utilities.Water;
using System.Linq;
using UnityEngine;

namespace SBM.Objects.World4
{

    /// <summary>
    /// This script keeps the raft on the water surface using the joint drives.
    /// </summary>
    public class BarrelRaft : MonoBehaviour, IWorldResettable
    {

        /* ---------- Inspector fields ---------- */

        [Header("Water Surface Y-drive")]
        [SerializeField] float waterHeightOffset;
        [SerializeField] float waterSurfaceYSpring;
        [SerializeField] float waterSurfaceYDamper;
        [SerializeField] float waterSurfaceYMaxForce;

        [Header("Water Surface AngularYZ-drive")]
        [SerializeField] float waterSurfaceAngYZSpring;
        [SerializeField] float waterSurfaceAngYZDamper;
        [SerializeField] float waterSurfaceAngYZMaxForce;

        [Header("Time to break surface")]
        [SerializeField] float timeToBreakSurface;

        /* ---------- Cached components ---------- */

        Collider[] colliders;
        ConfigurableJoint joint;
        float initialRaftPosY;
        float surfaceBreakElapsed;

        private void Awake()
        {
            colliders = GetComponentsInChildren<Collider>().Where((c) => !c.isTrigger).ToArray();
            joint = GetComponent<ConfigurableJoint>();
            initialRaftPosY = transform.position.y;
        }

        private void FixedUpdate()
        {
            //Determines if the raft is in water
            bool inWater = false;
            Water water = null;
            for (int i = 0; i < colliders.Length; i++)
            {
                if (Water.ColliderIsInWater(colliders[i], out water))
                {
                    inWater = true;
                    break;
                }
            }

            if (inWater)
            {
                //Updates the spring force on the raft
                float waterHeight = water.transform.TransformPoint(new Vector3(0, water.Height, 0)).y;
                float targetY = initialRaftPosY - waterHeight - waterHeightOffset;
                joint.targetPosition = new Vector3(0, targetY, 0);
                ApplyWaterSurfaceJointDrive();
                surfaceBreakElapsed = 0;
            }
            else
            {
                surfaceBreakElapsed += Time.fixedDeltaTime;

                //Release the raft from the water surface once it has been out of the water long enough
                if (surfaceBreakElapsed >= timeToBreakSurface)
                {
                    joint.yDrive = new JointDrive { positionSpring = 0 };
                    joint.angularYZDrive = new JointDrive { positionSpring = 0 };
                }
            }
        }

        void IWorldResettable.OnWorldReset()
        {
            //Special instance where public fields are not assigned (as it is assigned in Prefab Edit Mode)
            if (joint == null) joint = GetComponent<ConfigurableJoint>();

            joint.targetPosition = Vector3.zero;
            ApplyWaterSurfaceJointDrive();
        }

        /* ---------- Private API ---------- */
        private void ApplyWaterSurfaceJointDrive()
        {
            joint.yDrive = new JointDrive { positionSpring = waterSurfaceYSpring, positionDamper = waterSurfaceYDamper, maximumForce = waterSurfaceYMaxForce };
            joint.angularYZDrive = new JointDrive { positionSpring = waterSurfaceAngYZSpring, positionDamper = waterSurfaceAngYZDamper, maximumForce = waterSurfaceAngYZMaxForce };
        }
    }
}
