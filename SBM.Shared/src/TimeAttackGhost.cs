using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Torviza.Utilities;
using SBM.Shared.Interfaces;
using SBM.Shared.Level;
using SBM.Shared.Input;
using SBM.Shared.Save;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace SBM.Shared
{
    /// <summary>
    /// Loads a replay file, and re-plays it in-world as a "ghost" of the player.
    /// The replay data must be recored to a file using the TimeAttackGhostRecorder component, which is placed on the in-world Player object. 
    /// </summary>
    public class TimeAttackGhost : MonoBehaviour, IWorldResettable
    {
        public static TimeAttackGhost Instance { get; private set; }
        public const string ReplayFilenameExtension = "bytes";

        [Header("Debugging")]
        [SerializeField] bool Debug_ForcePlay = false;
        [SerializeField] int TimeAttackFPS = 0;
        [SerializeField] float TimeAttackDuration = 0f;
        [SerializeField] int TotalFrameCount = 0;
        [SerializeField] int CurrentFrame = 0;

        bool ghostEnabled = false;
        bool playing = false;
        float currentPlayTime = 0;

        [Header("Transforms")]
        public TransformRecordPlayer T_Chest;
        public TransformRecordPlayer T_Head;
        public TransformRecordPlayer T_Ears;
        public TransformRecordPlayer T_Arm_Upper_L;
        public TransformRecordPlayer T_Arm_Upper_R;
        public TransformRecordPlayer T_Arm_Lower_L;
        public TransformRecordPlayer T_Arm_Lower_R;
        public TransformRecordPlayer T_Hips;
        public TransformRecordPlayer T_Tail;
        public TransformRecordPlayer T_Thigh_L;
        public TransformRecordPlayer T_Thigh_R;
        public TransformRecordPlayer T_Shin_L;
        public TransformRecordPlayer T_Shin_R;

        [Header("Fade effect")]
        [SerializeField] float FadedInAlpha = 0.43f;
        [SerializeField] float FadeInDuration = 1f;
        [SerializeField] float FadeOutDuration = 0.6f;
        [SerializeField] SkinnedMeshRenderer meshRenderer;
        Coroutine cFading;

        enum Fade
        {
            In,
            Out
        }

        void Awake()
        {
            if (Instance != null)
            {
                DestroyImmediate(this);
                return;
            }

            Instance = this;

            SetMaterialAlpha(0f);
        }

        // Start is called before the first frame update
        void Start()
        {
            if (GameManager.Exists)
            {
                GameManager.Instance.OnTimerStarted += () =>
                {
                    if (ghostEnabled)
                        BeginGhostReplay();
                };
                GameManager.Instance.OnTimerStopped += () =>
                {
                };
            }

            LoadReplayFile();
        }

        void OnDestroy()
        {
            SetMaterialAlpha(FadedInAlpha); //undo the "bake" of the mesh to editing.
        }

        void LoadReplayFile()
        {
            bool cancel = LevelSystem.CurrentStoryLevel == null;

            if (!cancel)
            {
                TextAsset file = Resources.Load(GetCurrentLevelReplayFilename()) as TextAsset;

                if (file != null)
                {
                    //for reading, each frame takes up 40 bytes.
                    byte[] fileBytes = file.bytes;

                    int replayRecordingFrameCount = (fileBytes.Length / 13);
                    float timeAttackFPS = TimeAttackFPS = GetTimeAttackFPS();
                    TotalFrameCount = replayRecordingFrameCount / 40;

                    TimeAttackDuration = TotalFrameCount * (1f / timeAttackFPS);

                    Debug.Log("Time Attack Ghost loaded with time of: " + (TotalFrameCount / timeAttackFPS).ToString());

                    for (int i = 0; i < 13; ++i)
                    {
                        TransformRecordPlayer trp = null;

                        switch (i)
                        {
                            case 0: trp = T_Chest; break;
                            case 1: trp = T_Head; break;
                            case 2: trp = T_Ears; break;
                            case 3: trp = T_Arm_Upper_L; break;
                            case 4: trp = T_Arm_Upper_R; break;
                            case 5: trp = T_Arm_Lower_L; break;
                            case 6: trp = T_Arm_Lower_R; break;
                            case 7: trp = T_Hips; break;
                            case 8: trp = T_Tail; break;
                            case 9: trp = T_Thigh_L; break;
                            case 10: trp = T_Thigh_R; break;
                            case 11: trp = T_Shin_L; break;
                            case 12: trp = T_Shin_R; break;
                        }

                        if (trp != null)
                        {
                            trp.TimeVsPosition.Clear();
                            trp.TimeVsRotation.Clear();
                            trp.TimeVsScale.Clear();

                            for (int fr = 0; fr < TotalFrameCount; ++fr)
                            {
                                byte[] PosX = fileBytes.RangeSubset(i * replayRecordingFrameCount + fr * 40 + 0, 4);
                                byte[] PosY = fileBytes.RangeSubset(i * replayRecordingFrameCount + fr * 40 + 4, 4);
                                byte[] PosZ = fileBytes.RangeSubset(i * replayRecordingFrameCount + fr * 40 + 8, 4);

                                Vector3 pos = new Vector3(BitConverter.ToSingle(PosX, 0), BitConverter.ToSingle(PosY, 0), BitConverter.ToSingle(PosZ, 0));

                                byte[] RotX = fileBytes.RangeSubset(i * replayRecordingFrameCount + fr * 40 + 12, 4);
                                byte[] RotY = fileBytes.RangeSubset(i * replayRecordingFrameCount + fr * 40 + 16, 4);
                                byte[] RotZ = fileBytes.RangeSubset(i * replayRecordingFrameCount + fr * 40 + 20, 4);
                                byte[] RotW = fileBytes.RangeSubset(i * replayRecordingFrameCount + fr * 40 + 24, 4);

                                Quaternion rot = new Quaternion(BitConverter.ToSingle(RotX, 0), BitConverter.ToSingle(RotY, 0), BitConverter.ToSingle(RotZ, 0), BitConverter.ToSingle(RotW, 0));

                                byte[] ScaX = fileBytes.RangeSubset(i * replayRecordingFrameCount + fr * 40 + 28, 4);
                                byte[] ScaY = fileBytes.RangeSubset(i * replayRecordingFrameCount + fr * 40 + 32, 4);
                                byte[] ScaZ = fileBytes.RangeSubset(i * replayRecordingFrameCount + fr * 40 + 36, 4);

                                Vector3 sca = new Vector3(BitConverter.ToSingle(ScaX, 0), BitConverter.ToSingle(ScaY, 0), BitConverter.ToSingle(ScaZ, 0));

                                trp.TimeVsPosition.Add(pos);
                                trp.TimeVsRotation.Add(rot);
                                trp.TimeVsScale.Add(sca);
                            }
                        }
                    }
                }
                else
                    cancel = true;
            }

            if (cancel)
            {
                Debug.Log("WARNING! NO TIME ATTACK GHOST REPLAY FOUND FOR THIS LEVEL");
                gameObject.SetActive(false);
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (Application.isEditor)
            {
                if (SBM.Shared.Input.InputSystem.GetKeyboardKeyDown(KeyCode.Alpha3))
                {
                    LoadReplayFile();
                    Debug_ForcePlay = true;
                    Debug.Log("Time Attack Ghost reloaded and enabled.");
                }
            }
        }

        void FixedUpdate()
        {
            if (playing)
            {
                if (TimeAttackFPS == 60)
                    ++CurrentFrame;
                else
                {
                    currentPlayTime += Time.deltaTime;
                    CurrentFrame = Mathf.RoundToInt((currentPlayTime / TimeAttackDuration) * TotalFrameCount);
                }

                if (CurrentFrame >= TotalFrameCount)
                {
                    playing = false;
                    DoFade(Fade.Out);
                }
            }

            T_Chest.ApplyFrameNumber(CurrentFrame);
            T_Head.ApplyFrameNumber(CurrentFrame);
            T_Ears.ApplyFrameNumber(CurrentFrame);

            T_Arm_Upper_L.ApplyFrameNumber(CurrentFrame);
            T_Arm_Upper_R.ApplyFrameNumber(CurrentFrame);
            T_Arm_Lower_L.ApplyFrameNumber(CurrentFrame);
            T_Arm_Lower_R.ApplyFrameNumber(CurrentFrame);
            T_Hips.ApplyFrameNumber(CurrentFrame);
            T_Tail.ApplyFrameNumber(CurrentFrame);

            T_Thigh_L.ApplyFrameNumber(CurrentFrame);
            T_Thigh_R.ApplyFrameNumber(CurrentFrame);
            T_Shin_L.ApplyFrameNumber(CurrentFrame);
            T_Shin_R.ApplyFrameNumber(CurrentFrame);
        }

        void ResetGhost()
        {
            CurrentFrame = 0;
            currentPlayTime = 0;

            playing = false;

            if (cFading != null)
                StopCoroutine(cFading);

            meshRenderer.enabled = false;
        }

        void BeginGhostReplay()
        {
            CurrentFrame = 0;
            playing = true;

            meshRenderer.enabled = true;
            DoFade(Fade.In);
        }

        void IWorldResettable.OnWorldReset()
        {
            ghostEnabled = false;

            StoryLevel level = LevelSystem.CurrentStoryLevel;

            if (level != null)
            {
                Badges badges = SaveSystem.Story.Badges;
                ghostEnabled = Debug_ForcePlay || ((badges.IsUnlocked(level.CompletionBadge) && badges.IsUnlocked(level.CarrotBadge) && !badges.IsUnlocked(level.TimeAttackBadge)));
            }

            ResetGhost();
            SetMaterialAlpha(0f);

            if(Debug_ForcePlay)
                LoadReplayFile();
        }

        void SetMaterialAlpha(float alpha)
        {
            for (int i = 0; i < meshRenderer.materials.Length; ++i)
            {
                var mat = meshRenderer.materials[i];
                var c = mat.color;
                c.a = alpha;
                mat.color = c;
            }
        }

        void DoFade(Fade fadeType)
        {
            if (cFading != null)
                StopCoroutine(cFading);

            cFading = StartCoroutine(DoFade(fadeType == Fade.In));
        }

        IEnumerator DoFade(bool fadingIn)
        {
            float duration = fadingIn ? FadeInDuration : FadeOutDuration;
            float timer = 0f;

            while(timer < duration)
            {
                float ratio = Mathf.Clamp01(timer / duration);
                float a = fadingIn ? Mathfx.Hermite(0f, FadedInAlpha, ratio) : Mathfx.Hermite(FadedInAlpha, 0f, ratio);

                SetMaterialAlpha(a);

                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            if (!fadingIn)
                meshRenderer.enabled = false;
        }

        int GetTimeAttackFPS()
        {
            int fps = 60;

            StoryLevel level = LevelSystem.CurrentStoryLevel;

            if (level.Number <= 30)
                fps = 90;

            switch(level.Number)
            {
                case 22:
                case 23:
                case 24:
                case 26:
                case 27:
                case 28:
                case 29:
                case 30:
                    fps = 60;
                    break;
            }

            return fps;
        }

        public static string GetReplayFilenameForLevel(int levelNumber)
        {
            return string.Format("Replays/TimeAttack_{0}", levelNumber);
        }

        public static string GetCurrentLevelReplayFilename()
        {
            return GetReplayFilenameForLevel(LevelSystem.CurrentStoryLevel.Number);
        }
    }
}
