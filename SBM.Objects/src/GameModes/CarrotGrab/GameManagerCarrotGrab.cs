/*
 * Runs the carrot grab mode on top of GameManager, where each team's score mirrors the carrot
 * count of its basket. Every frame it reads both basket counts, and the host or an offline game
 * writes a team score only when that count changed since the previous frame. Round resets reassign
 * basket teams from LeftTeam and RightTeam, and respawned players are given an infinite-fuel
 * jetpack. In the Easter period each carrot is hidden, and an egg from the prefab handler is
 * placed where it stood.
 */
using SBM.Objects.Common.Carrot;
using SBM.Objects.Common.Easter;
using SBM.Objects.Items;
using SBM.Shared;
using SBM.Shared.Networking;
using System;
using System.Linq;
using UnityEngine;

namespace SBM.Objects.GameModes.CarrotGrab
{
    public class GameManagerCarrotGrab : GameManager
    {
        protected override GameModeType GameModeType => GameModeType.CarrotGrab;

        private CarrotGrabBasket basketL, basketR;

        [Header("Carrot Grab")]
        [SerializeField] private int carrotsInBasketL;
        [SerializeField] private int carrotsInBasketR;

        public int CarrotsInBasketL => carrotsInBasketL;
        private int carrotsInBasketLPrev = 0;
        public int CarrotsInBasketR => carrotsInBasketR;
        private int carrotsInBasketRPrev = 0;

        public new static bool Exists => GameManager.Exists 
            && GameManager.Instance is GameManagerCarrotGrab;

        protected override void Awake()
        {
            // Find baskets and order based on leftmost
            var carrotBaskets = UnityEngine.Object.FindObjectsOfType<CarrotGrabBasket>()
                .OrderBy(b => b.transform.position.x)
                .ToList();
            // Baskets are taken before base.Awake runs; fewer than two throws, and beyond two only
            // the leftmost pair is used.
            this.basketL = carrotBaskets[0];
            this.basketR = carrotBaskets[1];

            base.Awake();
        }

        protected override void Start()
        {
            if (Easter.IsEasterPeriod)
            {
                var carrots = UnityEngine.Object.FindObjectsOfType<Carrot>();

                foreach (var carrot in carrots)
                {
                    var eggPrefab = PrefabHandler.GetPrefab("Prefabs/Level/EasterEgg");
                    var carrotTransform = carrot.transform;

                    // Parent order matters (if scale is changed first)
                    eggPrefab.transform.parent = carrotTransform.parent;
                    eggPrefab.transform.position = carrotTransform.position;
                    eggPrefab.transform.rotation = carrotTransform.rotation;
                    // The egg scale is set after parenting, so the 0.75 is relative to the
                    // carrot's parent.
                    eggPrefab.transform.localScale = Vector3.one * 0.75f;

                    carrot.gameObject.SetActive(false);
                }
            }

            base.Start();
        }

        protected override void Update()
        {
            this.carrotsInBasketL = this.basketL.CarrotCount;
            this.carrotsInBasketR = this.basketR.CarrotCount;

            if (!NetworkSystem.IsInSession || NetworkSystem.IsHost)
            {
                // Writing only on change avoids setting the same score every frame: a count going
                // from 2 to 3 sets the left team's score to 3 once.
                if (this.CarrotsInBasketL != this.carrotsInBasketLPrev)
                    SetTeamScore(this.LeftTeam, this.CarrotsInBasketL);

                if (this.CarrotsInBasketR != this.carrotsInBasketRPrev)
                    SetTeamScore(this.RightTeam, this.CarrotsInBasketR);
            }

            // The previous counts advance on every machine, host or not, so each frame compares
            // against the last frame's reading.
            this.carrotsInBasketLPrev = this.CarrotsInBasketL;
            this.carrotsInBasketRPrev = this.CarrotsInBasketR;
            
            base.Update();
        }

        protected override void OnPlayerRespawned(Player player)
        {
            // Base respawn handling runs first, then the jetpack is attached.
            base.OnPlayerRespawned(player);

            // Add a jetpack to the player
            var jetpackPrefab = PrefabHandler.GetPrefab("Prefabs/Items/ItemWearable_Jetpack");
            var jetpack = jetpackPrefab.GetComponent<ItemWearableJetpack>();
            jetpack.InfiniteFuel = true;
            jetpack.ItemOwner = player;
        }

        protected override void OnRoundReset()
        {
            // Flip which team is associated with which basket
            this.basketL.Team = this.LeftTeam;
            this.basketR.Team = this.RightTeam;
        }
    }
}
