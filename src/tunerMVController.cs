/*
 * Binds one Tuner scene node to its row GUI and keeps the two in step in both directions. Changes
 * raised by the logic side update the shown value and feedback bar. A value the user sets in the
 * row is written to the node, and the node's Model change is dispatched through the Eve client. A
 * click on the row acts on the current global edit mode: it opens a weekly timer editor, an
 * edit-UI controller, a favourites action, or a force-timer or timer-calendar list, whose panels
 * request and receive their data over the scene's logic data tunnel. The constructor subscribes to
 * node and edit-mode events, and Destroy undoes those subscriptions and closes any open panels.
 */
using UnityEngine;
using System.Collections.Generic;
using syvelin.Eden;
using syvelin.Eden.SceneGraph;
using System;
using System.Globalization;
using System.Linq;
using syvelin.Unity.Gui;

/// <summary>
/// Controller pairing a Tuner node with its row GUI. It owns at most one open weekly-timer panel
/// and one force-timer or timer-calendar panel at a time, each held in its own field.
/// </summary>
public class tunerMVController : IBaseMVController
{
    /// <summary>
    /// Scene node whose value, range, step and timers are shown; set to null by Destroy.
    /// </summary>
    private Tuner _tunerNode;
    /// <summary>
    /// Client used to send Model-side value and timer changes out to the logic.
    /// </summary>
    private IEveClientController _eve;

    /// <summary>
    /// Row GUI for the tuner; also returned by baseGfx and used as the template that CloneComponent
    /// copies.
    /// </summary>
    private syvelinIGui3dEveRowTunerProController _tunerGfx;

    /// <summary>
    /// Weekly timer panel; non-null only while the Timer-mode editor opened by onBuildOptions is
    /// showing.
    /// </summary>
    private syvelinIGui3dEveTimerProController _timerGfx;
    /// <summary>
    /// Force-timer or timer-calendar panel; non-null only while one of those editors is showing.
    /// </summary>
    private syvelinIGui3dEveForceTimerProController _forceTimerGfx;

    /// <summary>
    /// Optional scene controller, needed for favourites and for refreshing after a remove; every
    /// use checks it for null.
    /// </summary>
    private msSceneController _msSceneController;

    /// <summary>
    /// Working copy of the node's weekly timers, shared by every timer-panel callback and replaced
    /// in onTimerChange when the logic sends new timers.
    /// </summary>
    private SceneWeekTimerCollection timers;

    /// <summary>
    /// Full row list from the last force-timer or timer-calendar reply, covering all components and
    /// not just this tuner, so that Back can send the whole list back with only this tuner's rows
    /// replaced.
    /// </summary>
    private List<ForceTimerModel> forceTimerTmp = new List<ForceTimerModel>();

    public Tuner TunerNode
    {
        get { return _tunerNode; }
    }

    public IEveClientController Eve
    {
        get { return _eve; }
    }

    public syvelinIGui3dEveRowTunerProController TunerGfx
    {
        get { return _tunerGfx; }
    }

    /// <summary>
    /// Same object as TunerGfx, typed as the base GUI controller.
    /// </summary>
    public syvelinIGui3dBaseController baseGfx
    {
        get { return _tunerGfx; }
    }

    /// <summary>
    /// Reference of the node, or the string "-1" when no node is attached.
    /// </summary>
    public string referenceID
    {
        get
        {
            if (_tunerNode != null)
            {
                return _tunerNode.reference;
            }
            return "-1";
        }
    }

    public Base nodeBase
    {
        get { return _tunerNode; }
    }

    /// <summary>
    /// Wires node and GUI together: copies view mode, text style, range, step, digits and text
    /// format from the node to the GUI, shows the rounded value, and subscribes both sides' change
    /// events. The GUI setup runs only when both node and GUI are given; the edit-mode state is
    /// applied in either case.
    /// </summary>
    public tunerMVController(Tuner tunerNode, IEveClientController eve, syvelinIGui3dEveRowTunerProController tunerGfx, msSceneController msSceneController = null)
    {
        _tunerNode = tunerNode;
        _eve = eve;
        _tunerGfx = tunerGfx;
        _msSceneController = msSceneController;

        // Applies the edit mode already in force before subscribing, so a controller created
        // mid-mode starts in the right state.
        onChangeEditMode(msUtility.editMode);
        msUtility.onChangeEditMode += onChangeEditMode;

        if (_tunerNode != null && _tunerGfx != null)
        {
            // KeepOpened view mode keeps the row expanded.
            if (_tunerNode.viewMode == EComponentGuiViewMode.KeepOpened)
            {
                tunerGfx.keepOpen = true;
            }

            _tunerGfx.baseItemRow.boldText = _tunerNode.boldText;
            // Shows the feedback bar if the node is still waiting for a logic response when the
            // controller is built.
            _tunerGfx.isFeedbackBarVisible = _tunerNode.isWaitingResponse;

            _tunerNode.onGuiBehaviourChangeCallback += onGuiBehaviourChangeCallback;
            _tunerNode.onValueChangeCallback += onValueChangeCallback;

            _tunerGfx.minValue = _tunerNode.min;
            _tunerGfx.maxValue = _tunerNode.max;
            _tunerGfx.increment = _tunerNode.step;
            _tunerGfx.numberOfDigit = _tunerNode.digits;
            // When the node carries a text format it is used for display, and the suffix is used
            // as a unit only otherwise. Both branches show the same value rounded by RoundWithStep
            // with the node's step and digit count.
            if (_tunerNode.TextFormat.Count > 0)
            {
                _tunerGfx.TextFormat = _tunerNode.TextFormat.AsMSTextFormat();
                _tunerGfx.SetValue(msUtility.RoundWithStep(_tunerNode.value, _tunerNode.step, _tunerNode.digits));
            }
            else
            {
                _tunerGfx.measurementUnit = _tunerNode.suffix;
                _tunerGfx.SetValue(msUtility.RoundWithStep(_tunerNode.value, _tunerNode.step, _tunerNode.digits));
            }
            
            
            // User edits on the row go straight into the node as a float; the node then raises
            // onValueChangeCallback, where a Model change is dispatched to the logic.
            _tunerGfx.onValueChangeCallback += (sender => { _tunerNode.SetValue((float)sender.GetValue()); });
            // A click on the row opens whatever the current edit mode calls for.
            _tunerGfx.onClickComponentCallback += onBuildOptions;

            // Marks the row as timed when the node has timers.
            _tunerGfx.baseItemRow.isTimed = _tunerNode.isTimed;
            _tunerNode.onTimerChangeCallback += onTimerChange;
            
            // Makes the node raise its GUI-behaviour change now, so hide and disable state are set
            // through onGuiBehaviourChangeCallback before the first Update.
            _tunerNode.ComputeGuiBehaviour();
            _tunerGfx.Update();

        }
    }

