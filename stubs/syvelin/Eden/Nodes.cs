// Stand-in for the maker's scene-graph client library (syvelin.Eden, not rebuilt here): the kinds
// of device node the app shows, with the settings the home controller gives each of them.
using System.Collections.Generic;
using UnityEngine;

namespace syvelin.Eden.SceneGraph
{
    public enum ELockPasswordRequest
    {
        Unknown,
        Activation,
        Always,
        Deactivation
    }

    public enum EShutterValue
    {
        Close,
        Stop,
        Open
    }

    public enum ESeekerValue
    {
        Idle,
        PrevPlay,
        PrevStop,
        NextPlay,
        NextStop
    }

    public enum ESwitchMode
    {
        Normal,
        SendOnlyOff,
        SendOnlyOn
    }

    public enum ETimerMask
    {
        Enable = 0x80
    }

    public enum ETimerDayMask
    {
        Monday = 0x01,
        Tuesday = 0x02,
        Wednesday = 0x04,
        Thursday = 0x08,
        Friday = 0x10,
        Saturday = 0x20,
        Sunday = 0x40
    }

    public enum EForceTimerRowStyle
    {
        StartEndDate,
        StartDate
    }

    /// <summary>0 is open, 1 is locked.</summary>
    public class Lock : ValueNode<int>
    {
        public ELockPasswordRequest passwordRequest;
        public string password;
        public DynamicPassword dynamicPassword;
    }

    /// <summary>A password that an Info node of the home supplies.</summary>
    public class DynamicPassword
    {
        public Info infoValue;
    }

    public class Info : ValueNode<string>
    {
    }

    public class Pulse : ValueNode<int>
    {
    }

    public class Seeker : ValueNode<ESeekerValue>
    {
    }

    public class Shutter : ValueNode<EShutterValue>
    {
    }

    public class Switch : ValueNode<int>
    {
        public ESwitchMode switchMode;
    }

    /// <summary>The value is normalised to 0..1 between min and max.</summary>
    public class Slider : ValueNode<float>
    {
        public float min, max, step;
        public int digits;
        public bool rightSide, noLabel;
        public string suffix;
        public List<SliderIcon> icons = new List<SliderIcon>();
    }

    public class SliderIcon
    {
        public string srcId;
        public TextureTransform textureTransform = new TextureTransform();
        public Color32 color;
    }

    public class TextureTransform
    {
        public float[] offset = { 0, 0 };
        public float[] size = { 1, 1 };
    }

    /// <summary>TextFormat names some values, such as 0 for "Off".</summary>
    public class Tuner : ValueNode<float>
    {
        public float min, max, step;
        public int digits;
        public string suffix;
        public Dictionary<float, string> TextFormat = new Dictionary<float, string>();
    }

    /// <summary>The value is the interval as JSON.</summary>
    public class TimeInterval : ValueNode<string>
    {
    }
}

namespace syvelin.Eden.SceneGraph.Shared
{
    public class Thermostat : Tuner
    {
    }
}
