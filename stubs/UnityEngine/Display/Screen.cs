// Stand-in for Unity's Screen: holds the window's size and mode; there is no real display.
namespace UnityEngine
{
    public static partial class Screen
    {
        private static Resolution current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        /// <summary>
        /// A fixed list of four 60 Hz modes, whereas Unity lists the modes the monitor reports.
        /// </summary>
        public static Resolution[] resolutions { get; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
            new Resolution { width = 2560, height = 1440, refreshRate = 60 },
        };

        public static Resolution currentResolution => current;
        public static int width => current.width;
        public static int height => current.height;
        public static bool fullScreen { get; set; } = true;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            current.width = width;
            current.height = height;
            fullScreen = fullscreen;
        }
    }
}
