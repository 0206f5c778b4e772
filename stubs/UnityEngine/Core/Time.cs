// Stand-in for Unity's Time: advanced by the host loop (EngineHost.Frame); realtimeSinceStartup reads the clock.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static partial class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static double s_Time, s_Unscaled, s_FixedTime, s_FixedUnscaled, s_LevelLoad;
        static float s_DeltaTime, s_UnscaledDelta, s_Smooth;
        static bool s_InFixed;
        static float s_TimeScale = 1f;

        public static float time => (float)(s_InFixed ? s_FixedTime : s_Time);
        public static float deltaTime => s_InFixed ? fixedDeltaTime : s_DeltaTime;
        public static float unscaledTime => (float)(s_InFixed ? s_FixedUnscaled : s_Unscaled);
        public static float unscaledDeltaTime => s_InFixed ? fixedUnscaledDeltaTime : s_UnscaledDelta;
        public static float fixedTime => (float)s_FixedTime;
        public static float fixedUnscaledTime => (float)s_FixedUnscaled;
        public static float fixedUnscaledDeltaTime => s_TimeScale > 0f ? fixedDeltaTime / s_TimeScale : fixedDeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float smoothDeltaTime => s_Smooth;
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;
        public static int frameCount { get; private set; }
        public static float timeSinceLevelLoad => (float)(s_Time - s_LevelLoad);
        public static float timeScale
        {
            get => s_TimeScale;
            set { if (value < 0f) { Debug.LogError("Time.timeScale is out of range."); return; } s_TimeScale = value; }
        }

        internal static void ResetTime()
        {
            s_Time = s_Unscaled = s_FixedTime = s_FixedUnscaled = s_LevelLoad = 0;
            s_DeltaTime = s_UnscaledDelta = s_Smooth = 0f;
            s_InFixed = false; s_TimeScale = 1f; fixedDeltaTime = 0.02f; maximumDeltaTime = 1f / 3f; frameCount = 0;
            s_Clock.Restart();
        }

        /// <summary>
        /// Unity measures each frame's delta from the real clock, but here deltaTime comes only
        /// from the dt the host passes in. Only realtimeSinceStartup reads the stopwatch.
        /// </summary>
        internal static void BeginFrame(float dt)
        {
            frameCount++;
            s_UnscaledDelta = Math.Max(0f, dt);
            s_DeltaTime = Math.Min(s_UnscaledDelta, maximumDeltaTime) * s_TimeScale;
            s_Smooth = frameCount == 1 ? s_DeltaTime : s_Smooth + (s_DeltaTime - s_Smooth) * 0.2f;
            s_Time += s_DeltaTime;
            s_Unscaled += s_UnscaledDelta;
        }

        internal static bool NextFixedStep()
        {
            if (fixedDeltaTime <= 0f || s_FixedTime + fixedDeltaTime > s_Time + 1e-6) return false;
            s_FixedTime += fixedDeltaTime;
            s_FixedUnscaled += fixedUnscaledDeltaTime;
            s_InFixed = true;
            return true;
        }

        internal static void EndFixedSteps() => s_InFixed = false;
        internal static void LevelLoaded() => s_LevelLoad = s_Time;
    }
}
