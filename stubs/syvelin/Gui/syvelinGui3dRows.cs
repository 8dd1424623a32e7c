// Stand-in for the maker's 3D GUI (a renderer, not rebuilt here): the rows that show the devices.
// Each row keeps what is set on it and gives it back; Update draws its label and value into
// drawnText. A user's gesture (or a test) changes a row and invokes its callback.
using System;
using System.Collections.Generic;
using syvelin.Eden.SceneGraph;
using UnityEngine;

public enum ELockRequestPasswordMode
{
    Always,
    Activation,
    Deactivation
}

public enum ESeekerInteractionMode
{
    Normal,
    Selection
}

public enum EGfxSwitchMode
{
    Normal,
    SendOnlyOff,
    SendOnlyOn
}

public enum EGfxSwitchState
{
    Off,
    On
}

public interface syvelinIGui3dBaseController
{
    syvelinGui3dItem item { get; }
    syvelinGui3dBaseItemRow baseItemRow { get; }
    bool isFeedbackBarVisible { get; set; }
    bool IsHide { get; set; }
    bool IsDisable { get; set; }
    bool isBlinking { get; set; }
    bool isTimerMode { get; set; }
    Action onClickComponentCallback { get; set; }
    string drawnText { get; }
    void Update();
}

/// <summary>The part every row shares: label, markers and the bars under it.</summary>
public class syvelinGui3dBaseItemRow
{
    public string label;
    public bool boldText;
    public bool isTimed;
    public bool withoutBackground;
    public bool isFeedbackBarVisible;
    public bool isConfirmActionBarVisible;
    public Vector3 overflowScale;
    /// <summary>The user confirms on the confirm action bar.</summary>
    public Action onConfirmActionCallback;
}

public class syvelinGui3dText
{
    public string text;

    public void Update()
    {
    }
}

public abstract class syvelinGui3dRowProController : syvelinIGui3dBaseController
{
    protected syvelinGui3dRowProController(string label)
    {
        item = new GameObject(label).AddComponent<syvelinGui3dItem>();
        baseItemRow.label = label;
    }

    public syvelinGui3dItem item { get; private set; }
    public syvelinGui3dBaseItemRow baseItemRow { get; } = new syvelinGui3dBaseItemRow();
    public bool isFeedbackBarVisible
    {
        get { return baseItemRow.isFeedbackBarVisible; }
        set { baseItemRow.isFeedbackBarVisible = value; }
    }
    public bool IsHide { get; set; }
    public bool IsDisable { get; set; }
    public bool isBlinking { get; set; }
    public bool isTimerMode { get; set; }
    public bool isTimerRow { get; set; }
    public float zHeigthNumericPad { get; set; }
    public Action onClickComponentCallback { get; set; }
    public string drawnText { get; private set; }

    public void Update()
    {
        drawnText = baseItemRow.label + ": " + DisplayText();
    }

    /// <summary>The value as a timer event or a forced value stores it, with a decimal point.</summary>
    public abstract string ValueText();

    protected virtual string DisplayText()
    {
        return ValueText();
    }
}

/// <summary>A row whose value is on (1) or off (0).</summary>
public abstract class syvelinGui3dOnOffRowProController : syvelinGui3dRowProController, syvelinIGui3dOnOffRowProController
{
    bool _value;
    IconModel _icon;

    protected syvelinGui3dOnOffRowProController(string label) : base(label) { }

    public void SetValue(bool value) { _value = value; }
    public bool GetValue() { return _value; }
    public IconModel GetIcon() { return _icon; }
    public void SetIcon(IconModel icon) { _icon = icon; }

    public override string ValueText()
    {
        return _value ? "1" : "0";
    }
}

public interface syvelinIGui3dOnOffRowProController : syvelinIGui3dBaseController
{
    void SetValue(bool value);
    bool GetValue();
    IconModel GetIcon();
    void SetIcon(IconModel icon);
}

public interface syvelinIGui3dEveRowLockProController : syvelinIGui3dOnOffRowProController
{
    Action<syvelinIGui3dEveRowLockProController> onValueChangeCallback { get; set; }
    syvelinGui3dText text { get; }
    ELockRequestPasswordMode passwordMode { get; set; }
    /// <summary>The MD5 of the password the user must give.</summary>
    string password { get; set; }
}

public class syvelinGui3dEveRowLockProController : syvelinGui3dOnOffRowProController, syvelinIGui3dEveRowLockProController
{
    public syvelinGui3dEveRowLockProController(string label) : base(label) { }

