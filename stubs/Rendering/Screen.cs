// Engine stand-in: UnityEngine.Screen and Resolution. The screen starts at 1920x1080, full
// screen; SetResolution changes its size. Full screen, the display mode follows the screen size.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public static class Screen
    {
        const int DisplayWidth = 1920, DisplayHeight = 1080;

        public static int width { get; private set; } = DisplayWidth;
        public static int height { get; private set; } = DisplayHeight;
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; } = -2;

        /// <summary>The display mode: the screen's size when full screen, else the desktop's.</summary>
        public static Resolution currentResolution
        {
            get { return fullScreen ? new Resolution { width = width, height = height, refreshRate = 60 } : new Resolution { width = DisplayWidth, height = DisplayHeight, refreshRate = 60 }; }
        }

        public static void SetResolution(int width, int height, bool fullscreen) { SetResolution(width, height, fullscreen, 0); }
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        internal static void Reset()
        {
            width = DisplayWidth;
            height = DisplayHeight;
            fullScreen = true;
            sleepTimeout = -2;
        }
    }
}
