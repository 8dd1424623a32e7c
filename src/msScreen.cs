/*
 * Tracks the app's screen orientation, converts Unity safe-area pixel measurements into GUI units,
 * and tells listeners when the screen changes. Every size is scaled by multiplying by
 * blrGui.mainCamera.pixelSize.y. Init stores the requested orientation and forced flag, captures
 * the camera delta, subscribes UpdateScreen to blrSystem.onScreenChangedCallback and applies the
 * orientation through SetOrientation. msScreenUpdater polls resolution and orientation every frame
 * and also calls UpdateScreen. UpdateScreen re-applies the device orientation in map style, then
 * raises the height, width and orientation callbacks in that order.
 */
using UnityEngine;
using System;
using blr.Unity;
using blrGui = syvelin.Unity.Gui.System;

/// <summary>
/// Application orientation.
/// </summary>
public enum EMsScreenOrientation
{
	/// <summary>
	/// Screen automatic rotation
	/// </summary>
	AutoRotation,
	/// <summary>
	/// Screen landscape left rotation
	/// </summary>
	LandscapeLeft,
	/// <summary>
	/// Screen landscape right rotation
	/// </summary>
	LandscapeRight,
	/// <summary>
	/// Screen portrait rotation
	/// </summary>
	Portrait,
	/// <summary>
	/// Screen portrait upside down rotation
	/// </summary>
	PortraitUpsideDown,
	/// <summary>
	/// Easter Egg
	/// </summary>
	Eve,
	/// <summary>
	/// Unknow orientation
	/// </summary>
	Unknown
}

public delegate void msScreenOrientationChange (EMsScreenOrientation orientation);
public delegate void msScreenAppWidthChange (float appWidth);
public delegate void msScreenAppHeigthChange (float appHeight);

public static class msScreen
{
	/// <summary>
	/// Gets the screen height.
	/// </summary>
	/// <value>The height.</value>
	public static float AppHeight{
		get{
			// Safe-area height in pixels times the camera's y pixel factor, so the result is in
			// GUI units rather than raw pixels.
			return Screen.safeArea.height * blrGui.mainCamera.pixelSize.y;
		}
	}

	/// <summary>
	/// Gets the screen width.
	/// </summary>
	/// <value>The width.</value>
	public static float AppWidth{
		get{
			// Uses the same y factor as AppHeight, so both dimensions are scaled by one shared
			// value.
			return  Screen.safeArea.width * blrGui.mainCamera.pixelSize.y;
		}
	}

	/// <summary>
	/// Gets the height of the safe area.
	/// </summary>
	/// <value>The height of the safe area.</value>
	public static float SafeAreaDeltaHeight{
		get{
			// Same value as SafeBarTopSize, so it is zero in landscape and on iPad models.
			return SafeBarTopSize;
		}
	}

	/// <summary>
	/// Gets the width of the safe area.
	/// </summary>
	/// <value>The width of the safe area.</value>
	public static float SafeAreaDeltaWidth{
		get{
			// The safe area's left offset in pixels, scaled like the other sizes.
			return Screen.safeArea.x * blrGui.mainCamera.pixelSize.y;
		}
	}

