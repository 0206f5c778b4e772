/*
 * Periodically launches pooled carrot prefabs from this object while swaying it with a rotation
 * curve. Start makes the timer equal to the first delay, so a carrot spawns on the first Update.
 * After that, each spawn waits a random delay between MinRandomSpawnDelay and MaxRandomSpawnDelay,
 * and spawning happens only while fewer than MaxCarrots tracked carrots exist. Unity treats
 * destroyed carrots as equal to null, so pruning them frees slots for new spawns.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using SBM.Shared;

namespace SBM.Objects.Common.Carrot
{
    public class CarrotSpawner : MonoBehaviour
    {
        [SerializeField] private GameObject CarrotPrefab = default;
        [SerializeField] private AnimationCurve TimeVsRot = default;
        [SerializeField] private float MinRandomSpawnDelay = 1f;
        [SerializeField] private float MaxRandomSpawnDelay = 1.5f;
        [SerializeField] private int MaxCarrots = 4;
        private List<GameObject> SpawnedCarrots = new List<GameObject>();

        [Header("Spawn Parameters")]
        [SerializeField] private float InitialForce = default;
        [SerializeField] private float InitialTorque = default;

        float spawnTimerElapsed;
        float nextSpawnTime;
        float elapsed;

        void Start()
        {
            nextSpawnTime = Random.Range(MinRandomSpawnDelay, MaxRandomSpawnDelay);
            spawnTimerElapsed = nextSpawnTime;
        }

        void Update()
        {
            spawnTimerElapsed += Time.deltaTime;

            if (spawnTimerElapsed >= nextSpawnTime && SpawnedCarrots.Count < MaxCarrots)
            {
                spawnTimerElapsed = 0;
                nextSpawnTime = Random.Range(MinRandomSpawnDelay, MaxRandomSpawnDelay);
                Spawn();
            }

            //Remove duplicates or null values (where they were destroyed)
            SpawnedCarrots = SpawnedCarrots.Distinct().ToList();
            SpawnedCarrots.RemoveAll(c => c == null);

            elapsed += Time.deltaTime;
            // The time of the curve's last key acts as its period. With a last key at 2 seconds,
            // elapsed wraps to 0 once it reaches 2, and the Z angle is then read from the start of
            // the curve.
            if (elapsed >= TimeVsRot.keys[TimeVsRot.keys.Length - 1].time)
            {
                elapsed = 0;
            }

            transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, TimeVsRot.Evaluate(elapsed));
        }

        private void Spawn()
        {
            GameObject pooledCarrot = PrefabHandler.GetPrefab(CarrotPrefab);
            pooledCarrot.transform.position = transform.position;
            pooledCarrot.transform.rotation = transform.rotation;
            // The impulse follows the spawner's current up direction, so the sway angle set from
            // the curve decides which way each carrot is launched.
            pooledCarrot.GetComponent<Rigidbody>().AddForce(InitialForce * transform.up, ForceMode.Impulse);
            pooledCarrot.GetComponent<Rigidbody>().AddRelativeTorque(InitialTorque * new Vector3(1, 1, 0), ForceMode.Impulse);
            SpawnedCarrots.Add(pooledCarrot);
        }

    }
}