    public Action<syvelinIGui3dEveRowLockProController> onValueChangeCallback { get; set; }
    public syvelinGui3dText text { get; } = new syvelinGui3dText();
    public ELockRequestPasswordMode passwordMode { get; set; }
    public string password { get; set; }
}

public interface syvelinIGui3dEveRowPulseProController : syvelinIGui3dOnOffRowProController
{
    Action<syvelinIGui3dEveRowPulseProController> onValueChangeCallback { get; set; }
}

public class syvelinGui3dEveRowPulseProController : syvelinGui3dOnOffRowProController, syvelinIGui3dEveRowPulseProController
{
    public syvelinGui3dEveRowPulseProController(string label) : base(label) { }

    public Action<syvelinIGui3dEveRowPulseProController> onValueChangeCallback { get; set; }
}

public interface syvelinIGui3dEveRowSwitchProController : syvelinIGui3dBaseController
{
    Action<syvelinIGui3dEveRowSwitchProController> onValueChangeCallback { get; set; }
    EGfxSwitchMode switchMode { get; set; }
    void SetValue(bool value);
    bool GetValue();
    /// <summary>Indexed by EGfxSwitchState.</summary>
    IconModel[] GetIcons();
    void SetIcon(IconModel on, IconModel off);
}

public class syvelinGui3dEveRowSwitchProController : syvelinGui3dOnOffRowProController, syvelinIGui3dEveRowSwitchProController
{
    IconModel[] _icons = new IconModel[2];

    public syvelinGui3dEveRowSwitchProController(string label) : base(label) { }

    public Action<syvelinIGui3dEveRowSwitchProController> onValueChangeCallback { get; set; }
    public EGfxSwitchMode switchMode { get; set; }

    public IconModel[] GetIcons()
    {
        return _icons;
    }

    public void SetIcon(IconModel on, IconModel off)
    {
        _icons[(int)EGfxSwitchState.On] = on;
        _icons[(int)EGfxSwitchState.Off] = off;
    }
}

public interface syvelinIGui3dEveRowSeekerProController : syvelinIGui3dBaseController
{
    Action<syvelinIGui3dEveRowSeekerProController, ESeekerValue> onValueChangeCallback { get; set; }
    IconModel prevIcon { get; }
    IconModel nextIcon { get; }
    ESeekerInteractionMode interactionMode { get; set; }
    void SetValue(ESeekerValue value);
    ESeekerValue GetValue();
    void SetIcon(IconModel prev, IconModel next);
}

public class syvelinGui3dEveRowSeekerProController : syvelinGui3dRowProController, syvelinIGui3dEveRowSeekerProController
{
    ESeekerValue _value;

    public syvelinGui3dEveRowSeekerProController(string label) : base(label) { }

    public Action<syvelinIGui3dEveRowSeekerProController, ESeekerValue> onValueChangeCallback { get; set; }
    public IconModel prevIcon { get; private set; }
    public IconModel nextIcon { get; private set; }
    public ESeekerInteractionMode interactionMode { get; set; }

    public void SetValue(ESeekerValue value) { _value = value; }
    public ESeekerValue GetValue() { return _value; }

    public void SetIcon(IconModel prev, IconModel next)
    {
        prevIcon = prev;
        nextIcon = next;
    }

    public override string ValueText()
    {
        return ((int)_value).ToString();
    }
}

public interface syvelinIGui3dEveRowShutterProController : syvelinIGui3dBaseController
{
    Action<syvelinIGui3dEveRowShutterProController> onValueChangeCallback { get; set; }
    IconModel arrowLeftIcon { get; }
    IconModel handIcon { get; }
    IconModel arrowRightIcon { get; }
    bool isTimerRow { get; set; }
    /// <summary>1 is Close, 2 is Stop, 3 is Open.</summary>
    void SetValue(int position);
    int GetValue();
    EShutterValue GetValueAsEnum();
    void SetIcons(IconModel arrowLeft, IconModel hand, IconModel arrowRight, EShutterValue value);
}

public class syvelinGui3dEveRowShutterProController : syvelinGui3dRowProController, syvelinIGui3dEveRowShutterProController
{
    int _position;

    public syvelinGui3dEveRowShutterProController(string label) : base(label) { }

    public Action<syvelinIGui3dEveRowShutterProController> onValueChangeCallback { get; set; }
    public IconModel arrowLeftIcon { get; private set; }
    public IconModel handIcon { get; private set; }
    public IconModel arrowRightIcon { get; private set; }

