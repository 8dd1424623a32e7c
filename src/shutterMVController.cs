/*
 * Binds one shutter node of the scene graph to its on-screen row. The node's Close, Stop and Open
 * values map to row values 1, 2 and 3 in both directions, and node callbacks keep the row's hide,
 * disable, bold, timed and feedback-bar state in sync. A click on the row opens an editor chosen
 * by the global edit mode: a weekly timer editor, the UI editor, a favorites action, a force-timer
 * list or a calendar-timer list. The weekly editor edits a working copy of the node's week timers
 * and pushes each change back with SetTimer. The two list editors load and save their data as
 * request and response messages on the scene's logic data tunnel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using syvelin.Eden;
using syvelin.Eden.SceneGraph;
using SceneGraph = syvelin.Eden.SceneGraph;
using System.Globalization;

/// <summary>
/// Controller for one shutter row, holding the node, the eve client and the row view. Destroy must
/// be called to detach every callback that the constructor and any open editor attached.
/// </summary>
public class shutterMVController : IBaseMVController
{
	/// <summary>
	/// The scene graph node whose value and timers this controller shows and edits; null after
	/// Destroy.
	/// </summary>
	private SceneGraph.Shutter _shutterNode;
	/// <summary>
	/// Receives the node values and timers whose change is marked Model, so they can be dispatched.
	/// </summary>
	private IEveClientController _eve;
	/// <summary>
	/// The visible row; its integer value is 1 for Close, 2 for Stop and 3 for Open.
	/// </summary>
	private syvelinIGui3dEveRowShutterProController _shutterGfx;

    /// <summary>
    /// Non-null only while the weekly timer editor is open; its Back callback and Destroy both
    /// destroy the view and reset this to null.
    /// </summary>
    private syvelinIGui3dEveTimerProController _timerGfx;
    /// <summary>
    /// Shared by the ForceTimer and TimerCalendar editors, so at most one of the two lists is
    /// tracked at a time; reset to null on Back or Destroy.
    /// </summary>
    private syvelinIGui3dEveForceTimerProController _forceTimerGfx;
    /// <summary>
    /// Working copy of the node's week timers, rebuilt when the timer editor opens and on every
    /// SelfRelated timer change; editor callbacks look up a timer in it by the editor's current
    /// index.
    /// </summary>
    private SceneWeekTimerCollection timers;

    /// <summary>
    /// Optional scene controller. Without it the Favorites action does nothing and removing the
    /// node in EditUI mode skips the refresh.
    /// </summary>
    private msSceneController _msSceneController;
	public SceneGraph.Shutter ShutterNode
	{
		get
		{
			return _shutterNode;
		}
	}
	
	public IEveClientController Eve
	{
		get
		{
			return _eve;
		}
	}
	public syvelinIGui3dEveRowShutterProController ShutterGfx
	{
		get
		{
			return _shutterGfx;
		}
	}

	/// <summary>
	/// Exposes the same row object through its base controller type.
	/// </summary>
	public syvelinIGui3dBaseController baseGfx {
		get { return _shutterGfx; }
	}
	
	/// <summary>
	/// Falls back to the string "-1" when no node is bound, for example after Destroy.
	/// </summary>
	public string referenceID
	{
		get {
			if (_shutterNode != null)
				return _shutterNode.reference;
			return "-1";
		}
	}

	public SceneGraph.Base nodeBase
	{
		get { return _shutterNode; }
	}

	/// <summary>
	/// Holds the whole decoded list from the last "get" reply, with entries for every component and
	/// not only this one. The editor sets it to null when it opens, so Back sends nothing until a
	/// reply has arrived.
	/// </summary>
	private List<ForceTimerModel> forceTimerTmp = new List<ForceTimerModel>();

	/// <summary>
	/// The row view is first synced from the node, and then the callbacks are attached in both
	/// directions. A null node or view skips all of this except the edit-mode subscription.
	/// </summary>
	public shutterMVController(SceneGraph.Shutter shutterNode, IEveClientController eve, syvelinIGui3dEveRowShutterProController shutterGfx, msSceneController msSceneController = null)
	{
		_shutterNode = shutterNode;
		_eve = eve;
		_shutterGfx = shutterGfx;
        this._msSceneController = msSceneController;

		// Applies the current mode once, so the row starts in the right timer mode, then follows
		// later changes; Destroy removes this subscription.
		this.onChangeEditMode(msUtility.editMode);
		msUtility.onChangeEditMode += this.onChangeEditMode;

        // Bold text, the feedback bar and the timed flag are copied once here; after that, node
        // callbacks keep them current.
        if (_shutterNode != null && _shutterGfx != null)
		{
			_shutterGfx.baseItemRow.boldText = _shutterNode.boldText;
			
			_shutterGfx.isFeedbackBarVisible = _shutterNode.isWaitingResponse;

			_shutterNode.onGuiBehaviourChangeCallback += onGuiBehaviourChangeCallback;
			
			_shutterNode.onValueChangeCallback += onValueChangeCallback;
			_shutterGfx.baseItemRow.isTimed = _shutterNode.isTimed;
			
			// Maps the node value to the row value: Close gives 1, Stop gives 2, Open gives 3. Any
			// other node value leaves the row's value as it was.
			if (_shutterNode.value == SceneGraph.EShutterValue.Close)
			{
				_shutterGfx.SetValue(1);
			}
			else if (_shutterNode.value == SceneGraph.EShutterValue.Open)
			{
				_shutterGfx.SetValue(3);
			}
			else if (_shutterNode.value == SceneGraph.EShutterValue.Stop)
			{
				_shutterGfx.SetValue(2);
			}
			
			// User input goes the other way: row value 1 sets Close, 2 sets Stop and 3 sets Open
			// on the node, and any other value is ignored.
			_shutterGfx.onValueChangeCallback += delegate(syvelinIGui3dEveRowShutterProController sender) {
				int value = sender.GetValue();
				if (value == 1)
					_shutterNode.SetValue(SceneGraph.EShutterValue.Close);
				else if (value == 2)
					_shutterNode.SetValue(SceneGraph.EShutterValue.Stop);
				else if (value == 3)
					_shutterNode.SetValue(SceneGraph.EShutterValue.Open);
			};
			
			// A click on the row opens the editor that the current edit mode selects.
			_shutterGfx.onClickComponentCallback += onBuildOptions;

			_shutterNode.onTimerChangeCallback += onTimerChange;

			// Runs after the subscriptions, so any gui-behaviour callback it raises already
			// reaches this controller and sets the initial hide and disable state.
			_shutterNode.ComputeGuiBehaviour();
		}
	}
	
	/// <summary>
	/// Detaches in the reverse direction of the constructor and of any open editor, then clears the
	/// fields so isValid turns false.
	/// </summary>
	public void Destroy()
	{
		msUtility.onChangeEditMode -= this.onChangeEditMode;

        if (_shutterNode != null)
		{
			_shutterNode.onValueChangeCallback -= onValueChangeCallback;
			_shutterNode.onGuiBehaviourChangeCallback -= onGuiBehaviourChangeCallback;
			_shutterNode.onTimerChangeCallback -= onTimerChange;
		}

        // The calendar-days handler is only subscribed while the weekly timer editor is open, so
        // it is removed together with that view.
        if (_timerGfx != null)
        {
            _shutterNode.scene.logicDataTunnel.onValueChangeCallback -= onCalendarDaysLogicDataMessage;
            GameObject.Destroy(_timerGfx.item.gameObject);
            _timerGfx = null;
        }

        // Both tunnel handlers are removed because the shared force-timer view may belong to
        // either the ForceTimer or the TimerCalendar editor. Removing a handler that was never
        // added has no effect on a C# event.
        if (_forceTimerGfx != null)
        {
            _shutterNode.scene.logicDataTunnel.onValueChangeCallback -= onForceTimerLogicDataMessage;
            _shutterNode.scene.logicDataTunnel.onValueChangeCallback -= onTimerCalendarLogicDataMessage;
            GameObject.Destroy(_forceTimerGfx.item.gameObject);
            _forceTimerGfx = null;
        }

        _eve = null;

		_shutterNode = null;
		_shutterGfx = null;
	}
	
	/// <summary>
	/// Forwards the per-frame presentation update to the row, if there is one.
	/// </summary>
	public void UpdatePresentation()
	{
		if (_shutterGfx != null)
			_shutterGfx.Update();
	}
	
	/// <summary>
	/// The row is hidden when the node is hidden or when its view mode is Hidden, and it follows
	/// the node's disable flag.
	/// </summary>
	void onGuiBehaviourChangeCallback(SceneGraph.Base sender) {
		_shutterGfx.IsHide = sender.isHide || (sender.viewMode == SceneGraph.EComponentGuiViewMode.Hidden);
		_shutterGfx.IsDisable = sender.isDisable;
	}
	
	/// <summary>
	/// SelfRelated changes come from the node itself and only refresh the row. Model changes are
	/// sent on to the eve client.
	/// </summary>
	private void onValueChangeCallback(SceneGraph.Base sender, SceneGraph.EChanger eChanger)
	{
		// Ignores callbacks that arrive once any of the node, view or client has been cleared.
		if (!this.isValid())
			return;
		
		SceneGraph.Shutter node = sender as SceneGraph.Shutter;
		
		// Shows the feedback bar while the node waits for a response, and maps the value to 1, 2
		// or 3 as the constructor does.
		if (eChanger == SceneGraph.EChanger.SelfRelated)
		{
			_shutterGfx.isFeedbackBarVisible = node.isWaitingResponse;
			if (node.value == SceneGraph.EShutterValue.Close)
			{
				_shutterGfx.SetValue(1);
			}
			else if (node.value == SceneGraph.EShutterValue.Open)
			{
				_shutterGfx.SetValue(3);
			}
			else if (node.value == SceneGraph.EShutterValue.Stop)
			{
				_shutterGfx.SetValue(2);
			}
		}
		else if (eChanger == SceneGraph.EChanger.Model)
		{
			// The bar is switched on at once; a later SelfRelated callback sets it from
			// isWaitingResponse again.
			_eve.DispatchNodeValue(sender);
			_shutterGfx.isFeedbackBarVisible = true;
		}
	}
	
	/// <summary>
	/// Reads the global edit mode at click time. Modes without a case, such as Normal, do nothing
	/// on click.
	/// </summary>
	private void onBuildOptions()
	{
		EEditMode mode = msUtility.editMode;
		
		switch (mode)
		{
            case EEditMode.Timer:
                {
                    // Takes a fresh working copy of the node's week timers each time the editor
                    // opens.
                    this.timers = new SceneWeekTimerCollection(_shutterNode.GetTimers());

                    // The view's name is built from the row label, and the editor is sized to the
                    // whole app screen.
                    _timerGfx = msFactory.CreateTimer("_timer_" + this._shutterGfx.baseItemRow.label);
                    _timerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                    _timerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    // Pushes the editor to z of -1 in front of the scene, and the screen-change
                    // callback applies the same size, alignment and depth again.
                    _timerGfx.item.transform.localPosition = new Vector3(_timerGfx.item.transform.localPosition.x, _timerGfx.item.transform.localPosition.y, -1f);
                    _timerGfx.item.onScreenChangedCallback += delegate(float w, float h)
                    {
                        _timerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                        _timerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                        _timerGfx.item.transform.localPosition = new Vector3(_timerGfx.item.transform.localPosition.x, _timerGfx.item.transform.localPosition.y, -1f);
                    };
                    // Keeps the editor on the same layer and transparency as the object raising
                    // these callbacks.
                    _timerGfx.item.onLayerChangedCallback += delegate (GameObject Obj, int previousLayer)
                    {
                        _timerGfx.item.layer = Obj.layer;
                    };
                    _timerGfx.item.onTransparencyCallback += delegate (float transparency)
                    {
                        _timerGfx.item.transparency = transparency;
                    };
                    _timerGfx.item.layer = this._shutterGfx.item.layer;
                    _timerGfx.label = this._shutterGfx.baseItemRow.label;

                    // Events can carry a mode only when sunrise and sunset data is present.
                    _timerGfx.useModeInEvents = msUtility.isSunriseSunsetPresent;

                    // Adds one tab per week timer name in collection order. The editor's
                    // currentTimer index is later used directly with timers.GetTimerWeekByIndex,
                    // so the two orders must match. The first tab is then selected.
                    foreach (string k in _shutterNode.GetTimers().GetAllTimersWeekNames())
                        _timerGfx.AddTimer(k);
                    _timerGfx.currentTimer = 0;

                    // Fills the editor's event list for the selected day mask from the working
                    // copy. It is used for both day selection and day rebuild, so the list is
                    // refilled from timers whichever way the view asks. A currentTimer of -1 means
                    // no tab is selected.
                    syvelinGui3dEveTimerProControllerEvent clb = delegate (syvelinIGui3dEveTimerProController sender)
                    {
                        if (sender.currentTimer > -1)
                        {
                            var oTimer = timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (oTimer != null)
                            {
                                var events = oTimer.GetEventsByDaysMask((byte)sender.currentDayMask);
                                for (int i = 0; i < events.Count; i++)
                                {
                                    var __event = events[i];
                                    // Bits 0x01 to 0x40 of daysMask are Monday to Sunday, and bit
                                    // 0x80 marks the event enabled, so the last argument is true
                                    // when the event is disabled. For example, 0x85 is an enabled
                                    // event on Monday and Wednesday.
                                    var summary = sender.AddEvent((byte)__event.daysMask, __event.hour, __event.minutes, __event.mode, (__event.daysMask & 0x80) != 0x80);
                                    // Stores the model event on its summary, so later remove and
                                    // edit callbacks can find the exact event object again.
                                    sender.SetEventUserData(summary, __event);

                                    // The event value is stored as text and shown through a cloned
                                    // shutter component with that number as its row value.
                                    byte value = byte.Parse(__event.value);
                                    syvelinIGui3dEveRowShutterProController nodeComponent = this.CloneComponent();
                                    nodeComponent.SetValue((int)value);

                                    summary.AddComponent(nodeComponent);
                                    summary.Update();
                                }
                            }
                        }
                    };

                    _timerGfx.onDayCallback += clb;
                    _timerGfx.onDayRebuildCallback += clb;

                    // Called when the user creates an event. It adds the event to the selected
                    // week timer with value "0" and sends the whole timer to the node.
                    _timerGfx.onCreateEventSummary += delegate (syvelinIGui3dEveTimerProController sender, syvelinIGui3dEveEventSummaryProController summary)
                    {
                        if (sender.currentTimer > -1)
                        {
                            // Starts from the summary's day bits and sets 0x80 only when the
                            // summary is enabled. For example, Tuesday enabled gives 0x02 | 0x80 =
                            // 0x82.
                            byte mask = (byte)summary.maskDays;
                            mask |= (byte)((summary.disable) ? 0 : 0x80);

                            var oTimer = this.timers.GetTimerWeekByIndex(sender.currentTimer);

                            if (oTimer != null)
                            {
                                var ev = oTimer.AddEvent(summary.hours, summary.minutes, 0, mask, summary.mode, "0");
                                sender.SetEventUserData(summary, ev);
                                _shutterNode.SetTimer(oTimer);
                            }
                        }
                    };

                    // Removes the model event bound to the summary and sends the updated week
                    // timer to the node. Summaries without bound data are ignored.
                    _timerGfx.onEventRemoveCallback += delegate (syvelinIGui3dEveTimerProController sender, syvelinIGui3dEveEventSummaryProController summary)
                    {
                        if (sender.currentTimer > -1)
                        {
                            var oTimer = this.timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (oTimer != null)
                            {
                                var _event = sender.GetEventUserData(summary) as SceneWeekTimer.Event;
                                if (_event != null)
                                {
                                    oTimer.RemoveEvent(_event);
                                    _shutterNode.SetTimer(oTimer);
                                }
                            }
                        }
                    };

                    // Each edit removes the old event and adds a replacement, then binds the new
                    // event to the summary, so the next callback finds it. Hours, minutes and days
                    // come from the editor, while the value is kept.
                    _timerGfx.onEventEditCallback += delegate (syvelinIGui3dEveTimerProController sender, syvelinIGui3dEventProController edit, syvelinIGui3dEveEventSummaryProController summary)
                    {
                        if (sender.currentTimer > -1)
                        {
                            // Clears or sets the enabled bit 0x80 on the edited day mask to match
                            // the summary's enabled state. For example, 0x03 with the summary
                            // enabled becomes 0x83.
                            int mask = edit.maskDays;
                            if (summary.disable)
                                mask &= ~(0x80);
                            else
                                mask |= 0x80;

                            var oTimer = this.timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (oTimer != null)
                            {
                                var oEvent = sender.GetEventUserData(summary) as SceneWeekTimer.Event;
                                if (oEvent != null)
                                {
                                    string val = oEvent.value;
                                    oTimer.RemoveEvent(oEvent);
                                    var ev = oTimer.AddEvent(edit.hours, edit.minutes, 0, (byte)mask, summary.mode, val);
                                    sender.SetEventUserData(summary, ev);
                                    _shutterNode.SetTimer(oTimer);
                                }
                            }
                        }
                    };

                    // A value edit keeps the old time and day mask, including its enabled bit, and
                    // replaces only the value with the summary's current one.
                    _timerGfx.onEventEditValueCallback += delegate (syvelinIGui3dEveTimerProController sender, syvelinIGui3dEveEventSummaryProController summary)
                    {
                        if (sender.currentTimer > -1)
                        {
                            var oTimer = this.timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (oTimer != null)
                            {
                                var oEvent = sender.GetEventUserData(summary) as SceneWeekTimer.Event;
                                if (oEvent != null)
                                {
                                    byte hours = oEvent.hour;
                                    byte minutes = oEvent.minutes;
                                    byte mask = oEvent.daysMask;
                                    oTimer.RemoveEvent(oEvent);
                                    var ev = oTimer.AddEvent(hours, minutes, 0, mask, summary.mode, summary.GetValue());
                                    sender.SetEventUserData(summary, ev);
                                    _shutterNode.SetTimer(oTimer);
                                }
                            }
                        }
                    };

                    // Turning an event on or off rebuilds its mask from the summary's days with
                    // 0x80 set only when enabled, and keeps the value.
                    _timerGfx.onEventStateCallback += delegate (syvelinIGui3dEveTimerProController sender, syvelinIGui3dEveEventSummaryProController summary)
                    {
                        if (sender.currentTimer > -1)
                        {
                            int mask = summary.maskDays;
                            if (summary.disable)
                                mask &= ~(0x80);
                            else
                                mask |= 0x80;

                            var oTimer = this.timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (oTimer != null)
                            {
                                var oEvent = sender.GetEventUserData(summary) as SceneWeekTimer.Event;
                                if (oEvent != null)
                                {
                                    string val = oEvent.value;
                                    oTimer.RemoveEvent(oEvent);
                                    var ev = oTimer.AddEvent(summary.hours, summary.minutes, 0, (byte)mask, summary.mode, val);
                                    sender.SetEventUserData(summary, ev);
                                    _shutterNode.SetTimer(oTimer);
                                }
                            }
                        }
                    };

                    // A mode change follows the same remove-and-add pattern, taking the summary's
                    // mode, time and days and keeping the old value.
                    _timerGfx.onEventModeCallback += delegate (syvelinIGui3dEveTimerProController sender, syvelinIGui3dEveEventSummaryProController summary)
                    {
                        if (sender.currentTimer > -1)
                        {
                            int mask = summary.maskDays;
                            if (summary.disable)
                                mask &= ~(0x80);
                            else
                                mask |= 0x80;

                            var oTimer = this.timers.GetTimerWeekByIndex(sender.currentTimer);
                            if (oTimer != null)
                            {
                                var oEvent = sender.GetEventUserData(summary) as SceneWeekTimer.Event;
                                if (oEvent != null)
                                {
                                    string val = oEvent.value;
                                    oTimer.RemoveEvent(oEvent);
                                    var ev = oTimer.AddEvent(summary.hours, summary.minutes, 0, (byte)mask, summary.mode, val);
                                    sender.SetEventUserData(summary, ev);
                                    _shutterNode.SetTimer(oTimer);
                                }
                            }
                        }
                    };

                    // Back tears the editor down in the same way Destroy does: unsubscribe,
                    // destroy the object, clear the field.
                    _timerGfx.onBackCallback = delegate (syvelinIGui3dEveTimerProController sender)
                    {
                        _shutterNode.scene.logicDataTunnel.onValueChangeCallback -= onCalendarDaysLogicDataMessage;
                        GameObject.Destroy(_timerGfx.item.gameObject);
                        _timerGfx = null;
                    };

                    // Sends the days selected in the calendar as a "days_set" timer request for
                    // this node.
                    _timerGfx.onCalendarDaysChangeCallback += delegate (syvelinIGui3dEveTimerProController sender)
                    {
                        DateTime[] days = sender.selectedDateInCalendar;
                        // Builds a JSON array of quoted invariant-culture dates. With two days it
                        // gives ["d1","d2"]; the trailing comma is cut only when at least one day
                        // was added, so no days gives [].
                        string jsonDays = "[";
                        foreach (DateTime day in days)
                        {
                            jsonDays += "\"" + day.ToString(CultureInfo.InvariantCulture) + "\",";
                        }
                        if (days != null && days.Length > 0)
                            jsonDays = jsonDays.Substring(0, jsonDays.Length - 1);
                        jsonDays += "]";
                        Dictionary<string, string> jsonObj = new Dictionary<string, string>();
                        jsonObj.Add("days_set", jsonDays);
                        LogicDataTunnelProtocol eve = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.Timer, ELogicDataTunnelCommandType.Request, msUtility.InstanceID(), LogicDataTunnelProtocol.EVELogicID, _shutterNode.reference, jsonObj);
                        msUtility.logicDataTunnelManager().SendMessage(eve);
                    };

                    // A separate event editor is created, set inactive and handed to the timer
                    // editor, which uses it to edit single events.
                    var _oEventGfx = syvelin.Unity.Gui.System.CreateEvent();
                    _oEventGfx.onBackCallback += (syvelinIGui3dEventProController senders) =>
                    {
                        // Both Back and Delete only hide the event editor; the timer editor's own
                        // callbacks apply any change to the model.
                        int mask = senders.maskDays;
                        string days = "";
                        if ((mask & 0x01) == 0x01) days += "MO ";
                        if ((mask & 0x02) == 0x02) days += "TU ";
                        if ((mask & 0x04) == 0x04) days += "WE ";
                        if ((mask & 0x08) == 0x08) days += "TH ";
                        if ((mask & 0x10) == 0x10) days += "FR ";
                        if ((mask & 0x20) == 0x20) days += "SA ";
                        if ((mask & 0x40) == 0x40) days += "SU ";

                        _oEventGfx.item.Show(false, true, 0, true);
                    };
                    _oEventGfx.onDeleteCallback += (syvelinIGui3dEventProController senders) => {
                        _oEventGfx.item.Show(false, true, 0, true);
                    };

                    // Sized to the camera's world width and the app height, and placed 0.1 in z in
                    // front of the timer editor so the two never share a depth. The screen-change
                    // callback repeats this.
                    _oEventGfx.item.size = new Vector3(syvelin.Unity.Gui.System.mainCamera.worldViewDelta.x, msScreen.AppHeight);
                    _oEventGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    _oEventGfx.item.transform.localPosition = new Vector3(_oEventGfx.item.transform.localPosition.x, _oEventGfx.item.transform.localPosition.y, _timerGfx.item.transform.localPosition.z - 0.1f);
                    _oEventGfx.item.onScreenChangedCallback = (float w, float h) =>
                    {
                        _oEventGfx.item.size = new Vector3(syvelin.Unity.Gui.System.mainCamera.worldViewDelta.x, msScreen.AppHeight);
                        _oEventGfx.item.AlignToScreen(msScreen.AlignmentMode);
                        _oEventGfx.item.transform.localPosition = new Vector3(_oEventGfx.item.transform.localPosition.x, _oEventGfx.item.transform.localPosition.y, _timerGfx.item.transform.localPosition.z - 0.1f);
                    };

                    _oEventGfx.item.isActive = false;
                    this._timerGfx.SetEventController(_oEventGfx);
                    _oEventGfx.Update();

                    // Selects today, clears the list and asks the view to dispatch its events,
                    // which refills the list through the day callbacks.
                    _timerGfx.SelectToday();
                    _timerGfx.RemoveAllEvents();
                    _timerGfx.DispatchEvents();
                    _timerGfx.Update();

                    // Subscribes to tunnel replies before sending the "days_get" request; the
                    // reply is handled in onCalendarDaysLogicDataMessage.
                    _shutterNode.scene.logicDataTunnel.onValueChangeCallback += onCalendarDaysLogicDataMessage;
                    Dictionary<string, string> jsonObj2 = new Dictionary<string, string>();
                    jsonObj2.Add("days_get", "");
                    LogicDataTunnelProtocol eve2 = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.Timer, ELogicDataTunnelCommandType.Request, msUtility.InstanceID(), LogicDataTunnelProtocol.EVELogicID, _shutterNode.reference, jsonObj2);
                    msUtility.logicDataTunnelManager().SendMessage(eve2);
                } break;

			// Opens the UI editor for this node. Its remove action detaches the node from its
			// parent and refreshes the current scene node when a scene controller is present.
			case EEditMode.EditUI:
				{
					editUIMVController eUIcontroller = new editUIMVController(_shutterNode, _shutterGfx, true);
					eUIcontroller.onRemoveClicked = delegate (editUIMVController sender)
					{
						_shutterNode.parent.RemoveChild(_shutterNode);
						if (_msSceneController != null)
						{
							_msSceneController.RefreshCurrentNode();
						}
					};
				}
				break;
				
			// Adds this node to the current favorites node and shows the confirm bar that
			// onChangeEditMode cleared.
			case EEditMode.Favorites:
				{
					if (_msSceneController == null) break;
					_msSceneController.AddFavoriteToCurrentNode(_shutterNode);
					_shutterGfx.baseItemRow.isConfirmActionBarVisible = true;
				}
				break;

            // Opens the force-timer list with start and end dates. The list is loaded by a "get"
            // request and saved on Back by a "set" request, both using the ForceTimer plugin type.
            case EEditMode.ForceTimer:
                {
                    _forceTimerGfx = msFactory.CreateForceTimer("_forceTimer");
                    _forceTimerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                    _forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    _forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y, -1f);
                    _forceTimerGfx.item.onScreenChangedCallback += delegate (float w, float h)
                    {
                        _forceTimerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                        _forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                        _forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y, -1f);
                    };
                    _forceTimerGfx.item.onLayerChangedCallback += delegate (GameObject Obj, int previousLayer)
                    {
                        _forceTimerGfx.item.layer = Obj.layer;
                    };
                    _forceTimerGfx.item.onTransparencyCallback += delegate (float transparency)
                    {
                        _forceTimerGfx.item.transparency = transparency;
                    };
                    _forceTimerGfx.item.layer = this._shutterGfx.item.layer;
                    _forceTimerGfx.label = this._shutterGfx.baseItemRow.label;
                    // On Back, the whole fetched list is sent back with only this node's entries
                    // replaced. For example, fetched {A1, B1} with B as this node and editor rows
                    // {B2, B3} sends {A1, B2, B3}.
                    _forceTimerGfx.onBackCallback = delegate (syvelinIGui3dEveForceTimerProController sender)
                    {
                        if (forceTimerTmp != null)
                        {
                            // Removes the old entries for this node before appending the editor's
                            // rows, so entries are not duplicated.
                            forceTimerTmp.RemoveAll(x => x.ComponentID == nodeBase.reference);

                            List<ForceTimerModel> receivedData = sender.GetData();
                            forceTimerTmp.AddRange(receivedData);

                            string data = ForceTimerModel.ToJSON(forceTimerTmp);

                            Dictionary<string, string> jsonObj = new Dictionary<string, string>();
                            jsonObj.Add("set", data);
                            LogicDataTunnelProtocol eve = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.ForceTimer, ELogicDataTunnelCommandType.Request, msUtility.InstanceID(), LogicDataTunnelProtocol.EVELogicID, _shutterNode.reference, jsonObj);
                            msUtility.logicDataTunnelManager().SendMessage(eve);
                        }

                        GameObject.Destroy(_forceTimerGfx.item.gameObject);
                        _forceTimerGfx = null;
                        _shutterNode.scene.logicDataTunnel.onValueChangeCallback -= onForceTimerLogicDataMessage;
                    };

                    // A new row gets a cloned shutter component preset to the node's current
                    // value, mapped to 1, 2 or 3.
                    _forceTimerGfx.onAddCallback = delegate (syvelinIGui3dEveForceTimerProController sender)
                    {
                        syvelinIGui3dEveRowForceTimerProController row = _forceTimerGfx.addEvent(EForceTimerRowStyle.StartEndDate);
                        syvelinIGui3dEveRowShutterProController nodeComponent = CloneComponent();
                        if (_shutterNode.value == SceneGraph.EShutterValue.Close)
                        {
                            nodeComponent.SetValue(1);
                        }
                        else if (_shutterNode.value == SceneGraph.EShutterValue.Open)
                        {
                            nodeComponent.SetValue(3);
                        }
                        else if (_shutterNode.value == SceneGraph.EShutterValue.Stop)
                        {
                            nodeComponent.SetValue(2);
                        }
                        row.AddComponent(nodeComponent, nodeBase.reference);
                        row.Update();
                    };

                    // Back merges into the list of this editor's own reply only.
                    forceTimerTmp = null;
                    // The reply to this "get" request arrives through
                    // onForceTimerLogicDataMessage, which fills forceTimerTmp and the list.
                    _shutterNode.scene.logicDataTunnel.onValueChangeCallback += onForceTimerLogicDataMessage;
                    Dictionary<string, string> jsonObj1 = new Dictionary<string, string>();
                    jsonObj1.Add("get", "");
                    LogicDataTunnelProtocol eve1 = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.ForceTimer, ELogicDataTunnelCommandType.Request, msUtility.InstanceID(), LogicDataTunnelProtocol.EVELogicID, _shutterNode.reference, jsonObj1);
                    msUtility.logicDataTunnelManager().SendMessage(eve1);
                } break;

            // Same flow as ForceTimer, but with the TimerCalendar plugin type, start-date-only
            // rows and its own reply handler.
            case EEditMode.TimerCalendar:
                {
                    _forceTimerGfx =    msFactory.CreateForceTimer("_timerCalendar");
                    _forceTimerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                    _forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    _forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y, -1f);
                    _forceTimerGfx.item.onScreenChangedCallback += delegate (float w, float h)
                    {
                        _forceTimerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                        _forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                        _forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y, -1f);
                    };
                    _forceTimerGfx.item.onLayerChangedCallback += delegate (GameObject Obj, int previousLayer)
                    {
                        _forceTimerGfx.item.layer = Obj.layer;
                    };
                    _forceTimerGfx.item.onTransparencyCallback += delegate (float transparency)
                    {
                        _forceTimerGfx.item.transparency = transparency;
                    };
                    _forceTimerGfx.item.layer = this._shutterGfx.item.layer;
                    _forceTimerGfx.label = this._shutterGfx.baseItemRow.label;
                    // Merges the editor's rows into the fetched calendar list by replacing this
                    // node's entries, then sends the whole list as "set".
                    _forceTimerGfx.onBackCallback = delegate (syvelinIGui3dEveForceTimerProController sender)
                    {
                        if (forceTimerTmp != null)
                        {
                            forceTimerTmp.RemoveAll(x => x.ComponentID == nodeBase.reference);

                            List<ForceTimerModel> receivedData = sender.GetData();
                            forceTimerTmp.AddRange(receivedData);

                            string data = ForceTimerModel.ToJSON(forceTimerTmp);

                            Dictionary<string, string> jsonObj = new Dictionary<string, string>();
                            jsonObj.Add("set", data);
                            LogicDataTunnelProtocol eve = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.TimerCalendar, ELogicDataTunnelCommandType.Request, msUtility.InstanceID(), LogicDataTunnelProtocol.EVELogicID, _shutterNode.reference, jsonObj);
                            msUtility.logicDataTunnelManager().SendMessage(eve);
                        }

                        GameObject.Destroy(_forceTimerGfx.item.gameObject);
                        _forceTimerGfx = null;
                        _shutterNode.scene.logicDataTunnel.onValueChangeCallback -= onTimerCalendarLogicDataMessage;
                    };

                    _forceTimerGfx.onAddCallback = delegate (syvelinIGui3dEveForceTimerProController sender)
                    {
                        // New rows here use the start-date-only style.
                        syvelinIGui3dEveRowForceTimerProController row = _forceTimerGfx.addEvent(EForceTimerRowStyle.StartDate);
                        syvelinIGui3dEveRowShutterProController nodeComponent = CloneComponent();
                        if (_shutterNode.value == SceneGraph.EShutterValue.Close)
                        {
                            nodeComponent.SetValue(1);
                        }
                        else if (_shutterNode.value == SceneGraph.EShutterValue.Open)
                        {
                            nodeComponent.SetValue(3);
                        }
                        else if (_shutterNode.value == SceneGraph.EShutterValue.Stop)
                        {
                            nodeComponent.SetValue(2);
                        }
                        row.AddComponent(nodeComponent, nodeBase.reference);
                        row.Update();
                    };

                    // Back merges into the list of this editor's own reply only.
                    forceTimerTmp = null;
                    // The reply is handled by onTimerCalendarLogicDataMessage, and the
                    // subscription is removed on Back or in Destroy.
                    _shutterNode.scene.logicDataTunnel.onValueChangeCallback += onTimerCalendarLogicDataMessage;
                    Dictionary<string, string> jsonObj1 = new Dictionary<string, string>();
                    jsonObj1.Add("get", "");
                    LogicDataTunnelProtocol eve1 = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.TimerCalendar, ELogicDataTunnelCommandType.Request, msUtility.InstanceID(), LogicDataTunnelProtocol.EVELogicID, _shutterNode.reference, jsonObj1);
                    msUtility.logicDataTunnelManager().SendMessage(eve1);
                }
                break;
        }
	}
	
	/// <summary>
	/// Runs when a week timer of the node changes. SelfRelated changes rebuild the working copy and
	/// refresh an open editor, while Model changes are dispatched to the eve client.
	/// </summary>
	private void onTimerChange(SceneGraph.Base sender, SceneWeekTimer oTimer, SceneGraph.EChanger eChanger)
	{
		// The row's timed flag and the editor's feedback bar follow the node, and the bar shows
		// while the node waits for this timer's response.
		_shutterGfx.baseItemRow.isTimed = _shutterNode.isTimed;
        if (_timerGfx != null)
        {
            _timerGfx.isFeedbackBarVisible = sender.IsWaitingTimerResponse(oTimer);
        }
		
		if (eChanger == SceneGraph.EChanger.SelfRelated)
		{
            // Replacing the working copy discards any previous copy, so an open editor then reads
            // the node's current timers.
            this.timers = new SceneWeekTimerCollection(sender.GetTimers());
            if (_timerGfx != null)
            {
                _timerGfx.RemoveAllEvents();
                _timerGfx.DispatchEvents();
                _timerGfx.Update();
            }
		}
		else if (eChanger == SceneGraph.EChanger.Model)
		{
			_eve.DispatchTimer(oTimer);
		}
	}
	
	/// <summary>
	/// Builds a small shutter row with the same label, icons and value as the main row, drawn in
	/// icon style without background. It is used inside timer events and force-timer rows.
	/// </summary>
	private syvelinIGui3dEveRowShutterProController CloneComponent()
	{
		syvelinIGui3dEveRowShutterProController nodeComponent = msFactory.CreateShutter(_shutterGfx.baseItemRow.label);
		int tempUpValue = _shutterGfx.GetValue();
		nodeComponent.SetIcons(_shutterGfx.arrowLeftIcon, _shutterGfx.handIcon, _shutterGfx.arrowRightIcon, _shutterGfx.GetValueAsEnum());
		nodeComponent.SetValue(_shutterGfx.GetValue());
		nodeComponent.baseItemRow.withoutBackground = true;
		nodeComponent.isTimerRow = true;
		nodeComponent.item.eVisualStyle = syvelinGui3dItem.EVisualStyle.IconStyle;
		return nodeComponent;
    }

    /// <summary>
    /// Called at construction and on every mode change. Editing modes put the row into timer mode,
    /// and the plain modes take it out of timer mode.
    /// </summary>
    void onChangeEditMode(EEditMode mode)
	{
		if (this._shutterGfx != null)
		{
			// The confirm bar is cleared on every mode change; only the Favorites case can show it
			// again.
			this._shutterGfx.baseItemRow.isConfirmActionBarVisible = false;
		}

        switch (mode)
		{
			case EEditMode.Normal:
            case EEditMode.Info:
            case EEditMode.Recording:
                if (this._shutterGfx != null)
                    this._shutterGfx.isTimerMode = false;
                break;
			case EEditMode.Timer:
			case EEditMode.EditUI:
            case EEditMode.ForceTimer:
            case EEditMode.TimerCalendar:
                if (this._shutterGfx != null)
                    this._shutterGfx.isTimerMode = true;
                break;
			// In Favorites mode, the confirm bar shows when the current favorite list already
			// holds an entry with this node's reference.
			case EEditMode.Favorites:
				{
					if (this._shutterGfx != null)
					{
						this._shutterGfx.isTimerMode = true;
						if (this._msSceneController != null && this._msSceneController.currentFavoriteNode != null)
						{
							if (this._msSceneController.currentFavoriteNode.favoriteList != null)
							{
								this._shutterGfx.baseItemRow.isConfirmActionBarVisible = this._msSceneController.currentFavoriteNode.favoriteList.Where(x => x.reference == this._shutterNode.reference).Count() > 0;
							}
						}
					}
				}
				break;
		}
	}
	
	/// <summary>
	/// True only while the node, view and client are all set, which stops being the case after
	/// Destroy.
	/// </summary>
	private bool isValid()
	{
		return (this._shutterGfx != null && this._eve != null && this._shutterNode != null);
	}

    /// <summary>
    /// Handles the tunnel reply to "days_get": a Timer response for this node's reference carrying
    /// base64-encoded JSON date strings, which become the calendar's selected dates.
    /// </summary>
    private void onCalendarDaysLogicDataMessage(SceneGraph.Base sender_base, SceneGraph.EChanger eChanger)
    {
        if (eChanger == SceneGraph.EChanger.SelfRelated)
        {
            // Every tunnel message reaches every subscriber, so the plugin type, command,
            // reference and key checks pick out only this node's replies.
            LogicDataTunnelProtocol protocol = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(sender_base.scene.logicDataTunnel.json, msUtility.InstanceID());
            if (protocol != null && protocol.componentReference == _shutterNode.reference)
            {
                if (protocol.plugin == ELogicDataTunnelPluginType.Timer && protocol.command == ELogicDataTunnelCommandType.Response)
                {
                    if (protocol.parameters.ContainsKey("days_get"))
                    {
                        DateTime[] days = new DateTime[0];
                        // An empty decoded text leaves the calendar's selection unchanged; an
                        // empty JSON array clears it.
                        string encodedtext = LogicDataTunnelProtocol.DecodeBase64(protocol.parameters["days_get"]);
                        if (!string.IsNullOrEmpty(encodedtext))
                        {
                            List<object> tmpjsonDates = syvelin.syvelinJson.ParseAsArray(encodedtext);
                            if (tmpjsonDates != null)
                            {
                                // The array grows by one slot per entry. A date that fails to
                                // parse stays as DateTime.MinValue, because TryParse writes the
                                // default on failure.
                                foreach (string day in tmpjsonDates)
                                {
                                    Array.Resize(ref days, days.Length + 1);
                                    DateTime.TryParse(day, CultureInfo.InvariantCulture, DateTimeStyles.None ,out days[days.Length - 1]);
                                }
                            }
                            if (this._timerGfx != null)
                            {
                                this._timerGfx.selectedDateInCalendar = days;
                            }
                            syvelin.Console.WriteLine("TIMER DAYS ARRIVED");
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles the ForceTimer "get" reply for this node: it keeps the full decoded list for the
    /// later "set" and rebuilds the list view.
    /// </summary>
    void onForceTimerLogicDataMessage(SceneGraph.Base sender_base, SceneGraph.EChanger eChanger)
    {
        if (eChanger == SceneGraph.EChanger.SelfRelated)
        {
            LogicDataTunnelProtocol protocol = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(sender_base.scene.logicDataTunnel.json, msUtility.InstanceID());
            if (protocol != null && protocol.componentReference == _shutterNode.reference)
            {
                if (protocol.plugin == ELogicDataTunnelPluginType.ForceTimer && protocol.command == ELogicDataTunnelCommandType.Response)
                {
                    if (protocol.parameters.ContainsKey("get"))
                    {

                        List<ForceTimerModel> x = ForceTimerModel.FromJSON(LogicDataTunnelProtocol.DecodeBase64(protocol.parameters["get"]));
                        // Stores the list for every component, so that Back can send the other
                        // components' entries back unchanged.
                        forceTimerTmp = x;
                        syvelin.Console.WriteLine("DATA ARRIVED");
                        if (this._forceTimerGfx != null)
                        {
                            this._forceTimerGfx.removeAllItemToList();
                            // Shows only the entries whose ComponentID matches this node, each
                            // with a start and end date and a cloned shutter set to the entry's
                            // value.
                            foreach (ForceTimerModel row in x)
                            {
                                Debug.Log("row.ComponentID-->" + row.ComponentID);
                                if (row.ComponentID == nodeBase.reference)
                                {
                                    syvelinIGui3dEveRowForceTimerProController gfxRow = this._forceTimerGfx.addEvent(EForceTimerRowStyle.StartEndDate);
                                    syvelinIGui3dEveRowShutterProController nodeRow = CloneComponent();
                                    // If the value is not an integer, the clone keeps the main
                                    // row's value copied by CloneComponent.
                                    int componentValue = Int32.MinValue;
                                    if (Int32.TryParse(row.Value, out componentValue))
                                    {
                                        nodeRow.SetValue(componentValue);
                                    }
                                    gfxRow.startDateTime = row.StartDate;
                                    gfxRow.endDateTime = row.EndDate;
                                    gfxRow.uiStyle = EForceTimerRowStyle.StartEndDate;
                                    gfxRow.AddComponent(nodeRow, nodeBase.reference);
                                    gfxRow.Update();
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles the TimerCalendar "get" reply in the same way as the force-timer handler, but checks
    /// the TimerCalendar plugin type and restyles the rows to show only a start date.
    /// </summary>
    void onTimerCalendarLogicDataMessage(SceneGraph.Base sender_base, SceneGraph.EChanger eChanger)
    {
        if (eChanger == SceneGraph.EChanger.SelfRelated)
        {
            LogicDataTunnelProtocol protocol = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(sender_base.scene.logicDataTunnel.json, msUtility.InstanceID());
            if (protocol != null && protocol.componentReference == _shutterNode.reference)
            {
                if (protocol.plugin == ELogicDataTunnelPluginType.TimerCalendar && protocol.command == ELogicDataTunnelCommandType.Response)
                {
                    if (protocol.parameters.ContainsKey("get"))
                    {

                        List<ForceTimerModel> x = ForceTimerModel.FromJSON(LogicDataTunnelProtocol.DecodeBase64(protocol.parameters["get"]));
                        // Keeps the full calendar list for every component, for the merge done on
                        // Back.
                        forceTimerTmp = x;
                        syvelin.Console.WriteLine("DATA ARRIVED");
                        if (this._forceTimerGfx != null)
                        {
                            this._forceTimerGfx.removeAllItemToList();
                            foreach (ForceTimerModel row in x)
                            {
                                Debug.Log("row.ComponentID-->" + row.ComponentID);
                                if (row.ComponentID == nodeBase.reference)
                                {
                                    // Rows are created in start-and-end style and then switched to
                                    // start-date style before they are updated.
                                    syvelinIGui3dEveRowForceTimerProController gfxRow = this._forceTimerGfx.addEvent(EForceTimerRowStyle.StartEndDate);
                                    syvelinIGui3dEveRowShutterProController nodeRow = CloneComponent();
                                    int componentValue = Int32.MinValue;
                                    if (Int32.TryParse(row.Value, out componentValue))
                                    {
                                        nodeRow.SetValue(componentValue);
                                    }
                                    gfxRow.startDateTime = row.StartDate;
                                    gfxRow.endDateTime = row.EndDate;
                                    gfxRow.uiStyle = EForceTimerRowStyle.StartDate;
                                    gfxRow.AddComponent(nodeRow, nodeBase.reference);
                                    gfxRow.Update();
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
