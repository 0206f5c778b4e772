/*
 * Spawns boulders from a pool at this transform's pose, on either a fixed interval or a delay
 * table, and gives each an impulse force and torque. Awake builds the pool and sets the elapsed
 * timer equal to the interval. Spawning waits for a round-state event from GameManager. Update
 * then runs the optional one-time stagger delay and advances the spawn timer. OnWorldReset refills
 * the 16-entry delay table from a seed equal to the reset count, so a given reset always yields
 * the same delays. It also restarts the timers and clears the pool.
 */
using SBM.Shared;
using SBM.Shared.Interfaces;
using SBM.Shared.Utilities.Pool;
using UnityEngine;

namespace SBM.Objects.World3.Boulder
{
    public class BoulderSpawner : MonoBehaviour, IWorldResettable
    {
        [Header("Spawn Parameters")]
        [SerializeField] GameObject prefabSpawnedBoulder;
        [SerializeField] float TimeBetweenSpawns = 2f;
        [SerializeField] int MaxBoulders = 4;
        [SerializeField] float BoulderSize = 1f;
        [SerializeField] Vector3 InitialForce;
        [SerializeField] Vector3 InitialTorque;

        float spawnTimerElapsed = 0;
        ObjectPool pool_boulders;

        [Header("Stagger Spawn")]
        [SerializeField] bool staggerFirstSpawn = false;
        [SerializeField] float staggerTime = 1f;
        float staggerElapsed = 0;

        [Header("Random Spawning")]
        [SerializeField] bool RandomSpawnTime;
        [SerializeField] float MinRandomSpawnDelay = 1f;
        [SerializeField] float MaxRandomSpawnDelay = 1.5f;
        [SerializeField] bool preventSpawningUntilRoundStarts;
        float[] randomSpawnTimes = new float[16];
        float nextSpawnTime = 0;
        int randomSpawnTimeIndex = 0;

        /// <summary>
        /// This stays false until the first round-state event arrives, even when
        /// preventSpawningUntilRoundStarts is off.
        /// </summary>
        bool spawningEnabled = false;

        void Awake()
        {
            pool_boulders = gameObject.AddComponent<ObjectPool>();
            pool_boulders.Prefab = prefabSpawnedBoulder;
            pool_boulders.PoolSize = MaxBoulders;
            pool_boulders.Populate();
            nextSpawnTime = RandomSpawnTime ? GetRandomSpawnTime() : TimeBetweenSpawns;
            spawnTimerElapsed = nextSpawnTime;
        }

        private void Start()
        {
            GameManager.Instance.OnRoundStateSet += OnGameManagerRoundStateSet;
        }

        private void OnDestroy()
        {
            GameManager.Instance.OnRoundStateSet -= OnGameManagerRoundStateSet;
        }

        private void OnGameManagerRoundStateSet(RoundState state)
        {
            // With the flag off, any state enables spawning. With it on, only Started does, and a
            // later state turns spawning off again.
            spawningEnabled = !preventSpawningUntilRoundStarts || state == SBM.Shared.RoundState.Started;
        }

        void Update()
        {
            if (!spawningEnabled)
                return;

            // The stagger clock keeps counting past staggerTime and is reset only in OnWorldReset,
            // so the stagger delays just the first spawn after each reset.
            staggerElapsed += Time.deltaTime;

            if (staggerFirstSpawn && staggerElapsed < staggerTime)
            {
                return;
            }

            spawnTimerElapsed += Time.deltaTime;

            if (spawnTimerElapsed >= nextSpawnTime)
            {
                // The modulo keeps the overshoot: with a 2 s interval and 2.3 s elapsed, 0.3 s
                // carries into the next wait.
                spawnTimerElapsed %= nextSpawnTime;

                if (RandomSpawnTime)
                {
                    // The next delay is drawn here, after the modulo above has already used the
                    // previous delay.
                    nextSpawnTime = GetRandomSpawnTime();
                    SpawnBoulder();
                }
                else
                {
                    SpawnBoulder();
                }
            }
        }

        float GetRandomSpawnTime()
        {
            // NOTE: Using a non-random collection of randomly generated floats, to respect determinism 
            var randTime = randomSpawnTimes[randomSpawnTimeIndex];
            // The index wraps after the last of the 16 entries, so the delays repeat every 16
            // draws until the next reset.
            randomSpawnTimeIndex++;
            randomSpawnTimeIndex %= randomSpawnTimes.Length;
            return randTime;
        }

        void SpawnBoulder()
        {
            var boulder = pool_boulders.GetNextAvailable();

            // When the pool hands back nothing, this spawn is skipped rather than queued, and the
            // timer has already restarted.
            if (boulder == null)
                return;

            boulder.transform.position = transform.position;
            boulder.transform.rotation = transform.rotation;
            boulder.transform.localScale = Vector3.one * BoulderSize;

            var rb = boulder.GetComponent<Rigidbody>();
            // Impulse mode applies the force and torque as instant momentum changes, and AddForce
            // takes its vector in world space.
            rb.AddForce(InitialForce, ForceMode.Impulse);
            rb.AddTorque(InitialTorque, ForceMode.Impulse);
        }

        void IWorldResettable.OnWorldReset()
        {
            // Calculate random spawn times using seed and next seed Random functions
            Random.State state = Random.state;
            // The same reset count gives the same seed, so the same 16 delays between the min and
            // max settings.
            Random.InitState((int)GameManager.Instance.ResetCount);
            for (int i = 0; i < randomSpawnTimes.Length; i++)
            {
                randomSpawnTimes[i] = Random.Range(MinRandomSpawnDelay, MaxRandomSpawnDelay);
            }
            randomSpawnTimeIndex = 0;
            Random.state = state;

            staggerElapsed = 0;
            spawnTimerElapsed = 0;
            // With random timing on, this draws the first entry of the fresh table, so the index
            // stands at 1 afterwards.
            nextSpawnTime = RandomSpawnTime ? GetRandomSpawnTime() : TimeBetweenSpawns;

            if (pool_boulders != null)
            {
                // The null check covers a reset arriving before Awake has created the pool.
                pool_boulders.Clear();
            }
        }
    }
}
