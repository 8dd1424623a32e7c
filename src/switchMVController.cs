/*
 * Keeps one scene-graph Switch node and its switch row widget in step in both directions, and
 * opens extra editors for the node's week timers, force timers and timer calendars according to
 * the global edit mode. The constructor copies node state into the row and subscribes to node, row
 * and edit-mode events. A node change flagged Gui repaints the row, while a Model change is
 * forwarded to the client controller for dispatch. Clicking the row runs onBuildOptions, which
 * builds the editor for the current mode, wires its callbacks to edit the SceneWeekTimer objects
 * in the timers collection, and sends a logic-data-tunnel request whose reply arrives in one of
 * the three LogicDataMessage handlers. Those handlers are subscribed when an editor opens and
 * removed by its back callback or by Destroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using syvelin;
using syvelin.Eden;
using syvelin.Eden.SceneGraph;
using SceneGraph = syvelin.Eden.SceneGraph;

/// <summary>
/// Controller behind one switch row; it implements IBaseMVController, so the scene code reaches the
/// node, the row and the client controller through the read-only properties below.
/// </summary>
public class switchMVController : IBaseMVController
{
    // the model
    private SceneGraph.Switch                   _switchNode;
    /// <summary>
    /// Receives node values and timers whose change is flagged EChanger.Model, through
    /// DispatchNodeValue and DispatchTimer; isValid requires it to be non-null.
    /// </summary>
    private IEveClientController                _eve;

    // the view
    private syvelinIGui3dEveRowSwitchProController  _switchGfx;
    /// <summary>
    /// Working copy of the node's week timers, built when the timer editor opens and rebuilt on
    /// every Gui timer change. Each timer-editor callback looks up the selected week timer here by
    /// index, edits it and hands it back to the node with SetTimer.
    /// </summary>
    private SceneWeekTimerCollection            timers;
    /// <summary>
    /// Week-timer editor; non-null only between opening it in Timer mode and its back callback or
    /// Destroy.
    /// </summary>
    private syvelinIGui3dEveTimerProController      _timerGfx;
    /// <summary>
    /// Shared by the ForceTimer and TimerCalendar editors, so at most one of the two is referenced
    /// at a time, and Destroy must detach both tunnel handlers.
    /// </summary>
    private syvelinIGui3dEveForceTimerProController _forceTimerGfx;
    /// <summary>
    /// Optional; while null the Favorites mode does nothing and removal in EditUI mode skips the
    /// scene refresh.
    /// </summary>
    private msSceneController                   _msSceneController;

    /// <summary>
    /// Whole list from the last force-timer or timer-calendar "get" reply, rows of other components
    /// included. A back callback swaps this component's rows for the editor's rows and sends the
    /// whole list as "set"; while it is null the back callback sends nothing.
    /// </summary>
    private List<ForceTimerModel>               forceTimerTmp = new List<ForceTimerModel>();
    
    /// <summary>
    /// Contructor
    /// </summary>
    /// <param name="switchNode">Switch</param>
    /// <param name="eve">Eve</param>
    /// <param name="switchGfx">Graphic view</param>
    public switchMVController(SceneGraph.Switch switchNode, IEveClientController eve, syvelinIGui3dEveRowSwitchProController switchGfx, msSceneController sceneController = null)
    {
        // Fields are assigned before onChangeEditMode runs, because that handler reads _switchGfx,
        // _msSceneController and _switchNode.
        _switchNode         = switchNode;
        _eve                = eve;
        _switchGfx          = switchGfx;
        _msSceneController  = sceneController;
        
        // Applies the mode already active at construction; the subscription on the next line keeps
        // the row in step with later changes.
        onChangeEditMode(msUtility.editMode);
        msUtility.onChangeEditMode += onChangeEditMode;
        
        // With a null node or row the controller stays inert: no node or row events are wired and
        // referenceID returns "-1".
        if (_switchNode != null && _switchGfx != null)
        {
            _switchGfx.baseItemRow.boldText = _switchNode.boldText;

            // register to node events
            _switchNode.onGuiBehaviourChangeCallback    += onGuiBehaviourChangeCallback;
            _switchNode.onValueChangeCallback           += onValueChangeCallback;

            // apply specific setting to the row
            _switchGfx.baseItemRow.overflowScale = new Vector3(0.8f, 1.0f);
            // Shows the feedback bar while the node still waits for the answer to an earlier
            // request.
            _switchGfx.isFeedbackBarVisible = _switchNode.isWaitingResponse;

            // initialize the state of the gui by the value of the switch
            if (switchNode.value == 0)
            {
                // Only 0 and 1 are mapped; any other node value leaves the row in the state it was
                // created with.
                _switchGfx.SetValue(false);
            }
            else if (switchNode.value == 1)
            {
                _switchGfx.SetValue(true);
            }
            
            // setting gui mode
            switch (_switchNode.switchMode)
            {
                // The three node modes map one to one onto the gui modes; a mode not listed leaves
                // the row's switchMode unchanged.
                case SceneGraph.ESwitchMode.Normal:
                    _switchGfx.switchMode = EGfxSwitchMode.Normal;
                    break;
                case SceneGraph.ESwitchMode.SendOnlyOff:
                    _switchGfx.switchMode = EGfxSwitchMode.SendOnlyOff;
                    break;
                case SceneGraph.ESwitchMode.SendOnlyOn:
                    _switchGfx.switchMode = EGfxSwitchMode.SendOnlyOn;
                    break;
            }

            // register to the row events (user request changes from gui or ui)
            _switchGfx.onValueChangeCallback += delegate (syvelinIGui3dEveRowSwitchProController sender)
            {
                // A user toggle is written to the node as 1 for on and 0 for off.
                if (sender.GetValue())
                    _switchNode.SetValue(1);
                else
                    _switchNode.SetValue(0);
            };

            // register to the row events (user request build options)
            _switchGfx.onClickComponentCallback += onBuildOptions;
            // Timer changes drive isTimed on the row and, while the timer editor is open, its
            // feedback bar and contents.
            _switchNode.onTimerChangeCallback += onTimerChange;

            // from compute one layer gui behaviour
            _switchNode.ComputeGuiBehaviour();

            // adjust the optional timer to the state of the node
            _switchGfx.baseItemRow.isTimed = _switchNode.isTimed;
        }
    }

    /// <summary>
    /// Destructor
    /// </summary>
    public void Destroy()
    {
        // Any exception ends the teardown at the failing step and only its message is logged, so
        // fields after that step keep their values.
        try {
            
            // Removed unconditionally because the constructor added it whether or not the node and
            // row were present.
            msUtility.onChangeEditMode -= onChangeEditMode;
            
            // remove to node events
            if (_switchNode != null)
            {
                _switchNode.onValueChangeCallback           -= onValueChangeCallback;
                _switchNode.onGuiBehaviourChangeCallback    -= onGuiBehaviourChangeCallback;
                _switchNode.onTimerChangeCallback           -= onTimerChange;
            }

            // remove timer
            if (_timerGfx != null)
            {
                // The handler is detached before the editor object is destroyed, so a reply
                // arriving later finds no handler to run.
                _switchNode.scene.logicDataTunnel.onValueChangeCallback -= onCalendarDaysLogicDataMessage;
                UnityEngine.Object.Destroy(_timerGfx.item.gameObject);
                _timerGfx = null;
            }

            if (_forceTimerGfx != null)
            {
                // The shared editor may have been opened in ForceTimer or TimerCalendar mode, so
                // both handlers are removed; removing a delegate that was never added leaves the
                // event unchanged.
                _switchNode.scene.logicDataTunnel.onValueChangeCallback -= onForceTimerLogicDataMessage;
                _switchNode.scene.logicDataTunnel.onValueChangeCallback -= onTimerCalendarLogicDataMessage;
                UnityEngine.Object.Destroy(_forceTimerGfx.item.gameObject);
                _forceTimerGfx = null;
            }

            // set to null
            _eve                    = null;
            _switchNode             = null;
            _switchGfx              = null;
        }
        catch(System.Exception e) {
            Debug.Log(e.Message);
        }
    }

    /// <summary>
    /// Forwards the update to the row only; open editors are not updated from here.
    /// </summary>
    public void UpdatePresentation()
    {
        if (_switchGfx != null)
            _switchGfx.Update();
    }
    
    // the ioview base as requested by the IBaseMVController
    public syvelin.Eden.IEveClientController Eve             { get { return _eve; } }
    public syvelinIGui3dEveRowSwitchProController SwitchGfx   { get { return _switchGfx; } }
    /// <summary>
    /// Same object as SwitchGfx, exposed through the base controller type.
    /// </summary>
    public syvelinIGui3dBaseController baseGfx              { get { return _switchGfx; } }

    public SceneGraph.Switch    SwitchNode    { get { return _switchNode; } }
    /// <summary>
    /// "-1" stands in for the reference when there is no node, as after Destroy.
    /// </summary>
    public string               referenceID             
    {
        get 
        {
            if (_switchNode != null) return _switchNode.reference;
            return "-1";
        }
    }

    public SceneGraph.Base      nodeBase      { get { return _switchNode; } }

    /// <summary>
    /// The row is hidden when the node is hidden or its view mode is Hidden; disable and blink are
    /// copied unchanged.
    /// </summary>
    private void onGuiBehaviourChangeCallback(SceneGraph.Base sender)
    {
        _switchGfx.IsHide   = sender.isHide || sender.viewMode == SceneGraph.EComponentGuiViewMode.Hidden;
        _switchGfx.IsDisable = sender.isDisable;
        _switchGfx.isBlinking = sender.isBlinking;
    }

    /// <summary>
    /// Gui changes redraw the row from the node, Model changes are sent to the client controller.
    /// The Model branch turns the feedback bar on unconditionally, and a later Gui change sets it
    /// back from isWaitingResponse.
    /// </summary>
    private void onValueChangeCallback(SceneGraph.Base sender, SceneGraph.EChanger eChanger)
    {
        if (!isValid()) return;

        // The cast result is only used in the Gui branch.
        SceneGraph.Switch node = sender as SceneGraph.Switch;
        switch (eChanger)
        {
            case SceneGraph.EChanger.Gui:
                _switchGfx.isFeedbackBarVisible = _switchNode.isWaitingResponse;

                // As in the constructor, a value other than 0 or 1 leaves the row's state as it
                // is.
                if (node.value == 0)
                    _switchGfx.SetValue(false);
                else if (node.value == 1)
                    _switchGfx.SetValue(true);
                break;
            case SceneGraph.EChanger.Model:
                _eve.DispatchNodeValue(sender);
                _switchGfx.isFeedbackBarVisible = true;
                break;
        }
    }

    /// <summary>
    /// Runs on a row click and acts on the edit mode in force at that moment; Info, Normal,
    /// Recording, Zwave and other modes do nothing.
    /// </summary>
    private void onBuildOptions()
    {
        switch(msUtility.editMode)
        {
            // Builds a full-screen week-timer editor filled from the node's timers, then asks the
            // tunnel for the calendar days. Each editing callback below follows one pattern: find
            // the week timer by currentTimer, take the SceneWeekTimer.Event stored as user data on
            // the summary, remove it, add a replacement with the updated fields, store the new
            // event on the summary and push the whole week timer to the node with SetTimer.
            case EEditMode.Timer:
                {
                    // create a timer gfx
                    timers = new SceneWeekTimerCollection(_switchNode.GetTimers());

                    // Editor object name is "_timer_" followed by the row's label.
                    _timerGfx = msFactory.CreateTimer("_timer_" + _switchGfx.baseItemRow.label);
                    _timerGfx.item.size = new Vector2(msScreen.AppWidth, msScreen.AppHeight);
                    _timerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    // The editor sits at z -1, and the event panel created below is placed 0.1
                    // nearer, at -1.1.
                    _timerGfx.item.transform.localPosition = new Vector3(_timerGfx.item.transform.localPosition.x,
                                                                         _timerGfx.item.transform.localPosition.y,
                                                                         -1.0f);
                    // Repeats the creation-time sizing on every screen change so the editor keeps
                    // covering the app area at z -1.
                    _timerGfx.item.onScreenChangedCallback += delegate (float w, float h)
                    {
                        _timerGfx.item.size = new Vector2(msScreen.AppWidth, msScreen.AppHeight);
                        _timerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                        _timerGfx.item.transform.localPosition = new Vector3(_timerGfx.item.transform.localPosition.x,
                                                                             _timerGfx.item.transform.localPosition.y,
                                                                             -1.0f);
                    };
                    // Follows the layer of the object that reported the change.
                    _timerGfx.item.onLayerChangedCallback += delegate (GameObject Obj, int previousLayer)
                    {
                        _timerGfx.item.layer = Obj.layer;
                    };
                    // Transparency changes are applied to the editor unchanged.
                    _timerGfx.item.onTransparencyCallback += delegate (float transparency)
                    {
                        _timerGfx.item.transparency = transparency;
                    };

                    // Starts on the row's layer and shows the row's label as its title.
                    _timerGfx.item.layer = _switchGfx.item.layer;
                    _timerGfx.label = _switchGfx.baseItemRow.label;
                    // Event modes are enabled only when the app reports sunrise/sunset support.
                    _timerGfx.useModeInEvents = msUtility.isSunriseSunsetPresent;

                    // charge the timers
                    foreach (string timer in _switchNode.GetTimers().GetAllTimersWeekNames())
                        _timerGfx.AddTimer(timer);
                    // Selects the first week timer; the callbacks treat a currentTimer of -1 as no
                    // selection and then do nothing.
                    _timerGfx.currentTimer = 0;

                    // register wiring
                    syvelinGui3dEveTimerProControllerEvent timerFillEvent = delegate (syvelinIGui3dEveTimerProController sender)
                    {
                        // Fills the editor with one summary per event matching the selected day
                        // mask. An event is shown disabled when its Enable bit is clear. Its value
                        // is parsed as a byte: 0 shows the cloned switch off, any other value
                        // shows it on.
                        if (sender.currentTimer > -1)
                        {
                            SceneWeekTimer weekTimer = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (weekTimer != null)
                            {
                                // The editor's day mask is narrowed to a byte to match the event
                                // masks.
                                List<SceneWeekTimer.Event> events = weekTimer.GetEventsByDaysMask((byte)sender.currentDayMask);
                                for (int i = 0; i < events.Count; ++i)
                                {
                                    SceneWeekTimer.Event item = events[i];
                                    syvelinIGui3dEveEventSummaryProController summary = sender.AddEvent(item.daysMask, item.hour, item.minutes, (EOnOffMode)item.mode, ((item.daysMask & (int)SceneGraph.ETimerMask.Enable) == (int)SceneGraph.ETimerMask.Enable) ? false : true);
                                    // The summary keeps its Event as user data; remove, edit,
                                    // state and mode callbacks use it to find the event to
                                    // replace.
                                    sender.SetEventUserData(summary, item);

                                    byte value = byte.Parse(item.value);
                                    // A styled copy of this row shows the state the event will
                                    // set.
                                    syvelinIGui3dEveRowSwitchProController oRow = CloneComponent();
                                    if (value == 0)
                                        oRow.SetValue(false);
                                    else
                                        oRow.SetValue(true);
                                    summary.AddComponent(oRow);

                                    // update each summry of the fill events
                                    summary.Update();
                                }
                            }
                        }
                    };
                    // The same fill runs when a day is picked and when the editor rebuilds its
                    // list.
                    _timerGfx.onDayCallback         += timerFillEvent;
                    _timerGfx.onDayRebuildCallback  += timerFillEvent;
                    // Adds a new event with the summary's time, mode and days, stored with value
                    // "0", so it starts as an off event.
                    _timerGfx.onCreateEventSummary += delegate (syvelinIGui3dEveTimerProController sender, syvelinIGui3dEveEventSummaryProController summary)
                    {
                        if (sender.currentTimer > -1)
                        {
                            byte daysMask = (byte)summary.maskDays;
                            // The Enable bit is added only when the summary is not disabled.
                            daysMask |= (byte)((summary.disable) ? 0 : SceneGraph.ETimerMask.Enable);

                            SceneWeekTimer weekTimer = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (weekTimer != null)
                            {
                                SceneWeekTimer.Event newEvent = weekTimer.AddEvent(summary.hours,
                                                                                    summary.minutes,
                                                                                    0,
                                                                                    daysMask,
                                                                                    (byte)summary.mode,
                                                                                    "0");
                                sender.SetEventUserData(summary, newEvent);
                                _switchNode.SetTimer(weekTimer);
                            }
                        }
                    };
                    // Removes the summary's event from the week timer; a summary without user data
                    // is ignored.
                    _timerGfx.onEventRemoveCallback += delegate (syvelinIGui3dEveTimerProController sender, syvelinIGui3dEveEventSummaryProController summary)
                    {
                        if (sender.currentTimer > -1)
                        {
                            SceneWeekTimer weekTimer = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (weekTimer != null)
                            {
                                SceneWeekTimer.Event oldEvent = (SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                if (oldEvent != null)
                                {
                                    weekTimer.RemoveEvent(oldEvent);
                                    _switchNode.SetTimer(weekTimer);
                                }
                            }
                        }
                    };
                    // Time and days come from the edit panel, mode from the summary, and the value
                    // from the replaced event, so an edit keeps the on/off target.
                    _timerGfx.onEventEditCallback += delegate (syvelinIGui3dEveTimerProController sender, syvelinIGui3dEventProController edit, syvelinIGui3dEveEventSummaryProController summary)
                    {
                        if (sender.currentTimer > -1)
                        {
                            // The panel's day mask is used, but the Enable bit is recomputed from
                            // summary.disable.
                            int daysMask = edit.maskDays;
                            if (summary.disable == true)
                                daysMask &= ~(int)SceneGraph.ETimerMask.Enable;
                            else
                                daysMask |= (int)SceneGraph.ETimerMask.Enable;

                            // update event in the switch
                            SceneWeekTimer weekTimer = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (weekTimer != null)
                            {
                                SceneWeekTimer.Event eventRemove = (SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                if (eventRemove != null)
                                {
                                    // The value is read before the event is removed so the
                                    // replacement carries it over.
                                    string value = eventRemove.value;
                                    weekTimer.RemoveEvent(eventRemove);

                                    SceneWeekTimer.Event newEvent = weekTimer.AddEvent(edit.hours,
                                                                                        edit.minutes,
                                                                                        0,
                                                                                        (byte)daysMask,
                                                                                        (byte)summary.mode,
                                                                                        value);
                                    sender.SetEventUserData(summary, newEvent);
                                    _switchNode.SetTimer(weekTimer);
                                }
                            }
                        }
                    };
                    // Changes only mode and value: time and day mask are copied from the old event
                    // before it is removed and reused as they were.
                    _timerGfx.onEventEditValueCallback += delegate (syvelinIGui3dEveTimerProController sender, syvelinIGui3dEveEventSummaryProController summary)
                    {
                        if (sender.currentTimer > -1)
                        {
                            SceneWeekTimer weekTimer = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (weekTimer != null)
                            {
                                SceneWeekTimer.Event eventEdit = (SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                if (eventEdit != null)
                                {
                                    byte h = eventEdit.hour;
                                    byte m = eventEdit.minutes;
                                    byte d = eventEdit.daysMask;

                                    weekTimer.RemoveEvent(eventEdit);

                                    SceneWeekTimer.Event newEvent = weekTimer.AddEvent(h,
                                                                                        m,
                                                                                        0,
                                                                                        d,
                                                                                        (byte)summary.mode,
                                                                                        summary.GetValue());
                                    sender.SetEventUserData(summary, newEvent);
                                    _switchNode.SetTimer(weekTimer);
                                }
                            }
                        }
                    };
                    // Enable toggle: the replacement takes time, days and mode from the summary
                    // and the value from the old event, with the Enable bit set from
                    // summary.disable.
                    _timerGfx.onEventStateCallback += delegate (syvelinIGui3dEveTimerProController sender, syvelinIGui3dEveEventSummaryProController summary)
                    {
                        if (sender.currentTimer > -1)
                        {
                            int daysMask = summary.maskDays;
                            if (summary.disable == true)
                                daysMask &= ~(int)SceneGraph.ETimerMask.Enable;
                            else
                                daysMask |= (int)SceneGraph.ETimerMask.Enable;

                            // update event in the switch
                            SceneWeekTimer weekTimer = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (weekTimer != null)
                            {
                                SceneWeekTimer.Event eventRemove = (SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                if (eventRemove != null)
                                {
                                    string value = eventRemove.value;

                                    weekTimer.RemoveEvent(eventRemove);

                                    SceneWeekTimer.Event newEvent = weekTimer.AddEvent(summary.hours,
                                                                                        summary.minutes,
                                                                                        0,
                                                                                        (byte)daysMask,
                                                                                        (byte)summary.mode,
                                                                                        value);
                                    sender.SetEventUserData(summary, newEvent);
                                    _switchNode.SetTimer(weekTimer);
                                }
                            }
                        }
                    };
                    // Mode change: same rebuild as the enable toggle, so the new mode is taken
                    // from summary.mode while time, days, enable state and value carry over.
                    _timerGfx.onEventModeCallback += delegate (syvelinIGui3dEveTimerProController sender, syvelinIGui3dEveEventSummaryProController summary)
                    {
                        if (sender.currentTimer > -1)
                        {
                            int daysMask = summary.maskDays;
                            if (summary.disable == true)
                                daysMask &= ~(int)SceneGraph.ETimerMask.Enable;
                            else
                                daysMask |= (int)SceneGraph.ETimerMask.Enable;

                            // update event in the switch
                            SceneWeekTimer weekTimer = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (weekTimer != null)
                            {
                                SceneWeekTimer.Event eventRemove = (SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                if (eventRemove != null)
                                {
                                    string value = eventRemove.value;

                                    weekTimer.RemoveEvent(eventRemove);

                                    SceneWeekTimer.Event newEvent = weekTimer.AddEvent(summary.hours,
                                                                                        summary.minutes,
                                                                                        0,
                                                                                        (byte)daysMask,
                                                                                        (byte)summary.mode,
                                                                                        value);
                                    sender.SetEventUserData(summary, newEvent);
                                    _switchNode.SetTimer(weekTimer);
                                }
                            }
                        }
                    };
                    // Assigned with =, so it replaces any earlier back handler. It detaches the
                    // calendar-days handler and destroys the editor; the timers collection is kept
                    // until the next rebuild.
                    _timerGfx.onBackCallback = delegate (syvelinIGui3dEveTimerProController sender)
                    {
                        _switchNode.scene.logicDataTunnel.onValueChangeCallback -= onCalendarDaysLogicDataMessage;

                        UnityEngine.Object.Destroy(_timerGfx.item.gameObject);
                        _timerGfx = null;
                    };
                    // Sends the dates selected in the calendar as a JSON array of
                    // invariant-culture strings. For two dates d1 and d2 the loop builds [ "d1",
                    // "d2", and the trailing comma is then cut before ] is added; with no dates
                    // the result is [].
                    _timerGfx.onCalendarDaysChangeCallback += delegate (syvelinIGui3dEveTimerProController sender)
                    {
                        DateTime[] days = sender.selectedDateInCalendar;
                        string JSON_days = "[";
                        foreach (DateTime day in days)
                            JSON_days += "\"" + day.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\",";
                        if (days != null && days.Length != 0) JSON_days = JSON_days.Substring(0, JSON_days.Length - 1);
                        JSON_days += "]";

                        Dictionary<string, string> timerCalendarTable = new Dictionary<string, string>();
                        timerCalendarTable.Add("days_set", JSON_days );
                        // Timer-plugin request keyed "days_set", sent to the EVE logic for this
                        // node's reference.
                        LogicDataTunnelProtocol m = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.Timer, 
                                                                                ELogicDataTunnelCommandType.Request, 
                                                                                msUtility.InstanceID(), 
                                                                                LogicDataTunnelProtocol.EVELogicID,
                                                                                _switchNode.reference,
                                                                                timerCalendarTable);
                        msUtility.logicDataTunnelManager().SendMessage(m);
                    };

                    // Event edit panel handed to the timer editor; its back and delete callbacks
                    // both end by hiding it.
                    syvelinIGui3dEventProController oEventGfx = syvelin.Unity.Gui.System.CreateEvent();
                    oEventGfx.onBackCallback += delegate (syvelinIGui3dEventProController senders)
                    {
                        int daysMask = senders.maskDays;

                        string daysMaskSelected = "";
                        if ((daysMask & (int)SceneGraph.ETimerDayMask.Monday)      == (int)SceneGraph.ETimerDayMask.Monday) daysMaskSelected += "MO ";
                        if ((daysMask & (int)SceneGraph.ETimerDayMask.Tuesday)     == (int)SceneGraph.ETimerDayMask.Tuesday) daysMaskSelected += "TU ";
                        if ((daysMask & (int)SceneGraph.ETimerDayMask.Wednesday)   == (int)SceneGraph.ETimerDayMask.Wednesday) daysMaskSelected += "WE ";
                        if ((daysMask & (int)SceneGraph.ETimerDayMask.Thursday)    == (int)SceneGraph.ETimerDayMask.Thursday) daysMaskSelected += "TH ";
                        if ((daysMask & (int)SceneGraph.ETimerDayMask.Friday)      == (int)SceneGraph.ETimerDayMask.Friday) daysMaskSelected += "FR ";
                        if ((daysMask & (int)SceneGraph.ETimerDayMask.Saturday)    == (int)SceneGraph.ETimerDayMask.Saturday) daysMaskSelected += "SA ";
                        if ((daysMask & (int)SceneGraph.ETimerDayMask.Sunday)      == (int)SceneGraph.ETimerDayMask.Sunday) daysMaskSelected += "SU ";
                        oEventGfx.item.Show(false);
                    };
                    oEventGfx.onDeleteCallback += delegate (syvelinIGui3dEventProController senders)
                    {
                        oEventGfx.item.Show(false);
                    };
                    oEventGfx.item.size = new Vector2(msScreen.AppWidth, msScreen.AppHeight);
                    oEventGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    // z is the timer editor's z minus 0.1, so -1.1, which places the panel in
                    // front of the editor.
                    oEventGfx.item.transform.localPosition = new Vector3(oEventGfx.item.transform.localPosition.x,
                                                                            oEventGfx.item.transform.localPosition.y,
                                                                            _timerGfx.item.transform.localPosition.z - 0.1f);
                    // Assigned with =, so this replaces any screen handler already on the panel;
                    // it reapplies full-screen sizing and the -1.1 depth.
                    oEventGfx.item.onScreenChangedCallback = delegate (float w, float h)
                    {
                        oEventGfx.item.size = new Vector2(msScreen.AppWidth, msScreen.AppHeight);
                        oEventGfx.item.AlignToScreen(msScreen.AlignmentMode);
                        oEventGfx.item.transform.localPosition = new Vector3(oEventGfx.item.transform.localPosition.x,
                                                                                oEventGfx.item.transform.localPosition.y,
                                                                                _timerGfx.item.transform.localPosition.z - 0.1f);
                    };
                    // The panel starts inactive.
                    oEventGfx.item.isActive = false;

                    _timerGfx.SetEventController(oEventGfx);

                    // update the event to force them in order to initialize the layout
                    oEventGfx.Update();

                    // select in the calendar today
                    _timerGfx.SelectToday();

                    // UI init
                    _timerGfx.RemoveAllEvents();
                    _timerGfx.DispatchEvents();
                    _timerGfx.Update();

                    // Subscribed before the request is sent, so the reply cannot arrive before a
                    // handler is attached.
                    _switchNode.scene.logicDataTunnel.onValueChangeCallback += onCalendarDaysLogicDataMessage;

                    Dictionary<string, string> table = new Dictionary<string, string>();
                    // "days_get" carries an empty value; the reply is read by
                    // onCalendarDaysLogicDataMessage.
                    table.Add("days_get", "");
                    LogicDataTunnelProtocol p = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.Timer, 
                                                                            ELogicDataTunnelCommandType.Request, 
                                                                            msUtility.InstanceID(), 
                                                                            LogicDataTunnelProtocol.EVELogicID,
                                                                            _switchNode.reference,
                                                                            table);
                    msUtility.logicDataTunnelManager().SendMessage(p);
                }
                break;
            case EEditMode.EditUI:
                // Opens the edit UI for this node and row; its remove action detaches the node
                // from its parent and, when a scene controller exists, refreshes the current node.
                editUIMVController editUI = new editUIMVController(_switchNode, _switchGfx, true);
                editUI.onRemoveClicked = delegate (editUIMVController sender)
                {
                    _switchNode.parent.RemoveChild(_switchNode);
                    if (_msSceneController != null)
                        _msSceneController.RefreshCurrentNode();
                };
                break;

            // Opens the force-timer editor with start/end-date rows, wired like the week-timer
            // editor for size, depth -1, layer and transparency, then requests the server's
            // force-timer list.
            case EEditMode.ForceTimer:
                {
                    // create a timer gfx
                    _forceTimerGfx = msFactory.CreateForceTimer("_forceTimer");
                    _forceTimerGfx.item.size = new Vector2(msScreen.AppWidth, msScreen.AppHeight);
                    _forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    _forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x,
                                                                                _forceTimerGfx.item.transform.localPosition.y,
                                                                                -1.0f);
                    _forceTimerGfx.item.onScreenChangedCallback += delegate (float w, float h)
                    {
                        _forceTimerGfx.item.size = new Vector2(msScreen.AppWidth, msScreen.AppHeight);
                        _forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                        _forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x,
                                                                                    _forceTimerGfx.item.transform.localPosition.y,
                                                                                    -1.0f);
                    };
                    _forceTimerGfx.item.onLayerChangedCallback += delegate (GameObject Obj, int previousLayer)
                    {
                        _forceTimerGfx.item.layer = Obj.layer;
                    };
                    _forceTimerGfx.item.onTransparencyCallback += delegate (float transparency)
                    {
                        _forceTimerGfx.item.transparency = transparency;
                    };

                    _forceTimerGfx.item.layer = _switchGfx.item.layer;
                    _forceTimerGfx.label = _switchGfx.baseItemRow.label;

                    // On back, the stored list is merged with the editor's rows and sent whole as
                    // "set". Example: stored [A1, B1, B2], this node is B, editor returns [B3];
                    // RemoveAll leaves [A1], AddRange gives [A1, B3], and that list is sent.
                    _forceTimerGfx.onBackCallback = delegate (syvelinIGui3dEveForceTimerProController sender)
                    {
                        // remove to blrobject
                        if (forceTimerTmp != null)
                        {
                            forceTimerTmp.RemoveAll(x => x.ComponentID == nodeBase.reference);
                            List<ForceTimerModel> changes = sender.GetData();
                            forceTimerTmp.AddRange(changes);
                            string json = ForceTimerModel.ToJSON(forceTimerTmp);

                            // notify to server the data
                            Dictionary<string, string> setTable = new Dictionary<string, string>();
                            setTable.Add("set", json);
                            // ForceTimer-plugin request keyed "set", carrying the merged JSON.
                            LogicDataTunnelProtocol setMessage = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.ForceTimer, ELogicDataTunnelCommandType.Request, msUtility.InstanceID(), LogicDataTunnelProtocol.EVELogicID, _switchNode.reference, setTable);
                            msUtility.logicDataTunnelManager().SendMessage(setMessage);
                        }

                        // destroy the gui controller
                        UnityEngine.Object.Destroy(_forceTimerGfx.item.gameObject);
                        _forceTimerGfx = null;

                        _switchNode.scene.logicDataTunnel.onValueChangeCallback -= onForceTimerLogicDataMessage;
                    };
                    // Adds a start/end-date row with a switch copy preset to the node's state:
                    // value 1 shows on, anything else off.
                    _forceTimerGfx.onAddCallback = delegate(syvelinIGui3dEveForceTimerProController sender)
                    {
                        syvelinIGui3dEveRowForceTimerProController row = _forceTimerGfx.addEvent(EForceTimerRowStyle.StartEndDate);
                        syvelinIGui3dEveRowSwitchProController oSwitch = CloneComponent();
                        oSwitch.SetValue((_switchNode.value == 1) ? true : false);
                        row.AddComponent(oSwitch, nodeBase.reference);
                        row.Update();
                    };
                    
                    // Back merges into the list of this editor's own reply only.
                    forceTimerTmp = null;
                    // Subscribed before the "get" request is sent so the reply is caught.
                    _switchNode.scene.logicDataTunnel.onValueChangeCallback += onForceTimerLogicDataMessage;

                    Dictionary<string, string> table = new Dictionary<string, string>();
                    table.Add("get", "");
                    LogicDataTunnelProtocol p = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.ForceTimer, ELogicDataTunnelCommandType.Request, msUtility.InstanceID(), LogicDataTunnelProtocol.EVELogicID, _switchNode.reference, table);
                    msUtility.logicDataTunnelManager().SendMessage(p);
                }
                break;
            // Same layout as the force-timer editor, but with the TimerCalendar plugin, object
            // name "_timerCalendar" and rows that carry only a start date.
            case EEditMode.TimerCalendar:
                {
                    // create a timer gfx
                    _forceTimerGfx = msFactory.CreateForceTimer("_timerCalendar");
                    _forceTimerGfx.item.size = new Vector2(msScreen.AppWidth, msScreen.AppHeight);
                    _forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    _forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x,
                                                                              _forceTimerGfx.item.transform.localPosition.y,
                                                                                -1.0f);
                    _forceTimerGfx.item.onScreenChangedCallback += delegate (float w, float h)
                    {
                        _forceTimerGfx.item.size = new Vector2(msScreen.AppWidth, msScreen.AppHeight);
                        _forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                        _forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x,
                                                                                    _forceTimerGfx.item.transform.localPosition.y,
                                                                                    -1.0f);
                    };
                    _forceTimerGfx.item.onLayerChangedCallback += delegate (GameObject Obj, int previousLayer)
                    {
                        _forceTimerGfx.item.layer = Obj.layer;
                    };
                    _forceTimerGfx.item.onTransparencyCallback += delegate (float transparency)
                    {
                        _forceTimerGfx.item.transparency = transparency;
                    };

                    _forceTimerGfx.item.layer = _switchGfx.item.layer;
                    _forceTimerGfx.label = _switchGfx.baseItemRow.label;

                    _forceTimerGfx.onBackCallback = delegate (syvelinIGui3dEveForceTimerProController sender)
                    {
                        // remove to blrobject
                        if (forceTimerTmp != null)
                        {
                            // Same merge as in force-timer mode: this node's stored rows are
                            // replaced by the editor's rows before the whole list is sent.
                            forceTimerTmp.RemoveAll(x => x.ComponentID == nodeBase.reference);
                            List<ForceTimerModel> changes = sender.GetData();
                            forceTimerTmp.AddRange(changes);
                            string json = ForceTimerModel.ToJSON(forceTimerTmp);

                            // notify to server the data
                            Dictionary<string, string> setTable = new Dictionary<string, string>();
                            setTable.Add("set", json);
                            // Sent with the TimerCalendar plugin, so the server stores it apart
                            // from the force-timer list.
                            LogicDataTunnelProtocol setMessage = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.TimerCalendar, ELogicDataTunnelCommandType.Request, msUtility.InstanceID(), LogicDataTunnelProtocol.EVELogicID, _switchNode.reference, setTable);
                            msUtility.logicDataTunnelManager().SendMessage(setMessage);
                        }

                        // destroy the gui controller
                        UnityEngine.Object.Destroy(_forceTimerGfx.item.gameObject);
                        _forceTimerGfx = null;

                        _switchNode.scene.logicDataTunnel.onValueChangeCallback -= onTimerCalendarLogicDataMessage;
                    };
                    _forceTimerGfx.onAddCallback = delegate (syvelinIGui3dEveForceTimerProController sender)
                    {
                        // Start-date-only row with a switch copy preset from the node's value, 1
                        // meaning on.
                        syvelinIGui3dEveRowForceTimerProController row = _forceTimerGfx.addEvent(EForceTimerRowStyle.StartDate);
                        syvelinIGui3dEveRowSwitchProController oSwitch = CloneComponent();
                        oSwitch.SetValue((_switchNode.value == 1) ? true : false);
                        row.AddComponent(oSwitch, nodeBase.reference);
                        row.Update();
                    };

                    // Back merges into the list of this editor's own reply only.
                    forceTimerTmp = null;
                    // Subscribed before the "get" request; the reply is read by
                    // onTimerCalendarLogicDataMessage.
                    _switchNode.scene.logicDataTunnel.onValueChangeCallback += onTimerCalendarLogicDataMessage;

                    Dictionary<string, string> table = new Dictionary<string, string>();
                    table.Add("get", "");
                    LogicDataTunnelProtocol p = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.TimerCalendar, 
                                                                            ELogicDataTunnelCommandType.Request, 
                                                                            msUtility.InstanceID(), 
                                                                            LogicDataTunnelProtocol.EVELogicID, 
                                                                            _switchNode.reference, table);
                    msUtility.logicDataTunnelManager().SendMessage(p);
                }
                break;
            case EEditMode.Favorites:
                // Adds the node to the scene controller's current favourite and shows the confirm
                // bar; onChangeEditMode hides it again on the next mode change.
                if (_msSceneController == null) break;
                _msSceneController.AddFavoriteToCurrentNode(_switchNode);
                _switchGfx.baseItemRow.isConfirmActionBarVisible = true;
                break;
        }

    }
    
    // request a change to the timers from the model
    private void onTimerChange (SceneGraph.Base sender, SceneWeekTimer oTimer, SceneGraph.EChanger eChanger)
    {
        // isTimed is refreshed on every timer change, whatever its origin.
        _switchGfx.baseItemRow.isTimed = _switchNode.isTimed;

        if (_timerGfx != null)
        {
            // The feedback bar shows while the node waits for the answer about this timer.
            _timerGfx.isFeedbackBarVisible = sender.IsWaitingTimerResponse(oTimer);
        }

        switch (eChanger)
        {
            case SceneGraph.EChanger.Gui:
                // Replaces the week timers the editor callbacks look up by index, then clears and
                // redispatches the editor, the same steps used when it opens.
                timers = new SceneWeekTimerCollection(sender.GetTimers());
                if (_timerGfx != null)
                {
                    _timerGfx.RemoveAllEvents();
                    _timerGfx.DispatchEvents();
                    _timerGfx.Update();
                }
                break;

            case SceneGraph.EChanger.Model:
                // Model-originated timer changes go to the client controller for dispatch.
                _eve.DispatchTimer(oTimer);
                break;
        }
    }

    // make a copy of the current component
    private syvelinIGui3dEveRowSwitchProController CloneComponent()
    {
        // Builds a new row with the same label, On and Off icons and current value as this row,
        // styled as a summary without background, for timer and force-timer entries.
        syvelinIGui3dEveRowSwitchProController oReturn = msFactory.CreateSwitch(_switchGfx.baseItemRow.label);
        oReturn.SetIcon(_switchGfx.GetIcons()[(int)EGfxSwitchState.On], _switchGfx.GetIcons()[(int)EGfxSwitchState.Off]);
        oReturn.SetValue(_switchGfx.GetValue());

        // force UI style
        oReturn.baseItemRow.withoutBackground = true;
        oReturn.item.eVisualStyle = syvelinGui3dItem.EVisualStyle.SummaryStyle;
        
        return oReturn;
    }
    
    /// <summary>
    /// Hides the confirm bar on every mode change. Info, Normal and Recording turn timer mode off;
    /// Timer, EditUI, ForceTimer, TimerCalendar and Favorites turn it on; Zwave and unlisted modes
    /// leave it as it is.
    /// </summary>
    private void onChangeEditMode(EEditMode mode)
    {
        if (_switchGfx != null)
            _switchGfx.baseItemRow.isConfirmActionBarVisible = false;
        
        switch (mode)
        {
            case EEditMode.Info:
                if (_switchGfx != null)
                    _switchGfx.isTimerMode = false;
                break;

            case EEditMode.Normal:
                if (_switchGfx != null)
                    _switchGfx.isTimerMode = false;
                break;

            case EEditMode.Recording:
                if (_switchGfx != null)
                    _switchGfx.isTimerMode = false;
                break;

            case EEditMode.Timer:
                if (_switchGfx != null)
                    _switchGfx.isTimerMode = true;
                break;

            case EEditMode.EditUI:
                if (_switchGfx != null)
                    _switchGfx.isTimerMode = true;
                break;

            case EEditMode.ForceTimer:
                if (_switchGfx != null)
                    _switchGfx.isTimerMode = true;
                break;

            case EEditMode.TimerCalendar:
                if (_switchGfx != null)
                    _switchGfx.isTimerMode = true;
                break;

            case EEditMode.Favorites:
                if (_switchGfx != null)
                {
                    _switchGfx.isTimerMode = true;
                    // In Favorites mode the confirm bar is shown again when the current favourite
                    // list already holds a node with this node's reference.
                    if (_msSceneController != null && _msSceneController.currentFavoriteNode != null && _msSceneController.currentFavoriteNode.favoriteList != null)
                        _switchGfx.baseItemRow.isConfirmActionBarVisible = _msSceneController.currentFavoriteNode.favoriteList.Where(x => x.reference == _switchNode.reference).Count() > 0;
                }
                break;

            case EEditMode.Zwave:
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// True only while row, client controller and node are all set, which holds from construction
    /// until Destroy clears them.
    /// </summary>
    private bool isValid()
    {
        return (_switchGfx != null && _eve != null && _switchNode != null);
    }

    // -----------------------------------------------------------------------------------------------------------	
    // EVENT LOGIC DATA
    // -----------------------------------------------------------------------------------------------------------	

    void onForceTimerLogicDataMessage(SceneGraph.Base sender_base, SceneGraph.EChanger eChanger)
    {
        // The tunnel raises this for each of its messages; only Gui-flagged ones are parsed, and
        // only a ForceTimer Response for this node that holds "get" is used. The whole decoded
        // list is stored for the back-callback merge even when the editor is closed, but only this
        // node's rows are shown.
        switch (eChanger)
        {
            case SceneGraph.EChanger.Gui:
                LogicDataTunnelProtocol j = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol( sender_base.scene.logicDataTunnel.json, msUtility.InstanceID());
                if ( j != null &&
                    j.componentReference == _switchNode.reference &&
                    j.plugin == ELogicDataTunnelPluginType.ForceTimer &&
                    j.command == ELogicDataTunnelCommandType.Response &&
                    j.parameters.ContainsKey("get"))
                {
                    // The "get" parameter is base64-encoded JSON that decodes to the full list for
                    // every component.
                    List<ForceTimerModel> list = ForceTimerModel.FromJSON(LogicDataTunnelProtocol.DecodeBase64(j.parameters["get"]));
                    forceTimerTmp = list;
                    syvelin.Console.WriteLine("DATA ARRIVED");

                    if (_forceTimerGfx != null)
                    {
                        // remove all
                        _forceTimerGfx.removeAllItemToList();

                        // show only ours
                        foreach (ForceTimerModel row in list)
                        {
                            Debug.Log("row.ComponentID-->" + row.ComponentID);
                            if (row.ComponentID == nodeBase.reference)
                            {
                                syvelinIGui3dEveRowForceTimerProController gfx = _forceTimerGfx.addEvent(EForceTimerRowStyle.StartEndDate);
                                syvelinIGui3dEveRowSwitchProController oSwitch = CloneComponent();
                                // Row value "1" shows the switch on; any other text shows it off.
                                oSwitch.SetValue(((row.Value == "1") ? true : false));

                                gfx.startDateTime = row.StartDate;
                                gfx.endDateTime = row.EndDate;
                                gfx.uiStyle = EForceTimerRowStyle.StartEndDate;
                                gfx.AddComponent(oSwitch, nodeBase.reference);

                                gfx.Update();
                            }
                        }
                    }
                }
                break;

            case SceneGraph.EChanger.Model:
                break;
        }
    }

    void onTimerCalendarLogicDataMessage(SceneGraph.Base sender_base, SceneGraph.EChanger eChanger)
    {
        switch (eChanger)
        {
            case SceneGraph.EChanger.Gui:
                // Same filtering as the force-timer handler, but for TimerCalendar Responses
                // holding "get".
                LogicDataTunnelProtocol j = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(sender_base.scene.logicDataTunnel.json, msUtility.InstanceID());
                if (j != null &&
                    j.componentReference == _switchNode.reference &&
                    j.plugin == ELogicDataTunnelPluginType.TimerCalendar &&
                    j.command == ELogicDataTunnelCommandType.Response &&
                    j.parameters.ContainsKey("get"))
                {
                    List<ForceTimerModel> list = ForceTimerModel.FromJSON(LogicDataTunnelProtocol.DecodeBase64(j.parameters["get"]));
                    forceTimerTmp = list;
                    syvelin.Console.WriteLine("DATA ARRIVED");

                    if (_forceTimerGfx != null)
                    {
                        // remove all
                        _forceTimerGfx.removeAllItemToList();

                        // show only ours
                        foreach (ForceTimerModel row in list)
                        {
                            Debug.Log("row.ComponentID-->" + row.ComponentID);
                            if (row.ComponentID == nodeBase.reference)
                            {
                                syvelinIGui3dEveRowForceTimerProController gfx = _forceTimerGfx.addEvent(EForceTimerRowStyle.StartEndDate);
                                syvelinIGui3dEveRowSwitchProController oSwitch = CloneComponent();
                                oSwitch.SetValue(((row.Value == "1") ? true : false));

                                gfx.startDateTime = row.StartDate;
                                gfx.endDateTime = row.EndDate;
                                // Rows are shown in the start-date-only style that the Add button
                                // uses in this mode.
                                gfx.uiStyle = EForceTimerRowStyle.StartDate;
                                gfx.AddComponent(oSwitch, nodeBase.reference);

                                gfx.Update();
                            }
                        }
                    }
                }
                break;

            case SceneGraph.EChanger.Model:
                break;
        }
    }

    /// <summary>
    /// Accepts only a Timer-plugin Response for this node that holds "days_get", and turns its
    /// base64 JSON string array into the dates selected in the week-timer calendar.
    /// </summary>
    void onCalendarDaysLogicDataMessage(SceneGraph.Base sender_base, SceneGraph.EChanger eChanger)
    {
        switch (eChanger)
        {
            case SceneGraph.EChanger.Gui:
                LogicDataTunnelProtocol j = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(sender_base.scene.logicDataTunnel.json, msUtility.InstanceID());
                if (j != null &&
                    j.componentReference == _switchNode.reference &&
                    j.plugin == ELogicDataTunnelPluginType.Timer &&
                    j.command == ELogicDataTunnelCommandType.Response &&
                    j.parameters.ContainsKey("days_get"))
                {
                    DateTime[] days = new DateTime[]{};
                    string json = LogicDataTunnelProtocol.DecodeBase64(j.parameters["days_get"]);
                    // An empty decoded string leaves the calendar untouched.
                    if (!string.IsNullOrEmpty(json))
                    {
                        var table = syvelinJson.ParseAsArray(json);
                        // If parsing yields no array, an empty date array is still assigned to the
                        // calendar.
                        if (table != null)
                        {
                            foreach (String row in table)
                            {
                                // The array grows by one per entry, so n strings give n dates in
                                // reply order.
                                Array.Resize<DateTime>(ref days, days.Length + 1);
                                // A string that fails to parse leaves DateTime.MinValue in its
                                // slot, because TryParse sets its out value to MinValue on
                                // failure.
                                DateTime.TryParse(row, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out days[days.Length - 1]);
                            }
                        }

                        // update the gui
                        if (_timerGfx != null)
                            _timerGfx.selectedDateInCalendar = days;

                        syvelin.Console.WriteLine("TIMER DAYS ARRIVED");
                    }
                }
                break;

            case SceneGraph.EChanger.Model:
                break;
        }
    }

}
