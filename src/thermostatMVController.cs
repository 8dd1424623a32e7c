/*
 * Ties one thermostat scene node to its on-screen tuner row and to the eve client, and opens a
 * weekly timer, edit-UI, favourites, force timer or timer calendar editor when the row is clicked.
 * The constructor copies the node's range, step and value into the row and subscribes to node, row
 * and edit-mode events; Destroy removes those subscriptions again. Values flow both ways: a node
 * change marked Node updates the row, and one marked Model is dispatched through the eve client.
 * The timer editors edit working copies (timers, forceTimerTmp) and exchange request and response
 * messages over the scene's logic data tunnel, matched by the node's reference.
 */
using syvelin.Eden;
using syvelin.Eden.SceneGraph;
using syvelin.Eden.SceneGraph.Shared;
using syvelin.Unity.Gui;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using SceneGraph = syvelin.Eden.SceneGraph;

/// <summary>
/// eden Controller.
/// </summary>
public class thermostatMVController : IBaseMVController
{
    #region Variables Declaration
    /// <summary>
    /// scene node.
    /// </summary>
    private Thermostat _thermostatNode;

    /// <summary>
    /// eve client.
    /// </summary>
    private syvelin.Eden.IEveClientController _eve;

    /// <summary>
    /// gui item.
    /// </summary>
    private syvelinIGui3dEveRowTunerProController _thermostatGfx;

    /// <summary>
    /// Weekly timer editor panel, non-null only while it is open; set in the Timer branch of
    /// onBuildOptions and cleared by the panel's back handler or by Destroy.
    /// </summary>
    private syvelinIGui3dEveTimerProController _timerGfx;

    /// <summary>
    /// Shared by the force timer and timer calendar editors, so it holds whichever of the two was
    /// opened last; non-null only while one of them is open.
    /// </summary>
    private syvelinIGui3dEveForceTimerProController _forceTimerGfx;

    /// <summary>
    /// timers collection.
    /// </summary>
    private SceneWeekTimerCollection timers;

    /// <summary>
    /// ms scene controller.
    /// </summary>
    private msSceneController _msSceneController;
    #endregion
    #region property
 

    /// <summary>
    /// scene node.
    /// </summary>
    public Thermostat ThermostatNode
    {
        get { return _thermostatNode; }
    }

    /// <summary>
    /// eve client.
    /// </summary>
    public syvelin.Eden.IEveClientController Eve
    {
        get { return _eve; }
    }

    /// <summary>
    /// gui item.
    /// </summary>
    public syvelinIGui3dEveRowTunerProController ThermostatGfx
    {
        get { return _thermostatGfx; }
    }

    /// <summary>
    /// Returns the same tuner row as ThermostatGfx, typed as the base GUI controller.
    /// </summary>
    public syvelinIGui3dBaseController baseGfx
    {
        get { return _thermostatGfx; }
    }

    public string referenceID
    {
        get
        {
            // Falls back to "-1" when no node is attached, for example after Destroy has cleared
            // _thermostatNode.
            if (_thermostatNode != null)
                return _thermostatNode.reference;
            else
                return "-1";
        }
    }

    /// <summary>
    /// The node itself seen as its scene graph base, null after Destroy; the force timer code
    /// compares ForceTimerModel.ComponentID with nodeBase.reference to pick out this thermostat's
    /// entries.
    /// </summary>
    public SceneGraph.Base nodeBase
    {
        get
        {
            return _thermostatNode;
        }
    }


    #endregion
    /// <summary>
    /// Holds the full entry list from the last "get" reply, covering every component in that reply
    /// and not only this one. Each editor sets it to null when it opens, so the initial empty list
    /// never reaches a back handler, and a back handler only sends a "set" once a reply has
    /// refilled it.
    /// </summary>
    List<ForceTimerModel> forceTimerTmp = new List<ForceTimerModel>();


    #region Constructs
    /// <summary>
    /// The node and row may be null: the node and row setup below is skipped unless both are set,
    /// but the edit-mode subscription is made in every case. The scene controller is optional and
    /// only used by the EditUI refresh and the Favorites actions.
    /// </summary>
    public thermostatMVController(Thermostat thermostatNode, syvelin.Eden.IEveClientController eve, syvelinIGui3dEveRowTunerProController thermostathGfx, msSceneController msSceneController = null)
    {
        _thermostatNode = thermostatNode;
        _eve = eve;
        _thermostatGfx = thermostathGfx;
        _msSceneController = msSceneController;

        // Applies the current edit mode before subscribing, so the row's timer mode and confirm
        // bar match the active mode even if no change event follows.
        onChangeEditMode(msUtility.editMode);
        msUtility.onChangeEditMode += onChangeEditMode;


        if (_thermostatNode != null && _thermostatGfx != null)
        {
            #region Behaviours handling
            // Only KeepOpened sets keepOpen; other view modes leave the row's flag as it was, and
            // Hidden is handled in onGuiBehaviourChangeCallback instead.
            if (_thermostatNode.viewMode == EComponentGuiViewMode.KeepOpened)
            {
                _thermostatGfx.keepOpen = true;
            }
            _thermostatGfx.baseItemRow.boldText = _thermostatNode.boldText;
            // Shows the feedback bar straight away if the node is still waiting for a reply when
            // the row is built.
            _thermostatGfx.isFeedbackBarVisible = _thermostatNode.isWaitingResponse;
            _thermostatNode.onGuiBehaviourChangeCallback += onGuiBehaviourChangeCallback;
            #endregion

            _thermostatNode.onValueChangeCallback += onValueChangeCallback;


            // The row's limits and step mirror the node's; CloneComponent later copies them from
            // the row, so timer and force timer tuners get the same range.
            _thermostatGfx.minValue = _thermostatNode.min;
            _thermostatGfx.maxValue = _thermostatNode.max;
            _thermostatGfx.increment = _thermostatNode.step;
            // One decimal digit for display; the initial value below is rounded to the node's step
            // using the same single digit.
            _thermostatGfx.numberOfDigit = 1;


            // The node's own text formats take priority; without any, the row falls back to
            // degrees Celsius as its unit. Both branches set the same rounded starting value.
            if (_thermostatNode.TextFormat.Count > 0)
            {
                _thermostatGfx.TextFormat = msUtility.AsMSTextFormat(_thermostatNode.TextFormat);
                _thermostatGfx.SetValue(msUtility.RoundWithStep(_thermostatNode.value, _thermostatNode.step, numberOfDigit: 1));
            }
            else
            {
                _thermostatGfx.measurementUnit = "°C";
                _thermostatGfx.SetValue(msUtility.RoundWithStep(_thermostatNode.value, _thermostatNode.step, numberOfDigit: 1));
            }

            // Pushes each value the user sets on the row into the node as a float; whatever change
            // event the node raises in turn is handled by onValueChangeCallback.
            _thermostatGfx.onValueChangeCallback += (sender) =>
            {
                _thermostatNode.SetValue((float)sender.GetValue());
            };

            // A click opens whichever editor matches the edit mode at that moment; see
            // onBuildOptions.
            _thermostatGfx.onClickComponentCallback += onBuildOptions;



            // Marks the row when the node is timed; onTimerChange keeps this flag current
            // afterwards.
            _thermostatGfx.baseItemRow.isTimed = _thermostatNode.isTimed;
            _thermostatNode.onTimerChangeCallback += onTimerChange;

            // Called after every handler above is attached, so if it raises
            // onGuiBehaviourChangeCallback the row's hidden and disabled state is set at once.
            _thermostatNode.ComputeGuiBehaviour();
        }
    }


