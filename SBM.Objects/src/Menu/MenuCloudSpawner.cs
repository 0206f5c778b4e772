/*
 * Scatters copies of a cloud prefab around this object and sets each one orbiting it. Start spawns
 * the first batch. Ticking RespawnNow in the inspector destroys the tracked clouds and spawns a
 * fresh batch on the next Update. Each cloud gets a random position, height, uniform scale, start
 * angle and orbit speed within the serialized ranges.
 */
using Torviza.Utilities;
using SBM.Objects.Menu;
using System.Collections.Generic;
using UnityEngine;

namespace SBM.Objects.Menu
{
    public class MenuCloudSpawner : MonoBehaviour
    {
        [SerializeField]
        private int MaxClouds = 50;

        [SerializeField]
        private GameObject Prefab_Cloud;

        [SerializeField]
        private float MoveSpeedMin = 5;

        [SerializeField]
        private float MoveSpeedMax = 5;

        [SerializeField]
        private float CloudScaleMin = 1;

        [SerializeField]
        private float CloudScaleMax = 5;

        [SerializeField]
        private float CloudDistanceMin = 40;

        [SerializeField]
        private float CloudDistanceMax = 100;

        [SerializeField]
        private float CloudHeightMin = -50;

        [SerializeField]
        private float CloudHeightMax = 50;

        [Header("Debug")]
        [SerializeField]
        private bool RespawnNow;

        private List<GameObject> SpawnedClouds = new List<GameObject>();

        void Start()
        {
            RespawnClouds();
        }

        void Update()
        {
            if (RespawnNow)
            {
                // The flag is cleared before respawning, so one tick in the inspector gives
                // exactly one respawn.
                RespawnNow = false;
                RespawnClouds();
            }
        }

        private void RespawnClouds()
        {
            //Destroy previously spawned clouds
            foreach (var obj in SpawnedClouds)
            {
                Destroy(obj);
            }

            // The list is emptied after the destroy loop, so it only ever tracks the current
            // batch.
            SpawnedClouds.Clear();

            for (int i = 0; i < MaxClouds; i++)
            {
                GameObject obj = Instantiate(Prefab_Cloud, this.transform);

                // Range(0,2) > 1 holds about half the time, giving a sign of -1 or +1 for each
                // axis.
                float distanceXSigned = Random.Range(0f, 2f) > 1f ? -1 : 1;
                float distanceZSigned = Random.Range(0f, 2f) > 1f ? -1 : 1;

                // Distance is drawn separately for X and Z, each with its own sign. With the
                // defaults of 40 to 100, a cloud might land at (-72, 10, 55), and both |x| and |z|
                // are always at least 40. The position is in world space, not relative to the
                // parent.
                obj.transform.position = new Vector3(distanceXSigned * Random.Range(CloudDistanceMin, CloudDistanceMax), Random.Range(CloudHeightMin, CloudHeightMax), distanceZSigned * Random.Range(CloudDistanceMin, CloudDistanceMax));
                // The Vector4 is converted to a Vector3 by dropping w, so the scale is uniform on
                // all three axes.
                obj.transform.localScale = Vector4.one * Random.Range(CloudScaleMin, CloudScaleMax);

                OrbitAroundObject orbit = obj.AddComponent<OrbitAroundObject>();
                orbit.RotateAround = gameObject;
                orbit.UseUnscaledDeltaTime = true;
                // The int overload of Random.Range excludes its upper bound, so the start angle is
                // a whole number from 0 to 359.
                orbit.Angle = Random.Range(0, 360);
                orbit.OrbitSpeed = Random.Range(MoveSpeedMin, MoveSpeedMax);

                SpawnedClouds.Add(obj);
            }
        }
    }
}
