/*
 * Sends a user's game state: the mode as one byte, then a nested block holding the scene index,
 * round state and timers, pause and resume counters, per-player lives, team scores and winner
 * flags. GameData writes the mode and hands the writer to GameManagerData. On receipt it reads
 * back in the same order into the same Manager instance, so the field order in the two Serialize
 * methods and the two Deserialize methods must match exactly.
 */
using Torviza.Networking;
using System;

namespace SBM.Shared.Networking.Data
{
    [Serializable]
    public class GameData : NetworkData
    {
        public GameModeType Mode;
        /// <summary>
        /// Readonly, so Deserialize fills this one object in place instead of replacing it, and
        /// anyone holding a reference to it sees the new values after each read.
        /// </summary>
        public readonly GameManagerData Manager = new();

        #region Network functionality
        protected override void Serialize(ISerializer ser)
        {
            // The enum goes on the wire as one byte, so its values must fit in 0 to 255.
            ser.Write((byte)Mode); // GameModeType
            ser.Serialize(Manager); // GameManagerData
        }

        protected override void Deserialize(IDeserializer deser)
        {
            Mode = (GameModeType)deser.Read<byte>(); // GameModeType
            deser.Deserialize(Manager); // GameManagerData
        }
        #endregion

        [Serializable]
        public class GameManagerData : ISerializable
        {
            public byte SceneIndex;
            public ushort ResetCount;
            public RoundState RoundState;
            public float RoundTimer;
            public float WorldTime;
            public ushort PauseCount;
            public ushort ResumeCount;

            public byte[] PlayerLives;
            public byte ScoreRedTeam;
            public byte ScoreBlueTeam;
            public byte WinningPlayerNumber;
            public bool RedTeamIsWinner;
            public bool BlueTeamIsWinner;

            #region Constructors
            #region Default constructor
            public GameManagerData()
            {
                // Four entries, one per player slot. Both Serialize and Deserialize loop over this
                // array's length, so sender and receiver must hold arrays of the same length, or
                // every later field is read from the wrong position.
                PlayerLives = new byte[4];
            }
            #endregion
            #endregion

            #region Network functionality
            public void Serialize(ISerializer ser)
            {
                ser.Write(SceneIndex); // byte
                ser.Write(ResetCount); // ushort
                // RoundState is narrowed to one byte here and widened back by the cast in
                // Deserialize, so its values must also stay within 0 to 255.
                ser.Write((byte)RoundState); // byte -> RoundState (enum)
                ser.Write<float>(RoundTimer);
                ser.Write<float>(WorldTime);
                ser.Write(PauseCount); // ushort
                ser.Write(ResumeCount); // ushort

                for (int i = 0; i < PlayerLives.Length; i++)
                {
                    ser.Write(PlayerLives[i]); // byte
                }

                ser.Write(ScoreRedTeam); // byte
                ser.Write(ScoreBlueTeam); // byte
                ser.Write(WinningPlayerNumber); // byte
                ser.Write<bool>(RedTeamIsWinner);
                ser.Write<bool>(BlueTeamIsWinner);
            }

            public void Deserialize(IDeserializer deser)
            {
                SceneIndex = deser.Read<byte>();
                ResetCount = deser.Read<ushort>();
                RoundState = (RoundState)deser.Read<byte>();
                RoundTimer = deser.Read<float>();
                WorldTime = deser.Read<float>();
                PauseCount = deser.Read<ushort>();
                ResumeCount = deser.Read<ushort>();

                for (int i = 0; i < PlayerLives.Length; i++)
                {
                    PlayerLives[i] = deser.Read<byte>();
                }

                ScoreRedTeam = deser.Read<byte>(); // byte
                ScoreBlueTeam = deser.Read<byte>(); // byte
                WinningPlayerNumber = deser.Read<byte>(); // byte
                RedTeamIsWinner = deser.Read<bool>();
                BlueTeamIsWinner = deser.Read<bool>();
            }
            #endregion

            /// <summary>
            /// Resets the scalar fields for reuse and returns RoundState to Reset, while
            /// PlayerLives keeps its values and length.
            /// </summary>
            public void Clear()
            {
                SceneIndex = 0;
                ResetCount = 0;
                RoundState = RoundState.Reset;
                RoundTimer = 0;
                WorldTime = 0;
                PauseCount = 0;
                ResumeCount = 0;
                ScoreRedTeam = 0;
                ScoreBlueTeam = 0;
                WinningPlayerNumber = 0;
                RedTeamIsWinner = false;
                BlueTeamIsWinner = false;
            }
        }
    }
}