    /// <summary>
    /// __it is called to relase the controller fron gfx.__.
    /// </summary>
    public void Destroy()
    {
        // Removed unconditionally because the constructor attaches it even when the node or row
        // was null.
        msUtility.onChangeEditMode -= onChangeEditMode;
        if (_thermostatNode != null)
        {
            _thermostatNode.onValueChangeCallback -= onValueChangeCallback;
            _thermostatNode.onGuiBehaviourChangeCallback -= onGuiBehaviourChangeCallback;
            _thermostatNode.onTimerChangeCallback -= onTimerChange;
        }
        // An open weekly timer panel is torn down here the same way its back handler does it. This
        // step reads the node's scene, so it must run before _thermostatNode is cleared below.
        if (_timerGfx != null)
        {
            _thermostatNode.scene.logicDataTunnel.onValueChangeCallback -= onCalendarDaysLogicDataMessage;
            UnityEngine.Object.Destroy(_timerGfx.item.gameObject);
            _timerGfx = null;
        }
        if (_forceTimerGfx != null)
        {
            // One field serves both the force timer and timer calendar editors, so both tunnel
            // handlers are removed; removing a C# event handler that was never added does nothing.
            _thermostatNode.scene.logicDataTunnel.onValueChangeCallback -= onForceTimerLogicDataMessage;
            _thermostatNode.scene.logicDataTunnel.onValueChangeCallback -= onTimerCalendarLogicDataMessage;
            UnityEngine.Object.Destroy(_forceTimerGfx.item.gameObject);
            _forceTimerGfx = null;
        }
        // Clearing these makes isValid return false, so a value event arriving after Destroy does
        // nothing.
        _eve = null;
        _thermostatNode = null;
        _thermostatGfx = null;
    }


    public void UpdatePresentation()
    {
        // Forwards the frame update to the row; does nothing once Destroy has cleared it.
        if (_thermostatGfx != null)
        {
            _thermostatGfx.Update();
        }
    }
    #endregion

    #region Event Handling

    void onGuiBehaviourChangeCallback(SceneGraph.Base sender)
    {
        // The row is hidden when the node is hidden or its view mode is Hidden; the disabled state
        // is copied as is.
        _thermostatGfx.IsHide = sender.isHide || sender.viewMode == EComponentGuiViewMode.Hidden;
        _thermostatGfx.IsDisable = sender.isDisable;
    }

