using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Torviza.Utilities;
using SBM.Shared.Interfaces;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace SBM.Shared
{
    /// <summary>
    /// Records all the data needed to replay a path of the Bunny Guy for "Time Attack" ghost data.
    /// Attach this component to the in-world Player object.
    /// </summary>
    [RequireComponent(typeof(Player))]
    public class TimeAttackGhostRecorder : MonoBehaviour, IWorldResettable
    {
        [Header("Replay File")]
        public bool RecordingEnabled = false;

        Player player;

        TransformRecorder tr_Chest = null;
        TransformRecorder tr_Head = null;
        TransformRecorder tr_Ears = null;
        TransformRecorder tr_Arm_Upper_L = null;
        TransformRecorder tr_Arm_Upper_R = null;
        TransformRecorder tr_Arm_Lower_L = null;
        TransformRecorder tr_Arm_Lower_R = null;
        TransformRecorder tr_Hips = null;
        TransformRecorder tr_Tail = null;
        TransformRecorder tr_Thigh_L = null;
        TransformRecorder tr_Thigh_R = null;
        TransformRecorder tr_Shin_L = null;
        TransformRecorder tr_Shin_R = null;

        void Awake()
        {
            if (!Application.isEditor)
            {
                DestroyImmediate(this);
                return;
            }

            WorldResetHandler.RegisterWorldResettable(this);
        }

        // Start is called before the first frame update
        void Start()
        {
            player = GetComponent<Player>();

            tr_Ears = player.Ears.gameObject.AddComponent<TransformRecorder>();
            tr_Head = player.Head.gameObject.AddComponent<TransformRecorder>();
            tr_Chest = player.Chest.gameObject.AddComponent<TransformRecorder>();
            tr_Arm_Upper_R = player.ArmUpperR.gameObject.AddComponent<TransformRecorder>();
            tr_Arm_Upper_L = player.ArmUpperL.gameObject.AddComponent<TransformRecorder>();
            tr_Arm_Lower_R = player.ArmLowerR.gameObject.AddComponent<TransformRecorder>();
            tr_Arm_Lower_L = player.ArmLowerL.gameObject.AddComponent<TransformRecorder>();
            tr_Hips = player.Hips.gameObject.AddComponent<TransformRecorder>();
            tr_Tail = player.Tail.gameObject.AddComponent<TransformRecorder>();
            tr_Thigh_R = player.ThighR.gameObject.AddComponent<TransformRecorder>();
            tr_Thigh_L = player.ThighL.gameObject.AddComponent<TransformRecorder>();
            tr_Shin_R = player.ShinR.gameObject.AddComponent<TransformRecorder>();
            tr_Shin_L = player.ShinL.gameObject.AddComponent<TransformRecorder>();

            GameManager.Instance.OnTimerStarted += () =>
            {
                if (RecordingEnabled)
                {
                    ResetRecording();
                    SetRecording(true);
                    Debug.Log("Player Replay Record started!");
                }
            };


            GameManager.Instance.OnTimerStopped += () =>
            {
                if (RecordingEnabled)
                {
                    RoundState roundState = GameManager.Instance.RoundState;

                    if (roundState == RoundState.Ending || roundState == RoundState.Ended)
                    {
                        SetRecording(false);
                        SaveRecordingToFile();
                        return;
                    }
                }

                //else
                Debug.Log("Player Replay Record cancelled!");
                ResetRecording();
            };
        }

        // Update is called once per frame
        void Update()
        {
            if (Application.isEditor)
            {
                if (SBM.Shared.Input.InputSystem.GetKeyboardKeyDown(KeyCode.Alpha1))
                {
                    if (!RecordingEnabled)
                    {
                        Debug.Log("Player Replay Recording enabled!");
                        RecordingEnabled = true;
                    }
                    else
                    {
                        Debug.Log("Player Replay Recording disabled!");
                        RecordingEnabled = false;
                    }
                }
            }
        }

        void SetRecording(bool recording)
        {
            tr_Chest.RecordingEnabled = recording;
            tr_Head.RecordingEnabled = recording;
            tr_Ears.RecordingEnabled = recording;

            tr_Arm_Upper_L.RecordingEnabled = recording;
            tr_Arm_Upper_R.RecordingEnabled = recording;
            tr_Arm_Lower_L.RecordingEnabled = recording;
            tr_Arm_Lower_R.RecordingEnabled = recording;
            tr_Hips.RecordingEnabled = recording;
            tr_Tail.RecordingEnabled = recording;

            tr_Thigh_L.RecordingEnabled = recording;
            tr_Thigh_R.RecordingEnabled = recording;
            tr_Shin_L.RecordingEnabled = recording;
            tr_Shin_R.RecordingEnabled = recording;
        }

        void ResetRecording()
        {
            tr_Chest.DeleteRecording();
            tr_Head.DeleteRecording();
            tr_Ears.DeleteRecording();

            tr_Arm_Upper_L.DeleteRecording();
            tr_Arm_Upper_R.DeleteRecording();
            tr_Arm_Lower_L.DeleteRecording();
            tr_Arm_Lower_R.DeleteRecording();
            tr_Hips.DeleteRecording();
            tr_Tail.DeleteRecording();

            tr_Thigh_L.DeleteRecording();
            tr_Thigh_R.DeleteRecording();
            tr_Shin_L.DeleteRecording();
            tr_Shin_R.DeleteRecording();
        }

        void IWorldResettable.OnWorldReset()
        {
            SetRecording(false);
            ResetRecording();
        }

        void SaveRecordingToFile()
        {
            List<byte> bytes = new List<byte>();

            bytes.AddRange(tr_Chest.GetRecordData());
            bytes.AddRange(tr_Head.GetRecordData());
            bytes.AddRange(tr_Ears.GetRecordData());

            bytes.AddRange(tr_Arm_Upper_L.GetRecordData());
            bytes.AddRange(tr_Arm_Upper_R.GetRecordData());
            bytes.AddRange(tr_Arm_Lower_L.GetRecordData());
            bytes.AddRange(tr_Arm_Lower_R.GetRecordData());
            bytes.AddRange(tr_Hips.GetRecordData());
            bytes.AddRange(tr_Tail.GetRecordData());

            bytes.AddRange(tr_Thigh_L.GetRecordData());
            bytes.AddRange(tr_Thigh_R.GetRecordData());
            bytes.AddRange(tr_Shin_L.GetRecordData());
            bytes.AddRange(tr_Shin_R.GetRecordData());

            //Write the binary replay data into the Resources folder.
            string fullPath = "Assets/Resources/" + TimeAttackGhost.GetCurrentLevelReplayFilename() + "." + TimeAttackGhost.ReplayFilenameExtension;
            File.WriteAllBytes(fullPath, bytes.ToArray());

            Debug.Log(string.Format("Replay file saved as TextAsset to {0}. Time Attack time: {1}", fullPath, tr_Chest.framesRecorded / 60f));
        }
    }
}