    /// <summary>
    /// Reverses the constructor's subscriptions, closes any open timer panels with their tunnel
    /// handlers, and drops all references. The controller is not usable afterwards, and isValid
    /// then returns false.
    /// </summary>
    public void Destroy()
    {
        msUtility.onChangeEditMode -= onChangeEditMode;
        if (_tunerNode != null)
        {
            _tunerNode.onValueChangeCallback -= onValueChangeCallback;
            _tunerNode.onGuiBehaviourChangeCallback -= onGuiBehaviourChangeCallback;
            _tunerNode.onTimerChangeCallback -= onTimerChange;
        }
        // The tunnel handler is removed before the panel object is destroyed, so a late days reply
        // no longer reaches this controller.
        if (_timerGfx != null)
        {
            _tunerNode.scene.logicDataTunnel.onValueChangeCallback -= onCalendarDaysLogicDataMessage;
            UnityEngine.Object.Destroy(_timerGfx.item.gameObject);
            _timerGfx = null;
        }
        // Both handlers are removed because the panel may have been opened in either ForceTimer or
        // TimerCalendar mode; removing one that was never added has no effect.
        if (_forceTimerGfx != null)
        {
            _tunerNode.scene.logicDataTunnel.onValueChangeCallback -= onForceTimerLogicDataMessage;
            _tunerNode.scene.logicDataTunnel.onValueChangeCallback -= onTimerCalendarLogicDataMessage;
            UnityEngine.Object.Destroy(_forceTimerGfx.item.gameObject);
            _forceTimerGfx = null;
        }
        _eve = null;
        _tunerNode = null;
        _tunerGfx = null;
    }

    /// <summary>
    /// Redraws the row if it is still attached.
    /// </summary>
    public void UpdatePresentation()
    {
        if (_tunerGfx != null)
        {
            _tunerGfx.Update();
        }
    }

    /// <summary>
    /// Row is hidden when the node is hidden or its view mode is Hidden, and disabled when the node
    /// is disabled.
    /// </summary>
    private void onGuiBehaviourChangeCallback(Base sender)
    {
        _tunerGfx.IsHide = sender.isHide || sender.viewMode == EComponentGuiViewMode.Hidden;
        _tunerGfx.IsDisable = sender.isDisable;
    }

    /// <summary>
    /// Reacts to node value changes according to who made them: Logic changes are shown, and Model
    /// changes are sent on to the logic.
    /// </summary>
    private void onValueChangeCallback(Base sender, EChanger eChanger)
    {
        // Skips the update once Destroy has cleared any of the three references.
        if (!isValid())
        {
            return;
        }

        Tuner tNode = sender as Tuner;
        Debug.Log(string.Format("value from {0} is : {1}", eChanger, tNode.value));
        switch (eChanger)
        {
            // A value from the logic is shown rounded by step and digits, and the feedback bar
            // reflects whether the node is still waiting for a reply.
            case EChanger.Logic:
                _tunerGfx.isFeedbackBarVisible = tNode.isWaitingResponse;
                _tunerGfx.SetValue(msUtility.RoundWithStep(tNode.value, tNode.step, tNode.digits));
                break;

            // A value set locally is dispatched to the logic, and the feedback bar stays visible
            // until the logic's reply arrives as a Logic change.
            case EChanger.Model:
                _eve.DispatchNodeValue(sender);
                _tunerGfx.isFeedbackBarVisible = true;
                break;
        }
    }