    /// <summary>
    /// Node-side changes refresh the row; Model-side changes are sent on through the eve client.
    /// Returns early once any of node, row or eve client has been cleared by Destroy.
    /// </summary>
    void onValueChangeCallback(SceneGraph.Base sender, EChanger eChanger)
    {
        if (!isValid()) return;
        // The cast yields null for any sender that is not a Thermostat.
        Thermostat tmpTuner = sender as Thermostat;
        Debug.Log(string.Format("value from {0} is : {1}", eChanger, tmpTuner.value));
        switch (eChanger)
        {
            case EChanger.Node:
                {
                    // On a Node change the feedback bar follows the node's waiting flag, so it
                    // goes away once the node reports a reply. The value is rounded to the step
                    // with six digits here, unlike the single digit used at construction.
                    _thermostatGfx.isFeedbackBarVisible = _thermostatNode.isWaitingResponse;
                    _thermostatGfx.SetValue(msUtility.RoundWithStep(tmpTuner.value, tmpTuner.step, numberOfDigit: 6));
                }
                break;
            case EChanger.Model:
                {
                    // On a Model change the value is dispatched and the bar is forced on; it stays
                    // up until a later Node change reads isWaitingResponse again.
                    _eve.DispatchNodeValue(sender);
                    _thermostatGfx.isFeedbackBarVisible = true;
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Runs on a row click. The edit mode at click time picks the editor; Normal, Info, Recording,
    /// Zwave and any other mode fall through to default and do nothing.
    /// </summary>
    void onBuildOptions()
    {
        EEditMode oEditMode = msUtility.editMode;
        switch (oEditMode)
        {
            #region timer
            case EEditMode.Timer:
                {
                    #region gfx
                    // Working copy of the node's weekly timers. Every handler below edits this
                    // copy and then writes the changed timer back with SetTimer; onTimerChange
                    // replaces the copy when the node reports new timers.
                    timers = new SceneWeekTimerCollection(_thermostatNode.GetTimers());
                    _timerGfx = msFactory.CreateTimer("_timer_" + _thermostatGfx.baseItemRow.label);
                    _timerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                    _timerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    _timerGfx.item.transform.localPosition = new Vector3(_timerGfx.item.transform.localPosition.x, _timerGfx.item.transform.localPosition.y, -1.0f);
                    // Each screen change reruns the same sizing, alignment and z -1.0 placement
                    // used when the panel was created.
                    _timerGfx.item.onScreenChangedCallback += (w, h) =>
                    {
                        _timerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                        _timerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                        _timerGfx.item.transform.localPosition = new Vector3(_timerGfx.item.transform.localPosition.x, _timerGfx.item.transform.localPosition.y, -1.0f);
                    };
                    _timerGfx.item.onLayerChangedCallback += (Obj, previousLayer) =>
                    {
                        _timerGfx.item.layer = Obj.layer;
                    };
                    _timerGfx.item.onTransparencyCallback += (transparency) =>
                    {
                        _timerGfx.item.transparency = transparency;
                    };
                    // The panel starts on the row's layer and afterwards follows its own item's
                    // layer and transparency callbacks.
                    _timerGfx.item.layer = _thermostatGfx.item.layer;
                    _timerGfx.label = _thermostatGfx.baseItemRow.label;
                    // Event modes are offered only when msUtility reports sunrise and sunset as
                    // present.
                    _timerGfx.useModeInEvents = msUtility.isSunriseSunsetPresent;
                    // One tab per week name, in the order returned; the first one (index 0) is
                    // selected.
                    List<string> weekNames = _thermostatNode.GetTimers().GetAllTimersWeekNames();
                    foreach (string strName in weekNames)
                    {
                        _timerGfx.AddTimer(strName);
                    }
                    _timerGfx.currentTimer = 0;
                    // Shared by day selection and day rebuild: for the selected week and day mask
                    // it adds one summary row per event, links the row to its event through user
                    // data, and attaches a cloned tuner showing the event's stored value. With
                    // currentTimer at -1 no week is selected and nothing is added.
                    syvelinGui3dEveTimerProControllerEvent onDaySelectedCallback = (sender) =>
                    {
                        if (sender.currentTimer > -1)
                        {
                            SceneWeekTimer timer = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (timer != null)
                            {
                                List<SceneWeekTimer.Event> indexEvent = timer.GetEventsByDaysMask((byte)sender.currentDayMask);
                                for (int i = 0; i < indexEvent.Count; i++)
                                {
                                    var ev = indexEvent[i];
                                    // The last argument is false when the event's 0x80 bit is set
                                    // and true when it is clear, matching how the handlers below
                                    // set that bit only for summaries that are not disabled.
                                    // Example: daysMask 0x83 passes false, 0x03 passes true.
                                    syvelinIGui3dEveEventSummaryProController sum = sender.AddEvent(ev.daysMask, ev.hour, ev.minutes, ev.mode, (ev.daysMask & 0x80) == 0x80 ? false : true);
                                    // This link is the only way the edit and remove handlers below
                                    // find the SceneWeekTimer.Event behind a summary row.
                                    sender.SetEventUserData(sum, ev);
                                    // The event value is stored as a string with a decimal point,
                                    // whatever the device's culture. An empty one throws here.
                                    double currentValue = double.Parse(ev.value, CultureInfo.InvariantCulture);
                                    // The clone starts at the main row's current value and is then
                                    // overwritten with the event's own value.
                                    var timerTmp = CloneComponent();
                                    timerTmp.SetValue(currentValue);
                                    sum.AddComponent(timerTmp);
                                    sum.Update();
                                }
                            }
                        }
                    };
                    _timerGfx.onDayCallback += onDaySelectedCallback;
                    _timerGfx.onDayRebuildCallback += onDaySelectedCallback;

                    // A new summary becomes an event with seconds 0 and value "0"; bit 0x80 is
                    // added unless the summary is disabled. Example: maskDays 0x05 gives 0x85 when
                    // enabled and stays 0x05 when disabled. The summary is then linked to the new
                    // event and the whole timer is written to the node.
                    _timerGfx.onCreateEventSummary += (sender, summary) =>
                    {
                        if (sender.currentTimer > -1)
                        {
                            byte maskDays = (byte)summary.maskDays;
                            maskDays = (byte)(maskDays | ((summary.disable) ? 0 : 0x80));
                            SceneWeekTimer timer = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (timer != null)
                            {
                                var t = timer.AddEvent(summary.hours, summary.minutes, 0, maskDays, summary.mode, "0");
                                sender.SetEventUserData(summary, t);
                                _thermostatNode.SetTimer(timer);
                            }
                        }
                    };
                    // Removes the linked event and writes the timer back; a summary with no linked
                    // event is ignored.
                    _timerGfx.onEventRemoveCallback += (sender, summary) =>
                    {
                        if (sender.currentTimer > -1)
                        {
                            SceneWeekTimer timer = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (timer != null)
                            {
                                SceneWeekTimer.Event o = (SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                if (o != null)
                                {
                                    timer.RemoveEvent(o);
                                    _thermostatNode.SetTimer(timer);
                                }
                            }
                        }
                    };
                    // Events are replaced rather than changed in place: the old one is removed and
                    // a new one added with the edited days and time but the old value. The summary
                    // is relinked to the new event, otherwise a later edit or remove would look up
                    // an event no longer in the timer.
                    _timerGfx.onEventEditCallback += (sender, edit, summary) =>
                    {
                        if (sender.currentTimer > -1)
                        {
                            // Days come from the edit, the enabled state from the summary:
                            // disabled clears bit 0x80 (0x85 & 0x7f = 0x05), enabled sets it (0x05
                            // | 0x80 = 0x85).
                            int type = (int)edit.maskDays;
                            if (summary.disable)
                            {
                                type &= 0x7f;
                            }
                            else
                            {
                                type |= 0x80;
                            }
                            SceneWeekTimer timer = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (timer != null)
                            {
                                SceneWeekTimer.Event oEvent = (SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                if (oEvent != null)
                                {
                                    string value = oEvent.value;
                                    timer.RemoveEvent(oEvent);
                                    var t = timer.AddEvent((byte)edit.hours, (byte)edit.minutes, 0, (byte)type, summary.mode, value);
                                    sender.SetEventUserData(summary, t);
                                    _thermostatNode.SetTimer(timer);
                                }
                            }
                        }
                    };
                    // A value edit keeps the old event's hour, minutes and full days mask,
                    // including its 0x80 bit, and takes the mode and new value from the summary;
                    // the summary is relinked to the replacement event.
                    _timerGfx.onEventEditValueCallback += (sender, summary) =>
                    {
                        if (sender.currentTimer > -1)
                        {
                            SceneWeekTimer timer = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (timer != null)
                            {
                                SceneWeekTimer.Event oEvent = (SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                if (oEvent != null)
                                {
                                    byte hour = oEvent.hour;
                                    byte minutes = oEvent.minutes;
                                    byte maskDays = oEvent.daysMask;
                                    timer.RemoveEvent(oEvent);
                                    var t = timer.AddEvent(hour, minutes, 0, maskDays, summary.mode, summary.GetValue());
                                    sender.SetEventUserData(summary, t);
                                    _thermostatNode.SetTimer(timer);
                                }
                            }
                        }
                    };
                    // Enable or disable toggle: the 0x80 bit is recomputed from summary.disable
                    // and the event is rebuilt from the summary's days and time, keeping the old
                    // value.
                    _timerGfx.onEventStateCallback += (sender, summary) =>
                    {
                        if (sender.currentTimer > -1)
                        {
                            int maskDays = summary.maskDays;
                            if (summary.disable)
                            {
                                maskDays &= 0x7f;
                            }
                            else
                            {
                                maskDays |= 0x80;
                            }
                            SceneWeekTimer timer = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (timer != null)
                            {
                                SceneWeekTimer.Event oEvent = (SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                if (oEvent != null)
                                {
                                    string value = oEvent.value;
                                    timer.RemoveEvent(oEvent);
                                    var t = timer.AddEvent((byte)summary.hours, (byte)summary.minutes, 0, (byte)maskDays, summary.mode, value);
                                    sender.SetEventUserData(summary, t);
                                    _thermostatNode.SetTimer(timer);
                                }
                            }
                        }
                    };

                    // Mode change: the same rebuild as the state toggle, taking the new mode from
                    // the summary and keeping the old value.
                    _timerGfx.onEventModeCallback += (sender, summary) =>
                    {
                        if (sender.currentTimer > -1)
                        {
                            int maskDays = summary.maskDays;
                            if (summary.disable)
                            {
                                maskDays &= 0x7f;
                            }
                            else
                            {
                                maskDays |= 0x80;
                            }
                            SceneWeekTimer timer = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (timer != null)
                            {
                                SceneWeekTimer.Event oEvent = (SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                if (oEvent != null)
                                {
                                    string value = oEvent.value;
                                    timer.RemoveEvent(oEvent);
                                    var t = timer.AddEvent((byte)summary.hours, (byte)summary.minutes, 0, (byte)maskDays, summary.mode, value);
                                    sender.SetEventUserData(summary, t);
                                    _thermostatNode.SetTimer(timer);
                                }
                            }
                        }
                    };

                    // Back closes the panel: the calendar-day handler is removed, the panel
                    // destroyed and the field cleared, so Destroy will not tear it down a second
                    // time. Assigned with = so it replaces rather than adds a handler.
                    _timerGfx.onBackCallback = (sender) =>
                    {
                        _thermostatNode.scene.logicDataTunnel.onValueChangeCallback -= onCalendarDaysLogicDataMessage;
                        UnityEngine.Object.Destroy(_timerGfx.item.gameObject);
                        _timerGfx = null;
                    };

                    // Sends the selected calendar days under "days_set" as a JSON array of
                    // invariant-culture date strings. Example: two dates first build ["d1","d2",]
                    // and the trailing comma is trimmed to ["d1","d2"]; no dates leave []. The
                    // invariant format matches the invariant parse used when "days_get" replies
                    // are read.
                    _timerGfx.onCalendarDaysChangeCallback += (sender) =>
                    {
                        DateTime[] selecteds = sender.selectedDateInCalendar;
                        string val = "[";
                        foreach (DateTime date in selecteds)
                        {
                            val += "\"" + date.ToString(CultureInfo.InvariantCulture) + "\",";
                        }
                        if (selecteds != null)
                        {
                            if (selecteds.Length > 0)
                            {
                                // remove the last comma
                                val = val.Substring(0, val.Length - 1);
                            }
                        }
                        val += "]";
                        Dictionary<string, string> parameters = new Dictionary<string, string>();
                        parameters.Add("days_set", val);
                        LogicDataTunnelProtocol protocol = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.Timer, ELogicDataTunnelCommandType.Request, msUtility.InstanceID(), LogicDataTunnelProtocol.EVELogicID, _thermostatNode.reference, parameters);
                        msUtility.logicDataTunnelManager().SendMessage(protocol);
                    };
                    #endregion
                    #region get timer week
                    // Event editor used by the timer panel; its back and delete actions only hide
                    // it. It starts inactive and sits 0.1 in z from the timer panel, at -1.1 while
                    // the panel is at -1.0.
                    syvelinIGui3dEventProController oEventGfx = syvelin.Unity.Gui.System.CreateEvent();
                    oEventGfx.onBackCallback += newValue =>
                    {
                        oEventGfx.item.Show(false);
                    };
                    oEventGfx.onDeleteCallback += newValue =>
                    {
                        oEventGfx.item.Show(false);
                    };
                    oEventGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                    oEventGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    oEventGfx.item.transform.localPosition = new Vector3(oEventGfx.item.transform.localPosition.x, oEventGfx.item.transform.localPosition.y, _timerGfx.item.transform.localPosition.z - 0.1f);
                    // Assigned with = so it replaces any screen handler the item already had; it
                    // reapplies the size, alignment and z offset from the timer panel.
                    oEventGfx.item.onScreenChangedCallback = (w, h) =>
                    {
                        oEventGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                        oEventGfx.item.AlignToScreen(msScreen.AlignmentMode);
                        oEventGfx.item.transform.localPosition = new Vector3(oEventGfx.item.transform.localPosition.x, oEventGfx.item.transform.localPosition.y, _timerGfx.item.transform.localPosition.z - 0.1f);
                    };
                    oEventGfx.item.isActive = false;

                    _timerGfx.SetEventController(oEventGfx);
                    #endregion
                    // The panel is filled only after every callback above is attached, so whatever
                    // SelectToday and DispatchEvents raise reaches the day callbacks.
                    oEventGfx.Update();
                    _timerGfx.SelectToday();
                    _timerGfx.RemoveAllEvents();
                    _timerGfx.DispatchEvents();
                    _timerGfx.Update();

                    // Subscribed before the "days_get" request goes out, so the reply cannot
                    // arrive ahead of its handler. The empty value asks for the stored days; the
                    // reply is read in onCalendarDaysLogicDataMessage.
                    _thermostatNode.scene.logicDataTunnel.onValueChangeCallback += onCalendarDaysLogicDataMessage;
                    Dictionary<string, string> getParams = new Dictionary<string, string>();
                    getParams.Add("days_get", "");
                    LogicDataTunnelProtocol getProtocol = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.Timer,
                                                                                      ELogicDataTunnelCommandType.Request,
                                                                                      msUtility.InstanceID(),
                                                                                      LogicDataTunnelProtocol.EVELogicID,
                                                                                      _thermostatNode.reference,
                                                                                      getParams);
                    msUtility.logicDataTunnelManager().SendMessage(getProtocol);
                }
                break;
            #endregion
            case EEditMode.EditUI:
                {
                    // The edit controller's remove action deletes this node from its parent and,
                    // only when a scene controller was given, refreshes the current node view.
                    editUIMVController mvc = new editUIMVController(_thermostatNode, _thermostatGfx, true);
                    mvc.onRemoveClicked = (sender) =>
                    {
                        _thermostatNode.parent.RemoveChild(_thermostatNode);
                        if (_msSceneController != null)
                        {
                            _msSceneController.RefreshCurrentNode();
                        }
                    };

                }
                break;
            case EEditMode.Favorites:
                {
                    // Without a scene controller there is no favourites node to add to. The
                    // confirm bar marks this row as added.
                    if (_msSceneController == null) break;
                    _msSceneController.AddFavoriteToCurrentNode(_thermostatNode);
                    _thermostatGfx.baseItemRow.isConfirmActionBarVisible = true;
                }
                break;
            case EEditMode.ForceTimer:
                {
                    // Force timer editor named "_forceTimer" for every row, sized and placed like
                    // the timer panel at z -1.0 and refitted on screen changes; its rows use start
                    // and end dates.
                    _forceTimerGfx = msFactory.CreateForceTimer("_forceTimer");
                    _forceTimerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                    _forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    _forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y, -1.0f);
                    _forceTimerGfx.item.onScreenChangedCallback += (w, h) =>
                    {
                        _forceTimerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                        _forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                        _forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y, -1.0f);
                    };
                    _forceTimerGfx.item.onLayerChangedCallback += (Obj, previousLayer) =>
                    {
                        _forceTimerGfx.item.layer = Obj.layer;
                    };
                    _forceTimerGfx.item.onTransparencyCallback += (transparency) =>
                    {
                        _forceTimerGfx.item.transparency = transparency;
                    };
                    _forceTimerGfx.item.layer = _thermostatGfx.item.layer;
                    _forceTimerGfx.label = _thermostatGfx.baseItemRow.label;
                    // Back merges, saves and closes. With a reply in hand, every entry for this
                    // component is dropped, the editor's rows are added, and the whole list, other
                    // components' entries included, is sent as "set". Example: reply A (this node)
                    // and B (another); the user leaves rows C and D; "set" carries B, C and D.
                    // Without a reply nothing is sent, and either way the panel is destroyed and
                    // the handler removed.
                    _forceTimerGfx.onBackCallback = (sender) =>
                    {
                        if (forceTimerTmp != null)
                        {
                            forceTimerTmp.RemoveAll(x => x.ComponentID == nodeBase.reference);

                            List<ForceTimerModel> set = sender.GetData();
                            forceTimerTmp.AddRange(set);
                            string data = ForceTimerModel.ToJSON(forceTimerTmp);
                            Dictionary<string, string> parameters = new Dictionary<string, string>();
                            parameters.Add("set", data);
                            LogicDataTunnelProtocol protocol = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.ForceTimer,
                                                                                           ELogicDataTunnelCommandType.Request,
                                                                                           msUtility.InstanceID(),
                                                                                           LogicDataTunnelProtocol.EVELogicID,
                                                                                           _thermostatNode.reference,
                                                                                           parameters);
                            msUtility.logicDataTunnelManager().SendMessage(protocol);
                        }
                        UnityEngine.Object.Destroy(_forceTimerGfx.item.gameObject);
                        _forceTimerGfx = null;
                        _thermostatNode.scene.logicDataTunnel.onValueChangeCallback -= onForceTimerLogicDataMessage;
                    };

                    // Add creates a start-and-end-date row holding a cloned tuner set to the
                    // node's current value, tagged with this node's reference.
                    _forceTimerGfx.onAddCallback = (sender) =>
                    {
                        syvelinIGui3dEveRowForceTimerProController force = _forceTimerGfx.addEvent(EForceTimerRowStyle.StartEndDate);
                        syvelinIGui3dEveRowTunerProController comp = CloneComponent();
                        comp.SetValue(_thermostatNode.value);
                        force.AddComponent(comp, nodeBase.reference);
                        force.Update();
                    };

                    // Back merges into the list of this editor's own reply only.
                    forceTimerTmp = null;
                    // Attached before the "get" request is sent; its reply fills forceTimerTmp and
                    // rebuilds the rows.
                    _thermostatNode.scene.logicDataTunnel.onValueChangeCallback += onForceTimerLogicDataMessage;
                    Dictionary<string, string> dictionary = new Dictionary<string, string>();
                    dictionary.Add("get", "");
                    LogicDataTunnelProtocol protocol2 = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.ForceTimer,
                                                                                    ELogicDataTunnelCommandType.Request,
                                                                                    msUtility.InstanceID(),
                                                                                    LogicDataTunnelProtocol.EVELogicID,
                                                                                    _thermostatNode.reference,
                                                                                    dictionary);
                    msUtility.logicDataTunnelManager().SendMessage(protocol2);
                }
                break;
            case EEditMode.TimerCalendar:
                {
                    // Timer calendar editor: the same flow as the force timer editor but with the
                    // TimerCalendar plugin, the panel name "_timerCalendar" and start-date-only
                    // rows when added here.
                    _forceTimerGfx = msFactory.CreateForceTimer("_timerCalendar");
                    _forceTimerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                    _forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    _forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y, -1.0f);
                    _forceTimerGfx.item.onScreenChangedCallback += (w, h) =>
                    {
                        _forceTimerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                        _forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                        _forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y, -1.0f);
                    };
                    _forceTimerGfx.item.onLayerChangedCallback += (Obj, previousLayer) =>
                    {
                        _forceTimerGfx.item.layer = Obj.layer;
                    };
                    _forceTimerGfx.item.onTransparencyCallback += (transparency) =>
                    {
                        _forceTimerGfx.item.transparency = transparency;
                    };
                    _forceTimerGfx.item.layer = _thermostatGfx.item.layer;
                    _forceTimerGfx.label = _thermostatGfx.baseItemRow.label;
                    // The same merge as the force timer back handler: drop this component's
                    // entries from the last reply, add the editor's rows and send the full list as
                    // "set" to the TimerCalendar plugin, only once a reply has arrived.
                    _forceTimerGfx.onBackCallback = (sender) =>
                    {
                        if (forceTimerTmp != null)
                        {
                            forceTimerTmp.RemoveAll(x => x.ComponentID == nodeBase.reference);

                            List<ForceTimerModel> set = sender.GetData();
                            forceTimerTmp.AddRange(set);
                            string data = ForceTimerModel.ToJSON(forceTimerTmp);
                            Dictionary<string, string> parameters = new Dictionary<string, string>();
                            parameters.Add("set", data);
                            LogicDataTunnelProtocol protocol = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.TimerCalendar,
                                                                                           ELogicDataTunnelCommandType.Request,
                                                                                           msUtility.InstanceID(),
                                                                                           LogicDataTunnelProtocol.EVELogicID,
                                                                                           _thermostatNode.reference,
                                                                                           parameters);
                            msUtility.logicDataTunnelManager().SendMessage(protocol);
                        }
                        UnityEngine.Object.Destroy(_forceTimerGfx.item.gameObject);
                        _forceTimerGfx = null;
                        _thermostatNode.scene.logicDataTunnel.onValueChangeCallback -= onTimerCalendarLogicDataMessage;
                    };

                    _forceTimerGfx.onAddCallback = (sender) =>
                    {
                        syvelinIGui3dEveRowForceTimerProController force = _forceTimerGfx.addEvent(EForceTimerRowStyle.StartDate);
                        syvelinIGui3dEveRowTunerProController comp = CloneComponent();
                        comp.SetValue(_thermostatNode.value);
                        force.AddComponent(comp, nodeBase.reference);
                        force.Update();
                    };

                    // Back merges into the list of this editor's own reply only.
                    forceTimerTmp = null;
                    // Attached before the request so the "get" reply is not missed.
                    _thermostatNode.scene.logicDataTunnel.onValueChangeCallback += onTimerCalendarLogicDataMessage;
                    Dictionary<string, string> dictionary = new Dictionary<string, string>();
                    dictionary.Add("get", "");
                    LogicDataTunnelProtocol protocol2 = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.TimerCalendar,
                                                                                    ELogicDataTunnelCommandType.Request,
                                                                                    msUtility.InstanceID(),
                                                                                    LogicDataTunnelProtocol.EVELogicID,
                                                                                    _thermostatNode.reference,
                                                                                    dictionary);
                    msUtility.logicDataTunnelManager().SendMessage(protocol2);

                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Keeps the row's timed flag and an open panel's feedback bar in step with the node on every
    /// timer change. Node changes rebuild the working copy and the panel's events; Model changes
    /// send the timer through the eve client.
    /// </summary>
    void onTimerChange(SceneGraph.Base sender, SceneWeekTimer oTimer, EChanger eChanger)
    {
        _thermostatGfx.baseItemRow.isTimed = _thermostatNode.isTimed;
        if (_timerGfx != null)
        {
            // The bar stays up while the node is waiting for a reply about this particular timer.
            _timerGfx.isFeedbackBarVisible = sender.IsWaitingTimerResponse(oTimer);
        }
        switch (eChanger)
        {
            case EChanger.Node:
                {
                    // Replacing the working copy before the panel is cleared and redispatched
                    // means any rows the day callbacks rebuild read the node's new timers.
                    timers = new SceneWeekTimerCollection(sender.GetTimers());
                    if (_timerGfx != null)
                    {
                        _timerGfx.RemoveAllEvents();
                        _timerGfx.DispatchEvents();
                        _timerGfx.Update();
                    }
                }
                break;
            case EChanger.Model:
                {
                    // Model changes go straight to the eve client; the panel is left as it is.
                    _eve.DispatchTimer(oTimer);
                }
                break;
            default:
                break;
        }
    }

    #endregion
    #region Private Functions

    /// <summary>
    /// Builds a standalone tuner for timer and force timer rows, copying step, range, digits, unit
    /// and current value from the main row so those values keep the same limits. It is flagged as a
    /// timer row, drawn without background in summary style, with its numeric pad at z -2.
    /// </summary>
    syvelinIGui3dEveRowTunerProController CloneComponent()
    {
        syvelinIGui3dEveRowTunerProController component = msFactory.CreateTuner(_thermostatGfx.baseItemRow.label);
        component.increment = _thermostatGfx.increment;
        component.maxValue = _thermostatGfx.maxValue;
        component.minValue = _thermostatGfx.minValue;
        component.numberOfDigit = _thermostatGfx.numberOfDigit;
        component.measurementUnit = _thermostatGfx.measurementUnit;
        component.zHeigthNumericPad = -2f;
        component.SetValue(_thermostatGfx.GetValue());
        component.baseItemRow.withoutBackground = true;
        component.isTimerRow = true;
        component.item.eVisualStyle = syvelinGui3dItem.EVisualStyle.SummaryStyle;
        return component;
    }



    /// <summary>
    /// Applied at construction and on every edit-mode change. The confirm bar is cleared first in
    /// every mode and only Favorites may set it again. Timer mode is on for Timer, EditUI,
    /// ForceTimer, TimerCalendar and Favorites and off for Normal, Info and Recording; Zwave and
    /// any other mode leave it unchanged.
    /// </summary>
    void onChangeEditMode(EEditMode mode)
    {
        if (_thermostatGfx != null)
        {
            _thermostatGfx.baseItemRow.isConfirmActionBarVisible = false;
        }
        switch (mode)
        {
            case EEditMode.Normal:
                {
                    if (_thermostatGfx != null)
                    {
                        _thermostatGfx.isTimerMode = false;
                    }
                }
                break;
            case EEditMode.Info:
                {
                    if (_thermostatGfx != null)
                    {
                        _thermostatGfx.isTimerMode = false;
                    }
                }
                break;
            case EEditMode.Timer:
                {
                    if (_thermostatGfx != null)
                    {
                        _thermostatGfx.isTimerMode = true;
                    }
                }
                break;
            case EEditMode.Zwave:
                break;
            case EEditMode.Recording:
                {
                    if (_thermostatGfx != null)
                    {
                        _thermostatGfx.isTimerMode = false;
                    }
                }
                break;
            case EEditMode.EditUI:
                {
                    if (_thermostatGfx != null)
                    {
                        _thermostatGfx.isTimerMode = true;
                    }
                }
                break;
            case EEditMode.ForceTimer:
            case EEditMode.TimerCalendar:
                {
                    if (_thermostatGfx != null)
                    {
                        _thermostatGfx.isTimerMode = true;
                    }
                }
                break;
            case EEditMode.Favorites:
                {
                    if (_thermostatGfx != null)
                    {
                        _thermostatGfx.isTimerMode = true;
                        // The confirm bar shows when the current favourite list already holds an
                        // entry with this node's reference; without a scene controller, favourite
                        // node or list it stays cleared.
                        if (_msSceneController != null && _msSceneController.currentFavoriteNode != null && _msSceneController.currentFavoriteNode.favoriteList != null)
                            _thermostatGfx.baseItemRow.isConfirmActionBarVisible = (from x in _msSceneController.currentFavoriteNode.favoriteList where x.reference == _thermostatNode.reference select x).Count() > 0;
                    }
                }
                break;
            default:
                break;
        }
    }

    bool isValid()
    {
        // True only while node, row and eve client are all set; Destroy clears all three.
        return (_thermostatGfx != null && _eve != null && _thermostatNode != null);
    }

    /// <summary>
    /// Reads the tunnel's latest JSON on each Node change and acts only on a Timer Response
    /// carrying "days_get" for this node's reference; every other message is ignored. The base64
    /// value decodes to a JSON array of date strings.
    /// </summary>
    private void onCalendarDaysLogicDataMessage(SceneGraph.Base sender_base, EChanger eChanger)
    {
        switch (eChanger)
        {
            case EChanger.Node:
                {
                    // Parsed with this instance's ID; a null result is skipped.
                    LogicDataTunnelProtocol _data = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(sender_base.scene.logicDataTunnel.json, msUtility.InstanceID());
                    if (_data != null &&
                        _data.componentReference == _thermostatNode.reference)
                    {
                        if (_data.plugin == ELogicDataTunnelPluginType.Timer)
                        {
                            if (_data.command == ELogicDataTunnelCommandType.Response)
                            {
                                if (_data.parameters.ContainsKey("days_get"))
                                {
                                    // Grows the array by one slot per entry, so n entries cost n
                                    // resizes. A string that fails to parse leaves
                                    // DateTime.MinValue in its slot instead of being skipped, so
                                    // the count still matches the reply.
                                    DateTime[] dates = new DateTime[0];
                                    string val = LogicDataTunnelProtocol.DecodeBase64(_data.parameters["days_get"]);
                                    if (!string.IsNullOrEmpty(val))
                                    {
                                        var dates_array = syvelin.syvelinJson.ParseAsArray(val);
                                        if (dates_array != null)
                                        {
                                            foreach (var date in dates_array)
                                            {
                                                Array.Resize<DateTime>(ref dates, dates.Length + 1);
                                                DateTime.TryParse((string)date, CultureInfo.InvariantCulture, DateTimeStyles.None, out dates[dates.Length - 1]);
                                            }
                                        }

                                        // Dates reach the panel only if it is still open; an empty
                                        // decoded value leaves the calendar unchanged.
                                        if (_timerGfx != null)
                                        {
                                            _timerGfx.selectedDateInCalendar = dates;
                                        }
                                        syvelin.Console.WriteLine("TIMER DAYS ARRIVED");
                                    }
                                }
                            }
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Same filtering for the ForceTimer plugin and a "get" Response: the decoded list replaces
    /// forceTimerTmp whole, then an open panel's rows are rebuilt from the entries whose
    /// ComponentID equals this node's reference. Entries of other components stay only in
    /// forceTimerTmp for the merge on back.
    /// </summary>
    private void onForceTimerLogicDataMessage(SceneGraph.Base sender_base, EChanger eChanger)
    {
        switch (eChanger)
        {
            case EChanger.Node:
                {
                    LogicDataTunnelProtocol _data = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(sender_base.scene.logicDataTunnel.json, msUtility.InstanceID());
                    if (_data != null &&
                        _data.componentReference == _thermostatNode.reference)
                    {
                        if (_data.plugin == ELogicDataTunnelPluginType.ForceTimer)
                        {
                            if (_data.command == ELogicDataTunnelCommandType.Response)
                            {
                                if (_data.parameters.ContainsKey("get"))
                                {
                                    List<ForceTimerModel> list = ForceTimerModel.FromJSON(LogicDataTunnelProtocol.DecodeBase64(_data.parameters["get"]));
                                    // Stored before the panel check, so the list is kept even when
                                    // the editor has already closed.
                                    this.forceTimerTmp = list;
                                    syvelin.Console.WriteLine("DATA ARRIVED");
                                    if (_forceTimerGfx != null)
                                    {
                                        _forceTimerGfx.removeAllItemToList();
                                        foreach (ForceTimerModel item in list)
                                        {
                                            Debug.Log("row.ComponentID-->" + item.ComponentID);
                                            if (item.ComponentID == nodeBase.reference)
                                            {
                                                syvelinIGui3dEveRowForceTimerProController myTimer = _forceTimerGfx.addEvent(EForceTimerRowStyle.StartEndDate);
                                                syvelinIGui3dEveRowTunerProController myTuner = CloneComponent();

                                                // If parsing fails the tuner keeps the clone's
                                                // value, the main row's; TryParse sets v to 0 but
                                                // SetValue is skipped. Parsing uses the invariant
                                                // culture, so values are read with a decimal point.
                                                float v = float.MinValue;
                                                if (float.TryParse(item.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                                                {
                                                    myTuner.SetValue(v);
                                                }
                                                // Start and end dates are copied unchanged from the
                                                // model.
                                                myTimer.startDateTime = item.StartDate;
                                                myTimer.endDateTime = item.EndDate;
                                                myTimer.uiStyle = EForceTimerRowStyle.StartEndDate;
                                                myTimer.AddComponent(myTuner, nodeBase.reference);
                                                myTimer.Update();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Same as the force timer reply handler but for the TimerCalendar plugin; rows are created in
    /// the start-and-end style and then switched to the start-date style before being filled.
    /// </summary>
    private void onTimerCalendarLogicDataMessage(SceneGraph.Base sender_base, EChanger eChanger)
    {
        switch (eChanger)
        {
            case EChanger.Node:
                {
                    LogicDataTunnelProtocol _data = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(sender_base.scene.logicDataTunnel.json, msUtility.InstanceID());
                    if (_data != null &&
                        _data.componentReference == _thermostatNode.reference)
                    {
                        if (_data.plugin == ELogicDataTunnelPluginType.TimerCalendar)
                        {
                            if (_data.command == ELogicDataTunnelCommandType.Response)
                            {
                                if (_data.parameters.ContainsKey("get"))
                                {
                                    List<ForceTimerModel> list = ForceTimerModel.FromJSON(LogicDataTunnelProtocol.DecodeBase64(_data.parameters["get"]));
                                    this.forceTimerTmp = list;
                                    syvelin.Console.WriteLine("DATA ARRIVED");
                                    if (_forceTimerGfx != null)
                                    {
                                        _forceTimerGfx.removeAllItemToList();
                                        foreach (ForceTimerModel item in list)
                                        {
                                            Debug.Log("row.ComponentID-->" + item.ComponentID);
                                            if (item.ComponentID == nodeBase.reference)
                                            {
                                                syvelinIGui3dEveRowForceTimerProController myTimer = _forceTimerGfx.addEvent(EForceTimerRowStyle.StartEndDate);
                                                syvelinIGui3dEveRowTunerProController myTuner = CloneComponent();

                                                float v = float.MinValue;
                                                // As in the force timer handler, an unparsable value
                                                // leaves the tuner at the main row's value.
                                                if (float.TryParse(item.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                                                {
                                                    myTuner.SetValue(v);
                                                }
                                                myTimer.startDateTime = item.StartDate;
                                                myTimer.endDateTime = item.EndDate;
                                                myTimer.uiStyle = EForceTimerRowStyle.StartDate;
                                                myTimer.AddComponent(myTuner, nodeBase.reference);
                                                myTimer.Update();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                break;
        }
    }

    #endregion
}
