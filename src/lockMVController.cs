/*
 * Binds one scene-graph lock node to its 3D GUI row and to the timer editors that can be opened
 * from that row. The constructor copies the node's state into the row and subscribes to node,
 * password and edit-mode events. After that, scene-side changes update the row, and model-side
 * changes are dispatched to the client controller. A click on the row opens a tool chosen by the
 * global edit mode: a weekly timer with a calendar, a force-timer or timer-calendar list, the UI
 * editor, or the favourites action. The timer-style editors talk through the scene's logic data
 * tunnel: they subscribe, send a get request and fill the editor when a matching response arrives.
 * Destroy must be called to undo these subscriptions and drop any open editor.
 */
using System;
using syvelin.Eden;
using syvelin.Unity;
using syvelin.Unity.Gui;
using UnityEngine;
using syvelin.Eden.SceneGraph;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Holds the node, client controller and row until Destroy clears them; isValid lets the value
/// handler ignore events that arrive after that.
/// </summary>
public class lockMVController : IBaseMVController
{
    syvelin.Eden.SceneGraph.Lock _lockNode;
    syvelin.Eden.IEveClientController _eve;
    /// <summary>
    /// The lock row this controller drives; every other row it creates is a clone made from it.
    /// </summary>
    syvelinIGui3dEveRowLockProController _lockGfx;
    /// <summary>
    /// Non-null only while the weekly timer editor is open; its Back callback and Destroy destroy
    /// the GameObject and null the field.
    /// </summary>
    syvelinIGui3dEveTimerProController _timerGfx;
    /// <summary>
    /// Shared by the ForceTimer and TimerCalendar editors, so only one of them is tracked at a
    /// time; Back and Destroy destroy its GameObject and clear it.
    /// </summary>
    syvelinIGui3dEveForceTimerProController _forceTimerGfx;
    /// <summary>
    /// Working copy of the node's week timers that the weekly editor's callbacks edit by the
    /// selected index. It is rebuilt when the editor opens and on every scene-side timer change.
    /// Each edit pushes the whole week back with SetTimer.
    /// </summary>
    SceneWeekTimerCollection timers;
    /// <summary>
    /// Optional; the favourites action and the refresh after a UI-editor removal are skipped when
    /// it is null.
    /// </summary>
    msSceneController _msSceneController;
    /// <summary>
    /// Last decoded tunnel reply for the force-timer or timer-calendar editor. It holds rows for
    /// every component, not just this lock, so Back can merge this lock's rows into the full list
    /// before sending it. While it is null, Back sends nothing.
    /// </summary>
    List<ForceTimerModel> forceTimerTmp = new List<ForceTimerModel>();


    public syvelin.Eden.SceneGraph.Lock LockNode { get { return this._lockNode; } }
    public syvelin.Eden.IEveClientController Eve { get { return this._eve; } }

    public syvelinIGui3dEveRowLockProController LockGfx { get { return this._lockGfx; } }
    /// <summary>
    /// Exposes the same row as LockGfx through the base controller interface.
    /// </summary>
    public syvelinIGui3dBaseController baseGfx { get { return this._lockGfx; } } 
    

    public string referenceID
    {
        get
        {
            if (this._lockNode != null)
                return this._lockNode.reference;
            // Reported when no node is bound, for example after Destroy has cleared it.
            return "-1";
        }
    }

    public syvelin.Eden.SceneGraph.Base nodeBase { get { return this._lockNode; } }

    /// <summary>
    /// Order matters here. The edit-mode handler runs first so the row starts in the current mode.
    /// Node values are copied before the GUI callbacks are hooked, so the initial SetValue is not
    /// sent back to the node. ComputeGuiBehaviour is called only after the behaviour handler is
    /// subscribed, so any change it reports reaches the row.
    /// </summary>
    public lockMVController(syvelin.Eden.SceneGraph.Lock lockNode, syvelin.Eden.IEveClientController eve, syvelinIGui3dEveRowLockProController lockGfx, msSceneController msSceneController = null)
    {
        _lockNode = lockNode;
        _eve = eve;
        _lockGfx = lockGfx;
        _msSceneController = msSceneController;

        // Applied once for the current mode, then kept in sync through the static event; Destroy
        // removes the subscription because the event outlives this controller.
        onChangeEditMode(msUtility.editMode);
        msUtility.onChangeEditMode += onChangeEditMode;

        // With a null node or row the controller stays unbound: nothing is copied, and no node or
        // password events are subscribed.
        if (this._lockNode != null && this._lockGfx != null)
        {
            this._lockGfx.baseItemRow.boldText = _lockNode.boldText;
            this._lockGfx.isFeedbackBarVisible = this._lockNode.isWaitingResponse;
            this._lockGfx.baseItemRow.isTimed = _lockNode.isTimed;
            this._lockGfx.text.text = this._lockNode.name;
            this._lockGfx.text.Update();

            // Unknown is treated like Always; any request value not listed leaves the row's
            // passwordMode as it was.
            switch (this._lockNode.passwordRequest)
            {
                case ELockPasswordRequest.Activation: this._lockGfx.passwordMode = ELockRequestPasswordMode.Activation; break;
                case ELockPasswordRequest.Always:
                case ELockPasswordRequest.Unknown: this._lockGfx.passwordMode = ELockRequestPasswordMode.Always; break;
                case ELockPasswordRequest.Deactivation: this._lockGfx.passwordMode = ELockRequestPasswordMode.Deactivation; break;
            }

            // A dynamic password that arrives later replaces the fallback below.
            if (this._lockNode.dynamicPassword != null && this._lockNode.dynamicPassword.infoValue != null)
                this._lockNode.dynamicPassword.infoValue.onValueChangeCallback += onPasswordChange;

            // Three cases. Without a dynamic password, the static password is hashed with MD5.
            // With a non-empty dynamic value, that value is used as is, without hashing. Otherwise
            // the MD5 of the literal "0000" is used.
            if (this._lockNode.dynamicPassword == null)
                this._lockGfx.password = msUtility.CalculateMD5Hash(this._lockNode.password);
            else if (this._lockNode.dynamicPassword.infoValue != null && !string.IsNullOrEmpty(this._lockNode.dynamicPassword.infoValue.value))
            {
                this._lockGfx.password = this._lockNode.dynamicPassword.infoValue.value;
            }
            else
                this._lockGfx.password = msUtility.CalculateMD5Hash("0000");

            // Bridges the row's toggle into the node as 1 for on and 0 for off.
            this._lockGfx.onValueChangeCallback += (syvelinIGui3dEveRowLockProController b) =>
            {
                if (b.GetValue()) 
                    _lockNode.SetValue(1);
                else
                    _lockNode.SetValue(0);
            };

            this._lockGfx.onClickComponentCallback += onBuildOptions;

            // Only 0 and 1 are mirrored; any other node value leaves the row's current state.
            if (this._lockNode.value == 0)
                this._lockGfx.SetValue(false);
            else if (this._lockNode.value == 1)
                this._lockGfx.SetValue(true);

            // These three subscriptions are the ones Destroy removes.
            this._lockNode.onGuiBehaviourChangeCallback += onGuiBehaviourChangeCallback;
            this._lockNode.onValueChangeCallback += onValueChangeCallback;
            this._lockNode.onTimerChangeCallback += onTimerChange;

            this._lockNode.ComputeGuiBehaviour();
        }
    }