    /// <summary>
    /// Handles a click on the row by switching on the global edit mode. Timer opens the weekly
    /// editor, EditUI creates an edit controller, Favorites adds the node to the current
    /// favourites, and ForceTimer and TimerCalendar open a dated list panel. Other modes do
    /// nothing.
    /// </summary>
    private void onBuildOptions()
    {
        EEditMode mode = msUtility.editMode;
        switch (mode)
        {
            // Weekly timer editor. It builds a full-screen panel, lists the node's week timers,
            // wires every event callback to edit the shared timers collection and push the changed
            // week to the node, then asks the logic for the selected calendar days.
            case EEditMode.Timer:
                {
                    // Fresh working copy of the node's timers that the callbacks below edit.
                    timers = new SceneWeekTimerCollection(_tunerNode.GetTimers());
                    // Panel name is derived from the row label.
                    _timerGfx = msFactory.CreateTimer("_timer_" + _tunerGfx.baseItemRow.label);
                    // Panel fills the app screen and sits at z -1, in front of the row; the same
                    // layout is reapplied whenever the screen changes.
                    _timerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                    _timerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    _timerGfx.item.transform.localPosition = new Vector3(_timerGfx.item.transform.localPosition.x, _timerGfx.item.transform.localPosition.y, -1);
                    _timerGfx.item.onScreenChangedCallback += (w, h) =>
                    {
                        _timerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                        _timerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                        _timerGfx.item.transform.localPosition = new Vector3(_timerGfx.item.transform.localPosition.x, _timerGfx.item.transform.localPosition.y, -1);
                    };
                    // Follows the layer and transparency changes the panel item reports.
                    _timerGfx.item.onLayerChangedCallback += (Obj, previousLayer) =>
                    {
                        _timerGfx.item.layer = Obj.layer;
                    };
                    _timerGfx.item.onTransparencyCallback += (transparency) =>
                    {
                        _timerGfx.item.transparency = transparency;
                    };
                    // Starts on the same layer as the row it was opened from.
                    _timerGfx.item.layer = _tunerGfx.item.layer;
                    _timerGfx.label = _tunerGfx.baseItemRow.label;

                    // Event modes are offered only when msUtility reports sunrise/sunset as
                    // present.
                    _timerGfx.useModeInEvents = msUtility.isSunriseSunsetPresent;

                   
                    // One panel entry per week timer, in the order given by GetAllTimersWeekNames,
                    // so that panel index n matches GetTimerWeekByIndex(n).
                    foreach (var name in _tunerNode.GetTimers().GetAllTimersWeekNames())
                    {
                        _timerGfx.AddTimer(name);
                    }

                    // Selects the first week timer.
                    _timerGfx.currentTimer = 0;

                    // Events

                    syvelinGui3dEveTimerProControllerEvent OnTimerOrDayChange = (sender =>
                    {
                        // Fills the panel with the events of the selected week timer that fall on
                        // the selected days. A currentTimer of -1 means no timer is selected, and
                        // nothing is added.
                        if (sender.currentTimer > -1)
                        {
                            SceneWeekTimer timerWeek = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (timerWeek != null)
                            {
                                // Events are filtered by the panel's day mask. Bits 0x01 to 0x40
                                // are Monday to Sunday, as the day titles built below show, and
                                // bit 0x80 is the enabled flag.
                                List<SceneWeekTimer.Event> events = timerWeek.GetEventsByDaysMask((byte)sender.currentDayMask);

                                for (int i = 0; i < events.Count; i++)
                                {
                                    SceneWeekTimer.Event oTimerEvent = events[i];
                                    // The last argument is true when bit 0x80 is clear. For
                                    // example, mask 0x85 is Monday and Wednesday with the flag
                                    // set, so false is passed; 0x05 passes true.
                                    syvelinIGui3dEveEventSummaryProController eventSummary = sender.AddEvent(oTimerEvent.daysMask, oTimerEvent.hour, oTimerEvent.minutes, oTimerEvent.mode, (oTimerEvent.daysMask & 128) == 128 ? false : true);

                                    sender.SetEventUserData(eventSummary, oTimerEvent);

                                    // Stored values are strings parsed with the invariant culture,
                                    // so "21.5" reads as 21.5 in any locale; a string that is not
                                    // a number makes double.Parse throw.
                                    double dValue = double.Parse(oTimerEvent.value, CultureInfo.InvariantCulture);
                                    var component = CloneComponent();
                                    component.SetValue(dValue);
                                    eventSummary.AddComponent(component);
                                    eventSummary.Update();
                                }
                            }
                        }
                    });
                    // The same filler runs when the day selection changes and when the panel asks
                    // for a rebuild.
                    _timerGfx.onDayCallback += OnTimerOrDayChange;
                    _timerGfx.onDayRebuildCallback += OnTimerOrDayChange;

                    // Adds a new event to the selected week timer from the summary the user just
                    // created, with value "0", and links the summary to it.
                    _timerGfx.onCreateEventSummary += ((sender, summary) =>
                    {
                        if (sender.currentTimer > -1)
                        {
                            // The summary's day bits are kept and bit 0x80 is set only when the
                            // summary is not disabled; days 0x03 enabled become 0x83.
                            byte maskDays = (byte)summary.maskDays;
                            maskDays = (byte)(maskDays | (summary.disable ? 0 : 128));


                            SceneWeekTimer timerWeek = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (timerWeek != null)
                            {
                                SceneWeekTimer.Event eventTimer = timerWeek.AddEvent(summary.hours, summary.minutes, 0, maskDays, summary.mode,
                                    "0");

                                // Linking the summary to its event lets later edits and removals
                                // find it through GetEventUserData.
                                sender.SetEventUserData(summary, eventTimer);
                                // Each change pushes the whole week timer back to the node.
                                _tunerNode.SetTimer(timerWeek);
                            }
                        }
                    });

                    // Removes the event linked to the summary. Summaries without a linked event
                    // are ignored.
                    _timerGfx.onEventRemoveCallback += ((sender, summary) =>
                    {
                        if (sender.currentTimer > -1)
                        {
                            SceneWeekTimer timerWeek = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (timerWeek != null)
                            {
                                // User data holds the SceneWeekTimer.Event stored by
                                // SetEventUserData.
                                SceneWeekTimer.Event eventTimer = (SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                if (eventTimer != null)
                                {
                                    timerWeek.RemoveEvent(eventTimer);
                                    _tunerNode.SetTimer(timerWeek);
                                }
                            }
                        }
                    });

                    // Applies an edit of time and days. Because an event is changed by removing it
                    // and adding a new one, the stored value is carried over by hand.
                    _timerGfx.onEventEditCallback += ((sender, edit, summary) =>
                    {
                        if (sender.currentTimer > -1)
                        {
                            // Days come from the edit, while the enable bit 0x80 follows the
                            // summary's disable flag; for example, edit days 0x10 on an enabled
                            // summary give 0x90.
                            int maskDays = edit.maskDays;
                            if (summary.disable)
                            {
                                maskDays &= ~(0x80);
                            }
                            else
                            {
                                maskDays |= 0x80;
                            }

                            SceneWeekTimer timerWeek = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (timerWeek != null)
                            {
                                SceneWeekTimer.Event eventTimer = (SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                if (eventTimer != null)
                                {
                                    string value = eventTimer.value;
                                    timerWeek.RemoveEvent(eventTimer);
                                    // The third AddEvent argument is 0 here, as in every AddEvent
                                    // call in this file.
                                    SceneWeekTimer.Event eventTimerTarget = timerWeek.AddEvent(edit.hours, edit.minutes, 0, (byte)maskDays, summary.mode, value);
                                    // The summary is re-linked to the new event so that later
                                    // edits and removals act on the event now stored in the week
                                    // timer, not on the one just removed.
                                    sender.SetEventUserData(summary, eventTimerTarget);
                                    _tunerNode.SetTimer(timerWeek);
                                }
                            }
                        }
                    });

                    // Changes only the value: hour, minutes and day mask are copied from the old
                    // event, while mode and value come from the summary.
                    _timerGfx.onEventEditValueCallback += ((sender, summary) =>
                    {
                        if (sender.currentTimer > -1)
                        {
                            SceneWeekTimer timerWeek = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (timerWeek != null)
                            {
                                SceneWeekTimer.Event eventTimer = (SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                if (eventTimer != null)
                                {
                                    // The old event's fields are read before RemoveEvent so they
                                    // can be copied into the replacement.
                                    byte hours = eventTimer.hour;
                                    byte minutes = eventTimer.minutes;
                                    byte mask = eventTimer.daysMask;
                                    timerWeek.RemoveEvent(eventTimer);
                                    SceneWeekTimer.Event eventTimerTarget = timerWeek.AddEvent(hours, minutes, 0, mask, summary.mode, summary.GetValue());
                                    sender.SetEventUserData(summary, eventTimerTarget);
                                    _tunerNode.SetTimer(timerWeek);
                                }
                            }
                        }
                    });

                    // Toggles an event on or off, rebuilding it with the summary's days, time and
                    // mode and the old stored value, and with bit 0x80 set or cleared from the
                    // disable flag.
                    _timerGfx.onEventStateCallback += ((sender, summary) =>
                    {
                        if (sender.currentTimer > -1)
                        {
                            // Uses the summary's own day bits, unlike the edit callback, which
                            // takes them from the edit.
                            int maskDays = summary.maskDays;
                            if (summary.disable)
                            {
                                maskDays &= ~(0x80);
                            }
                            else
                            {
                                maskDays |= 0x80;
                            }

                            SceneWeekTimer timerWeek = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (timerWeek != null)
                            {
                                SceneWeekTimer.Event eventTimer = (SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                if (eventTimer != null)
                                {
                                    string value = eventTimer.value;
                                    timerWeek.RemoveEvent(eventTimer);
                                    SceneWeekTimer.Event eventTimerTarget = timerWeek.AddEvent(summary.hours, summary.minutes, 0, (byte)maskDays, summary.mode, value);
                                    sender.SetEventUserData(summary, eventTimerTarget);
                                    _tunerNode.SetTimer(timerWeek);
                                }

                            }
                        }
                    });

                    // Same rebuild as the state callback, run when the event's mode changes; the
                    // new mode is read from the summary.
                    _timerGfx.onEventModeCallback += ((sender, summary) =>
                    {
                        if (sender.currentTimer > -1)
                        {
                            int maskDays = summary.maskDays;
                            if (summary.disable)
                            {
                                maskDays &= ~(0x80);
                            }
                            else
                            {
                                maskDays |= 0x80;
                            }

                            SceneWeekTimer timerWeek = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (timerWeek != null)
                            {
                                SceneWeekTimer.Event eventTimer = (SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                if (eventTimer != null)
                                {
                                    string value = eventTimer.value;
                                    timerWeek.RemoveEvent(eventTimer);
                                    SceneWeekTimer.Event eventTimerTarget = timerWeek.AddEvent(summary.hours, summary.minutes, 0, (byte)maskDays, summary.mode, value);
                                    sender.SetEventUserData(summary, eventTimerTarget);
                                    _tunerNode.SetTimer(timerWeek);
                                }
                            }
                        }
                    });

                    // Closing the panel removes the days handler and destroys the panel. This
                    // handler is assigned with =, so it replaces any earlier one.
                    _timerGfx.onBackCallback = (sender =>
                    {
                        _tunerNode.scene.logicDataTunnel.onValueChangeCallback -= onCalendarDaysLogicDataMessage;
                        UnityEngine.Object.Destroy(_timerGfx.item.gameObject);
                        _timerGfx = null;
                    });

                    // Sends the dates picked in the calendar to the logic as a days_set request
                    // holding a JSON-like string array.
                    _timerGfx.onCalendarDaysChangeCallback += (sender =>
                    {
                        DateTime[] dates = sender.selectedDateInCalendar;

                        // Builds the list by appending each quoted date and a comma, then dropping
                        // the last comma. Two dates give ["d1","d2"], and no dates give [].
                        string strValue = "[";
                        foreach (DateTime date in dates)
                        {
                            strValue += "\"" + date.ToString(CultureInfo.InvariantCulture) + "\",";
                        }

                        if (dates != null && dates.Length > 0)
                        {
                            strValue = strValue.Substring(0, strValue.Length - 1);
                        }
                        strValue += "]";

                        Dictionary<string, string> parameters = new Dictionary<string, string>();
                        parameters.Add("days_set", strValue);
                        // The request names the Timer plugin, this instance, the Eve logic and the
                        // tuner's reference, so the reply can be matched back to this tuner.
                        var protocol = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.Timer, ELogicDataTunnelCommandType.Request, msUtility.InstanceID(), LogicDataTunnelProtocol.EVELogicID, _tunerNode.reference, parameters);
                        msUtility.logicDataTunnelManager().SendMessage(protocol);
                    });

                    // Event GUI da inserire dopo altrimenti esplode
                    var oEventGfx = syvelin.Unity.Gui.System.CreateEvent();
                    // Event detail panel. Back and Delete both hide it with Show(false, ...).
                    oEventGfx.onBackCallback += (senders) =>
                                                {
                                                    // Builds a day title from bits 0x01 to 0x40; for
                                                    // example, mask 0x15 gives "MO WE FR ".
                                                    int maskDays = senders.maskDays;
                                                    string title = "";
                                                    if ((maskDays & 0x1) == 0x1)
                                                    {
                                                        title += "MO ";
                                                    }
                                                    if ((maskDays & 0x2) == 0x2)
                                                    {
                                                        title += "TU ";
                                                    }
                                                    if ((maskDays & 0x4) == 0x4)
                                                    {
                                                        title += "WE ";
                                                    }
                                                    if ((maskDays & 0x8) == 0x8)
                                                    {
                                                        title += "TH ";
                                                    }
                                                    if ((maskDays & 0x10) == 0x10)
                                                    {
                                                        title += "FR ";
                                                    }
                                                    if ((maskDays & 0x20) == 0x20)
                                                    {
                                                        title += "SA ";
                                                    }
                                                    if ((maskDays & 0x40) == 0x40)
                                                    {
                                                        title += "SU ";
                                                    }
                                                    oEventGfx.item.Show(false, true, 0, true);
                                                };
                    oEventGfx.onDeleteCallback += (senders) =>
                                                  {
                                                      oEventGfx.item.Show(false, true, 0, true);
                                                  };
                    oEventGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                    oEventGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    // Placed 0.1 in front of the timer panel on z, and the same offset is
                    // reapplied on screen changes.
                    oEventGfx.item.transform.localPosition = new Vector3(oEventGfx.item.transform.localPosition.x, oEventGfx.item.transform.localPosition.y,
                        _timerGfx.item.transform.localPosition.z - 0.1f);
                    oEventGfx.item.onScreenChangedCallback = (w, h) =>
                                                             {
                                                                 oEventGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                                                                 oEventGfx.item.AlignToScreen(msScreen.AlignmentMode);
                                                                 oEventGfx.item.transform.localPosition = new Vector3(oEventGfx.item.transform.localPosition.x, oEventGfx.item.transform.localPosition.y,
                                                                     _timerGfx.item.transform.localPosition.z - 0.1f);
                                                             };
                    // Starts hidden until the timer panel opens it.
                    oEventGfx.item.isActive = false;

                    // The timer panel takes this event panel as its editor.
                    _timerGfx.SetEventController(oEventGfx);
                    oEventGfx.Update();
                    // FINE: Event GUI

                    _timerGfx.SelectToday();

                    // After today is selected, existing rows are cleared and DispatchEvents
                    // repopulates them.
                    _timerGfx.RemoveAllEvents();
                    _timerGfx.DispatchEvents();
                    _timerGfx.Update();

                    // The handler is subscribed before the days_get request is sent, so a reply
                    // handled straight away still finds it.
                    _tunerNode.scene.logicDataTunnel.onValueChangeCallback += onCalendarDaysLogicDataMessage;
                    Dictionary<string, string> parameters1 = new Dictionary<string, string>();
                    parameters1.Add("days_get", "");
                    var protocol1 = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.Timer, ELogicDataTunnelCommandType.Request, msUtility.InstanceID(), LogicDataTunnelProtocol.EVELogicID, _tunerNode.reference, parameters1);
                    msUtility.logicDataTunnelManager().SendMessage(protocol1);
                    break;
                }
            // EditUI mode creates an edit controller for this row; its remove action detaches the
            // node from its parent.
            case EEditMode.EditUI:
                {
                    var editCtr = new editUIMVController(_tunerNode, _tunerGfx, true);
                    editCtr.onRemoveClicked += (sender =>
                    {
                        // After removal the scene controller, if any, refreshes the current node.
                        _tunerNode.parent.RemoveChild(_tunerNode);
                        if (_msSceneController != null)
                        {
                            _msSceneController.RefreshCurrentNode();
                        }
                    });
                }
                break;

            // Favourites mode needs a scene controller and does nothing without one.
            case EEditMode.Favorites:
                {
                    if (_msSceneController == null) break;
                    _msSceneController.AddFavoriteToCurrentNode(_tunerNode);
                    // Shows the confirm bar as feedback that the node was added.
                    _tunerGfx.baseItemRow.isConfirmActionBarVisible = true;
                }
                break;
            // Both modes share one panel type; the mode chooses the panel name, the row style and
            // the plugin used on the tunnel.
            case EEditMode.TimerCalendar:
            case EEditMode.ForceTimer:
                {
                    // Panel is named "_forceTimer" or "_timerCalendar", fills the screen and sits
                    // at z -1, the same layout the weekly panel uses.
                    _forceTimerGfx = msFactory.CreateForceTimer(mode == EEditMode.ForceTimer ? "_forceTimer" : "_timerCalendar");
                    _forceTimerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                    _forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    _forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y, -1);
                    _forceTimerGfx.item.onScreenChangedCallback += (w, h) =>
                    {
                        _forceTimerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                        _forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                        _forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y, -1);
                    };
                    _forceTimerGfx.item.onLayerChangedCallback += (Obj, previousLayer) =>
                    {
                        _forceTimerGfx.item.layer = Obj.layer;
                    };
                    _forceTimerGfx.item.onTransparencyCallback += (transparency) =>
                    {
                        _forceTimerGfx.item.transparency = transparency;
                    };
                    _forceTimerGfx.item.layer = _tunerGfx.item.layer;
                    _forceTimerGfx.label = _tunerGfx.baseItemRow.label;


                    // ForceTimer rows carry a start and an end date and go to the ForceTimer
                    // plugin.
                    if (mode == EEditMode.ForceTimer)
                    {
                        // On Back, the list from the reply is merged and sent in full as a set
                        // request, and then the panel and its handler are removed.
                        _forceTimerGfx.onBackCallback = (sender =>
                        {
                            if (forceTimerTmp != null)
                            {
                                // Only this tuner's rows are replaced. For example, a reply with
                                // rows for A, B and B, with B being this tuner, plus one B row in
                                // the panel is sent as A and the new B.
                                forceTimerTmp.RemoveAll(x => x.ComponentID == nodeBase.reference);
                                var added = sender.GetData();
                                forceTimerTmp.AddRange(added);
                                // If no reply has arrived, forceTimerTmp is still null, so no set
                                // request is sent and Back only closes the panel.
                                string json = ForceTimerModel.ToJSON(forceTimerTmp);

                                Dictionary<string, string> parameters = new Dictionary<string, string>();
                                parameters.Add("set", json);

                                var protocol = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.ForceTimer, ELogicDataTunnelCommandType.Request, msUtility.InstanceID(),
                                    LogicDataTunnelProtocol.EVELogicID, _tunerNode.reference, parameters);
                                msUtility.logicDataTunnelManager().SendMessage(protocol);
                            }

                            // This handler is assigned with =, replacing any earlier Back handler.
                            UnityEngine.Object.Destroy(_forceTimerGfx.item.gameObject);
                            _forceTimerGfx = null;
                            _tunerNode.scene.logicDataTunnel.onValueChangeCallback -= onForceTimerLogicDataMessage;
                        });
                        // Add creates a start/end-date row holding a copy of the tuner, preset to
                        // the node's current value.
                        _forceTimerGfx.onAddCallback = (sender =>
                        {
                            var newItem = _forceTimerGfx.addEvent(EForceTimerRowStyle.StartEndDate);
                            var component = CloneComponent();
                            component.SetValue(_tunerNode.value);
                            newItem.AddComponent(component, nodeBase.reference);
                            newItem.Update();
                        });
                        // Back merges into the list of this editor's own reply only.
                        forceTimerTmp = null;
                        // Subscribes before sending the get request so that the reply reaches
                        // onForceTimerLogicDataMessage.
                        _tunerNode.scene.logicDataTunnel.onValueChangeCallback += onForceTimerLogicDataMessage;
                        Dictionary<string, string> parameters1 = new Dictionary<string, string>();
                        parameters1.Add("get", "");
                        var protocol1 = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.ForceTimer, ELogicDataTunnelCommandType.Request, msUtility.InstanceID(), LogicDataTunnelProtocol.EVELogicID, _tunerNode.reference, parameters1);
                        msUtility.logicDataTunnelManager().SendMessage(protocol1);
                    }
                    else
                    {
                        // TimerCalendar Back works like the ForceTimer one but sends to the
                        // TimerCalendar plugin and removes the calendar handler.
                        _forceTimerGfx.onBackCallback = (sender =>
                        {
                            if (forceTimerTmp != null)
                            {
                                forceTimerTmp.RemoveAll(x => x.ComponentID == nodeBase.reference);
                                var added = sender.GetData();
                                forceTimerTmp.AddRange(added);
                                string json = ForceTimerModel.ToJSON(forceTimerTmp);

                                Dictionary<string, string> parameters = new Dictionary<string, string>();
                                parameters.Add("set", json);

                                var protocol = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.TimerCalendar, ELogicDataTunnelCommandType.Request, msUtility.InstanceID(),
                                    LogicDataTunnelProtocol.EVELogicID, _tunerNode.reference, parameters);
                                msUtility.logicDataTunnelManager().SendMessage(protocol);
                            }

                            UnityEngine.Object.Destroy(_forceTimerGfx.item.gameObject);
                            _forceTimerGfx = null;
                            _tunerNode.scene.logicDataTunnel.onValueChangeCallback -= onTimerCalendarLogicDataMessage;
                        });
                        // Add creates a start-date-only row holding a copy of the tuner, preset to
                        // the node's value.
                        _forceTimerGfx.onAddCallback = (sender =>
                        {
                            var newItem = _forceTimerGfx.addEvent(EForceTimerRowStyle.StartDate);
                            var component = CloneComponent();
                            component.SetValue(_tunerNode.value);
                            newItem.AddComponent(component, nodeBase.reference);
                            newItem.Update();
                        });
                        // Back merges into the list of this editor's own reply only.
                        forceTimerTmp = null;
                        // The calendar reply is handled by onTimerCalendarLogicDataMessage.
                        _tunerNode.scene.logicDataTunnel.onValueChangeCallback += onTimerCalendarLogicDataMessage;
                        Dictionary<string, string> parameters1 = new Dictionary<string, string>();
                        parameters1.Add("get", "");
                        var protocol1 = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.TimerCalendar, ELogicDataTunnelCommandType.Request, msUtility.InstanceID(), LogicDataTunnelProtocol.EVELogicID, _tunerNode.reference, parameters1);
                        msUtility.logicDataTunnelManager().SendMessage(protocol1);
                    }

                }
                break;
        }
    }

    /// <summary>
    /// Handles node timer changes: Logic changes reload the working collection and rebuild the open
    /// panel, while Model changes are dispatched to the logic.
    /// </summary>
    private void onTimerChange(Base sender, SceneWeekTimer oTimer, EChanger eChanger)
    {
        // The timed marker on the row is refreshed for every change.
        _tunerGfx.baseItemRow.isTimed = _tunerNode.isTimed;
        if (_timerGfx != null)
        {
            // While the weekly panel is open, its feedback bar shows whether this timer still
            // waits for a reply.
            _timerGfx.isFeedbackBarVisible = sender.IsWaitingTimerResponse(oTimer);
        }

        switch (eChanger)
        {
            // Replaces the shared collection, so callbacks already wired to the panel edit the new
            // timers from then on.
            case EChanger.Logic:
                {
                    timers = new SceneWeekTimerCollection(sender.GetTimers());
                    if (_timerGfx != null)
                    {
                        _timerGfx.RemoveAllEvents();
                        _timerGfx.DispatchEvents();
                        _timerGfx.Update();
                    }

                    break;
                }

            // A timer changed locally, for example by SetTimer from the panel callbacks, is sent
            // to the logic.
            case EChanger.Model:
                _eve.DispatchTimer(oTimer);
                break;
        }
    }

    /// <summary>
    /// Builds a separate tuner GUI with the row's label, range, step, digits, unit and current
    /// value, styled as a background-less summary row. Timer summaries and force-timer rows use it
    /// to show and edit an event's value.
    /// </summary>
    private syvelinIGui3dEveRowTunerProController CloneComponent()
    {
        var component = msFactory.CreateTuner(_tunerGfx.baseItemRow.label);
        component.increment = _tunerGfx.increment;
        component.maxValue = _tunerGfx.maxValue;
        component.minValue = _tunerGfx.minValue;
        component.numberOfDigit = _tunerGfx.numberOfDigit;
        component.measurementUnit = _tunerGfx.measurementUnit;
        component.zHeigthNumericPad = -2f;
        // The value is taken from the row GUI, and callers overwrite it with the event's own value
        // where they have one.
        component.SetValue(_tunerGfx.GetValue());
        component.baseItemRow.withoutBackground = true;
        component.isTimerRow = true;
        component.item.eVisualStyle = syvelinGui3dItem.EVisualStyle.SummaryStyle;
        return component;
    }

    /// <summary>
    /// Applies a new global edit mode to the row: the confirm bar is hidden first, and then timer
    /// mode is switched off for Info, Normal and Recording and on for the other listed modes.
    /// </summary>
    private void onChangeEditMode(EEditMode mode)
    {
        if (_tunerGfx != null)
        {
            _tunerGfx.baseItemRow.isConfirmActionBarVisible = false;
        }

        // Modes not listed leave isTimerMode as it was.
        switch (mode)
        {
            case EEditMode.Info:
                if (_tunerGfx != null)
                {
                    _tunerGfx.isTimerMode = false;
                }
                break;
            case EEditMode.Normal:
                if (_tunerGfx != null)
                {
                    _tunerGfx.isTimerMode = false;
                }
                break;
            case EEditMode.Recording:
                if (_tunerGfx != null)
                {
                    _tunerGfx.isTimerMode = false;
                }
                break;
            case EEditMode.Timer:
            case EEditMode.EditUI:
            case EEditMode.ForceTimer:
            case EEditMode.TimerCalendar:
                if (_tunerGfx != null)
                {
                    _tunerGfx.isTimerMode = true;
                }
                break;
            // In Favorites mode the confirm bar reappears when the current favourites list already
            // holds a node with this tuner's reference.
            case EEditMode.Favorites:
                if (_tunerGfx != null)
                {
                    _tunerGfx.isTimerMode = true;

                    if (_msSceneController != null)
                    {
                        if (_msSceneController.currentFavoriteNode != null && _msSceneController.currentFavoriteNode.favoriteList != null)
                        {
                            _tunerGfx.baseItemRow.isConfirmActionBarVisible = _msSceneController.currentFavoriteNode.favoriteList.Where(x => x.reference == _tunerNode.reference).Count() > 0;
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// True only while GUI, Eve client and node are all set, which is until Destroy runs.
    /// </summary>
    private bool isValid()
    {
        if (_tunerGfx == null || _eve == null || _tunerNode == null)
        {
            return false;
        }

        return true;
    }
    
    /// <summary>
    /// Receives the Timer plugin's days_get reply from the scene's tunnel and sets the calendar
    /// selection on the open weekly panel.
    /// </summary>
    void onCalendarDaysLogicDataMessage(Base sender_base, EChanger eChanger)
    {
        switch (eChanger)
        {
            case EChanger.Logic:
                {
                    // The tunnel carries messages for every component, so the JSON is decoded for
                    // this instance and then checked against this tuner's reference, plugin,
                    // command and key.
                    var protocol = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(sender_base.scene.logicDataTunnel.json, msUtility.InstanceID());

                    if (protocol != null)
                    {
                        if (protocol.componentReference == _tunerNode.reference && protocol.plugin == ELogicDataTunnelPluginType.Timer
                            && protocol.command == ELogicDataTunnelCommandType.Response && protocol.parameters.ContainsKey("days_get"))
                        {
                            // Starts empty so that an array that cannot be parsed gives no
                            // selected dates.
                            var datesSelected = new DateTime[0];

                            // The reply payload is Base64 and decodes to a JSON array of date
                            // strings.
                            string decode = LogicDataTunnelProtocol.DecodeBase64(protocol.parameters["days_get"]);

                            if (!string.IsNullOrEmpty(decode))
                            {
                                var dates = syvelin.syvelinJson.ParseAsArray(decode);
                                if (dates != null)
                                {
                                    foreach (string date in dates)
                                    {
                                        // The array grows by one per date. A date that fails
                                        // TryParse is left as DateTime.MinValue, the out value
                                        // TryParse gives on failure.
                                        Array.Resize(ref datesSelected, datesSelected.Length + 1);
                                        DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out datesSelected[datesSelected.Length - 1]);
                                    }
                                }

                                // The reply may come after the panel was closed, in which case the
                                // dates are dropped.
                                if (_timerGfx != null)
                                {
                                    _timerGfx.selectedDateInCalendar = datesSelected;
                                }

                                syvelin.Console.WriteLine("TIMER DAYS ARRIVED");
                            }
                        }
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Receives the ForceTimer get reply, keeps the full list for the Back merge, and rebuilds the
    /// open panel with this tuner's rows only.
    /// </summary>
    private void onForceTimerLogicDataMessage(Base sender_base, EChanger eChanger)
    {
        switch (eChanger)
        {
            case EChanger.Logic:
                {
                    var protocol = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(sender_base.scene.logicDataTunnel.json, msUtility.InstanceID());

                    if (protocol != null)
                    {
                        if (protocol.componentReference == _tunerNode.reference && protocol.plugin == ELogicDataTunnelPluginType.ForceTimer
                            && protocol.command == ELogicDataTunnelCommandType.Response && protocol.parameters.ContainsKey("get"))
                        {
                            var models = ForceTimerModel.FromJSON(LogicDataTunnelProtocol.DecodeBase64(protocol.parameters["get"]));
                            // Kept whole, including other components' rows, which Back sends back
                            // unchanged.
                            forceTimerTmp = models;

                            syvelin.Console.WriteLine("DATA ARRIVED");

                            if (_forceTimerGfx != null)
                            {
                                // The panel is cleared before the rows are added, so a repeated
                                // reply does not duplicate them.
                                _forceTimerGfx.removeAllItemToList();
                                foreach (var row in models)
                                {
                                    Debug.Log("row.ComponentID-->" + row.ComponentID);
                                    // Rows are matched by component reference; rows for other
                                    // components are not shown.
                                    if (row.ComponentID == nodeBase.reference)
                                    {
                                        syvelinIGui3dEveRowForceTimerProController item = _forceTimerGfx.addEvent(EForceTimerRowStyle.StartEndDate);

                                        var component = CloneComponent();
                                        float value;
                                        // A value that cannot be parsed leaves the copy at the
                                        // row's current value.
                                        if (float.TryParse(row.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                        {
                                            component.SetValue(value);
                                        }
                                        item.startDateTime = row.StartDate;
                                        item.endDateTime = row.EndDate;
                                        item.uiStyle = EForceTimerRowStyle.StartEndDate;
                                        item.AddComponent(component, nodeBase.reference);
                                        item.Update();
                                    }
                                }
                            }
                        }
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Same flow as the ForceTimer handler, for the TimerCalendar plugin's get reply.
    /// </summary>
    private void onTimerCalendarLogicDataMessage(Base sender_base, EChanger eChanger)
    {
        switch (eChanger)
        {
            case EChanger.Logic:
                {
                    var protocol = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(sender_base.scene.logicDataTunnel.json, msUtility.InstanceID());

                    if (protocol != null)
                    {
                        // Only TimerCalendar responses for this tuner that carry a get key are
                        // handled.
                        if (protocol.componentReference == _tunerNode.reference && protocol.plugin == ELogicDataTunnelPluginType.TimerCalendar
                            && protocol.command == ELogicDataTunnelCommandType.Response && protocol.parameters.ContainsKey("get"))
                        {
                            var models = ForceTimerModel.FromJSON(LogicDataTunnelProtocol.DecodeBase64(protocol.parameters["get"]));
                            forceTimerTmp = models;

                            syvelin.Console.WriteLine("DATA ARRIVED");

                            if (_forceTimerGfx != null)
                            {
                                // The panel is cleared and refilled from the reply.
                                _forceTimerGfx.removeAllItemToList();
                                foreach (var row in models)
                                {
                                    Debug.Log("row.ComponentID-->" + row.ComponentID);
                                    if (row.ComponentID == nodeBase.reference)
                                    {
                                        syvelinIGui3dEveRowForceTimerProController item = _forceTimerGfx.addEvent(EForceTimerRowStyle.StartEndDate);

                                        var component = CloneComponent();
                                        float value;
                                        if (float.TryParse(row.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                        {
                                            component.SetValue(value);
                                        }
                                        item.startDateTime = row.StartDate;
                                        item.endDateTime = row.EndDate;
                                        item.uiStyle = EForceTimerRowStyle.StartDate;
                                        item.AddComponent(component, nodeBase.reference);
                                        item.Update();
                                    }
                                }
                            }
                        }
                    }

                    break;
                }
        }
    }

}
