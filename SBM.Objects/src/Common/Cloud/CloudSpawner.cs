/*
 * Keeps a fixed set of clouds drifting along this object's right axis and wraps them back to a
 * start region. OnEnable caches the bounds of both BoxColliders. Start uses them to scatter
 * MaxClouds random prefab instances over the span from the start box's minimum to the end box's
 * maximum. Update moves the clouds and recycles any that pass the end box's centre X.
 */
using UnityEngine;

using System.Collections.Generic;

namespace SBM.Objects.Common.Cloud
{
    /// <summary>
    /// Spawns and moves a constant amount of clouds around the world.
    /// </summary>
    public class CloudSpawner : MonoBehaviour
    {

        [Header("Objects")]
        [SerializeField] private List<GameObject> CloudPrefabs = default;
        [SerializeField] private BoxCollider StartBounds = default;
        [SerializeField] private BoxCollider EndBounds = default;

        [Header("Spawned clouds")]
        [SerializeField] private int MaxClouds = 20;
        /// <summary>
        /// Because this list is serialized, any entries assigned in the inspector are also moved by
        /// Update, alongside the clouds that Start adds.
        /// </summary>
        [SerializeField] List<GameObject> SpawnedClouds = default;

        public float CloudMoveSpeed = 2f;
        [SerializeField] private float MinCloudScale = 1f;
        [SerializeField] private float MaxCloudScale = 3f;

        Vector3 startBoundsCenter;
        Vector3 startBoundsMin;
        Vector3 startBoundsMax;

        Vector3 endBoundsCenter;
        Vector3 endBoundsMin;
        Vector3 endBoundsMax;

        void OnEnable()
        {
            startBoundsMin = StartBounds.bounds.min;
            startBoundsMax = StartBounds.bounds.max;
            startBoundsCenter = StartBounds.bounds.center;

            endBoundsMin = EndBounds.bounds.min;
            endBoundsMax = EndBounds.bounds.max;
            endBoundsCenter = EndBounds.bounds.center;
        }

        void Start()
        {
            for(int i = 0; i < MaxClouds; i++)
            {
                // Starting positions cover the whole range between the two boxes, not only the
                // start box, so the clouds already fill the sky when the scene begins.
                Vector3 position = new Vector3(Random.Range(startBoundsMin.x, endBoundsMax.x), Random.Range(startBoundsMin.y,endBoundsMax.y), Random.Range(startBoundsMin.z,endBoundsMax.z));
                GameObject newCloud = Instantiate(CloudPrefabs[Random.Range(0, CloudPrefabs.Count)], position, transform.rotation);
                newCloud.transform.parent = transform;
                newCloud.transform.localScale = Vector3.one * Random.Range(MinCloudScale, MaxCloudScale);
                newCloud.layer = LayerMask.NameToLayer("RenderClouds");
                SpawnedClouds.Add(newCloud);
            }
        }

        void Update()
        {
            foreach(GameObject cloud in SpawnedClouds)
            {
                cloud.transform.position += transform.right * CloudMoveSpeed * Time.deltaTime;
                // Only world X is compared with the end box's centre. A cloud that reaches it
                // moves to the start box's centre X and gets a new random Y, Z and scale.
                if (cloud.transform.position.x >= endBoundsCenter.x)
                {
                    cloud.transform.position = new Vector3(startBoundsCenter.x, Random.Range(startBoundsMin.y, startBoundsMax.y), Random.Range(startBoundsMin.z, startBoundsMax.z));
                    cloud.transform.localScale = Vector3.one * Random.Range(MinCloudScale, MaxCloudScale);
                }
            }
        }
    }
}
