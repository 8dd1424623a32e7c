// Stand-in for the maker's 3D GUI (a renderer, not rebuilt here): the item every row and panel is
// drawn with, a MonoBehaviour on its own GameObject that keeps what is set on it, and the GUI
// camera, which a frame after the screen changed raises blrSystem's and each live item's
// onScreenChangedCallback.
using System;
using blr.Unity;
using UnityEngine;

public class syvelinGui3dItem : MonoBehaviour
{
    public enum EVisualStyle
    {
        Normal,
        SummaryStyle,
        IconStyle
    }

    public Vector3 size;
    public float transparency;
    public bool isActive = true;
    public EVisualStyle eVisualStyle;
    public blrAlignUtility.EMode alignment;

    public Action<float, float> onScreenChangedCallback;
    public Action<GameObject, int> onLayerChangedCallback;
    public Action<float> onTransparencyCallback;

    public int layer
    {
        get { return gameObject.layer; }
        set { gameObject.layer = value; }
    }

    public void AlignToScreen(blrAlignUtility.EMode mode)
    {
        alignment = mode;
    }

    public void Show(bool visible, bool animated = false, float delay = 0, bool deactivate = false)
    {
        isActive = visible;
    }
}

public class syvelinGui3dCamera : MonoBehaviour
{
    /// <summary>GUI units per screen pixel.</summary>
    public Vector2 pixelSize = Vector2.one;

    int width;
    int height;
    ScreenOrientation orientation;

    /// <summary>The screen's size in GUI units.</summary>
    public Vector3 worldViewDelta
    {
        get { return new Vector3(Screen.width * pixelSize.x, Screen.height * pixelSize.y); }
    }

    void Awake()
    {
        width = Screen.width;
        height = Screen.height;
        orientation = Screen.orientation;
    }

    void Update()
    {
        if (width == Screen.width && height == Screen.height && orientation == Screen.orientation)
            return;
        Awake();
        if (blrSystem.onScreenChangedCallback != null)
            blrSystem.onScreenChangedCallback();
        foreach (syvelinGui3dItem item in FindObjectsOfType<syvelinGui3dItem>())
            if (item.onScreenChangedCallback != null)
                item.onScreenChangedCallback(width, height);
    }
}

namespace syvelin.Unity.Gui
{
    public static class System
    {
        static syvelinGui3dCamera _mainCamera;

        public static syvelinGui3dCamera mainCamera
        {
            get
            {
                if (_mainCamera == null)
                    _mainCamera = new GameObject("mainCamera").AddComponent<syvelinGui3dCamera>();
                return _mainCamera;
            }
        }

        public static syvelinIGui3dEventProController CreateEvent()
        {
            return new GameObject("_event").AddComponent<syvelinGui3dEventProController>();
        }
    }
}