    /// <summary>
    /// Unsubscribes before clearing anything, because the tunnel handlers are reached through
    /// _lockNode.scene and must be removed while the node is still set.
    /// </summary>
    public void Destroy()
    {
        msUtility.onChangeEditMode -= onChangeEditMode;
        if (_lockNode != null)
        {
            this._lockNode.onValueChangeCallback -= onValueChangeCallback;
            this._lockNode.onGuiBehaviourChangeCallback -= onGuiBehaviourChangeCallback;
            this._lockNode.onTimerChangeCallback -= onTimerChange;

            if (_lockNode.dynamicPassword != null && _lockNode.dynamicPassword.infoValue != null)
                this._lockNode.dynamicPassword.infoValue.onValueChangeCallback -= onPasswordChange;
        }

        if (_timerGfx != null)
        {
            _lockNode.scene.logicDataTunnel.onValueChangeCallback -= onCalendarDaysLogicDataMessage;
            GameObject.Destroy(_timerGfx.item.gameObject);
            _timerGfx = null;
        }

        // Both force-timer tunnel handlers are removed because the field may belong to either
        // mode; removing a C# delegate that was never added has no effect.
        if (_forceTimerGfx != null)
        {
            _lockNode.scene.logicDataTunnel.onValueChangeCallback -= onForceTimerLogicDataMessage;
            _lockNode.scene.logicDataTunnel.onValueChangeCallback -= onTimerCalendarLogicDataMessage;

            GameObject.Destroy(_forceTimerGfx.item.gameObject);
            _forceTimerGfx = null;
        }

        // Clearing these makes isValid false, so a late value event is ignored.
        _eve = null;
        _lockNode = null;
        _lockGfx = null;
    }

    /// <summary>
    /// After Destroy the row is null and this does nothing.
    /// </summary>
    public void UpdatePresentation()
    {
        if (this._lockGfx != null)
            this._lockGfx.Update();
    }

    #region "Gfx callbacks"

    void onGuiBehaviourChangeCallback(syvelin.Eden.SceneGraph.Base sender)
    {
        // The row hides when the node is hidden or its view mode is Hidden; disable and blink are
        // copied directly.
        this._lockGfx.IsHide = sender.isHide || sender.viewMode == EComponentGuiViewMode.Hidden;
        this._lockGfx.IsDisable = sender.isDisable;
        this._lockGfx.isBlinking = sender.isBlinking;
    }

    /// <summary>
    /// Scene changes come from the system side: the row takes the node's value and the feedback bar
    /// follows isWaitingResponse. Model changes come from this GUI: the node is dispatched to the
    /// client and the bar stays on until a later Scene change resets it.
    /// </summary>
    void onValueChangeCallback(syvelin.Eden.SceneGraph.Base sender, syvelin.Eden.SceneGraph.EChanger eChanger)
    {
        if (!isValid()) return;

        syvelin.Eden.SceneGraph.Lock oLock = sender as syvelin.Eden.SceneGraph.Lock;
        switch(eChanger)
        {
            case syvelin.Eden.SceneGraph.EChanger.Scene:
                this._lockGfx.isFeedbackBarVisible = oLock.isWaitingResponse;
                if (oLock.value == 0)
                    this._lockGfx.SetValue(false);
                else if (oLock.value == 1)
                    this._lockGfx.SetValue(true);
                break;

            case syvelin.Eden.SceneGraph.EChanger.Model:
                this._eve.DispatchNodeValue(sender);
                this._lockGfx.isFeedbackBarVisible = true;
                break;
        }
    }

