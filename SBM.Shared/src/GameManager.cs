/*
 * Runs one scene's rounds as a singleton Unity component: a round moves through Reset, Starting,
 * Started, Ending and Ended, driven by coroutines, and every change goes through SetRoundState,
 * which calls the subclass hooks and raises OnRoundStateSet. Around that cycle it keeps per-player
 * lives in a list indexed by player number minus one, red and blue team scores, pausing through
 * Time.timeScale with pause and resume counters, and delayed respawns and ragdoll despawns held in
 * two ExpirableList queues ticked each frame. Roster changes, player deaths and the timer running
 * out feed back into the cycle, and running out of players or reaching a score limit can end a
 * round and pick a winner. Snapshots from networked peers are merged by
 * ProcessNetworkGameManagerData, which compares the reset, pause and resume counters to tell newer
 * state from older. Subclasses supply GameModeType and override the round and player hooks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using Torviza.Networking;
using SBM.Shared.Cameras;
using SBM.Shared.Networking;
using static SBM.Shared.Networking.Data.GameData;
using SBM.Shared.UI;
using SBM.Shared.Utilities;
using Torviza.Utilities;
using System.Linq;
using SBM.Shared.Input;
using Unity.Services.Analytics;
using Random = UnityEngine.Random;

namespace SBM.Shared
{
    /// <summary>
    /// Only one instance is kept: Awake destroys any later copy, and the static Instance and Exists
    /// refer to the one that survived.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        //----------
        // Events
        //----------

        public event Action OnPaused;
        public event Action OnResumed;
        public event Action<RoundState> OnRoundStateSet;
        public event Action<Team, int> OnTeamScoreChanged;
        public event Action<Player, int> OnPlayerLivesChanged;

        /// <summary>
        /// Handlers attach to whatever Timer object the field holds when they subscribe; Awake
        /// replaces that field with a new Timer, so subscriptions made before Awake do not reach
        /// the timer that Update ticks.
        /// </summary>
        public event Action OnTimerStarted
        {
            add { timer.OnTimerStarted += value; }
            remove { timer.OnTimerStarted -= value; }
        }
        public event Action OnTimerStopped
        {
            add { timer.OnTimerStopped += value; }
            remove { timer.OnTimerStopped -= value; }
        }

        //--------------------
        // Instances & Config
        //--------------------

        protected virtual GameModeType GameModeType { get; }

        [Header ("Config")]
        [SerializeField] protected GameManagerConfig config;

        /// <summary>
        /// Gives subclasses the same Timer that Update advances every frame.
        /// </summary>
        protected Timer Timer => timer; [SerializeField]
        private Timer timer;

        //------------------
        // State variables
        //------------------

        [Header ("State")]
        [SerializeField] private RoundState roundState;

        public RoundState RoundState => roundState;

        /// <summary>
        /// Counts resets. It seeds Random at each reset and for the spawn-point shuffle, and peers
        /// compare it to decide whose round is newer.
        /// </summary>
        [SerializeField] private ushort resetCount;

        public ushort ResetCount => resetCount;

        /// <summary>
        /// Handles to lifecycle coroutines that are running, so a new call can stop or skip one
        /// already in progress. cStartRound is set back to null when the start finishes, which lets
        /// the ??= in StartRound launch a fresh one next round.
        /// </summary>
        private Coroutine cResetRound;
        private Coroutine cStartRound;
        private Coroutine cEndRound;

        //------------
        // Pausing
        //------------

        [Header ("Pausing")]
        [SerializeField] private bool isPaused;

        public bool IsPaused => isPaused;

        /// <summary>
        /// Only blocks new pauses; SetGamePaused still resumes when this is false.
        /// </summary>
        [SerializeField] private bool pausingEnabled;

        public bool PausingEnabled { get => pausingEnabled; set => pausingEnabled = value; }

        /// <summary>
        /// Counters that only grow. ProcessNetworkGameManagerData treats more pauses than resumes
        /// as paused and equal counts as running.
        /// </summary>
        [SerializeField] private ushort pauseCount;
        [SerializeField] private ushort resumeCount;

        public ushort PauseCount => pauseCount;
        public ushort ResumeCount => resumeCount;

        /// <summary>
        /// Seconds of unscaled time after a resume during which Update ignores the reset button.
        /// </summary>
        private const float DelayForResettingAfterResumeGame = 0.5f;
        private float timeSinceResumed;

        //--------
        // Time
        //--------

        [SerializeField] private float worldTime;

        //--------------
        // Round state
        //--------------

        public float TimerSeconds => timer.Seconds;
        public float WorldTime => worldTime;

        public int TimerMilliseconds => timer.Milliseconds;

        /// <summary>
        /// Written by StartRoundCoroutine. Remaining counts down from Total to 0 with scaled frame
        /// time, so a total of 3 takes about three seconds of unpaused play.
        /// </summary>
        public float RoundStartDelayTotal { get; private set; }
        public float RoundStartDelayRemaining { get; private set; }
        public Player Winner { get; protected set; }

        public bool TeamsEnabled => config.TeamsEnabled;
        /// <summary>
        /// Null means no team has won yet, or the scores were tied when the round ended.
        /// </summary>
        public Team? WinningTeam { get; protected set; }

        //-------------
        // Lives
        //-------------

        [Header ("Player lives")] 
        [SerializeField] private List<int> playerLivesRemaining;
        /// <summary>
        /// Lets GetPlayerLives and SetPlayerLives build the list on demand if they run before
        /// Awake.
        /// </summary>
        private bool playerlivesInitialized = false;
    
        //--------------------
        // Team stuff & score
        //--------------------

        [Header ("Team scores")]
        [SerializeField] private int scoreRedTeam;
        [SerializeField] private int scoreBlueTeam;

        /// <summary>
        /// Set by RandomizeTeamSides on each reset when teams are enabled; they stay unset until
        /// the first such reset.
        /// </summary>
        public Team LeftTeam => leftTeam;
        public Team RightTeam => rightTeam;

        private Team leftTeam;
        private Team rightTeam;

        //---------
        // Lives
        //---------

        public bool LivesEnabled => config.LivesEnabled;

        //------------------
        // Miscellaneous
        //------------------

        public bool TimerEnabledOnRoundStart => config.TimerEnabledOnRoundStart;

        //---------
        // Debug
        //---------

        [Header ("Debug")] 
        [SerializeField] private bool debugResetRound;
        [SerializeField] private bool debugStartRound;
        [SerializeField] private bool debugEndRound;

        [SerializeField] private bool debugSetScores;
        [SerializeField] private int debugRedTeamScore;
        [SerializeField] private int debugBlueTeamScore;

        //-------------------
        // Scheduled events
        //-------------------

        private const float RespawnRetryDelay = 1f;
        /// <summary>
        /// Ticked in Update with scaled time. When an entry expires, the list raises OnExpired for
        /// that player, which respawns the player or despawns their ragdoll.
        /// </summary>
        private ExpirableList<Player> scheduledRespawns;
        private ExpirableList<Player> scheduledDespawns;
        /// <summary>
        /// Reused buffer that ReorderSpawnPoints refills on every full respawn.
        /// </summary>
        private List<Vector3> spawnPoints;
        /// <summary>
        /// Players whose lives are above zero; the last-man-standing check in SetPlayerLives ends
        /// the round when it holds exactly one.
        /// </summary>
        private List<Player> remainingPlayers;

        //-----------------
        // Static members
        //-----------------

        public static bool Exists { get; private set; }
        public static GameManager Instance { get; private set; }

        protected virtual void Awake()
        {
            // A duplicate destroys itself and returns before it subscribes or touches shared
            // state, so the first manager keeps control.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            Exists = true;
            GameMode.Current = GameModeType;
            // Replaces the serialized timer with a fresh instance, so timer settings start from
            // the Timer defaults and config values applied later.
            timer = new Timer();
            scheduledRespawns = new ExpirableList<Player>();
            scheduledDespawns = new ExpirableList<Player>();
            remainingPlayers = new List<Player>();
            spawnPoints = new List<Vector3>();
            // Sizes the lives list before any roster or death event can index into it.
            InitializePlayerLives();

            var defaultScore = config.DefaultScore;
            scoreRedTeam = defaultScore;
            scoreBlueTeam = defaultScore;

            Player.OnFirstInput += OnPlayerFirstInput;
            Player.OnRespawn += OnPlayerRespawned;
            Player.OnDeath += OnPlayerDeath;
            scheduledRespawns.OnExpired += OnScheduledRespawn;
            scheduledDespawns.OnExpired += OnScheduledDespawn;
            // The timer stopping only ends the round for a countdown timer during a started round,
            // and only when the config asks for it.
            Timer.OnTimerStopped += () =>
            {
                if (config.EndRoundAtTimerZero &&
                    roundState == RoundState.Started &&
                    timer.Type == TimerCount.Down)
                {
                    EndRound();
                }
            };
            PlayerRoster.OnRosterEvent += OnPlayerRosterEvent;
            Player.RegenerateAll();
            TrackingCamera.ScheduleCenterOnTargets();
            pausingEnabled = true;
        }

        protected virtual void OnDestroy()
        {
            // Only the live singleton unsubscribes and tears down; a duplicate that destroyed
            // itself in Awake never subscribed.
            if (Instance != this)
                return;

            PlayerRoster.OnRosterEvent -= OnPlayerRosterEvent;
            Player.OnFirstInput -= OnPlayerFirstInput;
            Player.OnRespawn -= OnPlayerRespawned;
            Player.OnDeath -= OnPlayerDeath;
            Exists = false;

            // Destroys every player object. Walking from the last index down keeps the remaining
            // indices valid if a player leaves the list during the loop.
            for (int i = Player.Count - 1; i >= 0; i--)
            {
                Destroy(Player.GetByIndex(i).gameObject);
            }
        }

        protected virtual void Start()
        {
            // Resettables have to be registered before the first reset, because the reset
            // coroutine calls WorldResetHandler.ResetWorld.
            WorldResetHandler.ScanForResettables();
            // The opening reset keeps resetCount as it is, so the first round seeds Random with
            // the current count.
            ResetRound(incrementResetCount: false);
        }

        protected virtual void Update()
        {
            // Both advance with scaled time, so they halt while timeScale is 0 during a pause.
            timer.Update(Time.deltaTime);
            worldTime += Time.deltaTime;

            // Counts in unscaled time and stops once it passes the threshold, so the value stays
            // small instead of growing all session.
            if (timeSinceResumed <= DelayForResettingAfterResumeGame)
            {
                timeSinceResumed += Time.unscaledDeltaTime;
            }

            // Update only opens a pause; resuming happens through SetGamePaused(false). Pause
            // input is ignored while the round is ending or has ended.
            if (!isPaused &&
                roundState != RoundState.Ending &&
                roundState != RoundState.Ended &&
                InputSystem.GetInputFromAny(InputType.Pause, InputValueType.ButtonDown) > 0f)
            {
                SetGamePaused(true);
            }
            
            // The reset button needs the config switch, no pause, a live round and the post-resume
            // cooldown to have passed.
            if (config.AllowRoundResetButton && ResetButtonPressed() && timeSinceResumed > DelayForResettingAfterResumeGame)
            {
                ResetRound();
            }

            // Scaled time here means respawn and despawn timers freeze while the game is paused.
            scheduledRespawns.Update(Time.deltaTime);
            scheduledDespawns.Update(Time.deltaTime);

            // Inspector debug flags act once: each is cleared before its action runs, and they are
            // only checked inside the editor.
            if (Application.isEditor)
            {
                if (debugResetRound)
                {
                    debugResetRound = false;
                    ResetRound();
                }
                if (debugStartRound)
                {
                    debugStartRound = false;
                    StartRound();
                }
                if (debugEndRound)
                {
                    debugEndRound = false;
                    EndRound();
                }
                if (debugSetScores)
                {
                    debugSetScores = false;
                    SetTeamScore(Team.Red, debugRedTeamScore);
                    SetTeamScore(Team.Blue, debugBlueTeamScore);
                }
            }
        }

        /// <summary>
        /// Stores the new state before calling hooks, so overrides and OnRoundStateSet listeners
        /// read the new RoundState. Starting and Ending have no hook of their own.
        /// </summary>
        private void SetRoundState(RoundState newState)
        {
            roundState = newState;

            switch (RoundState)
            {
                case RoundState.Reset:
                    OnRoundReset();
                    Debug.Log($"{GetType().Name}: Reset round." +
                              $"     (resetCount = {resetCount})");
                    break;
                case RoundState.Starting:
                    Debug.Log($"{GetType().Name}: Starting round.");
                    break;
                case RoundState.Started:
                    OnRoundStart();
                    Debug.Log($"{GetType().Name}: Started round.");
                    break;
                case RoundState.Ending:
                    Debug.Log($"{GetType().Name}: Ending round.");
                    break;
                case RoundState.Ended:
                    OnRoundEnd();
                    Debug.Log($"{GetType().Name}: Ended round.");
                    break;
            }

            OnRoundStateSet?.Invoke(newState);
        }

        protected virtual void OnRoundReset() {}
        protected virtual void OnRoundStart() {}
        protected virtual void OnRoundEnd() {}

        protected void StartRound(float delay = -1f)
        {
            // A negative delay, the default, means use config.RoundStartDelay; zero starts right
            // after any network sync.
            if (delay < 0f)
                delay = config.RoundStartDelay;

            // A call while starting or started is ignored. A round that is ending or ended must be
            // reset first, so that case throws.
            if (roundState == RoundState.Starting ||
                roundState == RoundState.Started)
                return;

            if (roundState == RoundState.Ending ||
                roundState == RoundState.Ended)
                throw new Exception("GameManager tried to restart the round without resetting it first!");

            // The ??= stops a second start coroutine from launching while one is still pending.
            cStartRound ??= StartCoroutine(StartRoundCoroutine(predelay: delay));
        }

        /// <summary>
        /// Ends a round.
        /// </summary>
        /// <param name="delay">Delay before the round ends</param>
        protected void EndRound(float delay = -1f)
        {
            if (roundState == RoundState.Ending ||
                roundState == RoundState.Ended)
                return;

            // Only a round that was never reset throws; ending straight from Reset or Starting is
            // allowed.
            if (roundState == RoundState.None)
                throw new Exception("GameManager tried to end the round, but it hasn't started yet!");

            // Scores decide the winner only if nothing has set WinningTeam yet and this peer is
            // offline or host. A tie matches no case and leaves it null; for example red 3, blue 5
            // under HighestScoreOnRoundEnd gives Blue, and under LowestScoreOnRoundEnd gives Red.
            if (config.TeamsEnabled &&
                WinningTeam == null &&
                (NetworkSystem.IsInSession == false || NetworkSystem.IsHost)) // only calculate team wins if we are local or host
            {
                switch (config.TeamWinsBy)
                {
                    case GameManagerConfig.WinningTeamType.HighestScoreOnRoundEnd when scoreRedTeam > scoreBlueTeam:
                        WinningTeam = Team.Red;
                        break;
                    case GameManagerConfig.WinningTeamType.HighestScoreOnRoundEnd when scoreRedTeam < scoreBlueTeam:
                        WinningTeam = Team.Blue;
                        break;

                    case GameManagerConfig.WinningTeamType.LowestScoreOnRoundEnd when scoreRedTeam < scoreBlueTeam:
                        WinningTeam = Team.Red;
                        break;
                    case GameManagerConfig.WinningTeamType.LowestScoreOnRoundEnd when scoreRedTeam > scoreBlueTeam:
                        WinningTeam = Team.Blue;
                        break;
                }
            }

            // Stops any end coroutine still held from before, so only one ever sets the round
            // state.
            if (cEndRound != null)
                StopCoroutine(cEndRound);

            // Passes the delay through unchanged; EndRoundCoroutine replaces a negative value with
            // config.RoundEndDelay.
            cEndRound = StartCoroutine(EndRoundCoroutine(preDelay: delay));
        }

        /// <summary>
        /// Works in any round state. A reset still waiting on its delay is cancelled and replaced,
        /// so the most recent call's delay wins.
        /// </summary>
        public void ResetRound(bool incrementResetCount = true, float delay = 0f)
        {
            if (cResetRound != null)
                StopCoroutine(cResetRound);

            cResetRound = StartCoroutine(ResetRoundCoroutine(incrementResetCount, preDelay: delay));
        }

        public void SetGamePaused(bool pauseGame, bool incrementCounters = true)
        {
            // Pause requests are dropped while pausing is disabled; resume requests always get
            // through.
            if (pauseGame && !pausingEnabled)
            {
                return;
            }

            // Asking for the current state does nothing, so the counters and events only record
            // real changes.
            if (pauseGame && isPaused ||
                !pauseGame && !isPaused)
            {
                return;
            }

            // A time scale of 0 stops everything on scaled time: the round timer, worldTime,
            // scheduled spawns, the start countdown and WaitForSeconds delays.
            Time.timeScale = pauseGame ? 0f : 1f;

            if (!pauseGame)
            {
                // Starts the cooldown that keeps Update from treating the reset button as pressed
                // right after a resume.
                timeSinceResumed = 0f;
            }

            isPaused = pauseGame;

            // Remote syncs pass false so the local counters copy the sender's values instead of
            // running ahead of them.
            if (incrementCounters)
            {
                if (pauseGame)
                {
                    pauseCount++;
                }
                else
                {
                    resumeCount++;
                }
            }

            Debug.Log($"Game {(pauseGame ? "paused" : "resumed")}.");

            if (pauseGame)
            {
                OnPaused?.Invoke();
            }
            else
            {
                OnResumed?.Invoke();
            }
        }

        /// <summary>
        /// Also checked in Update together with the cooldown; it returns false while paused or
        /// while the round is ending or ended.
        /// </summary>
        private bool ResetButtonPressed()
        {
            if (isPaused)
            {
                return false;
            }

            if (roundState == RoundState.Ending ||
                roundState == RoundState.Ended)
            {
                return false;
            }

            return InputSystem.GetInputFromAny(InputType.Restart, InputValueType.ButtonDown) > 0f;
        }

        //-----------------
        // Lives stuff
        //-----------------

        private void InitializePlayerLives()
        {
            // One slot per roster position, all starting at 0; player number n uses index n - 1,
            // so with four players allowed, player 3 reads index 2.
            playerLivesRemaining = new List<int>();

            // initialize the lives count, setting all to 0
            for (int i = 0; i < PlayerRoster.MaximumPlayers; i++)
            {
                playerLivesRemaining.Add(0);
            }

            playerlivesInitialized = true;
        }

        private void OnPlayerRosterEvent(PlayerRoster.Event rosterEvent, PlayerRoster.Profile profile)
        {
            var playerNumber = profile.PlayerNumber;

            switch (rosterEvent)
            {
                case PlayerRoster.Event.Registered:

                    // A number that registers while it still has a player object gets a fresh one,
                    // and the old object is destroyed.
                    Player existingPlayer = Player.GetByNumber(playerNumber);

                    if (existingPlayer != null)
                    {
                        Destroy(existingPlayer.gameObject);
                    }

                    Player newPlayer = Player.Generate(playerNumber);

                    // if last round is being shown, don't respawn, but keep your lives till you call them out
                    if (roundState == RoundState.Ending || roundState == RoundState.Ended)
                        break;

                    // New players get full lives only when they join before the round ends.
                    // Joining during Ending or Ended creates the player but leaves lives and
                    // spawning for the next reset.
                    SetPlayerLives(playerNumber, config.MaxPlayerLives);
                    RespawnPlayerAtRandomSpawnPoint(newPlayer);

                    // Joiners match the round: frozen during Reset, with input only once Started.
                    // During Starting they are unfrozen with input off until StartRoundCoroutine
                    // enables input for everyone.
                    newPlayer.SetFrozen(roundState == RoundState.Reset);
                    newPlayer.Input.enabled = roundState == RoundState.Started;
                    break;
                case PlayerRoster.Event.Deregistered:

                    // Setting lives to 0 removes the player from remainingPlayers and can trigger
                    // a last-man-standing end. Pending respawns and despawns are dropped before
                    // the object goes, so no expiry fires for it later.
                    Player playerThing = Player.GetByNumber(playerNumber);

                    if (playerThing != null)
                    {
                        PlayerDespawnParticles.Create(playerThing.Number, playerThing.transform.position);
                        SetPlayerLives(playerNumber, 0);
                        scheduledRespawns.Remove(playerThing);
                        scheduledDespawns.Remove(playerThing);
                        playerThing.Destroy();
                    }
                    break;
            }
        }
        
        /// <summary>
        /// Valid numbers run from 1 to PlayerRoster.MaximumPlayers; anything outside that range
        /// indexes out of the list and throws.
        /// </summary>
        public int GetPlayerLives(int playerNumber)
        {
            if (!playerlivesInitialized)
                InitializePlayerLives();

            return playerLivesRemaining[playerNumber - 1];
        }
        
        /// <summary>
        /// The slot is written even if the player has no object. remainingPlayers and
        /// OnPlayerLivesChanged only react when a player object exists, and the event fires only
        /// when the value actually changed.
        /// </summary>
        public void SetPlayerLives(int playerNumber, int lives)
        {
            if (!playerlivesInitialized)
                InitializePlayerLives();

            int prevLives = playerLivesRemaining[playerNumber - 1];
            playerLivesRemaining[playerNumber - 1] = lives;

            Player player = Player.GetByNumber(playerNumber);

            if (player != null)
            {
                if (lives <= 0)
                {
                    remainingPlayers.Remove(player);
                }
                else
                {
                    if (!remainingPlayers.Contains(player))
                    {
                        remainingPlayers.Add(player);
                    }
                }

                if (lives != prevLives)
                {
                    OnPlayerLivesChanged?.Invoke(player, lives);
                }
            }

            if (config.EndRoundOnLastManStanding)
            {
                // On a networked client the host makes the last-man-standing decision; the client
                // waits for the host's round state instead.
                if (NetworkSystem.IsInSession && NetworkSystem.IsHost == false)
                {
                    return;
                }

                if (RoundState != RoundState.Started)
                {
                    return;
                }

                // Exactly one survivor ends the round. Zero survivors, such as when the last two
                // lose their final lives together, does not end it here.
                if (remainingPlayers.Count == 1)
                {
                    Player remainingPlayer = remainingPlayers[0];

                    // With teams, the survivor's roster team wins and Winner stays null; without
                    // teams, the survivor becomes Winner.
                    if (config.TeamsEnabled)
                    {
                        WinningTeam = PlayerRoster.GetProfile(remainingPlayer.Number).Team;
                    }
                    else
                    {
                        Winner = remainingPlayer;
                    }

                    EndRound();
                }
            }
        }

        /// <summary>
        /// Lives can go below zero here; SetPlayerLives counts any value of zero or less as out.
        /// </summary>
        private void DecrementPlayerLives(Player player)
        {
            int playerNumber = player.Number;
            int playerLives = GetPlayerLives(playerNumber);
            SetPlayerLives(playerNumber, playerLives - 1);
        }

        public void IncrementPlayerLives(Player player)
        {
            int playerNumber = player.Number;
            int playerLives = GetPlayerLives(playerNumber);
            SetPlayerLives(playerNumber, playerLives + 1);
        }

        //------------------------------------
        // Player getting, spawning & killing
        //------------------------------------

        protected virtual void OnPlayerFirstInput(Player player) {}
        protected virtual void OnPlayerRespawned(Player player) {}

        protected virtual void OnPlayerDeath(Player player, DeathType deathType)
        {
            // Seconds before the camera stops tracking the dead player; death types not listed
            // keep the default of 3.
            var deathSoundLength = 3f;

            switch (deathType)
            {
                case DeathType.Falling:
                    deathSoundLength = 2f;
                    break;
                case DeathType.Drowning:
                    deathSoundLength = 3f;
                    break;
                case DeathType.BrokenNeck:
                    deathSoundLength = 2f;
                    break;
                case DeathType.Impalement:
                    deathSoundLength = 3f;
                    break;
                case DeathType.Explosion:
                    deathSoundLength = 3f;
                    break;
                case DeathType.Burning:
                    deathSoundLength = 3f;
                    break;
            }

            player.CameraTarget.SetTrackingEnabledAfterTime(enabled: false, time: deathSoundLength);

            // Deaths during the end of a round, or with auto-respawn off, only change the camera.
            // No despawn, life loss or respawn is scheduled.
            if (config.AutoRespawn == false ||
                roundState == RoundState.Ending ||
                roundState == RoundState.Ended)
            {
                return;
            }
            
            // The ragdoll despawn is queued whether or not the player comes back.
            ScheduleDespawn(player, config.RagdollDespawnDelay);

            if (config.LivesEnabled)
            {
                // A player with 1 life drops to 0 and gets no respawn; this can also end the round
                // through the last-man-standing check.
                DecrementPlayerLives(player);

                if (GetPlayerLives(player.Number) > 0)
                {
                    ScheduleRespawn(player, config.PlayerRespawnDelay);
                }
            }
            else
            {
                ScheduleRespawn(player, config.PlayerRespawnDelay);
            }
        }

        /// <summary>
        /// Fills output with every spawn point in registry order, then shuffles it with Random
        /// seeded from ResetCount. Saving and restoring Random.state keeps the shuffle from
        /// disturbing the random sequence the rest of the game sees.
        /// </summary>
        protected virtual void ReorderSpawnPoints(List<Vector3> output)
        {
            output.Clear();

            for (int i = 0; i < PlayerSpawnPoint.Count; i++)
            {
                var spawnPoint = PlayerSpawnPoint.GetByIndex(i);
                output.Add(spawnPoint);
            }

            var randomizationState = Random.state;
            Random.InitState(ResetCount);
            output.Shuffle();
            Random.state = randomizationState;
        }

        private void ScheduleRespawn(Player player, float delay)
        {
            // Players flagged as network controlled are never queued, so their respawns are not
            // driven from this peer.
            if (player.IsNetworkControlled)
            {
                return;
            }

            scheduledRespawns.Set(player, delay);
        }

        private void ScheduleDespawn(Player player, float delay)
        {
            scheduledDespawns.Set(player, delay);
        }

        private void OnScheduledRespawn(Player player)
        {
            RespawnPlayerAtRandomSpawnPoint(player);
        }

        private void OnScheduledDespawn(Player player)
        {
            player.Ragdoll.Despawn();
        }

        private void ClearScheduledSpawning()
        {
            scheduledRespawns.Clear();
            scheduledDespawns.Clear();
        }

        /// <summary>
        /// Hides every player first, then walks the roster: roster slot i takes spawnPoints[i].
        /// This needs at least as many spawn points as roster profiles.
        /// </summary>
        private void RespawnAllPlayers()
        {
            // Deactivate all the ragdolls tied to existing players
            for (int i = 0; i < Player.Count; i++)
            {
                Player player = Player.GetByIndex(i);
                player.SetVisible(false);
            }

            ReorderSpawnPoints(spawnPoints);

            for (int i = 0; i < PlayerRoster.Profiles.Count; i++)
            {
                int playerNumber = PlayerRoster.GetPlayerNumber(i);
                Player player = Player.GetByNumber(playerNumber);

                if (player != null)
                {
                    player.SpawnPoint = spawnPoints[i];
                    player.Respawn();
                }
            }
        }

        private void RespawnPlayerAtRandomSpawnPoint(Player player)
        {
            // With no free spawn point the player goes back into the respawn queue and tries again
            // a second later, repeating until a point frees up.
            Vector3? availableSpawnPoint = PlayerSpawnPoint.GetRandomAvailable();

            if (!availableSpawnPoint.HasValue)
            {
                ScheduleRespawn(player, RespawnRetryDelay);
                return;
            }

            Vector3 spawnPoint = availableSpawnPoint.Value;

            if (config.TeamsEnabled)
            {
                player.ShowTeamHeadband();
            }

            player.SpawnPoint = spawnPoint;
            player.Respawn();
        }

        //-------------
        // Team Score
        //-------------

        public int GetTeamScore(Team team)
        {
            // Any value other than Red or Blue returns -1.
            var score = -1;
            switch (team)
            {
                case Team.Red:
                    score = scoreRedTeam;
                    break;
                case Team.Blue:
                    score = scoreBlueTeam;
                    break;
            }
            return score;
        }

        protected void SetTeamScore(Team team, int score)
        {
            // Changes are ignored outside a started round, including scores that arrive from the
            // network during other states.
            if (roundState != RoundState.Started)
                return;

            int prevScore = GetTeamScore(team);

            if (score == prevScore)
                return;

            switch (team)
            {
                case Team.Red: scoreRedTeam = score; break;
                case Team.Blue: scoreBlueTeam = score; break;
            }

            // A negative request is stored as 0.
            scoreRedTeam = Mathf.Clamp(scoreRedTeam, 0, int.MaxValue);
            scoreBlueTeam = Mathf.Clamp(scoreBlueTeam, 0, int.MaxValue);

            OnTeamScoreChanged?.Invoke(team, score);

            // The limit only triggers on an exact match: with a limit of 10, going from 9 to 10
            // ends the round, but jumping from 9 to 11 does not.
            if (config.EndRoundOnScoreLimit && score == config.ScoreLimit)
            {
                if (NetworkSystem.IsInSession == false || NetworkSystem.IsHost)
                {
                    // Cleared first, so a TeamWinsBy value not listed here leaves no winning team.
                    WinningTeam = null;

                    switch (config.TeamWinsBy)
                    {
                        case GameManagerConfig.WinningTeamType.ScoreHitsLimit:
                            WinningTeam = team;
                            break;

                        case GameManagerConfig.WinningTeamType.OtherTeamScoreHitsLimit:
                            var otherTeam = team == Team.Red ? Team.Blue : Team.Red;
                            WinningTeam = otherTeam;
                            break;
                    }
                }

                // Clients end the round too, but only the host or an offline game chooses the
                // winning team here.
                EndRound();
            }
        }

        private void RandomizeTeamSides()
        {
            // The integer Range excludes its upper bound and returns 0 or 1. The reset coroutine
            // seeds Random with resetCount just before this, so the sides follow the reset count.
            var randomizedIndex = Random.Range(0, 2);
            leftTeam = (randomizedIndex == 0) ? Team.Red : Team.Blue;
            rightTeam = (randomizedIndex == 1) ? Team.Red : Team.Blue;

            Color leftColor = leftTeam == Team.Red ? UITheme.Color_Team_Red : UITheme.Color_Team_Blue;
            Color rightColor = rightTeam == Team.Red ? UITheme.Color_Team_Red : UITheme.Color_Team_Blue;

            foreach (ApplyColorToMaterial colorizer in ApplyColorToMaterial.All)
            {
                // Colorizers exactly at x = 0 match neither test and keep their color.
                if (colorizer.transform.position.x < 0f)
                {
                    colorizer.SetColor(leftColor);
                }

                if (colorizer.transform.position.x > 0f)
                {
                    colorizer.SetColor(rightColor);
                }
            }
        }

#region Coroutines

        /// <summary>
        /// Coroutine for round starting
        /// </summary>
        [SuppressMessage("ReSharper", "IteratorNeverReturns")]
        private IEnumerator StartRoundCoroutine(float predelay)
        {
            // The Starting state is visible right away. In a network session the countdown waits
            // until the scene is synced with remote users.
            SetRoundState(RoundState.Starting);

            if (SBM.Shared.Networking.NetworkSystem.IsInSession)
            {
                yield return new WaitUntil(() => SBM.Shared.Networking.NetworkSystem.SceneIsSyncedWithRemoteUsers);
            }
            
            // quick timer, before starting the round
            RoundStartDelayTotal = predelay;
            RoundStartDelayRemaining = RoundStartDelayTotal;

            // Clamping keeps Remaining from going below 0. Because deltaTime is 0 while paused,
            // the countdown freezes during a pause.
            while (RoundStartDelayRemaining > 0f)
            {
                RoundStartDelayRemaining = Mathf.Clamp(RoundStartDelayRemaining - Time.deltaTime, 0f, RoundStartDelayTotal);
                yield return null;
            }

            // The timer's count direction is applied from config at each start, before it may be
            // started.
            timer.Type = config.TimerCountType;

            if (config.TimerEnabledOnRoundStart)
            {
                timer.Start();
            }

            // Input and movement open only after the countdown. The handle is cleared before
            // Started is set, so a later StartRound is not blocked by ??=.
            Player.SetAllInputEnabled(true);
            Player.SetAllFrozen(false);
            cStartRound = null;
            SetRoundState(RoundState.Started);
        }

        /// <summary>
        /// Coroutine for round ending
        /// </summary>
        [SuppressMessage("ReSharper", "IteratorNeverReturns")]
        private IEnumerator EndRoundCoroutine(float preDelay)
        {
            SetRoundState(RoundState.Ending);

            // A negative delay falls back to config.RoundEndDelay; zero skips the wait entirely.
            if (preDelay < 0f)
                preDelay = config.RoundEndDelay;

            if (preDelay > 0f)
                yield return new WaitForSeconds(preDelay);

            // After the delay, pending respawns and despawns are dropped and all input is switched
            // off before the round is marked Ended.
            timer.Stop();
            ClearScheduledSpawning(); // Stop respawning players
            Player.SetAllInputEnabled(false);

            SetRoundState(RoundState.Ended);
        }

        private IEnumerator ResetRoundCoroutine(bool incrementResetCount, float preDelay)
        {
            if (preDelay > 0f)
                yield return new WaitForSeconds(preDelay);

            // The count goes up before seeding, so each counted reset gets a new seed.
            if (incrementResetCount)
                resetCount++;

            // Cancels any pending start or end, so an older coroutine cannot change the state of
            // the round being set up.
            if (cStartRound != null)
                StopCoroutine(cStartRound);
            cStartRound = null;
            if (cEndRound != null)
                StopCoroutine(cEndRound);

            ClearScheduledSpawning();
            // Reseeding makes team sides and any later draws that depend on it repeat for the same
            // reset count.
            Random.InitState(resetCount);

            int defaultScore;
            if (config.TeamsEnabled)
            {
                defaultScore = config.DefaultScore;
                scoreRedTeam = defaultScore;
                scoreBlueTeam = defaultScore;
                RandomizeTeamSides();
                Player.ShowTeamHeadbands();
            }

            Winner = null;
            WinningTeam = null;

            // Every slot is rewritten: registered numbers get MaxPlayerLives and empty slots get
            // 0, which also rebuilds remainingPlayers.
            for (int i = 0; i < PlayerRoster.MaximumPlayers; i++)
            {
                int playerNumber = i + 1;
                bool registered = PlayerRoster.PlayerIsRegistered(playerNumber);
                SetPlayerLives(playerNumber, registered ? config.MaxPlayerLives : 0);
            }

            // Reset state
            Time.timeScale = 1f;

            // The timer is stopped and set back to its configured start, and worldTime restarts
            // from zero.
            timer.Stop();
            timer.Set(config.TimerDefaultValue);
            worldTime = 0f;
            // The world is reset before players respawn, then players stay frozen with input off
            // until StartRoundCoroutine releases them.
            WorldResetHandler.ResetWorld();
            RespawnAllPlayers();
            Player.SetAllFrozen(true);
            Player.SetAllInputEnabled(false);
            Player.SetAllCrunchyNecks(config.CrunchyNecks);
            Player.SetAllSweatyHands(config.SweatyHands);
            // The state becomes Reset only after players are placed, so OnRoundReset overrides and
            // listeners see the finished layout.
            SetRoundState(RoundState.Reset);
            
            // An autostart uses config.RoundStartDelay and moves straight on to Starting.
            if (config.RoundAutostartsAfterReset)
            {
                StartRound();
            }

            GameModeType gm = GameModeType;
            // Analytics are only sent for these three modes. Any exception from the call is logged
            // and swallowed, so the reset has already finished either way.
            if(gm == GameModeType.Deathmatch || gm == GameModeType.Basketball || gm == GameModeType.CarrotGrab)
            {
                try
                {
                    AnalyticsService.Instance.CustomData("PartyModeRoundInfo", new Dictionary<string, object>
                    {
                        { "GameMode", GameModeType.ToString() },
                        { "Level", SceneManager.GetActiveScene().name },
                        { "Online", NetworkSystem.IsInSession },
                        { "LocalPlayerCount", PlayerRoster.LocalPlayerCount },
                        { "RemotePlayerCount", PlayerRoster.RemotePlayerCount }
                    });
                }
                catch(Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }

#endregion

        //------------
        // Networking
        //------------

        public void ProcessNetworkGameManagerData(GameManagerData data, bool senderIsHost)
        {
            // Data for a different scene is ignored.
            if (data.SceneIndex != SceneSystem.CurrentScene.buildIndex)
            {
                return;
            }

            // A newer reset count is adopted and applied without incrementing, so both peers end
            // up on the same count. With no delay the reset coroutine runs inside this call, so
            // the checks below see the new round state.
            if (data.ResetCount > resetCount)
            {
                resetCount = data.ResetCount;
                ResetRound(false);
            }

            // The round moves forward at most one step per message: from Reset it starts with no
            // delay, and from Started it ends with no delay. Starting and Ending are left to their
            // coroutines. This relies on RoundState values rising in lifecycle order; for example
            // local Reset with remote Started calls StartRound(0).
            if (data.ResetCount == resetCount &&
                data.RoundState > roundState)
            {
                switch (roundState)
                {
                    case RoundState.Reset:
                        StartRound(0f);
                        break;

                    case RoundState.Started:
                        EndRound(0f);
                        break;
                }
            }

            // Only the host's data sets lives, scores and winners. Scores still pass through
            // SetTeamScore, so they only apply while the local round is Started.
            if (senderIsHost)
            {
                byte[] playerLives = data.PlayerLives;
                // Lives arrive as bytes, from 0 to 255, and the count is capped at the roster size
                // so a longer array cannot index past the lives list.
                int playerCount = Mathf.Min(playerLives.Length, PlayerRoster.MaximumPlayers);

                for (int playerNumber = 1; playerNumber <= playerCount; playerNumber++)
                {
                    byte livesRemaining = playerLives[playerNumber - 1];
                    SetPlayerLives(playerNumber, livesRemaining);
                }

                SetTeamScore(Team.Red, data.ScoreRedTeam);
                SetTeamScore(Team.Blue, data.ScoreBlueTeam);
                Winner = Player.GetByNumber(data.WinningPlayerNumber);

                if (data.RedTeamIsWinner)
                {
                    WinningTeam = Team.Red;
                }
                else if (data.BlueTeamIsWinner)
                {
                    WinningTeam = Team.Blue;
                }
                else
                {
                    WinningTeam = null;
                }
            }

            // Host has authority over game timer
            if (!NetworkSystem.IsHost && senderIsHost)
            {
                // Non-host peers take the round timer and world time from the host; the host keeps
                // its own.
                timer.Set(data.RoundTimer);
                worldTime = data.WorldTime;
            }

            // Process pausing
            bool syncingPausing = false;

            // Each counter takes the larger value. The game is paused when pauses exceed resumes:
            // local 2 and 2 with remote 3 and 2 becomes 3 and 2, which pauses. A pause is still
            // refused while pausing is disabled.
            if (data.PauseCount > pauseCount)
            {
                pauseCount = data.PauseCount;
                syncingPausing = true;
            }

            if (data.ResumeCount > resumeCount)
            {
                resumeCount = data.ResumeCount;
                syncingPausing = true;
            }

            if (syncingPausing)
            {
                if (pauseCount > resumeCount)
                {
                    SetGamePaused(true, incrementCounters: false);
                }
                else if (pauseCount == resumeCount)
                {
                    SetGamePaused(false, incrementCounters: false);
                }
            }
        }
    }
}