	public static float SafeBarTopSize {
		get {
			// Landscape screens and any device whose model starts with "iPad" report no top bar.
			// The safe area counts from the bottom left, so the top bar is what lies above it.
			if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight || SystemInfo.deviceModel.StartsWith ("iPad"))
				return 0f;
			else
				return (Screen.height - Screen.safeArea.height - Screen.safeArea.y) * blrGui.mainCamera.pixelSize.y;
		}
	}

	public static float SafeBarBottomSize {
		get {
			// Both branches return safeArea.y scaled, so the bottom inset is the same for every
			// orientation and device.
			if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight || SystemInfo.deviceModel.StartsWith ("iPad"))
				return Screen.safeArea.y * blrGui.mainCamera.pixelSize.y;
			else
				return Screen.safeArea.y *  blrGui.mainCamera.pixelSize.y;
		}
	}

	/// <summary>
	/// Captured once in Init; Delta returns it only on handheld devices, and before Init it stays
	/// zero.
	/// </summary>
	private static Vector2 _delta = Vector2.zero;

    public static blrAlignUtility.EMode AlignmentMode
    {
        get
        {
            return _alignmentMode;
        }
    }

    /// <summary>
    /// Only stores the mode; inside this class nothing reads it except AlignmentMode.
    /// </summary>
    public static void SetAlignmentMode(blrAlignUtility.EMode alignmentMode)
    {
        _alignmentMode = alignmentMode;
    }

    /// <summary>
    /// When true, SetOrientation ignores the requested orientation and enables every rotation, and
    /// UpdateScreen re-applies the device's current orientation.
    /// </summary>
    private static bool _isMapStyle = false;
    private static blrAlignUtility.EMode _alignmentMode = blrAlignUtility.EMode.Center;

    /// <summary>
    /// Applications the height change event handler.
    /// </summary>
    /// <value>The on app height change.</value>
    public static msScreenAppHeigthChange	onAppHeigthChange {
		get {
			return _onAppHeigthChange;
		}
		set {
			_onAppHeigthChange = value;
		}
	}
	/// <summary>
	/// Holds a single delegate that the setter replaces rather than adds to; null means no
	/// listener, and UpdateScreen checks for that before invoking.
	/// </summary>
	private static msScreenAppHeigthChange		_onAppHeigthChange = null;

	/// <summary>
	/// Applications width change event handler.
	/// </summary>
	/// <value>The on app width change.</value>
	public static msScreenAppWidthChange		onAppWidthChange {
		get {
			return _onAppWidthChange;
		}
		set {
			_onAppWidthChange = value;
		}
	}
	private static msScreenAppWidthChange		_onAppWidthChange = null;

	/// <summary>
	/// Screens the orientation change event handler.
	/// </summary>
	/// <value>The on screen orientation change.</value>
	public static msScreenOrientationChange		onScreenOrientationChange {
		get {
			return _onScreenOrientationChange;
		}
		set {
			_onScreenOrientationChange = value;
		}
	}
	private static msScreenOrientationChange		_onScreenOrientationChange = null;
	/// <summary>
	/// Only stored by Init and exposed through IsForced; no code in this class changes behaviour on
	/// it.
	/// </summary>
	private static bool _isForced = false;

	/// <summary>
	/// Init the specified orientation.
	/// </summary>
	/// <param name="orientation">Orientation.</param>
	/// <param name="isForced">If set to <c>true</c> is forced.</param>
	/// <param name="fullScreen">If set to <c>true</c> full screen.</param>
	public static void Init(EMsScreenOrientation orientation, bool isForced, bool fullScreen = false)
	{
        _eOrientation = orientation;
		_isForced = isForced;
		// Sampled once here, so later camera changes are not seen by Delta on handhelds.
		_delta = (Vector2)blrGui.mainCamera.worldViewDelta;

		// Each call to Init adds another handler, so calling it twice makes every screen change
		// run UpdateScreen twice.
		blrSystem.onScreenChangedCallback += () => 
		{
			UpdateScreen ();
		};
			
		SetOrientation(_eOrientation);
	}

	private static EMsScreenOrientation _eOrientation;
	public static EMsScreenOrientation orientation
	{
		get
		{
			return _eOrientation;
		}
	}

	public static int Height
	{
		get
		{
			return Screen.height;
		}
	}
		
	public static int Width
	{
		get
		{
			return Screen.width;
		}
	}

	public static Vector2 Delta{
		get{
			// Off handhelds the camera's live worldViewDelta is read on every access instead of
			// the value saved in Init.
			if(SystemInfo.deviceType != DeviceType.Handheld)
				return	(Vector2)blrGui.mainCamera.worldViewDelta;
			
			return _delta;
			
		}
	}

	public static EMsScreenOrientation ToEMsScreenOrientation(ScreenOrientation orientation)
	{
		switch (orientation) 
		{
		case ScreenOrientation.AutoRotation:
			return EMsScreenOrientation.AutoRotation;
		case ScreenOrientation.LandscapeLeft:
			return EMsScreenOrientation.LandscapeLeft;
		case ScreenOrientation.LandscapeRight:
			return EMsScreenOrientation.LandscapeRight;
		case ScreenOrientation.Portrait:
			return EMsScreenOrientation.Portrait;
		case ScreenOrientation.PortraitUpsideDown:
			return EMsScreenOrientation.PortraitUpsideDown;
		default:
			return EMsScreenOrientation.Unknown;
		}
	}

	/// <summary>
	/// Accepts either the enum name or a digit string from "0" to "4", matched case-sensitively;
	/// anything else, including null, falls to Unknown.
	/// </summary>
	public static EMsScreenOrientation ToEMsScreenOrientation(string orientation)
	{
		switch (orientation) 
		{
		case "4":
		case "AutoRotation":
			return EMsScreenOrientation.AutoRotation;
		case "1":
		case "LandscapeLeft":
			return EMsScreenOrientation.LandscapeLeft;
		case "2":
		case "LandscapeRight":
			return EMsScreenOrientation.LandscapeRight;
		case "0":
		case "Portrait":
			return EMsScreenOrientation.Portrait;
		case "3":
		case "PortraitUpsideDown":
			return EMsScreenOrientation.PortraitUpsideDown;
		default:
			return EMsScreenOrientation.Unknown;
		}
	}

	/// <summary>
	/// Eve and Unknown both fall to the default and become Unity's Unknown.
	/// </summary>
	public static ScreenOrientation ToUnityScreenOrientation(EMsScreenOrientation orientation)
	{
		switch (orientation) 
		{
		case EMsScreenOrientation.AutoRotation:
			return ScreenOrientation.AutoRotation;
		case EMsScreenOrientation.LandscapeLeft:
			return ScreenOrientation.LandscapeLeft;
		case EMsScreenOrientation.LandscapeRight:
			return ScreenOrientation.LandscapeRight;
		case EMsScreenOrientation.Portrait:
			return ScreenOrientation.Portrait;
		case EMsScreenOrientation.PortraitUpsideDown:
			return ScreenOrientation.PortraitUpsideDown;
		default:
			return ScreenOrientation.Unknown;
		}
	}

	/// <summary>
	/// Sets the orientation.
	/// </summary>
	/// <param name="orientation">new orientation.</param>
	public static void SetOrientation(EMsScreenOrientation orientation)
	{
		// Stored before the map-style check, so the orientation property reports the value passed
		// in even when map style overrides the rotation settings.
		_eOrientation = orientation;

		if (!_isMapStyle)
		{
			// Unknown matches no case here, so the Screen rotation flags and orientation are left
			// as they were.
			switch(orientation)
			{
			case EMsScreenOrientation.AutoRotation:
				Screen.autorotateToPortrait = true;
				Screen.autorotateToPortraitUpsideDown = true;
				Screen.autorotateToLandscapeLeft = true;
				Screen.autorotateToLandscapeRight = true;
				Screen.orientation = ScreenOrientation.AutoRotation;
				break;
			case EMsScreenOrientation.LandscapeLeft:
				Screen.autorotateToPortrait = false;
				Screen.autorotateToPortraitUpsideDown = false;
				Screen.autorotateToLandscapeLeft = true;
				Screen.autorotateToLandscapeRight = false;
				Screen.orientation = ScreenOrientation.LandscapeLeft;
				break;
			case EMsScreenOrientation.LandscapeRight:
				Screen.autorotateToPortrait = false;
				Screen.autorotateToPortraitUpsideDown = false;
				Screen.autorotateToLandscapeLeft = false; 
				Screen.autorotateToLandscapeRight = true;
				Screen.orientation = ScreenOrientation.LandscapeRight;
				break;
			case EMsScreenOrientation.Portrait:
				Screen.autorotateToPortrait = true;
				Screen.autorotateToPortraitUpsideDown = false;
				Screen.autorotateToLandscapeLeft = false;
				Screen.autorotateToLandscapeRight = false;
				Screen.orientation = ScreenOrientation.Portrait;
				break;
			case EMsScreenOrientation.PortraitUpsideDown:
				Screen.autorotateToPortrait = false;
				Screen.autorotateToPortraitUpsideDown = true;
				Screen.autorotateToLandscapeLeft = false;
				Screen.autorotateToLandscapeRight = false;
				Screen.orientation = ScreenOrientation.PortraitUpsideDown;
				break;
			// Allows both portrait directions but no landscape, then lets Unity auto-rotate within
			// those limits.
			case EMsScreenOrientation.Eve:
				Screen.autorotateToPortrait = true;
				Screen.autorotateToPortraitUpsideDown = true;
				Screen.autorotateToLandscapeLeft = false;
				Screen.autorotateToLandscapeRight = false;
				Screen.orientation = ScreenOrientation.AutoRotation;
				break;
			}
		}
		else
		{
			// Map style allows every rotation regardless of the argument.
			Screen.autorotateToPortrait = true;
			Screen.autorotateToPortraitUpsideDown = true;
			Screen.autorotateToLandscapeLeft = true;
			Screen.autorotateToLandscapeRight = true;
			Screen.orientation = ScreenOrientation.AutoRotation;
		}
	}

	public static bool IsForced {
		get {
			return _isForced;
		}
	}

	public static bool IsMapStyle
	{
		get
		{
			return _isMapStyle;
		}
		set
		{
			_isMapStyle = value;
		}
	}

	public static void UpdateScreen()
	{
		// Reads Unity's live orientation; in map style, passing it to SetOrientation mainly
		// updates _eOrientation, because that branch enables all rotations anyway.
		EMsScreenOrientation orientation = ToEMsScreenOrientation (Screen.orientation);
		if (_isMapStyle)
		{
			SetOrientation(orientation);
		}

		// Height is reported before width and orientation, so a listener for orientation sees the
		// other two already announced.
		if (_onAppHeigthChange != null)
			_onAppHeigthChange (msScreen.AppHeight);
		if (_onAppWidthChange != null)
			_onAppWidthChange (msScreen.AppWidth);
		if (_onScreenOrientationChange != null)
			_onScreenOrientationChange (orientation);
	}
}

/// <summary>
/// Component that must sit on an active GameObject for its Update to run; it detects screen changes
/// by polling.
/// </summary>
public class msScreenUpdater : MonoBehaviour
{
	int resolutionX;
	int resolutionY;
	ScreenOrientation actualScreenOrientation;

	/// <summary>
	/// Taking a snapshot at Awake keeps the first Update from reporting a change that did not
	/// happen.
	/// </summary>
	void Awake() {
		resolutionX = Screen.width;
		resolutionY = Screen.height;
		actualScreenOrientation = Screen.orientation;
	}

	void Update () {
		// A change in width, height or orientation triggers the update, and the new values are
		// stored afterwards so each change fires only once.
		if(resolutionX != Screen.width || resolutionY != Screen.height || actualScreenOrientation != Screen.orientation)
		{
			Debug.Log (string.Format ("Screen changed !! --> {0}", Screen.safeArea));
			msScreen.UpdateScreen ();

			resolutionX = Screen.width;
			resolutionY = Screen.height;
			actualScreenOrientation = Screen.orientation;
		}
	}
}