    /// <summary>
    /// Runs when the row is clicked. The global edit mode selects the tool; Info, Normal, Recording
    /// and Zwave open nothing.
    /// </summary>
    void onBuildOptions()
    {        
        switch (msUtility.editMode)
        {
            case EEditMode.Timer:
                
                // Snapshot of the node's timers that the callbacks below edit by the index
                // selected in the editor.
                timers = new SceneWeekTimerCollection(this._lockNode.GetTimers());

                // The editor is named after the row label, sized to the whole app screen and
                // placed at z -1.
                this._timerGfx = msFactory.CreateTimer("_timer_"+this._lockGfx.baseItemRow.label);
                this._timerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                this._timerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                this._timerGfx.item.transform.localPosition = new Vector3(_timerGfx.item.transform.localPosition.x, _timerGfx.item.transform.localPosition.y, -1);
                // Re-fits the editor to the screen whenever the screen changes, using the same
                // size, alignment and depth.
                this._timerGfx.item.onScreenChangedCallback += (float w, float h) =>
                {
                    this._timerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                    this._timerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    this._timerGfx.item.transform.localPosition = new Vector3(_timerGfx.item.transform.localPosition.x, _timerGfx.item.transform.localPosition.y, -1);
                };
                // Keeps the editor on the same layer and transparency as the object that reports
                // the change.
                this._timerGfx.item.onLayerChangedCallback += (GameObject Obj, int previousLayer) =>
                {
                    this._timerGfx.item.layer = Obj.layer;
                };

                this._timerGfx.item.onTransparencyCallback += (float transparency) =>
                {
                    this._timerGfx.item.transparency = transparency;
                };
                this._timerGfx.item.layer = this._lockGfx.item.layer;

                this._timerGfx.label = this._lockGfx.baseItemRow.label;
                this._timerGfx.useModeInEvents = msUtility.isSunriseSunsetPresent;

                // Adds one timer tab per week name and selects the first tab; the callbacks use
                // this index with GetTimerWeekByIndex.
                foreach (string tm in this._lockNode.GetTimers().GetAllTimersWeekNames())
                    this._timerGfx.AddTimer(tm);

                this._timerGfx.currentTimer = 0;

                // Fills the selected day. For the current timer and day mask, each event gets a
                // summary carrying its time, mode and mask, plus a cloned lock row showing the
                // event's value.
                syvelinGui3dEveTimerProControllerEvent onDayCallback = (syvelinIGui3dEveTimerProController sender) =>
                {
                    int i = sender.currentTimer;

                    if (i > -1)
                    {
                        SceneWeekTimer timerWeek = this.timers.GetTimerWeekByIndex(i);
                        if (timerWeek != null)
                        {
                            List<SceneWeekTimer.Event> events = timerWeek.GetEventsByDaysMask((byte)sender.currentDayMask);
                            for (int e = 0; e < events.Count; e++)
                            {
                                var eve = events[e];
                                // The last argument is true when bit 0x80 is clear, meaning the
                                // event is shown as disabled.
                                syvelinIGui3dEveEventSummaryProController summGfx = sender.AddEvent(eve.daysMask, eve.hour, eve.minutes, eve.mode, (eve.daysMask & 0x80) != 0x80);
                                // Links the summary to its event, so later edit and remove
                                // callbacks can find the event again.
                                sender.SetEventUserData(summGfx, eve);

                                // The stored value is text. 0 sets the clone off, and any other
                                // number in the byte range sets it on.
                                byte val = byte.Parse(eve.value);
                                var lockGfx = this.CloneComponent();
                                if (val == 0)
                                    lockGfx.SetValue(false);
                                else
                                    lockGfx.SetValue(true);


                                summGfx.AddComponent(lockGfx);
                                summGfx.Update();
                            }
                        }
                    }
                };
                // One handler serves both selecting a day and rebuilding the current day.
                this._timerGfx.onDayCallback += onDayCallback;
                this._timerGfx.onDayRebuildCallback += onDayCallback;

                // Creates a new event from a summary with seconds 0 and value "0". The event is
                // linked to the summary, and the whole week is pushed back to the node.
                this._timerGfx.onCreateEventSummary += (sender, summary) =>
                {
                    int i = sender.currentTimer;
                    

                    if (i > -1)
                    {

                        byte maskDays = (byte)summary.maskDays;
                        // Bit 128 marks an enabled event. A maskDays of 0x05 becomes 0x85 when
                        // enabled and stays 0x05 when disabled; the byte cast drops any bits above
                        // 7.
                        maskDays = (byte)(maskDays | (summary.disable ? 0 : 128));

                        SceneWeekTimer timerWeek = this.timers.GetTimerWeekByIndex(i);
                        if (timerWeek != null)
                        {
                            
                            SceneWeekTimer.Event e = timerWeek.AddEvent(summary.hours, summary.minutes, 0, maskDays, summary.mode, "0");
                            sender.SetEventUserData(summary, e);

                            this._lockNode.SetTimer(timerWeek);
                        }
                    }
                };

                // Finds the event through the summary's user data; a summary with no linked event
                // is ignored.
                this._timerGfx.onEventRemoveCallback += (sender, summary) =>
                {
                    int i = sender.currentTimer;

                    if (i > -1)
                    {
                        SceneWeekTimer timerWeek = this.timers.GetTimerWeekByIndex(i);
                        if (timerWeek != null)
                        {
                            SceneWeekTimer.Event e = (SceneWeekTimer.Event)sender.GetEventUserData(summary);
                            
                            if (e != null)
                            {
                                timerWeek.RemoveEvent(e);
                                this._lockNode.SetTimer(timerWeek);
                            }
                        }
                    }
                };

                // Events are replaced, not changed in place. The old event is removed, a new one
                // is added with the edited time and mask but the old value, and the summary is
                // relinked to it.
                this._timerGfx.onEventEditCallback += (sender, edit, summary) =>
                {
                    int i = sender.currentTimer;

                    if (i > -1)
                    {
                        int maskDays = edit.maskDays;
                        // The days come from the edit and the enable bit from the summary. For
                        // example, edit mask 0x83 with the summary disabled gives 0x03.
                        if (summary.disable) maskDays &= ~128;
                        else maskDays |= 128;

                        SceneWeekTimer timerWeek = this.timers.GetTimerWeekByIndex(i);
                        if (timerWeek != null)
                        {
                            SceneWeekTimer.Event e = (SceneWeekTimer.Event)sender.GetEventUserData(summary);
                            
                            if (e != null)
                            {
                                string eventValue = e.value;
                                timerWeek.RemoveEvent(e);

                                SceneWeekTimer.Event eNew = timerWeek.AddEvent(edit.hours, edit.minutes, 0, (byte)maskDays, summary.mode, eventValue);
                                sender.SetEventUserData(summary, eNew);

                                this._lockNode.SetTimer(timerWeek);
                            }
                        }
                    }
                };

                // Keeps the stored time and mask and takes only the new value from the summary,
                // rebuilding the event the same way.
                this._timerGfx.onEventEditValueCallback += (sender, summary) =>
                {
                    int i = sender.currentTimer;

                    if (i > -1)
                    {
                        SceneWeekTimer timerWeek = this.timers.GetTimerWeekByIndex(i);
                        if (timerWeek != null)
                        {
                            SceneWeekTimer.Event e = (SceneWeekTimer.Event)sender.GetEventUserData(summary);

                            if (e != null)
                            {
                                byte hour = e.hour, minutes = e.minutes, maskDays = e.daysMask;
                                timerWeek.RemoveEvent(e);


                                SceneWeekTimer.Event eNew = timerWeek.AddEvent(hour, minutes, 0, maskDays, summary.mode, summary.GetValue());
                                sender.SetEventUserData(summary, eNew);

                                this._lockNode.SetTimer(timerWeek);
                            }
                        }
                    }
                };

                // Rebuilds the event from the summary's current time, mode and mask with the
                // enable bit recomputed. The old value is kept.
                this._timerGfx.onEventStateCallback += (sender, summary) =>
                {
                    int i = sender.currentTimer;

                    if (i > -1)
                    {
                        int maskDays = summary.maskDays;
                        if (summary.disable) maskDays &= ~128;
                        else maskDays |= 128;

                        SceneWeekTimer timerWeek = this.timers.GetTimerWeekByIndex(i);
                        if (timerWeek != null)
                        {
                            SceneWeekTimer.Event e = (SceneWeekTimer.Event)sender.GetEventUserData(summary);
                            
                            if (e != null)
                            {
                                string eventValue = e.value;
                                timerWeek.RemoveEvent(e);

                                SceneWeekTimer.Event eNew = timerWeek.AddEvent(summary.hours, summary.minutes, 0, (byte)maskDays, summary.mode, eventValue);
                                sender.SetEventUserData(summary, eNew);

                                this._lockNode.SetTimer(timerWeek);
                            }
                        }
                    }
                };

                // Same rebuild as the state callback; this path applies the summary's changed
                // mode.
                this._timerGfx.onEventModeCallback += (sender, summary) => {
                    int i = sender.currentTimer;

                    if (i > -1)
                    {
                        int maskDays = summary.maskDays;
                        if (summary.disable) maskDays &= ~128;
                        else maskDays |= 128;

                        SceneWeekTimer timerWeek = this.timers.GetTimerWeekByIndex(i);
                        if (timerWeek != null)
                        {
                            SceneWeekTimer.Event e = (SceneWeekTimer.Event)sender.GetEventUserData(summary);
                           
                            if (e != null)
                            {
                                string eventValue = e.value;
                                timerWeek.RemoveEvent(e);

                                SceneWeekTimer.Event eNew = timerWeek.AddEvent(summary.hours, summary.minutes, 0, (byte)maskDays, summary.mode, eventValue);
                                sender.SetEventUserData(summary, eNew);

                                this._lockNode.SetTimer(timerWeek);
                            }
                        }
                    }
                };

                // Assigned with =, so it replaces any earlier Back handler. It removes the
                // calendar tunnel handler before the editor object is destroyed.
                this._timerGfx.onBackCallback = (syvelinIGui3dEveTimerProController sender) =>
                    {
                        _lockNode.scene.logicDataTunnel.onValueChangeCallback -= onCalendarDaysLogicDataMessage;
                        GameObject.Destroy(this._timerGfx.item.gameObject);
                        this._timerGfx = null;
                    };


                // Sends the selected calendar days as a days_set request for this lock. The dates
                // are written as a JSON-style array of invariant-culture strings.
                this._timerGfx.onCalendarDaysChangeCallback += (sender) =>
                {
                    DateTime[] datesTmp = sender.selectedDateInCalendar;


                    string datesStrings = "[";
                    // A null selection is treated as empty. Each date is appended quoted and
                    // followed by a comma, so two dates give ["a","b",] before the trim.
                    foreach (var item in datesTmp ?? new DateTime[0])
                    {
                        datesStrings = datesStrings + "\"" + item.ToString(CultureInfo.InvariantCulture) + "\",";
                    }
                    // Drops the trailing comma only when something was appended. An empty
                    // selection becomes "[]".
                    if (datesTmp != null && datesTmp.Length > 0)
                    {
                        datesStrings = datesStrings.Substring(0, datesStrings.Length - 1);
                    }
                    datesStrings += "]";



                    Dictionary<string, string> paramsDictionary = new Dictionary<string, string>();
                    paramsDictionary.Add("days_set", datesStrings);

                    LogicDataTunnelProtocol setData = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.Timer,
                                                                                ELogicDataTunnelCommandType.Request,
                                                                                msUtility.InstanceID(),
                                                                                LogicDataTunnelProtocol.EVELogicID,
                                                                                _lockNode.reference,
                                                                                paramsDictionary);

                    msUtility.logicDataTunnelManager().SendMessage(setData);

                };



                /*Calendar*/

                syvelinIGui3dEventProController oEventGfx = syvelin.Unity.Gui.System.CreateEvent();
                // Calendar event editor linked to the timer editor; both Back and Delete only hide
                // it, leaving it in place for reuse.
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
                // Placed 0.1 lower on z than the timer editor, so its depth follows the editor it
                // belongs to.
                oEventGfx.item.transform.localPosition = new Vector3(oEventGfx.item.transform.localPosition.x, oEventGfx.item.transform.localPosition.y, this._timerGfx.item.transform.localPosition.z - 0.1f);
                // Assigned with =, unlike the timer editor's +=, so this replaces any earlier
                // screen handler.
                oEventGfx.item.onScreenChangedCallback = (float w, float h) =>
                {
                    oEventGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                    oEventGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    oEventGfx.item.transform.localPosition = new Vector3(oEventGfx.item.transform.localPosition.x, oEventGfx.item.transform.localPosition.y, this._timerGfx.item.transform.localPosition.z - 0.1f);
                };

                // Starts inactive; it is handed to the timer editor, which controls it from here
                // on.
                oEventGfx.item.isActive = false;

                this._timerGfx.SetEventController(oEventGfx);
                oEventGfx.Update();

                // Selects today, then clears and re-dispatches the events, so the editor opens
                // showing the current day.
                this._timerGfx.SelectToday();
                this._timerGfx.RemoveAllEvents();
                this._timerGfx.DispatchEvents();

                this._timerGfx.Update();



                // Subscribes before sending the request, so the days_get response can be handled
                // as soon as it arrives.
                _lockNode.scene.logicDataTunnel.onValueChangeCallback += onCalendarDaysLogicDataMessage;


                Dictionary<string, string> paramsDaysDict = new Dictionary<string, string>();
                // The key alone carries the request; its value is empty.
                paramsDaysDict.Add("days_get", "");

                LogicDataTunnelProtocol getDaysData = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.Timer,
                                                                            ELogicDataTunnelCommandType.Request,
                                                                            msUtility.InstanceID(),
                                                                            LogicDataTunnelProtocol.EVELogicID,
                                                                            _lockNode.reference,
                                                                            paramsDaysDict);

