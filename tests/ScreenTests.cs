/*
 * Checks msScreen's orientation rules, conversions, app and safe-bar sizes, and the updater's
 * change callbacks, all on static screen state. xUnit calls Dispose after each test, so the next
 * starts from a portrait 1080x1920 PC screen, unit camera pixels and map style off.
 */
using System;
using System.Collections.Generic;
using blr.Unity;
using UnityEngine;
using Xunit;

public class ScreenTests : IDisposable
{
    public void Dispose()
    {
        msScreen.IsMapStyle = false;
        syvelin.Unity.Gui.System.mainCamera.pixelSize = Vector2.one;
        SystemInfo.deviceModel = "PC";
        Screen.orientation = ScreenOrientation.Portrait;
        Screen.SetResolution(1080, 1920, true);
    }

    /// <summary>
    /// Order of the flags in the asserts: portrait, portrait upside down, landscape left, landscape
    /// right.
    /// </summary>
    static bool[] Rotations()
    {
        return new[] { Screen.autorotateToPortrait, Screen.autorotateToPortraitUpsideDown, Screen.autorotateToLandscapeLeft, Screen.autorotateToLandscapeRight };
    }

    [Fact]
    public void OrientationsSetTheRotationsTheyAllow()
    {
        // A forced start in landscape right allows only that rotation and turns the screen to it.
        msScreen.Init(EMsScreenOrientation.LandscapeRight, true);
        Assert.Equal(new[] { false, false, false, true }, Rotations());
        Assert.Equal(ScreenOrientation.LandscapeRight, Screen.orientation);
        Assert.True(msScreen.IsForced);

        // Unknown keeps the rotations already allowed and only records the value.
        msScreen.SetOrientation(EMsScreenOrientation.Unknown);
        Assert.Equal(new[] { false, false, false, true }, Rotations());
        Assert.Equal(EMsScreenOrientation.Unknown, msScreen.orientation);

        msScreen.SetOrientation(EMsScreenOrientation.LandscapeLeft);
        Assert.Equal(new[] { false, false, true, false }, Rotations());
        msScreen.SetOrientation(EMsScreenOrientation.PortraitUpsideDown);
        Assert.Equal(new[] { false, true, false, false }, Rotations());
        Assert.Equal(ScreenOrientation.PortraitUpsideDown, Screen.orientation);
        msScreen.SetOrientation(EMsScreenOrientation.Portrait);
        Assert.Equal(new[] { true, false, false, false }, Rotations());
        msScreen.SetOrientation(EMsScreenOrientation.Eve);
        Assert.Equal(new[] { true, true, false, false }, Rotations());
        msScreen.SetOrientation(EMsScreenOrientation.AutoRotation);
        Assert.Equal(new[] { true, true, true, true }, Rotations());

        msScreen.SetOrientation(EMsScreenOrientation.Portrait);
        // In map style a fixed orientation still allows every rotation, while the requested value
        // is kept.
        msScreen.IsMapStyle = true;
        msScreen.SetOrientation(EMsScreenOrientation.LandscapeLeft);
        Assert.Equal(new[] { true, true, true, true }, Rotations());
        Assert.Equal(EMsScreenOrientation.LandscapeLeft, msScreen.orientation);
    }

    [Fact]
    public void OrientationsConvert()
    {
        // Strings convert by number or by name and null gives Unknown; Eve maps to Unity's
        // Unknown.
        Assert.Equal(EMsScreenOrientation.LandscapeLeft, msScreen.ToEMsScreenOrientation("1"));
        Assert.Equal(EMsScreenOrientation.AutoRotation, msScreen.ToEMsScreenOrientation("AutoRotation"));
        Assert.Equal(EMsScreenOrientation.Unknown, msScreen.ToEMsScreenOrientation((string)null));
        Assert.Equal(EMsScreenOrientation.PortraitUpsideDown, msScreen.ToEMsScreenOrientation(ScreenOrientation.PortraitUpsideDown));
        Assert.Equal(EMsScreenOrientation.Unknown, msScreen.ToEMsScreenOrientation(ScreenOrientation.Unknown));
        Assert.Equal(ScreenOrientation.LandscapeRight, msScreen.ToUnityScreenOrientation(EMsScreenOrientation.LandscapeRight));
        Assert.Equal(ScreenOrientation.Unknown, msScreen.ToUnityScreenOrientation(EMsScreenOrientation.Eve));
    }

    [Fact]
    public void AppSizeAndSafeBarsFollowOrientationAndDevice()
    {
        // Camera pixel height 0.5 halves pixels: the 1800-high safe area gives 900, the 80 pixels
        // above it (2000 - 120 - 1800) give 40 and the 120 below give 60.
        syvelin.Unity.Gui.System.mainCamera.pixelSize = new Vector2(0.25f, 0.5f);
        Screen.SetResolution(1000, 2000, true);
        Screen.safeArea = new Rect(0, 120, 1000, 1800);
        Assert.Equal(900, msScreen.AppHeight);
        Assert.Equal(500, msScreen.AppWidth);
        Assert.Equal(40, msScreen.SafeBarTopSize);
        Assert.Equal(60, msScreen.SafeBarBottomSize);

        // On this device model the top bar is 0 while the bottom bar still follows the safe area.
        SystemInfo.deviceModel = "iPad8,1";
        Assert.Equal(0, msScreen.SafeBarTopSize);
        Assert.Equal(60, msScreen.SafeBarBottomSize);

        SystemInfo.deviceModel = "PC";
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        // Turned landscape, Width is the long side, 2000; the safe area reaches the top (30 + 970
        // = 1000), the 30 below gives 15 and the 60 at the left gives 30.
        Screen.safeArea = new Rect(60, 30, 1880, 970);
        Assert.Equal(2000, msScreen.Width);
        Assert.Equal(0, msScreen.SafeBarTopSize);
        Assert.Equal(15, msScreen.SafeBarBottomSize);
        Assert.Equal(30, msScreen.SafeAreaDeltaWidth);
    }

    [Fact]
    public void UpdaterReportsAScreenChangeOnceInOrder()
    {
        // Cleared first, so only the handlers set here can fire.
        blrSystem.onScreenChangedCallback = null;
        List<string> raised = new List<string>();
        msScreen.onAppHeigthChange = height => raised.Add("height " + height);
        msScreen.onAppWidthChange = width => raised.Add("width " + width);
        msScreen.onScreenOrientationChange = orientation => raised.Add(orientation.ToString());
        GameObject screen = new GameObject("screen");
        screen.AddComponent<msScreenUpdater>();
        try
        {
            // The first frame after adding the updater raises nothing, as the screen has not
            // changed.
            UnityEngine.Object.RunFrame();
            Assert.Empty(raised);

            // A change raises height, width and orientation in that order, orientation too though
            // it stayed Portrait.
            Screen.SetResolution(800, 1200, true);
            UnityEngine.Object.RunFrame();
            Assert.Equal(new[] { "height 1200", "width 800", "Portrait" }, raised);

            raised.Clear();
            // Turning to landscape swaps width and height.
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            UnityEngine.Object.RunFrame();
            Assert.Equal(new[] { "height 800", "width 1200", "LandscapeLeft" }, raised);

            raised.Clear();
            // An unchanged frame raises nothing, so each change is reported once.
            UnityEngine.Object.RunFrame();
            Assert.Empty(raised);
        }
        finally
        {
            // The callbacks are static, so they are cleared even when an assert fails.
            UnityEngine.Object.Destroy(screen);
            msScreen.onAppHeigthChange = null;
            msScreen.onAppWidthChange = null;
            msScreen.onScreenOrientationChange = null;
        }
    }
}
