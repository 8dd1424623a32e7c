// Stand-in for the maker's 3D GUI (a renderer, not rebuilt here): the week-timer panel with its
// event summaries and event editor, and the force-timer panel with its rows. The panels are
// behaviours on their item's GameObject, so the scene's live panels can be found. Each keeps what the
// controllers put in it; the panels' own work for their callers is real: the timer panel raises the
// day callbacks to refill its list, the force-timer panel gives its rows back as ForceTimerModels.
// A user's gesture (or a test) sets what the user picked and invokes the panel's callback.
using System;
using System.Collections.Generic;
using System.Linq;
using syvelin.Eden;
using syvelin.Eden.SceneGraph;
using UnityEngine;

public delegate void syvelinGui3dEveTimerProControllerEvent(syvelinIGui3dEveTimerProController sender);

public interface syvelinIGui3dEveTimerProController
{
    syvelinGui3dItem item { get; }
    string label { get; set; }
    bool useModeInEvents { get; set; }
    bool isFeedbackBarVisible { get; set; }
    /// <summary>The selected week; -1 when none is.</summary>
    int currentTimer { get; set; }
    /// <summary>The selected day, 0x01 for Monday to 0x40 for Sunday.</summary>
    int currentDayMask { get; set; }
    DateTime[] selectedDateInCalendar { get; set; }

    syvelinGui3dEveTimerProControllerEvent onDayCallback { get; set; }
    syvelinGui3dEveTimerProControllerEvent onDayRebuildCallback { get; set; }
    syvelinGui3dEveTimerProControllerEvent onBackCallback { get; set; }
    syvelinGui3dEveTimerProControllerEvent onCalendarDaysChangeCallback { get; set; }
    Action<syvelinIGui3dEveTimerProController, syvelinIGui3dEveEventSummaryProController> onCreateEventSummary { get; set; }
    Action<syvelinIGui3dEveTimerProController, syvelinIGui3dEveEventSummaryProController> onEventRemoveCallback { get; set; }
    Action<syvelinIGui3dEveTimerProController, syvelinIGui3dEventProController, syvelinIGui3dEveEventSummaryProController> onEventEditCallback { get; set; }
    Action<syvelinIGui3dEveTimerProController, syvelinIGui3dEveEventSummaryProController> onEventEditValueCallback { get; set; }
    Action<syvelinIGui3dEveTimerProController, syvelinIGui3dEveEventSummaryProController> onEventStateCallback { get; set; }
    Action<syvelinIGui3dEveTimerProController, syvelinIGui3dEveEventSummaryProController> onEventModeCallback { get; set; }

    void AddTimer(string weekName);
    syvelinIGui3dEveEventSummaryProController AddEvent(byte daysMask, byte hours, byte minutes, EOnOffMode mode, bool disable);
    void SetEventUserData(syvelinIGui3dEveEventSummaryProController summary, object data);
    object GetEventUserData(syvelinIGui3dEveEventSummaryProController summary);
    void SetEventController(syvelinIGui3dEventProController editor);
    void SelectToday();
    void RemoveAllEvents();
    void DispatchEvents();
    void Update();
}

public class syvelinGui3dEveTimerProController : MonoBehaviour, syvelinIGui3dEveTimerProController
{
    public syvelinGui3dItem item { get; private set; }
    public string label { get; set; }
    public bool useModeInEvents { get; set; }
    public bool isFeedbackBarVisible { get; set; }
    public int currentTimer { get; set; } = -1;
    public int currentDayMask { get; set; }
    public DateTime[] selectedDateInCalendar { get; set; } = new DateTime[0];
    public List<string> weekNames = new List<string>();
    public List<syvelinGui3dEveEventSummaryProController> events = new List<syvelinGui3dEveEventSummaryProController>();
    public syvelinIGui3dEventProController eventController;

    public syvelinGui3dEveTimerProControllerEvent onDayCallback { get; set; }
    public syvelinGui3dEveTimerProControllerEvent onDayRebuildCallback { get; set; }
    public syvelinGui3dEveTimerProControllerEvent onBackCallback { get; set; }
    public syvelinGui3dEveTimerProControllerEvent onCalendarDaysChangeCallback { get; set; }
    public Action<syvelinIGui3dEveTimerProController, syvelinIGui3dEveEventSummaryProController> onCreateEventSummary { get; set; }
    public Action<syvelinIGui3dEveTimerProController, syvelinIGui3dEveEventSummaryProController> onEventRemoveCallback { get; set; }
    public Action<syvelinIGui3dEveTimerProController, syvelinIGui3dEventProController, syvelinIGui3dEveEventSummaryProController> onEventEditCallback { get; set; }
    public Action<syvelinIGui3dEveTimerProController, syvelinIGui3dEveEventSummaryProController> onEventEditValueCallback { get; set; }
    public Action<syvelinIGui3dEveTimerProController, syvelinIGui3dEveEventSummaryProController> onEventStateCallback { get; set; }
    public Action<syvelinIGui3dEveTimerProController, syvelinIGui3dEveEventSummaryProController> onEventModeCallback { get; set; }

    public void AddTimer(string weekName)
    {
        weekNames.Add(weekName);
    }

    public syvelinIGui3dEveEventSummaryProController AddEvent(byte daysMask, byte hours, byte minutes, EOnOffMode mode, bool disable)
    {
        syvelinGui3dEveEventSummaryProController summary = new syvelinGui3dEveEventSummaryProController
        {
            maskDays = daysMask & 0x7F, hours = hours, minutes = minutes, mode = (byte)mode, disable = disable
        };
        events.Add(summary);
        return summary;
    }

    public void SetEventUserData(syvelinIGui3dEveEventSummaryProController summary, object data)
    {
        ((syvelinGui3dEveEventSummaryProController)summary).userData = data;
    }