                msUtility.logicDataTunnelManager().SendMessage(getDaysData);


                break;

                

            case EEditMode.EditUI:
                {
                    // The UI editor works on this node and row; its remove action detaches the
                    // node from its parent and then refreshes the scene controller's current node,
                    // if there is one.
                    editUIMVController editUIMVController = new editUIMVController(this._lockNode, this._lockGfx, true);
                    editUIMVController.onRemoveClicked = (editUIMVController sender) =>
                    {
                        this._lockNode.parent.RemoveChild(this._lockNode);

                        if (this._msSceneController != null)
                            this._msSceneController.RefreshCurrentNode();
                    };
                }
                break;

            case EEditMode.Favorites:
                {
                    // Without a scene controller nothing is added. Otherwise the lock joins the
                    // current favourites and the confirm bar is shown.
                    if (this._msSceneController == null) break;
                    this._msSceneController.AddFavoriteToCurrentNode(this._lockNode);
                    this._lockGfx.baseItemRow.isConfirmActionBarVisible = true;
                }
                break;


            // Opens the force-timer list with the same screen fitting, layer and transparency
            // tracking as the weekly editor.
            case EEditMode.ForceTimer:
                this._forceTimerGfx = msFactory.CreateForceTimer("_forceTimer");
                this._forceTimerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                this._forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                this._forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y, -1);
                this._forceTimerGfx.item.onScreenChangedCallback += (float w, float h) =>
                {
                    this._forceTimerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                    this._forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    this._forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y, -1);
                };
                this._forceTimerGfx.item.onLayerChangedCallback += (GameObject Obj, int previousLayer) =>
                {
                    this._forceTimerGfx.item.layer = Obj.layer;
                };

                this._forceTimerGfx.item.onTransparencyCallback += (float transparency) =>
                {
                    this._forceTimerGfx.item.transparency = transparency;
                };
                this._forceTimerGfx.item.layer = this._lockGfx.item.layer;

                this._forceTimerGfx.label = this._lockGfx.baseItemRow.label;

                this._forceTimerGfx.onBackCallback = (syvelinIGui3dEveForceTimerProController sender) =>
                {
                    if (forceTimerTmp != null)
                    {
                        // Merges the edits into the last reply. If it holds rows for components A
                        // and B and this lock is B, the B rows are removed, the editor's rows are
                        // appended, and the full A plus new B list is sent as "set".
                        forceTimerTmp.RemoveAll(x => x.ComponentID == nodeBase.reference);

                        List<ForceTimerModel> array = sender.GetData();
                        forceTimerTmp.AddRange(array);
                        string value = ForceTimerModel.ToJSON(forceTimerTmp);

                        Dictionary<string, string> paramsDict = new Dictionary<string, string>();
                        paramsDict.Add("set", value);

                        LogicDataTunnelProtocol setData = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.ForceTimer,
                                                                                    ELogicDataTunnelCommandType.Request,
                                                                                    msUtility.InstanceID(),
                                                                                    LogicDataTunnelProtocol.EVELogicID,
                                                                                    _lockNode.reference,
                                                                                    paramsDict);

                        msUtility.logicDataTunnelManager().SendMessage(setData);
                    }

                    // The editor is destroyed and its tunnel handler removed whether or not
                    // anything was sent.
                    GameObject.Destroy(this._forceTimerGfx.item.gameObject);
                    this._forceTimerGfx = null;

                    _lockNode.scene.logicDataTunnel.onValueChangeCallback -= onForceTimerLogicDataMessage;
                };


                // Adds an empty start/end-date row with a cloned lock that shows the node's
                // current value: 1 is on, anything else off.
                this._forceTimerGfx.onAddCallback = (sender) =>
                    {
                        syvelinIGui3dEveRowForceTimerProController fer = this._forceTimerGfx.addEvent(syvelin.Eden.SceneGraph.EForceTimerRowStyle.StartEndDate);

                        var lockGfx = this.CloneComponent();
                        lockGfx.SetValue(this._lockNode.value == 1 ? true : false);

                        fer.AddComponent(lockGfx, this.nodeBase.reference);
                        fer.Update();
                    };

                // Back merges into the list of this editor's own reply only.
                forceTimerTmp = null;
                // Subscribes before the get request so the reply can fill the editor and set
                // forceTimerTmp.
                _lockNode.scene.logicDataTunnel.onValueChangeCallback += onForceTimerLogicDataMessage;
                Dictionary<string, string> paramsDic = new Dictionary<string, string>();
                paramsDic.Add("get", "");

                LogicDataTunnelProtocol getData = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.ForceTimer,
                                                                            ELogicDataTunnelCommandType.Request,
                                                                            msUtility.InstanceID(),
                                                                            LogicDataTunnelProtocol.EVELogicID,
                                                                            _lockNode.reference,
                                                                            paramsDic);

                msUtility.logicDataTunnelManager().SendMessage(getData);

                break;

            // Same flow as ForceTimer, but it uses the TimerCalendar plugin and StartDate rows. It
            // shares _forceTimerGfx and forceTimerTmp with that mode.
            case EEditMode.TimerCalendar:
                this._forceTimerGfx = msFactory.CreateForceTimer("_timerCalendar");
                this._forceTimerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                this._forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                this._forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y, -1);
                this._forceTimerGfx.item.onScreenChangedCallback += (float w, float h) =>
                {
                    this._forceTimerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                    this._forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    this._forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y, -1);
                };
                this._forceTimerGfx.item.onLayerChangedCallback += (GameObject Obj, int previousLayer) =>
                {
                    this._forceTimerGfx.item.layer = Obj.layer;
                };

                this._forceTimerGfx.item.onTransparencyCallback += (float transparency) =>
                {
                    this._forceTimerGfx.item.transparency = transparency;
                };
                this._forceTimerGfx.item.layer = this._lockGfx.item.layer;

                this._forceTimerGfx.label = this._lockGfx.baseItemRow.label;

                this._forceTimerGfx.onBackCallback = (syvelinIGui3dEveForceTimerProController sender) =>
                {
                    if (forceTimerTmp != null)
                    {
                        forceTimerTmp.RemoveAll(x => x.ComponentID == nodeBase.reference);

                        List<ForceTimerModel> array = sender.GetData();
                        forceTimerTmp.AddRange(array);
                        string value = ForceTimerModel.ToJSON(forceTimerTmp);

                        Dictionary<string, string> paramsDict = new Dictionary<string, string>();
                        paramsDict.Add("set", value);

                        LogicDataTunnelProtocol setData = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.TimerCalendar,
                                                                                    ELogicDataTunnelCommandType.Request,
                                                                                    msUtility.InstanceID(),
                                                                                    LogicDataTunnelProtocol.EVELogicID,
                                                                                    _lockNode.reference,
                                                                                    paramsDict);

                        msUtility.logicDataTunnelManager().SendMessage(setData);
                    }

                    GameObject.Destroy(this._forceTimerGfx.item.gameObject);
                    this._forceTimerGfx = null;

                    _lockNode.scene.logicDataTunnel.onValueChangeCallback -= onTimerCalendarLogicDataMessage;
                };


                this._forceTimerGfx.onAddCallback = (sender) =>
                {
                    syvelinIGui3dEveRowForceTimerProController fer = this._forceTimerGfx.addEvent(syvelin.Eden.SceneGraph.EForceTimerRowStyle.StartDate);

                    var lockGfx = this.CloneComponent();
                    lockGfx.SetValue(this._lockNode.value == 1 ? true : false);

                    fer.AddComponent(lockGfx, this.nodeBase.reference);
                    fer.Update();
                };

                // Back merges into the list of this editor's own reply only.
                forceTimerTmp = null;
                _lockNode.scene.logicDataTunnel.onValueChangeCallback += onTimerCalendarLogicDataMessage;
                Dictionary<string, string> paramsDic2 = new Dictionary<string, string>();
                paramsDic2.Add("get", "");

                LogicDataTunnelProtocol getData2 = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.TimerCalendar,
                                                                            ELogicDataTunnelCommandType.Request,
                                                                            msUtility.InstanceID(),
                                                                            LogicDataTunnelProtocol.EVELogicID,
                                                                            _lockNode.reference,
                                                                            paramsDic2);

                msUtility.logicDataTunnelManager().SendMessage(getData2);
                break;

            // These modes open no editor on click.
            case EEditMode.Info : break;
            case EEditMode.Normal: break;
            case EEditMode.Recording: break;
            case EEditMode.Zwave: break;
        }
    }

    /// <summary>
    /// Keeps the row's timed marker current, and shows the open editor's feedback bar while the
    /// node waits for a reply about this timer.
    /// </summary>
    void onTimerChange(syvelin.Eden.SceneGraph.Base sender, syvelin.Eden.SceneWeekTimer oTimer, EChanger eChanger)
    {
        this._lockGfx.baseItemRow.isTimed = _lockNode.isTimed;

        if (this._timerGfx != null)
        {
            this._timerGfx.isFeedbackBarVisible = sender.IsWaitingTimerResponse(oTimer);
        }

        switch (eChanger)
        {
            case EChanger.Scene:
                {
                    // A scene-side change rebuilds the working copy and, if the editor is open,
                    // redraws its events from the new data.
                    timers = new SceneWeekTimerCollection(sender.GetTimers());
                    if (_timerGfx != null)
                    {
                        this._timerGfx.RemoveAllEvents();
                        this._timerGfx.DispatchEvents();
                        this._timerGfx.Update();
                    }
                }
                break;

            case EChanger.Model:
                {
                    // A model-side change is sent to the client controller.
                    this.Eve.DispatchTimer(oTimer);
                } break;
        }
    }

    /// <summary>
    /// Builds a display-only copy of the row with the same label, icon, value and password, drawn
    /// in summary style without a background. No callbacks are attached, so toggling the copy does
    /// not change the node.
    /// </summary>
    syvelinIGui3dEveRowLockProController CloneComponent()
    {
        syvelinIGui3dEveRowLockProController row = msFactory.CreateLock(this._lockGfx.baseItemRow.label);
        row.SetIcon(_lockGfx.GetIcon());
        row.SetValue(_lockGfx.GetValue());
        row.baseItemRow.withoutBackground = true;
        row.password = _lockGfx.password;
        row.item.eVisualStyle = syvelinGui3dItem.EVisualStyle.SummaryStyle;
        return row;
    }

    void onChangeEditMode(EEditMode mode)
    {
        // The confirm bar is hidden on every mode change; only Favorites may turn it back on.
        if (this._lockGfx != null)
            this._lockGfx.baseItemRow.isConfirmActionBarVisible = false;

        switch (mode)
        {
            // Zwave and any other unlisted mode leave isTimerMode as it was.
            case EEditMode.Info: if (this._lockGfx != null) this._lockGfx.isTimerMode = false; break;
            case EEditMode.Normal: if (this._lockGfx != null) this._lockGfx.isTimerMode = false; break;
            case EEditMode.Recording: if (this._lockGfx != null) this._lockGfx.isTimerMode = false; break;
            case EEditMode.Timer:
            case EEditMode.EditUI: 
            case EEditMode.ForceTimer:
            case EEditMode.TimerCalendar:
                if (this._lockGfx != null) this._lockGfx.isTimerMode = true; break;
            case EEditMode.Favorites:
                {
                    if (this._lockGfx != null)
                    {
                        this._lockGfx.isTimerMode = true;

                        // The bar shows when this lock's reference appears in the current
                        // favourite node's list. For example, a list with the references of two
                        // other components and this one shows it.
                        if (this._msSceneController != null &&
                            this._msSceneController.currentFavoriteNode != null &&
                            this._msSceneController.currentFavoriteNode.favoriteList != null)
                            this._lockGfx.baseItemRow.isConfirmActionBarVisible = this._msSceneController.currentFavoriteNode.favoriteList.Where(x => x.reference == this._lockNode.reference).Count() > 0;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Only scene-side updates apply. The info value becomes the row password as is, without
    /// hashing, matching the constructor's dynamic path.
    /// </summary>
    void onPasswordChange(syvelin.Eden.SceneGraph.Base sender, EChanger eChanger)
    {
        syvelin.Eden.SceneGraph.Info oInfo = sender as syvelin.Eden.SceneGraph.Info;

        switch (eChanger)
        {
            case EChanger.Model: break;
            case EChanger.Scene:
                {
                    if (oInfo != null)
                    this._lockGfx.password = oInfo.value;
                } break;
        }
    }
    #endregion

    /// <summary>
    /// False once Destroy has run, or when the controller was built without a node, row or client
    /// controller.
    /// </summary>
    bool isValid()
    {
        return this._lockGfx != null
            && this._eve != null
            && this._lockNode != null;
    }

    /// <summary>
    /// Every tunnel message reaches this handler, so only Timer responses for this lock that carry
    /// days_get are used.
    /// </summary>
    void onCalendarDaysLogicDataMessage(syvelin.Eden.SceneGraph.Base sender_base, EChanger eChanger)
    {
        switch (eChanger)
        {
            case EChanger.Scene:
                LogicDataTunnelProtocol protocol = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(sender_base.scene.logicDataTunnel.json, msUtility.InstanceID());

                if (protocol != null &&
                    protocol.componentReference == this._lockNode.reference &&
                    protocol.plugin == ELogicDataTunnelPluginType.Timer &&
                    protocol.command == ELogicDataTunnelCommandType.Response &&
                    protocol.parameters.ContainsKey("days_get"))
                {
                    DateTime[] dateArray = new DateTime[0];
                    // The parameter is Base64-decoded first; an empty result leaves the calendar
                    // untouched.
                    string base64 = LogicDataTunnelProtocol.DecodeBase64(protocol.parameters["days_get"]);
                    if (!string.IsNullOrEmpty(base64))
                    {
                        List<object> data = syvelin.syvelinJson.ParseAsArray(base64);
                        if (data != null)
                        {
                            // Grows the array by one slot per item. An unparsable string still
                            // takes a slot, and TryParse leaves it holding default(DateTime).
                            foreach (string d in data)
                            {
                                Array.Resize(ref dateArray, dateArray.Length + 1);
                                DateTime.TryParse(d, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateArray[dateArray.Length - 1]);
                            }
                        }
                        if (this._timerGfx != null)
                            this._timerGfx.selectedDateInCalendar = dateArray;


                        syvelin.Console.WriteLine("TIMER DAYS ARRIVED");
                    }
                }
                break;

            case EChanger.Model:
                break;
        }
    }

    /// <summary>
    /// Keeps only ForceTimer responses for this lock that carry "get". The full decoded list is
    /// kept for Back to merge into, even when the editor is already closed.
    /// </summary>
    void onForceTimerLogicDataMessage(syvelin.Eden.SceneGraph.Base sender_base, EChanger eChanger)
    {
        switch (eChanger)
        {
            case EChanger.Scene:
                LogicDataTunnelProtocol protocol = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(sender_base.scene.logicDataTunnel.json, msUtility.InstanceID());

                if (protocol != null &&
                    protocol.componentReference == this._lockNode.reference &&
                    protocol.plugin == ELogicDataTunnelPluginType.ForceTimer &&
                    protocol.command == ELogicDataTunnelCommandType.Response &&
                    protocol.parameters.ContainsKey("get"))
                {
                    List<ForceTimerModel> array = ForceTimerModel.FromJSON(LogicDataTunnelProtocol.DecodeBase64(protocol.parameters["get"]));
                    this.forceTimerTmp = array;

                    syvelin.Console.WriteLine("DATA ARRIVED");

                    if (this._forceTimerGfx != null)
                    {

                        // Clears the list first, then shows only the rows whose ComponentID
                        // matches this lock, each with a cloned lock set on for value "1" and off
                        // otherwise.
                        this._forceTimerGfx.removeAllItemToList();

                        foreach (ForceTimerModel row in array)
                        {
                            Debug.Log("row.ComponentID-->" + row.ComponentID);
                            if (row.ComponentID == this.nodeBase.reference)
                            {
                                syvelinIGui3dEveRowForceTimerProController fer = this._forceTimerGfx.addEvent(syvelin.Eden.SceneGraph.EForceTimerRowStyle.StartEndDate);

                                var lockGfx = this.CloneComponent();
                                lockGfx.SetValue(row.Value == "1" ? true : false);

                                fer.startDateTime = row.StartDate;
                                fer.endDateTime = row.EndDate;
                                fer.uiStyle = EForceTimerRowStyle.StartEndDate;


                                fer.AddComponent(lockGfx, this.nodeBase.reference);
                                fer.Update();
                            }
                        }
                    }
                }
                break;

            case EChanger.Model:
                break;
        }
    }

    /// <summary>
    /// Counterpart of the force-timer handler for the TimerCalendar plugin. It also stores the
    /// whole list and rebuilds the rows that match this lock.
    /// </summary>
    void onTimerCalendarLogicDataMessage(syvelin.Eden.SceneGraph.Base sender_base, EChanger eChanger)
    {
        switch (eChanger)
        {
            case EChanger.Scene:
                LogicDataTunnelProtocol protocol = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(sender_base.scene.logicDataTunnel.json, msUtility.InstanceID());

                if (protocol != null &&
                    protocol.componentReference == this._lockNode.reference &&
                    protocol.plugin == ELogicDataTunnelPluginType.TimerCalendar &&
                    protocol.command == ELogicDataTunnelCommandType.Response &&
                    protocol.parameters.ContainsKey("get"))
                {
                    List<ForceTimerModel> array = ForceTimerModel.FromJSON(LogicDataTunnelProtocol.DecodeBase64(protocol.parameters["get"]));
                    this.forceTimerTmp = array;

                    syvelin.Console.WriteLine("DATA ARRIVED");

                    if (this._forceTimerGfx != null)
                    {

                        this._forceTimerGfx.removeAllItemToList();

                        foreach (ForceTimerModel row in array)
                        {
                            Debug.Log("row.ComponentID-->" + row.ComponentID);
                            if (row.ComponentID == this.nodeBase.reference)
                            {
                                syvelinIGui3dEveRowForceTimerProController fer = this._forceTimerGfx.addEvent(syvelin.Eden.SceneGraph.EForceTimerRowStyle.StartEndDate);

                                var lockGfx = this.CloneComponent();
                                lockGfx.SetValue(row.Value == "1" ? true : false);

                                fer.startDateTime = row.StartDate;
                                fer.endDateTime = row.EndDate;
                                // After each row is created, its style is switched to StartDate,
                                // so the timer-calendar rows show only a start date.
                                fer.uiStyle = EForceTimerRowStyle.StartDate;

                                fer.AddComponent(lockGfx, this.nodeBase.reference);
                                fer.Update();
                            }
                        }
                    }
                }
                break;

            case EChanger.Model:
                break;
        }
    }
}
