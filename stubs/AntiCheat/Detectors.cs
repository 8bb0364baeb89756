// Stand-in for CodeStage Anti-Cheat Toolkit's ObscuredCheatingDetector and SpeedHackDetector (the package is not on these machines): each keeps its callback and calls it only on a real cause (an obscured value found altered; two clocks that drift apart).
using System;
using System.Diagnostics;

namespace CodeStage.AntiCheat.Detectors
{
    public static class ObscuredCheatingDetector
    {
        private static Action callback;

        public static void StartDetection(Action callback)
        {
            ObscuredCheatingDetector.callback = callback;
        }

        // Called by the obscured types when the encrypted value and the honeypot copy disagree.
        internal static void OnTamper()
        {
            Action cb = callback;
            if (cb != null) cb();
        }
    }

    public static class SpeedHackDetector
    {
        private static Action callback;
        private static bool started;
        private static bool fired;
        private static readonly Stopwatch stopwatch = new Stopwatch();
        private static double lastStopwatchSeconds;
        private static long lastWallTicks;

        public static void StartDetection(Action callback)
        {
            SpeedHackDetector.callback = callback;
            if (started) return;
            started = true;
            stopwatch.Start();
            lastStopwatchSeconds = stopwatch.Elapsed.TotalSeconds;
            lastWallTicks = DateTime.UtcNow.Ticks;
            UnityEngine.Internal.Engine.FrameTick -= OnFrame;
            UnityEngine.Internal.Engine.FrameTick += OnFrame;
        }

        // Once a frame; the two clocks are compared at most once a second.
        private static void OnFrame()
        {
            if (fired) return;
            double stopwatchSeconds = stopwatch.Elapsed.TotalSeconds;
            long wallTicks = DateTime.UtcNow.Ticks;
            double byStopwatch = stopwatchSeconds - lastStopwatchSeconds;
            double byWall = (wallTicks - lastWallTicks) / (double)TimeSpan.TicksPerSecond;
            if (byStopwatch < 1.0 && byWall < 1.0) return;

            lastStopwatchSeconds = stopwatchSeconds;
            lastWallTicks = wallTicks;
            double faster = Math.Max(byStopwatch, byWall);
            double slower = Math.Min(byStopwatch, byWall);
            if (faster > 1.5 * slower && faster - slower > 1.0)
            {
                fired = true;
                UnityEngine.Internal.Engine.FrameTick -= OnFrame;
                Action cb = callback;
                if (cb != null) cb();
            }
        }
    }
}
