/*
 * Animates the menu ragdolls rising into view, turning in place and sinking away, and plays the
 * sequence that drops them through a wormhole into a chosen level. Each ragdoll has a RagdollState
 * entry. LerpInRagdoll and LerpOutRagdoll start one _LerpRagdoll coroutine per index, which moves
 * that state through LerpingIn or LerpingOut to LerpedIn or LerpedOut while driving the ragdoll's
 * height along VerticalHeightVsLerpTime. Update turns the ragdolls by random yaw steps while any
 * active one is LerpedIn. _Anim_TransitionToLevel lerps the ragdolls in, opens the wormhole, faces
 * them forward, drops them in, closes it and fades to the level scene; Cancel_TransitionOutToLevel
 * unwinds this.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Torviza.Utilities.RigidbodyHelper;
using Torviza.Utilities;
using SBM.Shared;
using SBM.Objects.Menu.Ragdoll;
using SBM.Objects.Common.Wormhole;
using SBM.UI.Components;

namespace SBM.UI.MainMenu.StoryMode
{
    public class UIStoryModeRagdolls : MonoBehaviour
    {
        [Header("Menu Scene Objects")]
        [SerializeField] private RagdollDancer[] ragdolls;
        /// <summary>
        /// Local X each ragdoll is placed at in co-op story mode, indexed by ragdoll; outside co-op
        /// every index uses SinglePlayerLerpTarget_X.
        /// </summary>
        [SerializeField] private float[] CoopLerpTargets_X = new float[] { -0.6f, 0.5f };
        [SerializeField] private float SinglePlayerLerpTarget_X;
        /// <summary>
        /// Maps elapsed seconds to local Y; its length sets how long a rise or sink takes, lerping
        /// in reads it forwards and lerping out reads it backwards, and its start value is the
        /// hidden height ResetRagdoll uses.
        /// </summary>
        [SerializeField] private AnimationCurve VerticalHeightVsLerpTime;
        /// <summary>
        /// Range in seconds for the random wait before Update picks new yaw targets.
        /// </summary>
        [SerializeField] private float TimeBetweenEulAngYChange_Min = 0.3f;
        [SerializeField] private float TimeBetweenEulAngYChange_Max = 0.6f;
        /// <summary>
        /// Range in degrees added to each ragdoll's current local Y angle when a new target is
        /// picked.
        /// </summary>
        [SerializeField] private float EulAngYDelta_Min = 30;
        [SerializeField] private float EulAngYDelta_Max = 90;
        /// <summary>
        /// Multiplied by unscaled delta time to give the per-frame Slerp fraction, e.g. 10 at 60
        /// fps closes about a sixth of the remaining angle each frame.
        /// </summary>
        [SerializeField] private float EulAngLerpRate = 10;
        /// <summary>
        /// Per-ragdoll rotation Update slerps toward; it has two entries, so ragdoll indices are
        /// limited to 0 and 1.
        /// </summary>
        private Quaternion[] ragdollTargetRots = new Quaternion[2];
        /// <summary>
        /// Pose a ragdoll starts a rise in and turns back to before falling into the wormhole.
        /// </summary>
        private readonly Quaternion ragdollStartRot = Quaternion.Euler(330, 0, 270);
        [SerializeField] private float RagdollFaceForwardDuration = 0.4f;
        private ScreenFader screenFader;

        /// <summary>
        /// LerpedOut means hidden at the curve's start height; the Lerping states last only while a
        /// _LerpRagdoll coroutine runs.
        /// </summary>
        enum RagdollState { LerpedOut, LerpedIn, LerpingOut, LerpingIn }
        [Header("Runtime")]
        [SerializeField] RagdollState[] states;
        /// <summary>
        /// nextEulAngChangeTime starts at 0, so the first LerpedIn frame picks new targets at once.
        /// </summary>
        float eulAngY_Elapsed;
        float nextEulAngChangeTime;

        [Header("Transition Out To Level")]
        [SerializeField] private Wormhole wormhole;
        Coroutine cTransitionOutToSelectedLevel;
        bool isTransitioningOutToSelectedLevel;
        /// <summary>
        /// Per-index coroutine handles and flags, kept so a new lerp or turn can stop the previous
        /// one and so other code can wait on them.
        /// </summary>
        Coroutine[] cLerpRagdolls = new Coroutine[2];
        bool[] ragdollIsLerping = new bool[2];
        Coroutine[] cRagdollsFacingForwards = new Coroutine[2];
        bool[] ragdollIsRotatingToFaceForward = new bool[2];

        #region monobehaviour functions
        private void Awake()
        {
            // States are sized from ragdolls and all start hidden, so every other method relies on
            // Awake having run.
            states = new RagdollState[ragdolls.Length];
            for (int i = 0; i < states.Length; i++)
                states[i] = RagdollState.LerpedOut;

            // The fader is found once in the scene and used by the transition and its cancel.
            screenFader = FindObjectOfType<ScreenFader>();
        }

        private void OnEnable()
        {
            // A ragdoll that was in or on its way in when the component was enabled again is sent
            // back down; one already down or going down is left alone.
            for (int i = 0; i < states.Length; i++)
            {
                if (states[i] == RagdollState.LerpedOut || states[i] == RagdollState.LerpingOut)
                    continue;

                LerpOutRagdoll(i);
            }
        }

        private void Update()
        {
            // While the level transition is under way, yaw turning pauses for any frame in which a
            // ragdoll is rising or sinking.
            if (ragdollIsLerping[0] || ragdollIsLerping[1])
            {
                if (isTransitioningOutToSelectedLevel)
                    return;
            }

            // Only active ragdolls count here.
            if (AnyRagdollsAre(RagdollState.LerpedIn, false))
            {
                eulAngY_Elapsed += Time.unscaledDeltaTime;
                if (eulAngY_Elapsed >= nextEulAngChangeTime)
                {
                    eulAngY_Elapsed = 0;
                    nextEulAngChangeTime = Random.Range(TimeBetweenEulAngYChange_Min, TimeBetweenEulAngYChange_Max);

                    for (int i = 0; i < ragdolls.Length; i++)
                        ragdollTargetRots[i] = Quaternion.Euler(ragdolls[i].transform.localEulerAngles + new Vector3(0, Random.Range(EulAngYDelta_Min, EulAngYDelta_Max), 0));
                }

                for (int i = 0; i < ragdolls.Length; i++)
                    ragdolls[i].transform.rotation = Quaternion.Slerp(ragdolls[i].transform.rotation, ragdollTargetRots[i], EulAngLerpRate * Time.unscaledDeltaTime);
            }
        }

        #endregion

        #region private functions
        /// <summary>
        /// Inactive ragdolls are skipped unless includeInactive is set, so with none counted the
        /// result is false.
        /// </summary>
        private bool AnyRagdollsAre(RagdollState state, bool includeInactive)
        {
            for (int i = 0; i < states.Length; i++)
            {
                if (!includeInactive && !ragdolls[i].gameObject.activeSelf)
                    continue;

                if (states[i] == state)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Inactive ragdolls are skipped unless includeInactive is set, so with none counted the
        /// result is true.
        /// </summary>
        private bool AllRagdollsAre(RagdollState state, bool includeInactive)
        {
            for (int i = 0; i < states.Length; i++)
            {
                if (!includeInactive && !ragdolls[i].gameObject.activeSelf)
                    continue;

                if (states[i] != state)
                    return false;
            }

            return true;
        }

        private void LerpInRagdoll(int ragdollIndex)
        {
            // A ragdoll already up or rising is left alone; one sinking is reversed by restarting
            // its coroutine, which begins the rise from the curve's start.
            if (states[ragdollIndex] == RagdollState.LerpedIn
                || states[ragdollIndex] == RagdollState.LerpingIn)
                return;

            bool isMultiplayer = SBM.Shared.GameMode.Current == SBM.Shared.GameModeType.CoopStory;
            // In co-op each index gets its own X; otherwise one X is used.
            float targetXPos = isMultiplayer ? CoopLerpTargets_X[ragdollIndex] : SinglePlayerLerpTarget_X;

            if (cLerpRagdolls[ragdollIndex] != null)
                StopCoroutine(cLerpRagdolls[ragdollIndex]);

            cLerpRagdolls[ragdollIndex] = StartCoroutine(_LerpRagdoll(ragdollIndex, true, targetXPos));
        }

        private void LerpOutRagdoll(int ragdollIndex)
        {
            // An inactive ragdoll is never lerped out, whatever its stored state.
            if (!ragdolls[ragdollIndex].gameObject.activeSelf)
                return;

            RagdollState state = states[ragdollIndex];

            if (state == RagdollState.LerpedOut || state == RagdollState.LerpingOut)
                return;

            if (cLerpRagdolls[ragdollIndex] != null)
                StopCoroutine(cLerpRagdolls[ragdollIndex]);

            // The X argument is ignored when lerping out; the current X is kept.
            cLerpRagdolls[ragdollIndex] = StartCoroutine(_LerpRagdoll(ragdollIndex, false, 0));
        }

        /// <summary>
        /// Hides a ragdoll at once without animation, restoring its start rotation and the curve's
        /// start height and marking it LerpedOut.
        /// </summary>
        private void ResetRagdoll(int ragdollIndex)
        {
            RagdollDancer ragdoll = ragdolls[ragdollIndex];
            Transform trans = ragdoll.transform;

            ragdoll.gameObject.SetActive(false);

            trans.localRotation = ragdollStartRot;
            Vector3 pos = trans.localPosition;
            pos = new Vector3(pos.x, VerticalHeightVsLerpTime.StartValue(), pos.z);
            trans.localPosition = pos;

            states[ragdollIndex] = RagdollState.LerpedOut;
        }

        /// <summary>
        /// Moves one ragdoll's local Y along the curve frame by frame with scaled Time.deltaTime,
        /// unlike the unscaled yaw turning, and marks its state and lerping flag at the start and
        /// end.
        /// </summary>
        private IEnumerator _LerpRagdoll(int ragdollIndex, bool lerpIn, float targetXPos)
        {
            RagdollDancer ragdoll = ragdolls[ragdollIndex];

            ragdollIsLerping[ragdollIndex] = true;
            states[ragdollIndex] = lerpIn ? RagdollState.LerpingIn : RagdollState.LerpingOut;

            // The ragdoll is shown even for a sink, set to the panic move with jumping and dancing
            // off until a rise completes.
            ragdoll.gameObject.SetActive(true);
            ragdoll.DanceController.JumpingEnabled = false;
            ragdoll.DanceController.DancingEnabled = false;
            ragdoll.DanceController.SetDanceMove(DanceType.Panic);

            float elapsed = 0;
            float duration = VerticalHeightVsLerpTime.Duration();

            if (lerpIn)
            {
                ragdoll.transform.localRotation = ragdollStartRot;

                // Resetting the yaw target to the start pose keeps Update from turning the ragdoll
                // back toward a stale random target.
                int rotIndex = ragdoll == ragdolls[0] ? 0 : 1;
                ragdollTargetRots[rotIndex] = ragdollStartRot;

                while (elapsed < duration)
                {
                    // Jumping is switched off again each frame so it stays off for the whole move.
                    ragdoll.DanceController.JumpingEnabled = false;

                    elapsed += Time.deltaTime;

                    float yOffset = VerticalHeightVsLerpTime.Evaluate(elapsed);

                    Transform trans = ragdoll.transform;
                    // X is snapped to the target each frame while Y follows the curve.
                    trans.localPosition = new Vector3(targetXPos, yOffset, trans.localPosition.z);

                    yield return null;

                    // If the ragdoll is destroyed the coroutine ends early and its state stays
                    // LerpingIn.
                    if (ragdoll == null)
                        yield break;
                }

                ragdoll.DanceController.JumpingEnabled = true;
                ragdoll.DanceController.DancingEnabled = true;
            }
            else
            {
                while (elapsed < duration)
                {
                    ragdoll.DanceController.JumpingEnabled = false;

                    elapsed += Time.deltaTime;

                    // Reads the curve backwards: with a 1 s curve and 0.25 s elapsed it evaluates
                    // at 0.75; the clamp makes the last frame evaluate at 0, the start height.
                    float curvePos = Mathf.Clamp(duration - elapsed, 0, duration);
                    float yOffset = VerticalHeightVsLerpTime.Evaluate(curvePos);

                    Transform trans = ragdoll.transform;
                    Vector3 pos = trans.localPosition;
                    pos = new Vector3(pos.x, yOffset, pos.z);
                    trans.localPosition = pos;

                    yield return null;

                    if (ragdoll == null)
                        yield break;
                }


                // Hidden only once the sink completes.
                ragdoll.gameObject.SetActive(false);
            }

            states[ragdollIndex] = lerpIn ? RagdollState.LerpedIn : RagdollState.LerpedOut;
            ragdollIsLerping[ragdollIndex] = false;
        }
        #endregion

        #region public functions
        public void LerpInRagdolls()
        {
            bool isMultiplayer = SBM.Shared.GameMode.Current == SBM.Shared.GameModeType.CoopStory;
            // Co-op raises ragdolls 0 and 1; otherwise only ragdoll 0.
            int maxPlayers = isMultiplayer ? 2 : 1;

            for (int i = 0; i < maxPlayers; i++)
                LerpInRagdoll(i);
        }

        public void LerpOutRagdolls()
        {
            // Every index is tried; LerpOutRagdoll skips inactive ragdolls and those already down
            // or sinking.
            for (int i = 0; i < ragdolls.Length; i++)
                LerpOutRagdoll(i);
        }

        public void BeginAnim_TransitionOutToLevel(int levelNumber)
        {
            // Starting again stops a running transition but does not undo what it already did.
            if (cTransitionOutToSelectedLevel != null)
                StopCoroutine(cTransitionOutToSelectedLevel);
            cTransitionOutToSelectedLevel = StartCoroutine(_Anim_TransitionToLevel(levelNumber));
        }

        public void Cancel_TransitionOutToLevel()
        {
            // Does nothing unless a transition is running.
            if (!isTransitioningOutToSelectedLevel)
                return;

            if (cTransitionOutToSelectedLevel != null)
                StopCoroutine(cTransitionOutToSelectedLevel);

            isTransitioningOutToSelectedLevel = false;
            screenFader.CancelFadeOutToScene();

            // Which ragdolls are being pulled in is recorded before the wormhole is closed.
            bool[] ragdollInWormhole = new bool[ragdolls.Length];
            for (int i = 0; i < ragdolls.Length; i++)
            {
                WormholeSuckable wormholeSuckable = ragdolls[i].GetComponentInChildren<WormholeSuckable>();
                ragdollInWormhole[i] = wormhole.IsSuckingInObj(wormholeSuckable);
            }

            wormhole.Close();

            for (int i = 0; i < ragdolls.Length; i++)
            {
                // Ragdolls already being pulled in snap back hidden; the rest sink normally.
                if (ragdollInWormhole[i])
                    ResetRagdoll(i);
                else
                    LerpOutRagdoll(i);
            }
        }

        /// <summary>
        /// Level transition sequence; the flag set here pauses yaw turning during lerps and lets
        /// Cancel_TransitionOutToLevel act.
        /// </summary>
        IEnumerator _Anim_TransitionToLevel(int levelNumber)
        {
            isTransitioningOutToSelectedLevel = true;
            SceneSystem.TargetSceneIndex = SceneHelper.BuildIndexFromName($"Level_{levelNumber}");

            int players = GameMode.Current == GameModeType.CoopStory ? 2 : 1;
            LerpInRagdolls();

            // Waits until every active ragdoll is up; in single player only ragdoll 0 was raised.
            yield return new WaitUntil(() => AllRagdollsAre(RagdollState.LerpedIn, false));

            for (int i = 0; i < players; i++)
            {
                ragdolls[i].gameObject.SetActive(true);
                ragdolls[i].DanceController.SetDanceMove(DanceType.Main);
            }

            // Torso colliders stay off while the wormhole opens and the ragdolls turn, and come
            // back on just before the fall.
            for (int i = 0; i < players; i++)
                ragdolls[i].TorsoCollider.enabled = false;

            //make sure the portal opens
            wormhole.Open();
            while (wormhole.IsOpening)
                yield return null;

            //turn ragdoll(s) to face forward
            for (int i = 0; i < players; i++)
            {
                if (cRagdollsFacingForwards[i] != null)
                    StopCoroutine(cRagdollsFacingForwards[i]);

                cRagdollsFacingForwards[i] = StartCoroutine(TurnRagdollToFaceForward(i));

                // Slerps from the current rotation to the start pose over
                // RagdollFaceForwardDuration; on the last frame the fraction passes 1 and Slerp
                // clamps it, so the turn ends exactly on the pose, and the do-while runs at least
                // one step even for a zero duration.
                IEnumerator TurnRagdollToFaceForward(int ragdollIndex)
                {
                    ragdollIsRotatingToFaceForward[ragdollIndex] = true;
                    RagdollDancer ragdoll = ragdolls[ragdollIndex];
                    Quaternion startRot = ragdoll.transform.rotation;
                    float elapsed = 0;
                    do
                    {
                        elapsed += Time.deltaTime;
                        float lerp = elapsed / RagdollFaceForwardDuration;
                        ragdoll.transform.rotation = Quaternion.Slerp(startRot, ragdollStartRot, lerp);
                        yield return null;
                    }
                    while (elapsed < RagdollFaceForwardDuration);
                    ragdollIsRotatingToFaceForward[ragdollIndex] = false;
                }
            }

            // Waits on both turn flags; in single player only flag 0 is set here.
            yield return new WaitUntil(() => !ragdollIsRotatingToFaceForward[0] && !ragdollIsRotatingToFaceForward[1]);

            for (int i = 0; i < players; i++)
                ragdolls[i].DanceController.SetDanceMove(DanceType.Main);

            yield return new WaitForSeconds(0.4f);

            //ragdoll(s) fall forward into the portal
            for (int i = 0; i < players; i++)
                ragdolls[i].TorsoCollider.enabled = true;

            // Ragdolls fall in reverse index order, 0.35 s apart in co-op.
            for (int i = players - 1; i >= 0; i--)
            {
                RagdollDancer ragdoll = ragdolls[i];
                ragdoll.PlayVoiceSound();
                ragdoll.FadeVoiceVolume(1f, 0f, 1f);

                ragdoll.DanceController.JumpingEnabled = false;
                // Making the torso non-kinematic hands it to physics so it falls forward.
                ragdoll.Torso.SetKinematic(false);

                if (players > 1)
                    yield return new WaitForSeconds(.35f);
            }

            //welcome, player(s)
            yield return new WaitWhile(() => wormhole.IsSuckingIn);

            //shut the portal
            wormhole.Close();
            // The wormhole counts as shut only once it is neither closing nor has a close pending.
            yield return new WaitUntil(() => !wormhole.IsClosing && !wormhole.ClosePending);

            //begin the fade-out and wait for it to finish
            screenFader.FadeOutToScene($"Level_{levelNumber}");
            // Also keeps waiting while the fader is missing.
            yield return new WaitWhile(() => screenFader == null || screenFader.FadingOutToScene);

            isTransitioningOutToSelectedLevel = false;

            yield break;
        }

        /// <summary>
        /// Inspector context-menu hooks; the start entry always uses level 1.
        /// </summary>
        [ContextMenu("Debug/Transition Out To Level/Start")]
        public void Debug_TransitionOutToLevel()
        {
            BeginAnim_TransitionOutToLevel(1);
        }

        [ContextMenu("Debug/Transition Out To Level/Cancel")]
        public void Debug_CancelTransitionOutToLevel()
        {
            Cancel_TransitionOutToLevel();
        }

        [ContextMenu("Debug/Reset ragdoll/Ragdoll 1")]
        public void Debug_ResetRagdoll1()
        {
            ResetRagdoll(0);
        }

        [ContextMenu("Debug/Reset ragdoll/Ragdoll 2")]
        public void Debug_ResetRagdoll2()
        {
            ResetRagdoll(1);
        }
        #endregion
    }
}
