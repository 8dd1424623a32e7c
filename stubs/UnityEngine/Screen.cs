// Stand-in for the Unity engine (a host program, not rebuilt here): the screen and the device.
// The host turns or resizes the screen with Screen.orientation and Screen.SetResolution, and may
// set the safe area and the device model; the device reads as a desktop until it does.
namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Unknown,
        Portrait,
        PortraitUpsideDown,
        LandscapeLeft,
        LandscapeRight,
        AutoRotation
    }

    public enum DeviceType
    {
        Unknown,
        Handheld,
        Console,
        Desktop
    }

    public static class Screen
    {
        static ScreenOrientation _orientation = ScreenOrientation.Portrait;

        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;
        public static Rect safeArea { get; set; } = new Rect(0, 0, 1080, 1920);

        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }

        /// <summary>
        /// Turning to a landscape or portrait orientation swaps the sides when the screen stands
        /// the other way, as a device does. AutoRotation leaves the device as it stands.
        /// </summary>
        public static ScreenOrientation orientation
        {
            get { return _orientation; }
            set
            {
                if (value == ScreenOrientation.AutoRotation)
                    return;
                _orientation = value;
                bool landscape = value == ScreenOrientation.LandscapeLeft || value == ScreenOrientation.LandscapeRight;
                bool portrait = value == ScreenOrientation.Portrait || value == ScreenOrientation.PortraitUpsideDown;
                if ((landscape && height > width) || (portrait && width > height))
                    SetResolution(height, width, true);
            }
        }

        /// <summary>The safe area becomes the whole screen again.</summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            safeArea = new Rect(0, 0, width, height);
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get; set; } = "PC";
        public static DeviceType deviceType { get; set; } = DeviceType.Desktop;
    }
}