    public object GetEventUserData(syvelinIGui3dEveEventSummaryProController summary)
    {
        return ((syvelinGui3dEveEventSummaryProController)summary).userData;
    }

    /// <summary>The editor becomes part of the panel and goes with it.</summary>
    public void SetEventController(syvelinIGui3dEventProController editor)
    {
        eventController = editor;
        ((syvelinGui3dEventProController)editor).transform.parent = transform;
    }

    public void SelectToday()
    {
        currentDayMask = 1 << (((int)DateTime.Today.DayOfWeek + 6) % 7);
        if (onDayCallback != null)
            onDayCallback(this);
    }

    public void RemoveAllEvents()
    {
        events.Clear();
    }

    public void DispatchEvents()
    {
        if (onDayRebuildCallback != null)
            onDayRebuildCallback(this);
    }

    void Awake()
    {
        item = gameObject.AddComponent<syvelinGui3dItem>();
    }

    public void Update()
    {
    }
}

/// <summary>One event in the timer panel's list, with the row copy that shows its value.</summary>
public interface syvelinIGui3dEveEventSummaryProController
{
    int maskDays { get; }
    byte hours { get; }
    byte minutes { get; }
    byte mode { get; }
    bool disable { get; }
    void AddComponent(syvelinIGui3dBaseController component);
    /// <summary>The value of the row copy, as the event stores it.</summary>
    string GetValue();
    void Update();
}

public class syvelinGui3dEveEventSummaryProController : syvelinIGui3dEveEventSummaryProController
{
    public int maskDays { get; set; }
    public byte hours { get; set; }
    public byte minutes { get; set; }
    public byte mode { get; set; }
    public bool disable { get; set; }
    public syvelinGui3dRowProController component;
    public object userData;

    public void AddComponent(syvelinIGui3dBaseController component)
    {
        this.component = (syvelinGui3dRowProController)component;
    }

    public string GetValue()
    {
        return component.ValueText();
    }

    public void Update()
    {
        component.Update();
    }
}

/// <summary>The editor of one event's days and time.</summary>
public interface syvelinIGui3dEventProController
{
    syvelinGui3dItem item { get; }
    int maskDays { get; }
    byte hours { get; }
    byte minutes { get; }
    Action<syvelinIGui3dEventProController> onBackCallback { get; set; }
    Action<syvelinIGui3dEventProController> onDeleteCallback { get; set; }
    void Update();
}

public class syvelinGui3dEventProController : MonoBehaviour, syvelinIGui3dEventProController
{
    public syvelinGui3dItem item { get; private set; }
    public int maskDays { get; set; }
    public byte hours { get; set; }
    public byte minutes { get; set; }
    public Action<syvelinIGui3dEventProController> onBackCallback { get; set; }
    public Action<syvelinIGui3dEventProController> onDeleteCallback { get; set; }

    void Awake()
    {
        item = gameObject.AddComponent<syvelinGui3dItem>();
    }

    public void Update()
    {
    }
}

public interface syvelinIGui3dEveForceTimerProController
{
    syvelinGui3dItem item { get; }
    string label { get; set; }
    Action<syvelinIGui3dEveForceTimerProController> onBackCallback { get; set; }
    Action<syvelinIGui3dEveForceTimerProController> onAddCallback { get; set; }
    syvelinIGui3dEveRowForceTimerProController addEvent(EForceTimerRowStyle style);
    void removeAllItemToList();
    /// <summary>One model per row, from the row's component value, reference and dates.</summary>
    List<ForceTimerModel> GetData();
}

public class syvelinGui3dEveForceTimerProController : MonoBehaviour, syvelinIGui3dEveForceTimerProController
{
    public syvelinGui3dItem item { get; private set; }
    public string label { get; set; }
    public List<syvelinGui3dEveRowForceTimerProController> rows = new List<syvelinGui3dEveRowForceTimerProController>();
    public Action<syvelinIGui3dEveForceTimerProController> onBackCallback { get; set; }
    public Action<syvelinIGui3dEveForceTimerProController> onAddCallback { get; set; }

    public syvelinIGui3dEveRowForceTimerProController addEvent(EForceTimerRowStyle style)
    {
        syvelinGui3dEveRowForceTimerProController row = new syvelinGui3dEveRowForceTimerProController { uiStyle = style };
        rows.Add(row);
        return row;
    }

    void Awake()
    {
        item = gameObject.AddComponent<syvelinGui3dItem>();
    }

    public void removeAllItemToList()
    {
        rows.Clear();
    }

    public List<ForceTimerModel> GetData()
    {
        return rows.Select(row => new ForceTimerModel
        {
            ComponentID = row.componentReference, Value = row.component.ValueText(), StartDate = row.startDateTime, EndDate = row.endDateTime
        }).ToList();
    }
}

public interface syvelinIGui3dEveRowForceTimerProController
{
    DateTime startDateTime { get; set; }
    DateTime endDateTime { get; set; }
    EForceTimerRowStyle uiStyle { get; set; }
    void AddComponent(syvelinIGui3dBaseController component, string componentReference);
    void Update();
}

public class syvelinGui3dEveRowForceTimerProController : syvelinIGui3dEveRowForceTimerProController
{
    public DateTime startDateTime { get; set; }
    public DateTime endDateTime { get; set; }
    public EForceTimerRowStyle uiStyle { get; set; }
    public syvelinGui3dRowProController component;
    public string componentReference;

    public void AddComponent(syvelinIGui3dBaseController component, string componentReference)
    {
        this.component = (syvelinGui3dRowProController)component;
        this.componentReference = componentReference;
    }

    public void Update()
    {
        component.Update();
    }
}