    public void SetValue(int position) { _position = position; }
    public int GetValue() { return _position; }

    public EShutterValue GetValueAsEnum()
    {
        return (EShutterValue)(_position - 1);
    }

    /// <summary>The stand-in draws no icons, so the position they show is not kept.</summary>
    public void SetIcons(IconModel arrowLeft, IconModel hand, IconModel arrowRight, EShutterValue value)
    {
        arrowLeftIcon = arrowLeft;
        handIcon = hand;
        arrowRightIcon = arrowRight;
    }

    public override string ValueText()
    {
        return _position.ToString();
    }
}

public interface syvelinIGui3dEveRowSliderProController : syvelinIGui3dBaseController
{
    Action<syvelinIGui3dEveRowSliderProController> onSliderUpCallback { get; set; }
    float min { get; set; }
    float max { get; set; }
    float step { get; set; }
    int digits { get; set; }
    bool isRightToLeft { get; set; }
    string suffix { get; set; }
    float zHeigthNumericPad { get; set; }
    /// <summary>The value in min..max.</summary>
    float value { get; }
    void SetValue(float value);
    void SetIcon(IconModel icon);
}

public class syvelinGui3dEveRowSliderProController : syvelinGui3dRowProController, syvelinIGui3dEveRowSliderProController
{
    public syvelinGui3dEveRowSliderProController(string label) : base(label) { }

    public Action<syvelinIGui3dEveRowSliderProController> onSliderUpCallback { get; set; }
    public float min { get; set; }
    public float max { get; set; }
    public float step { get; set; }
    public int digits { get; set; }
    public bool isRightToLeft { get; set; }
    public string suffix { get; set; }
    public float value { get; private set; }
    public IconModel icon { get; private set; }

    public void SetValue(float value) { this.value = value; }
    public void SetIcon(IconModel icon) { this.icon = icon; }

    public override string ValueText()
    {
        return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    protected override string DisplayText()
    {
        return value.ToString("F" + digits) + suffix;
    }
}

public interface syvelinIGui3dEveRowTunerProController : syvelinIGui3dBaseController
{
    Action<syvelinIGui3dEveRowTunerProController> onValueChangeCallback { get; set; }
    bool keepOpen { get; set; }
    float minValue { get; set; }
    float maxValue { get; set; }
    float increment { get; set; }
    int numberOfDigit { get; set; }
    string measurementUnit { get; set; }
    /// <summary>Names shown instead of some values.</summary>
    Dictionary<double, string> TextFormat { get; set; }
    float zHeigthNumericPad { get; set; }
    bool isTimerRow { get; set; }
    void SetValue(double value);
    double GetValue();
}

public class syvelinGui3dEveRowTunerProController : syvelinGui3dRowProController, syvelinIGui3dEveRowTunerProController
{
    double _value;

    public syvelinGui3dEveRowTunerProController(string label) : base(label) { }

    public Action<syvelinIGui3dEveRowTunerProController> onValueChangeCallback { get; set; }
    public bool keepOpen { get; set; }
    public float minValue { get; set; }
    public float maxValue { get; set; }
    public float increment { get; set; }
    public int numberOfDigit { get; set; }
    public string measurementUnit { get; set; }
    public Dictionary<double, string> TextFormat { get; set; }

    public void SetValue(double value) { _value = value; }
    public double GetValue() { return _value; }

    public override string ValueText()
    {
        return _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    protected override string DisplayText()
    {
        string name;
        if (TextFormat != null && TextFormat.TryGetValue(_value, out name))
            return name;
        return _value.ToString("F" + numberOfDigit) + measurementUnit;
    }
}

public interface syvelinIGui3dEveRowTimeIntervalProController : syvelinIGui3dBaseController
{
    Action<syvelinIGui3dEveRowTimeIntervalProController> onValueChange { get; set; }
    TimeIntervalModel Value { get; set; }
}

public class syvelinGui3dEveRowTimeIntervalProController : syvelinGui3dRowProController, syvelinIGui3dEveRowTimeIntervalProController
{
    public syvelinGui3dEveRowTimeIntervalProController(string label) : base(label) { }

    public Action<syvelinIGui3dEveRowTimeIntervalProController> onValueChange { get; set; }
    public TimeIntervalModel Value { get; set; }

    public override string ValueText()
    {
        return Value.ToJson();
    }

    protected override string DisplayText()
    {
        return Value.start + " - " + Value.end;
    }
}
