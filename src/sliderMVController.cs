/*
 * Binds one slider scene-graph node to its 3D row widget and keeps the two in step. Node values
 * arrive normalised between 0 and 1 and are stretched over the node's min..max for display, while
 * a released slider pushes its value back to the node; a model-side change is then dispatched
 * through the client controller. A global edit-mode event decides what a click on the row opens: a
 * weekly timer editor, a UI editor, a favourites toggle, or a force-timer or timer-calendar list.
 * Those editors talk through the scene's logic data tunnel, subscribing a reply handler before
 * each request and matching replies by component reference, plugin and command. Destroy must be
 * called to unhook every subscription and destroy any editor object that is still open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using syvelin.Eden.SceneGraph;
using syvelin.Eden;

/// <summary>
/// Implements IBaseMVController for one slider. Each click in a timer-style mode creates a new
/// editor and stores it in _timerGfx or _forceTimerGfx, so at most one of each is tracked at a
/// time.
/// </summary>
public class sliderMVController: IBaseMVController
{
    /// <summary>
    /// Node holding the authoritative value, kept normalised to 0..1, while its min and max give
    /// the range shown on the widget.
    /// </summary>
    private syvelin.Eden.SceneGraph.Slider _sliderNode = null;
    /// <summary>
    /// Client controller that sends node values and timers out when the node reports a model-side
    /// change.
    /// </summary>
    private syvelin.Eden.IEveClientController _eve = null;
    private syvelinIGui3dEveRowSliderProController _sliderGfx = null;
    private syvelinIGui3dEveTimerProController _timerGfx = null;
    private syvelinIGui3dEveForceTimerProController _forceTimerGfx = null;
    /// <summary>
    /// Working copy of the node's weekly timers. It is rebuilt when the timer editor opens and on
    /// each view-side timer change, and the editor callbacks look weeks up in it by the editor's
    /// current index.
    /// </summary>
    private syvelin.Eden.SceneWeekTimerCollection   timers = null;
    /// <summary>
    /// Resource manager used only to load the icon texture in the constructor.
    /// </summary>
    private syvelin.Unity.ResourcesManager _m_resources = null;
    /// <summary>
    /// Optional; when null, favourites mode ignores clicks and removing the row in UI edit mode
    /// skips the scene refresh.
    /// </summary>
    private msSceneController _msSceneController = null;

    public syvelin.Eden.SceneGraph.Slider SliderNode { get { return _sliderNode; } }
    public syvelin.Eden.IEveClientController Eve { get { return _eve; } }
    public syvelinIGui3dEveRowSliderProController SliderGfx { get { return _sliderGfx; } }

    public syvelinIGui3dBaseController baseGfx { get { return _sliderGfx; } }
    /// <summary>
    /// Returns the string "-1" when no node is bound, so callers still get a value after Destroy
    /// has cleared the node.
    /// </summary>
    public string referenceID { get { if (_sliderNode != null) return _sliderNode.reference; return ("-1"); } }
    public syvelin.Eden.SceneGraph.Base nodeBase { get { return _sliderNode; } }

    /// <summary>
    /// Full row list from the last force-timer or timer-calendar "get" reply, including rows for
    /// other components. Back merges this slider's rows into it before sending "set".
    /// </summary>
    private List<ForceTimerModel>   forceTimerTmp = new List<ForceTimerModel>();
    /// <summary>
    /// Wires node and widget together. When either one is null, everything after the edit-mode
    /// setup is skipped: the controller stays inert but remains subscribed to edit-mode changes
    /// until Destroy.
    /// </summary>
    public sliderMVController(syvelin.Eden.SceneGraph.Slider sliderNode, syvelin.Eden.IEveClientController eve, syvelinIGui3dEveRowSliderProController sliderGfx,syvelin.Unity.ResourcesManager m_resources,msSceneController msSceneController = null)
    {
        _sliderNode = sliderNode;
        _eve = eve;
        _sliderGfx = sliderGfx;
        _m_resources = m_resources;
        _msSceneController = msSceneController;
        // Applies the current global edit mode before subscribing, so the row starts in the right
        // state instead of waiting for the next mode switch.
        this.onChangeEditMode(msUtility.editMode);
        // msUtility.onChangeEditMode is a static event, so this subscription keeps the controller
        // reachable until Destroy removes it.
        msUtility.onChangeEditMode += onChangeEditMode;

        if (_sliderNode != null && _sliderGfx != null)
        {
            _sliderGfx.baseItemRow.boldText = _sliderNode.boldText;
            _sliderGfx.isFeedbackBarVisible = _sliderNode.isWaitingResponse;
            _sliderGfx.baseItemRow.isTimed = _sliderNode.isTimed;

            // Node callbacks feed visibility and value changes into the widget; Destroy removes
            // these same handlers.
            _sliderNode.onGuiBehaviourChangeCallback += onGuiBehaviourChangeCallback;
            _sliderNode.onValueChangeCallback += onValueChangeCallback;
            _sliderGfx.min = _sliderNode.min;
            _sliderGfx.max = _sliderNode.max;
            _sliderGfx.step = _sliderNode.step;
            _sliderGfx.digits = _sliderGfx.digits;
            _sliderGfx.isRightToLeft = _sliderNode.rightSide;
            // The node value is normalised, so it is stretched over min..max for display. For
            // example, min 10, max 30 and value 0.25 give 10 + 0.25 * 20 = 15.
            _sliderGfx.SetValue(Mathf.Lerp(_sliderNode.min, _sliderNode.max, _sliderNode.value));
            

            // In map-style scenes the numeric pad is pushed to depth -2, the same depth
            // CloneComponent uses for embedded sliders.
            if (_sliderNode.scene.isGuiMapStyle)
                _sliderGfx.zHeigthNumericPad = -2.0f;

            IconModel icon = new IconModel();
            // Only the first icon is used. The node must have at least one icon, or this indexing
            // throws and the rest of the setup never runs.
            Texture2D t = _m_resources.GetTexture2D(_sliderNode.icons[0].srcId);
            // Offset and size take the first two components of the texture transform, and z stays
            // 0.
            Vector3 offset = new Vector3(_sliderNode.icons[0].textureTransform.offset[0], _sliderNode.icons[0].textureTransform.offset[1]);
            Vector3 size = new Vector3(_sliderNode.icons[0].textureTransform.size[0], _sliderNode.icons[0].textureTransform.size[1]);
            // The node colour channels are copied one by one into a Color32 for the icon tint.
            Color32 color = new Color32(_sliderNode.icons[0].color.r, _sliderNode.icons[0].color.g, _sliderNode.icons[0].color.b, _sliderNode.icons[0].color.a);
            icon.Init(t, size, offset, (Color32)color, null, Vector2.one, Vector2.zero, Color.clear, EEditMode.Normal);
            _sliderGfx.SetIcon(icon);

            // The suffix is copied only when the node shows a label; otherwise the widget keeps
            // whatever suffix it already had.
            if (!_sliderNode.noLabel)
            {
                _sliderGfx.suffix = _sliderNode.suffix;
            }

            // Digits are taken from the node here, after the range and value have already been
            // applied.
            _sliderGfx.digits = _sliderNode.digits;

            // The node is written only when the user lifts the slider, not on every drag step. The
            // widget value is passed through NormalizedValueInRange with the node's min and max
            // before SetValue, so the node receives a value based on its own range.
            _sliderGfx.onSliderUpCallback = (syvelinIGui3dEveRowSliderProController sender) =>
            {
                float svalue = syvelinMathUtility.NormalizedValueInRange(_sliderGfx.value, _sliderNode.min, _sliderNode.max);
                _sliderNode.SetValue(svalue);
            };

            // A click on the row is routed to onBuildOptions, which branches on the edit mode
            // current at click time, not at construction.
            _sliderGfx.onClickComponentCallback += onBuildOptions;
            _sliderNode.onTimerChangeCallback += onTimerChange;

            // Called after every handler is attached, so any behaviour callback the node raises
            // from it already reaches this controller.
            _sliderNode.ComputeGuiBehaviour();
        }
    }

    /// <summary>
    /// Removes every subscription before clearing the fields. Clearing the node, widget and client
    /// controller makes isValid return false, so a value callback still in flight does nothing.
    /// </summary>
    public void Destroy()
    {
        msUtility.onChangeEditMode -= onChangeEditMode;
        if (_sliderNode != null)
        {
            _sliderNode.onValueChangeCallback -= onValueChangeCallback;
            _sliderNode.onGuiBehaviourChangeCallback -= onGuiBehaviourChangeCallback;
            _sliderNode.onTimerChangeCallback -= onTimerChange;
        }

        // An open weekly timer editor is destroyed together with its calendar-days tunnel handler,
        // so no reply is applied to a destroyed widget.
        if (_timerGfx!=null)
        {
            _sliderNode.scene.logicDataTunnel.onValueChangeCallback -= onCalendarDaysLogicDataMessage;
            GameObject.Destroy(_timerGfx.item.gameObject);
            _timerGfx = null;
        }

        // _forceTimerGfx may hold either a force-timer or a timer-calendar editor, and nothing
        // records which. Both tunnel handlers are removed; removing a delegate that was never
        // added has no effect.
        if (_forceTimerGfx != null)
        {
            _sliderNode.scene.logicDataTunnel.onValueChangeCallback -= onForceTimerLogicDataMessage;
            _sliderNode.scene.logicDataTunnel.onValueChangeCallback -= onTimerCalendarLogicDataMessage;
            GameObject.Destroy(_forceTimerGfx.item.gameObject);
            _forceTimerGfx = null;
        }      
        
        _eve = null;
        _sliderNode = null;
        _sliderGfx = null;
    }

    //IBaseMVController
    public void UpdatePresentation()
    {
        // Refreshes the widget only while one is bound; after Destroy this is a no-op.
        if (_sliderGfx != null)
            _sliderGfx.Update();
    }
    /// <summary>
    /// Hides the row when the node is hidden or its view mode is Hidden. It has no null guard and
    /// relies on Destroy unsubscribing it before the widget is cleared.
    /// </summary>
    private void onGuiBehaviourChangeCallback(syvelin.Eden.SceneGraph.Base sender)
    {
        _sliderGfx.IsHide = sender.isHide||sender.viewMode==EComponentGuiViewMode.Hidden;
        _sliderGfx.IsDisable = sender.isDisable;
    }
    /// <summary>
    /// Handles both directions of a value change. The sender is cast to a slider to read its range
    /// and value.
    /// </summary>
    private void onValueChangeCallback(syvelin.Eden.SceneGraph.Base sender, EChanger eChanger)
    {
        // Guards against callbacks arriving after Destroy has cleared the fields.
        if (isValid() == false)
            return;
        syvelin.Eden.SceneGraph.Slider slider = sender as syvelin.Eden.SceneGraph.Slider;
        switch (eChanger)
        {
            // View changes come from outside. The feedback bar follows the node's waiting flag,
            // and the displayed value is re-stretched from the normalised node value, e.g. min 0,
            // max 50, value 0.4 shows 20.
            case (EChanger.View):
                {
                    _sliderGfx.isFeedbackBarVisible = _sliderNode.isWaitingResponse;
                    _sliderGfx.SetValue(Mathf.Lerp(slider.min, slider.max, slider.value));
                }
                break;
            // Model changes are sent out through the client controller and the feedback bar is
            // switched on. A later view update resets the bar from isWaitingResponse.
            case (EChanger.Model):
                _eve.DispatchNodeValue(sender);
                _sliderGfx.isFeedbackBarVisible = true;
                break;
        }
    }
    /// <summary>
    /// Runs on a click on the row and acts by the global edit mode: it builds a timer, force-timer
    /// or calendar editor, opens the UI editor, or adds a favourite. Modes without a case, such as
    /// Normal, do nothing here.
    /// </summary>
    private void onBuildOptions()
    {
        EEditMode eEditValueMode = msUtility.editMode;
        switch (eEditValueMode)
        {
            case (EEditMode.Timer):
                {
                    // Takes a fresh copy of the node's timers. The editor callbacks below edit
                    // this copy and push each changed week back to the node with SetTimer.
                    timers = new syvelin.Eden.SceneWeekTimerCollection(_sliderNode.GetTimers());
                    // The editor object is named after the row label, so two sliders get distinct
                    // editor names only if their labels differ.
                    _timerGfx = msFactory.CreateTimer("_timer_" + _sliderGfx.baseItemRow.label);
                    _timerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                    _timerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    // A z of -1 places the editor in front of the row. The same size, alignment
                    // and depth are reapplied whenever the screen changes.
                    _timerGfx.item.transform.localPosition = new Vector3(_timerGfx.item.transform.localPosition.x, _timerGfx.item.transform.localPosition.y, -1f);

                    _timerGfx.item.onScreenChangedCallback += (float w, float h) =>
                    {
                        _timerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                        _timerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                        _timerGfx.item.transform.localPosition = new Vector3(_timerGfx.item.transform.localPosition.x, _timerGfx.item.transform.localPosition.y, -1f);
                    };

                    // Layer and transparency changes on the editor item are mirrored back onto the
                    // item itself, and its starting layer copies the row's.
                    _timerGfx.item.onLayerChangedCallback += (GameObject Obj, int previousLayer) =>
                    {
                        _timerGfx.item.layer = Obj.layer;
                    };

                    _timerGfx.item.onTransparencyCallback += (float transparency) =>
                    {
                        _timerGfx.item.transparency = transparency;
                    };

                    _timerGfx.item.layer = _sliderGfx.item.layer;
                    _timerGfx.label = _sliderGfx.baseItemRow.label;
                    // Event modes are offered only when sunrise and sunset data is present.
                    _timerGfx.useModeInEvents = msUtility.isSunriseSunsetPresent;

                    // Adds one entry per named week timer, and selection starts at index 0.
                    foreach (String time in _sliderNode.GetTimers().GetAllTimersWeekNames())
                    {
                        _timerGfx.AddTimer(time);
                    }

                    _timerGfx.currentTimer = 0;

                    // Shared by day selection and day rebuild. For the selected week and day mask,
                    // it adds one summary per matching event, each carrying the event as user data
                    // and an embedded slider showing its value.
                    syvelinGui3dEveTimerProControllerEvent OnDay = (sender) =>
                    {
                        // A currentTimer of -1 means no week is selected. Every editor handler
                        // below checks this before indexing the timers copy.
                        if (sender.currentTimer > -1)
                        {
                            syvelin.Eden.SceneWeekTimer timer = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (timer != null)
                            {
                                List<syvelin.Eden.SceneWeekTimer.Event> eveList = timer.GetEventsByDaysMask((byte)sender.currentDayMask);
                                for (int i = 0; i < eveList.Count; i++)
                                {
                                    syvelin.Eden.SceneWeekTimer.Event eve = eveList[i];
                                    // Bit 128 of the days mask marks an event as enabled, so a
                                    // clear bit is passed as disabled. For example, mask 131 is
                                    // enabled on the days in bits 0 and 1, and mask 3 is the same
                                    // days disabled.
                                    syvelinIGui3dEveEventSummaryProController summary = sender.AddEvent(eve.daysMask, eve.hour, eve.minutes, eve.mode, (eve.daysMask & 128) == 128 ? false : true);

                                    // Storing the event as user data lets the remove and edit
                                    // handlers find the event behind a summary.
                                    sender.SetEventUserData(summary, eve);
                                    // Event values are stored as normalised strings with a decimal
                                    // point; float.Parse throws on text it cannot read.
                                    float value = float.Parse(eve.value, CultureInfo.InvariantCulture);
                                    // Each summary gets its own clone, so adjusting one event's
                                    // slider does not move the main row.
                                    syvelinIGui3dEveRowSliderProController slider = CloneComponent();
                                    // min - value * (min - max) equals min + value * (max - min).
                                    // With min 0, max 100 and a stored 0.25, the slider shows 25.
                                    slider.SetValue(slider.min - value * (slider.min - slider.max));

                                    summary.AddComponent(slider);
                                    summary.Update();
                                }
                            }
                        }      
                    };
                    //gestori di eventi timer
                    _timerGfx.onDayCallback += OnDay;

                    // Rebuilding a day runs the same population as selecting it.
                    _timerGfx.onDayRebuildCallback += OnDay;

                    //crea  l'evento
                    _timerGfx.onCreateEventSummary += (syvelinIGui3dEveTimerProController sender, syvelinIGui3dEveEventSummaryProController summary) =>
                    {
                        if (sender.currentTimer > -1)
                        {
                            // A new summary is stored as its days plus the enable bit: days 5 and
                            // not disabled become 133, while disabled stays 5.
                            byte maskDays = (byte)summary.maskDays;
                            maskDays |= (byte)(summary.disable ? 0 : 128);
                            syvelin.Eden.SceneWeekTimer timer = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (timer != null)
                            {
                                // New events start with value "0", the bottom of the normalised
                                // range, and seconds 0. Binding the event to the summary comes
                                // before SetTimer hands the whole week back to the node.
                                syvelin.Eden.SceneWeekTimer.Event eve = timer.AddEvent(summary.hours, summary.minutes, 0, maskDays, summary.mode, "0");


                                sender.SetEventUserData(summary,eve);
                                _sliderNode.SetTimer(timer);
                                
                            }

                          
                        }
                    };

                    //elimina l'evento
                    _timerGfx.onEventRemoveCallback += (syvelinIGui3dEveTimerProController sender, syvelinIGui3dEveEventSummaryProController summary) =>
                    {
                        if (sender.currentTimer > -1)
                        {
                            // Removal works only when the summary still has an event bound; a
                            // summary without user data is ignored.
                            syvelin.Eden.SceneWeekTimer timer = timers.GetTimerWeekByIndex(sender.currentTimer);

                            if(timer!=null)
                            {
                                // The cast assumes the user data was set by this controller as a
                                // week-timer event.
                                syvelin.Eden.SceneWeekTimer.Event eve = (syvelin.Eden.SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                if(eve!=null)
                                {
                                    timer.RemoveEvent(eve);
                                    _sliderNode.SetTimer(timer);
                                }
                            }
                        }
                    };

                    //modifica orario evento
                    _timerGfx.onEventEditCallback += (syvelinIGui3dEveTimerProController sender, syvelinIGui3dEventProController edit, syvelinIGui3dEveEventSummaryProController summary) => 
                    {
                        if (sender.currentTimer > -1)
                        {
                            // Days come from the editor panel and the enable bit from the summary.
                            // Mask 6 with the summary enabled becomes 134; with it disabled, bit
                            // 128 is cleared and the mask stays 6.
                            int maskDays = edit.maskDays;
                            if (summary.disable == true)
                            {
                                maskDays = maskDays & (~128);
                            }
                            else {
                                maskDays = maskDays |(128);
                            }
                            syvelin.Eden.SceneWeekTimer timer = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (timer != null)
                            {
                                syvelin.Eden.SceneWeekTimer.Event eve = (syvelin.Eden.SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                if (eve != null)
                                {
                                    // Events are replaced, not changed in place. The value is
                                    // saved first, the old event is removed, a new one is added
                                    // with the edited time, and the summary is rebound to it so
                                    // later edits find the new event.
                                    string value = eve.value;
                                    timer.RemoveEvent(eve);
                                    syvelin.Eden.SceneWeekTimer.Event newEve = timer.AddEvent(edit.hours, edit.minutes, 0, (byte)maskDays, summary.mode, value);
                                    sender.SetEventUserData(summary, newEve);
                                    _sliderNode.SetTimer(timer);
                                }
                            }
                        }
                    };

                    //modifica valore evento
                    _timerGfx.onEventEditValueCallback += (syvelinIGui3dEveTimerProController sender, syvelinIGui3dEveEventSummaryProController summary) => 
                    {
                        if (sender.currentTimer > -1)
                        {
                            syvelin.Eden.SceneWeekTimer timer = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (timer != null)
                            {
                                syvelin.Eden.SceneWeekTimer.Event eve = (syvelin.Eden.SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                if (eve != null)
                                {
                                    // Time and days are kept and only the value changes. They are
                                    // read before RemoveEvent, because the event is no longer used
                                    // after removal.
                                    byte h = eve.hour;
                                    byte m = eve.minutes;
                                    byte d = eve.daysMask;
                                    timer.RemoveEvent(eve);
                                    // The summary text is parsed with the invariant culture and
                                    // run through NormalizedValueInRange with the node's range. It
                                    // is then stored as an invariant string, matching how OnDay
                                    // parses event values; float.Parse throws on unreadable text.
                                    string value = syvelinMathUtility.NormalizedValueInRange(float.Parse(summary.GetValue(), CultureInfo.InvariantCulture), _sliderNode.min, _sliderNode.max).ToString(CultureInfo.InvariantCulture);
                                    Debug.Log(value);
                                    syvelin.Eden.SceneWeekTimer.Event newEve = timer.AddEvent(h, m, 0, (byte)d, summary.mode, value);
                                    sender.SetEventUserData(summary, newEve);
                                    _sliderNode.SetTimer(timer);
                                }
                            }
                        }
                    };

                    //modifica stato evento
                    _timerGfx.onEventStateCallback += (syvelinIGui3dEveTimerProController sender, syvelinIGui3dEveEventSummaryProController summary) =>
                    {
                        if (sender.currentTimer > -1)
                        {
                            // Recomputes the enable bit from the summary's new disable flag. Time,
                            // mode and the saved value are carried into the replacement event.
                            int d1 = summary.maskDays;
                            if (summary.disable == true)
                            {
                                d1 = d1 & (~128);
                            }
                            else {
                                d1 = d1 | (128);
                            }
                            syvelin.Eden.SceneWeekTimer timer = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (timer != null)
                            {
                                syvelin.Eden.SceneWeekTimer.Event eve = (syvelin.Eden.SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                if (eve != null)
                                {
                                    string value = eve.value;

                                    timer.RemoveEvent(eve);
                                    syvelin.Eden.SceneWeekTimer.Event newEve = timer.AddEvent(summary.hours, summary.minutes, 0, (byte)d1, summary.mode, value);
                                    sender.SetEventUserData(summary, newEve);
                                    _sliderNode.SetTimer(timer);
                                }
                            }
                        }
                    };

                    //modifica modo evento
                    _timerGfx.onEventModeCallback += (syvelinIGui3dEveTimerProController sender, syvelinIGui3dEveEventSummaryProController summary) =>
                    {
                        if (sender.currentTimer > -1)
                        {
                            // Same replacement as the state handler; here the summary's changed
                            // mode is what the new event takes, and days and the enable bit are
                            // recomputed the same way.
                            int d1 = summary.maskDays;
                            if (summary.disable == true)
                            {
                                d1 = d1 & (~128);
                            }
                            else {
                                d1 = d1 | (128);
                            }
                            syvelin.Eden.SceneWeekTimer timer = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (timer != null)
                            {

                                syvelin.Eden.SceneWeekTimer.Event eve = (syvelin.Eden.SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                if (eve != null)
                                {
                                    string value = eve.value;

                                    timer.RemoveEvent(eve);
                                    syvelin.Eden.SceneWeekTimer.Event newEve = timer.AddEvent(summary.hours, summary.minutes, 0, (byte)d1, summary.mode, value);
                                    sender.SetEventUserData(summary, newEve);
                                    _sliderNode.SetTimer(timer);

                                }
                            }
                        }
                    };

                    // su back distrugge tutto
                    _timerGfx.onBackCallback = (syvelinIGui3dEveTimerProController sender) =>
                    {
                        // Back destroys the editor and removes its calendar handler. The timers
                        // copy stays until the next open replaces it.
                        _sliderNode.scene.logicDataTunnel.onValueChangeCallback -= onCalendarDaysLogicDataMessage;
                        GameObject.Destroy(_timerGfx.item.gameObject);
                        _timerGfx = null;

                    };
                    //gestore eventi calendario 
                    _timerGfx.onCalendarDaysChangeCallback += (syvelinIGui3dEveTimerProController sender) => 
                    {
                       
                        // Sends the chosen calendar dates as a JSON-style array of strings. Two
                        // dates give ["d1","d2"] with the trailing comma trimmed, and no dates
                        // give [].
                        DateTime[] dates = sender.selectedDateInCalendar;
                        
                        String strDates = "[";
                        foreach (DateTime time in dates)
                        {
                            // Dates are written with the invariant culture, matching the invariant
                            // parsing applied to the days_get reply.
                            strDates += "\"" + time.ToString(CultureInfo.InvariantCulture) + "\",";
                        }

                        // The trim runs only when at least one date was added; with none, the
                        // string is still "[" and must keep it.
                        if (dates != null && dates.Length > 0)
                            strDates = strDates.Substring(0, strDates.Length - 1);

                        strDates += "]";

                        

                        Dictionary<string, string> parameters = new Dictionary<string, string>();
                        parameters.Add("days_set", strDates);

                        // Addressed from this instance to the EVE logic and tagged with the node
                        // reference; this days_set request is sent without a dedicated reply
                        // check.
                        LogicDataTunnelProtocol msg = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.Timer,
                                                                                 ELogicDataTunnelCommandType.Request,
                                                                                 msUtility.InstanceID(),
                                                                                 LogicDataTunnelProtocol.EVELogicID,
                                                                                 _sliderNode.reference,
                                                                                 parameters);

                        msUtility.logicDataTunnelManager().SendMessage(msg);

                    };

                    //creazione evento
                    syvelinIGui3dEventProController oEventGfx = syvelin.Unity.Gui.System.CreateEvent();

                    // Event editor panel used by the timer editor. Back and delete only hide it,
                    // so the same panel serves every event for the life of this timer editor.
                    oEventGfx.onBackCallback += (senders) =>
                    {
                        oEventGfx.item.Show(false, true, 0, true);

                    };

                    oEventGfx.onDeleteCallback += (senders) =>
                    {
                        oEventGfx.item.Show(false, true, 0, true);
                    };

                    oEventGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                    oEventGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    // Its depth is 0.1 in front of the timer editor, so with the timer at -1 it
                    // sits at -1.1. The offset is reapplied on screen changes.
                    oEventGfx.item.transform.localPosition = new Vector3(oEventGfx.item.transform.localPosition.x, oEventGfx.item.transform.localPosition.y, _timerGfx.item.transform.localPosition.z- 0.1f);
                    oEventGfx.item.onScreenChangedCallback = (w, h) =>
                    {
                        oEventGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                        oEventGfx.item.AlignToScreen(msScreen.AlignmentMode);
                        oEventGfx.item.transform.localPosition = new Vector3(oEventGfx.item.transform.localPosition.x, oEventGfx.item.transform.localPosition.y, _timerGfx.item.transform.localPosition.z - 0.1f);
                    };

                    // The panel starts inactive and is handed to the timer editor, which decides
                    // when to show it.
                    oEventGfx.item.isActive = false;

                    _timerGfx.SetEventController(oEventGfx);
                    oEventGfx.Update();
                    // Selects today, then clears and redispatches the events so the visible day is
                    // rebuilt from the current timers copy.
                    _timerGfx.SelectToday();


                    _timerGfx.RemoveAllEvents();
                    _timerGfx.DispatchEvents();
                    _timerGfx.Update();

                    // The tunnel handler is attached before the days_get request is sent, so a
                    // reply cannot arrive unobserved. The empty parameter value asks for the
                    // stored dates.
                    _sliderNode.scene.logicDataTunnel.onValueChangeCallback += onCalendarDaysLogicDataMessage;
                    Dictionary<string, string> parameters2 = new Dictionary<string, string>();
                    parameters2.Add("days_get", "");
                    LogicDataTunnelProtocol msg2 = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.Timer,
                                                                             ELogicDataTunnelCommandType.Request,
                                                                             msUtility.InstanceID(),
                                                                             LogicDataTunnelProtocol.EVELogicID,
                                                                             _sliderNode.reference,
                                                                             parameters2);

                    msUtility.logicDataTunnelManager().SendMessage(msg2);
                }
                break;
            case (EEditMode.EditUI):
                {
                    // The UI editor works directly on this node and row; only its remove action is
                    // wired here.
                    editUIMVController editUI = new editUIMVController(_sliderNode, _sliderGfx, true);
                    editUI.onRemoveClicked = (editUIMVController sender) => 
                    {
                        // The node is detached from its parent first, then the scene controller,
                        // if any, refreshes the current node to drop the row.
                        _sliderNode.parent.RemoveChild(_sliderNode);
                        if( _msSceneController != null)
                        {
                            _msSceneController.RefreshCurrentNode();
                        }
                    };
                    break;
                }
            case (EEditMode.Favorites):
                {
                    // Without a scene controller there is no favourites target, so the click is
                    // ignored.
                    if (_msSceneController == null) break;
                    _msSceneController.AddFavoriteToCurrentNode(_sliderNode);
                    // The confirm bar marks the row as added to the favourites; the next edit-mode
                    // change resets it.
                    _sliderGfx.baseItemRow.isConfirmActionBarVisible = true;
                    break;
                }
            case (EEditMode.ForceTimer):
                {
                    // Force-timer editor: a list of dated rows, each holding a cloned slider value
                    // for a component.
                    _forceTimerGfx = msFactory.CreateForceTimer("_forceTimer");
                    _forceTimerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                    _forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    // Same full-screen sizing and -1 depth as the weekly timer editor, reapplied
                    // on screen changes.
                    _forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y, -1f);

                    _forceTimerGfx.item.onScreenChangedCallback += (float w, float h) =>
                    {
                        _forceTimerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                        _forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                        _forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y, -1f);
                    };


                    _forceTimerGfx.item.onLayerChangedCallback += (GameObject Obj, int previousLayer) =>
                    {
                        _forceTimerGfx.item.layer = Obj.layer;
                    };

                    _forceTimerGfx.item.onTransparencyCallback += (float transparency) =>
                    {
                        _forceTimerGfx.item.transparency = transparency;
                    };

                    _forceTimerGfx.item.layer = _sliderGfx.item.layer;
                    _forceTimerGfx.label = _sliderGfx.baseItemRow.label;

                    //gestione indietro
                    _forceTimerGfx.onBackCallback = (syvelinIGui3dEveForceTimerProController sender) =>
                    {
                        //chiudi
                        // salva se qualcosa è cambiato prima di chiudere
                        if (forceTimerTmp != null)
                        {
                            // Merge before saving: this slider's old rows are dropped from the
                            // last reply, the editor's current rows are added, and the whole list
                            // goes back as "set". A reply with rows for another component A and
                            // for this slider sends A's rows plus the edited ones. If no reply has
                            // arrived, the list is null and nothing is sent.
                            forceTimerTmp.RemoveAll(x =>
                            {
                                return x.ComponentID == nodeBase.reference;
                            });
                            List<ForceTimerModel> list = sender.GetData();
                            forceTimerTmp.AddRange(list);

                            string value = ForceTimerModel.ToJSON(forceTimerTmp);

                            Dictionary<string, string> param = new Dictionary<string, string>();
                            param.Add("set", value);

                            LogicDataTunnelProtocol msgOut = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.ForceTimer,
                                                                                                                 ELogicDataTunnelCommandType.Request,
                                                                                                                 msUtility.InstanceID(),
                                                                                                                 LogicDataTunnelProtocol.EVELogicID,
                                                                                                                 _sliderNode.reference,
                                                                                                                 param);
                            msUtility.logicDataTunnelManager().SendMessage(msgOut);
                        }

                        // The editor is destroyed and only the force-timer handler is removed; the
                        // merged list stays in forceTimerTmp.
                        GameObject.Destroy(_forceTimerGfx.item.gameObject);
                        _forceTimerGfx = null;
                        _sliderNode.scene.logicDataTunnel.onValueChangeCallback -= onForceTimerLogicDataMessage;
                    };

                    // Add creates a start/end-date row holding a clone set to the node's current
                    // displayed value, e.g. 15 for min 10, max 30 and value 0.25.
                    _forceTimerGfx.onAddCallback = (syvelinIGui3dEveForceTimerProController sender) =>
                    {
                        syvelinIGui3dEveRowForceTimerProController row = _forceTimerGfx.addEvent(EForceTimerRowStyle.StartEndDate);

                        syvelinIGui3dEveRowSliderProController slider = CloneComponent();
                        slider.SetValue(Mathf.Lerp(_sliderNode.min, _sliderNode.max, _sliderNode.value));
                        row.AddComponent(slider, nodeBase.reference);
                        row.Update();
                    };

                    // Back merges into the list of this editor's own reply only.
                    forceTimerTmp = null;
                    //ascolto messaggi
                    _sliderNode.scene.logicDataTunnel.onValueChangeCallback += onForceTimerLogicDataMessage;
                    // Requests all stored force-timer rows. The reply handler fills forceTimerTmp
                    // and rebuilds the list.
                    Dictionary<string, string> param2 = new Dictionary<string, string>();
                    param2.Add("get", "");
                    LogicDataTunnelProtocol msgOut2 = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.ForceTimer,
                                                                                                         ELogicDataTunnelCommandType.Request,
                                                                                                         msUtility.InstanceID(),
                                                                                                         LogicDataTunnelProtocol.EVELogicID,
                                                                                                         _sliderNode.reference,
                                                                                                         param2);
                    msUtility.logicDataTunnelManager().SendMessage(msgOut2);

                }
                break;
            case (EEditMode.TimerCalendar):
                {
                    // Same editor type as the force timer, but with its own object name, plugin
                    // type and reply handler; rows here use a start date only.
                    _forceTimerGfx = msFactory.CreateForceTimer("_timerCalendar");
                    _forceTimerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                    _forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    _forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y, -1f);

                    _forceTimerGfx.item.onScreenChangedCallback += (float w, float h) =>
                    {
                        _forceTimerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                        _forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                        _forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y, -1f);
                    };


                    _forceTimerGfx.item.onLayerChangedCallback += (GameObject Obj, int previousLayer) =>
                    {
                        _forceTimerGfx.item.layer = Obj.layer;
                    };

                    _forceTimerGfx.item.onTransparencyCallback += (float transparency) =>
                    {
                        _forceTimerGfx.item.transparency = transparency;
                    };

                    _forceTimerGfx.item.layer = _sliderGfx.item.layer;
                    _forceTimerGfx.label = _sliderGfx.baseItemRow.label;

                    //gestione indietro
                    _forceTimerGfx.onBackCallback = (syvelinIGui3dEveForceTimerProController sender) =>
                    {
                        //chiudi
                        // salva se qualcosa è cambiato prima di chiudere
                        if (forceTimerTmp != null)
                        {
                            // Same merge as the force-timer Back, sent with the TimerCalendar
                            // plugin type, so each plugin keeps its own list.
                            forceTimerTmp.RemoveAll(x =>
                            {
                                return x.ComponentID == nodeBase.reference;
                            });
                            List<ForceTimerModel> list = sender.GetData();
                            forceTimerTmp.AddRange(list);

                            string value = ForceTimerModel.ToJSON(forceTimerTmp);

                            Dictionary<string, string> param = new Dictionary<string, string>();
                            param.Add("set", value);

                            LogicDataTunnelProtocol msgOut = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.TimerCalendar,
                                                                                                                 ELogicDataTunnelCommandType.Request,
                                                                                                                 msUtility.InstanceID(),
                                                                                                                 LogicDataTunnelProtocol.EVELogicID,
                                                                                                                 _sliderNode.reference,
                                                                                                                 param);
                            msUtility.logicDataTunnelManager().SendMessage(msgOut);
                        }

                        GameObject.Destroy(_forceTimerGfx.item.gameObject);
                        _forceTimerGfx = null;
                        // Only the calendar handler is removed, the one this branch subscribed.
                        _sliderNode.scene.logicDataTunnel.onValueChangeCallback -= onTimerCalendarLogicDataMessage;
                    };

                    _forceTimerGfx.onAddCallback = (syvelinIGui3dEveForceTimerProController sender) =>
                    {
                        // Calendar rows are added with the start-date-only style.
                        syvelinIGui3dEveRowForceTimerProController row = _forceTimerGfx.addEvent(EForceTimerRowStyle.StartDate);

                        syvelinIGui3dEveRowSliderProController slider = CloneComponent();
                        slider.SetValue(Mathf.Lerp(_sliderNode.min, _sliderNode.max, _sliderNode.value));
                        row.AddComponent(slider, nodeBase.reference);
                        row.Update();
                    };

                    // Back merges into the list of this editor's own reply only.
                    forceTimerTmp = null;
                    //ascolto messaggi
                    _sliderNode.scene.logicDataTunnel.onValueChangeCallback += onTimerCalendarLogicDataMessage;
                    // Requests the stored calendar rows. onTimerCalendarLogicDataMessage fills
                    // forceTimerTmp and the list.
                    Dictionary<string, string> param2 = new Dictionary<string, string>();
                    param2.Add("get", "");
                    LogicDataTunnelProtocol msgOut2 = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.TimerCalendar,
                                                                                                         ELogicDataTunnelCommandType.Request,
                                                                                                         msUtility.InstanceID(),
                                                                                                         LogicDataTunnelProtocol.EVELogicID,
                                                                                                         _sliderNode.reference,
                                                                                                         param2);
                    msUtility.logicDataTunnelManager().SendMessage(msgOut2);
                    break;
                }
        }              
    }

    //SceneGraph.mSlider delegate
    private void onTimerChange(syvelin.Eden.SceneGraph.Base sender, SceneWeekTimer oTimer, EChanger eChanger)
    {
        // The timed badge on the row and, when the weekly editor is open, its feedback bar follow
        // the node's timer state.
        _sliderGfx.baseItemRow.isTimed = _sliderNode.isTimed;
        if (_timerGfx != null)
           _timerGfx.isFeedbackBarVisible = sender.IsWaitingTimerResponse(oTimer);

        switch (eChanger)
        {
            // A view change replaces the working copy from the node, so later edits start from its
            // latest timers, and refreshes an open editor's events.
            case (EChanger.View):
                {
                    timers = new syvelin.Eden.SceneWeekTimerCollection(sender.GetTimers());
                    if (_timerGfx != null)
                    {
                        _timerGfx.RemoveAllEvents();
                        _timerGfx.DispatchEvents();
                        _timerGfx.Update();
                    }
                }
                break;
            // A model change sends the changed week out through the client controller.
            case (EChanger.Model):
                _eve.DispatchTimer(oTimer);
                break;
        }
    }

    /// <summary>
    /// Builds a standalone slider with the main widget's label, value, digits, suffix and range. It
    /// is styled as a background-less icon item at depth -2 for embedding in timer summaries and
    /// force-timer rows; callers then set their own value.
    /// </summary>
    private syvelinIGui3dEveRowSliderProController CloneComponent()
    {
        syvelinIGui3dEveRowSliderProController slider = msFactory.CreateSlider(_sliderGfx.baseItemRow.label);
        slider.SetValue(_sliderGfx.value);
        slider.digits = _sliderGfx.digits;
        slider.suffix = _sliderGfx.suffix;
        slider.max = _sliderGfx.max;
        slider.min = _sliderGfx.min;
        slider.step = _sliderGfx.step;
        slider.zHeigthNumericPad = -2.0f;
        slider.baseItemRow.withoutBackground = true;
        slider.item.eVisualStyle = syvelinGui3dItem.EVisualStyle.IconStyle;
        return slider;
    }

    /// <summary>
    /// Reacts to global edit-mode switches and also runs once from the constructor. Every branch
    /// checks the widget, so it is safe before the widget is bound.
    /// </summary>
    private void onChangeEditMode(EEditMode mode)
    {
        if (_sliderGfx != null)
        {
            // Reset first, so only the Favorites branch can leave the confirm bar visible.
            _sliderGfx.baseItemRow.isConfirmActionBarVisible = false;
        }

        // Normal, Recording and Info turn timer mode off; Timer, EditUI, ForceTimer, TimerCalendar
        // and Favorites turn it on. A mode without a case leaves it unchanged.
        switch (mode)
        {

            case (EEditMode.Normal):
                if (_sliderGfx != null)
                    _sliderGfx.isTimerMode = false;
                break;
            case (EEditMode.Recording):
                if (_sliderGfx != null)
                    _sliderGfx.isTimerMode = false;
                break;
            case (EEditMode.Timer):
                if (_sliderGfx != null)
                    _sliderGfx.isTimerMode = true;
                break;
            case (EEditMode.EditUI):
                if (_sliderGfx != null)
                    _sliderGfx.isTimerMode = true;
                break;
            case (EEditMode.ForceTimer):
                if (_sliderGfx != null)
                    _sliderGfx.isTimerMode = true;
                break;
            case (EEditMode.TimerCalendar):
                if (_sliderGfx != null)
                    _sliderGfx.isTimerMode = true;
                break;
            case (EEditMode.Favorites):
                if (_sliderGfx != null)
                {
                    _sliderGfx.isTimerMode = true;
                    // The confirm bar shows whether this node's reference is already in the
                    // current favourites list. Any null link in the chain leaves the bar hidden
                    // from the reset above.
                    if (_msSceneController != null && _msSceneController.currentFavoriteNode != null && _msSceneController.currentFavoriteNode.favoriteList != null)
                    {
                        _sliderGfx.baseItemRow.isConfirmActionBarVisible = (_msSceneController.currentFavoriteNode.favoriteList.Where(x => x.reference == _sliderNode.reference).Count() > 0);
                    }
                }
                break;
            case (EEditMode.Info):
                if (_sliderGfx != null)
                    _sliderGfx.isTimerMode = false;
                break;
        }
    }

    /// <summary>
    /// True only while node, widget and client controller are all bound; Destroy makes it false.
    /// </summary>
    private bool isValid()
    {
        return (_sliderGfx != null && _eve != null && _sliderNode != null);
    }

    /// <summary>
    /// Applies the stored calendar dates from a Timer days_get reply to an open weekly timer
    /// editor.
    /// </summary>
    private void onCalendarDaysLogicDataMessage(syvelin.Eden.SceneGraph.Base sender_base, EChanger eChanger)
    {
        switch (eChanger)
        {
            // Model-side tunnel changes are ignored; replies are handled only on view-side
            // changes.
            case (EChanger.Model):
                //ignore
                break;
            case (EChanger.View):
                // The tunnel's current JSON is parsed against this instance's id; a null result
                // skips the message.
                LogicDataTunnelProtocol msgIn = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(sender_base.scene.logicDataTunnel.json, msUtility.InstanceID());

                // Only Timer responses for this node's reference are used, because every slider
                // with an open editor listens to the same tunnel.
                if (msgIn != null && msgIn.componentReference == _sliderNode.reference && msgIn.plugin == ELogicDataTunnelPluginType.Timer && msgIn.command == ELogicDataTunnelCommandType.Response)
                {
                    DateTime[] g1 = null;
                    // Starts empty, so an array that parses to nothing still clears the calendar
                    // selection.
                    g1 = new DateTime[0];

                    if (msgIn.parameters.ContainsKey("days_get"))
                    {
                        // The parameter is Base64 text holding a JSON array of date strings. An
                        // empty decode leaves the calendar untouched.
                        string value = LogicDataTunnelProtocol.DecodeBase64(msgIn.parameters["days_get"]);
                        if (String.IsNullOrEmpty(value) == false)
                        {
                            List<object> list = syvelin.syvelinJson.ParseAsArray(value);
                            if (list != null)
                            {
                                foreach (string o in list)
                                {
                                    // The array grows by one for each entry. An entry that fails
                                    // invariant parsing is left as DateTime.MinValue, because
                                    // TryParse writes the default value on failure.
                                    Array.Resize(ref g1, (g1.Length + 1));

                                    DateTime.TryParse(o, CultureInfo.InvariantCulture, DateTimeStyles.None, out g1[g1.Length - 1]);
                                }

                            }
                            // The dates are applied only if the editor is still open; a late reply
                            // after Back is dropped.
                            if (_timerGfx != null)
                                _timerGfx.selectedDateInCalendar = g1;

                            syvelin.Console.WriteLine("TIMER DAYS ARRIVED");
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Handles force-timer "get" replies for this node: it keeps the full list for the Back merge
    /// and rebuilds the editor's rows for this slider.
    /// </summary>
    private void onForceTimerLogicDataMessage(syvelin.Eden.SceneGraph.Base sender_base, EChanger eChanger)
    {
        switch (eChanger)
        {
            case (EChanger.Model):
                //ignore
                break;
            case (EChanger.View):
                LogicDataTunnelProtocol msgIn = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(sender_base.scene.logicDataTunnel.json, msUtility.InstanceID());

                if (msgIn != null && msgIn.componentReference == _sliderNode.reference && msgIn.plugin == ELogicDataTunnelPluginType.ForceTimer && msgIn.command == ELogicDataTunnelCommandType.Response && msgIn.parameters.ContainsKey("get"))
                {
                    // The "get" parameter is Base64-wrapped JSON of the stored rows.
                    List<ForceTimerModel> list = ForceTimerModel.FromJSON(LogicDataTunnelProtocol.DecodeBase64(msgIn.parameters["get"]));
                    // The full list is kept, including other components' rows, so Back can send
                    // them back unchanged.
                    forceTimerTmp = list;
                    syvelin.Console.WriteLine("DATA ARRIVED");
                    if (_forceTimerGfx != null)
                    {
                        // Rows are cleared and rebuilt from this slider's entries only; a list of
                        // three rows with one for this reference shows one row.
                        _forceTimerGfx.removeAllItemToList();

                        foreach (ForceTimerModel row in list)
                        {
                            Debug.Log("row.ComponentID-->" + row.ComponentID);
                            if (row.ComponentID == nodeBase.reference)
                            {
                                syvelinIGui3dEveRowForceTimerProController newRow = _forceTimerGfx.addEvent(EForceTimerRowStyle.StartEndDate);

                                syvelinIGui3dEveRowSliderProController slider = CloneComponent();
                                // A stored value is applied to the clone as is, without the Lerp
                                // used for timer events. If it cannot be parsed, the clone keeps
                                // the main slider's current value.
                                float value = float.MinValue;
                                if (float.TryParse(row.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                {
                                    slider.SetValue(value);
                                }

                                newRow.startDateTime = row.StartDate;
                                newRow.endDateTime = row.EndDate;
                                newRow.uiStyle = EForceTimerRowStyle.StartEndDate;
                                newRow.AddComponent(slider, nodeBase.reference);
                                newRow.Update();
                            }
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Handles timer-calendar "get" replies for this node, in the same way as the force-timer
    /// handler, but for the TimerCalendar plugin.
    /// </summary>
    private void onTimerCalendarLogicDataMessage(syvelin.Eden.SceneGraph.Base sender_base, EChanger eChanger)
    {
        switch (eChanger)
        {
            case (EChanger.Model):
                //ignore
                break;
            case (EChanger.View):
                LogicDataTunnelProtocol msgIn = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(sender_base.scene.logicDataTunnel.json, msUtility.InstanceID());

                if (msgIn != null && msgIn.componentReference == _sliderNode.reference && msgIn.plugin == ELogicDataTunnelPluginType.TimerCalendar && msgIn.command == ELogicDataTunnelCommandType.Response && msgIn.parameters.ContainsKey("get"))
                {
                    List<ForceTimerModel> list = ForceTimerModel.FromJSON(LogicDataTunnelProtocol.DecodeBase64(msgIn.parameters["get"]));
                    // The full calendar list is kept for the Back merge of the calendar editor.
                    forceTimerTmp = list;
                    syvelin.Console.WriteLine("DATA ARRIVED");
                    if (_forceTimerGfx != null)
                    {
                        _forceTimerGfx.removeAllItemToList();

                        foreach (ForceTimerModel row in list)
                        {
                            Debug.Log("row.ComponentID-->" + row.ComponentID);
                            if (row.ComponentID == nodeBase.reference)
                            {
                                // Rows are created with the start/end style, then switched to
                                // StartDate through uiStyle before the slider is added.
                                syvelinIGui3dEveRowForceTimerProController newRow = _forceTimerGfx.addEvent(EForceTimerRowStyle.StartEndDate);

                                syvelinIGui3dEveRowSliderProController slider = CloneComponent();
                                float value = float.MinValue;
                                if (float.TryParse(row.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                {
                                    slider.SetValue(value);
                                }

                                newRow.startDateTime = row.StartDate;
                                newRow.endDateTime = row.EndDate;
                                newRow.uiStyle = EForceTimerRowStyle.StartDate;
                                newRow.AddComponent(slider, nodeBase.reference);
                                newRow.Update();
                            }
                        }
                    }
                }
                break;
        }
    }
}
