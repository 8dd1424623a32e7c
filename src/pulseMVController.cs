/*
 * Links one Pulse scene-graph node to its 3D row widget and keeps them in step in both directions:
 * node value, hide, disable, blink and timed state flow to the widget, and a widget toggle writes
 * 1 or 0 back to the node. A click on the row opens an editor chosen by the global edit mode at
 * that moment. The Timer editor edits a copied week-timer collection and pushes each changed week
 * back with SetTimer. The ForceTimer and TimerCalendar editors fetch rows over the scene's logic
 * data tunnel and send a merged list back on Back. Tunnel replies reach handlers attached just
 * before each request, and each handler filters by component reference, plugin, command and
 * parameter key. Destroy detaches the handlers and clears the references, after which isValid is
 * false.
 */
using UnityEngine;
using syvelin;
using System;
using System.Collections.Generic;
using syvelin.Eden;
using syvelin.Eden.SceneGraph;
using System.Linq;
using System.Globalization;

public class pulseMVController : IBaseMVController
{
	/// <summary>
	/// _timerGfx and _forceTimerGfx are non-null only while their editor is open: onBuildOptions
	/// sets them, and the editor's Back handler or Destroy clears them.
	/// </summary>
	private syvelin.Eden.SceneGraph.Pulse _pulseNode = null;
	private syvelin.Eden.IEveClientController 		_eve = null;
	private syvelinIGui3dEveRowPulseProController	_pulseGfx = null;
	private syvelinIGui3dEveTimerProController 		_timerGfx = null;
	private syvelinIGui3dEveForceTimerProController	_forceTimerGfx = null;

	/// <summary>
	/// Working copy of the node's week timers, taken when the Timer editor opens and rebuilt on
	/// every Automation timer change; editor handlers fetch a week from it by index, edit it, and
	/// hand that week to _pulseNode.SetTimer.
	/// </summary>
	private syvelin.Eden.SceneWeekTimerCollection timers;

	/// <summary>
	/// Optional; without it, Favorites clicks do nothing and an EditUI removal skips the scene
	/// refresh.
	/// </summary>
	private msSceneController _msSceneController = null;

	public syvelin.Eden.SceneGraph.Pulse PulseNode{
		get { return _pulseNode; }
	}
	public syvelin.Eden.IEveClientController Eve{
		get { return _eve; }
	}
	public syvelinIGui3dEveRowPulseProController PulseGfx{
		get { return _pulseGfx; }
	}

	public syvelinIGui3dBaseController baseGfx{
		get{ return _pulseGfx;}
	}

	/// <summary>
	/// "-1" also comes back after Destroy, because Destroy sets _pulseNode to null.
	/// </summary>
	public string referenceID{
		get{ 
			if (_pulseNode != null) {
				return _pulseNode.reference;
			}
			else {
				return "-1";
			}
		}
	}

	public syvelin.Eden.SceneGraph.Base nodeBase{
		get{
			return _pulseNode;
		}
	}

	/// <summary>
	/// Holds the rows of the last ForceTimer or TimerCalendar "get" reply, for every component and
	/// not only this one; onBuildOptions resets it to null, so Back sends nothing unless a reply
	/// has arrived since the editor opened.
	/// </summary>
	List<ForceTimerModel> forceTimerTmp = new List<ForceTimerModel>();

	/// <summary>
	/// The edit-mode subscription happens even when the node or widget is null; the remaining
	/// wiring needs both.
	/// </summary>
	public pulseMVController(syvelin.Eden.SceneGraph.Pulse pulseNode,  syvelin.Eden.IEveClientController eve, syvelinIGui3dEveRowPulseProController pulseGfx, msSceneController msSceneController = null )
	{
		_pulseNode = pulseNode;
		_eve = eve;
		_pulseGfx = pulseGfx;
		_msSceneController = msSceneController;

		// The current mode is applied before subscribing, so the row shows the right timer mode
		// from the start, not only after the next mode change.
		onChangeEditMode (msUtility.editMode);
		msUtility.onChangeEditMode += onChangeEditMode;

		if (_pulseNode != null && _pulseGfx != null) {
			_pulseGfx.baseItemRow.boldText = _pulseNode.boldText;
			_pulseGfx.baseItemRow.overflowScale = new Vector3 (0.8f, 1.0f);
			_pulseGfx.isFeedbackBarVisible = _pulseNode.isWaitingResponse;
			_pulseGfx.baseItemRow.isTimed = _pulseNode.isTimed;
			_pulseNode.onGuiBehaviourChangeCallback += this.onGuiBehaviourChangeCallback;
			_pulseNode.onValueChangeCallback += this.onValueChangeCallback;
			// Only 0 and 1 map to the widget; any other value, e.g. 2, leaves the widget's current
			// state as it is.
			if (_pulseNode.value == 0) {
				_pulseGfx.SetValue (false);
			} else if (_pulseNode.value == 1) {
				_pulseGfx.SetValue (true);
			}
			// A user toggle writes 1 when the widget reads on and 0 otherwise.
			_pulseGfx.onValueChangeCallback += delegate(syvelinIGui3dEveRowPulseProController sender) {
				if (_pulseGfx.GetValue()) {
					_pulseNode.SetValue(1);
				} else {
					_pulseNode.SetValue(0);
				}
			};
			_pulseGfx.onClickComponentCallback += this.onBuildOptions;
			_pulseNode.onTimerChangeCallback += this.onTimerChange;
			// This runs after the handlers are attached, so any behaviour change it reports
			// reaches onGuiBehaviourChangeCallback and sets the initial hide, disable and blink
			// state.
			_pulseNode.ComputeGuiBehaviour ();
		}
	}
	/// <summary>
	/// Node and edit-mode handlers are detached first, then any open editor is destroyed; the last
	/// three lines make isValid false, so a late value callback returns early.
	/// </summary>
	public void Destroy()
	{
		msUtility.onChangeEditMode -= onChangeEditMode;

		if (_pulseNode != null) {
			_pulseNode.onValueChangeCallback -= this.onValueChangeCallback;
			_pulseNode.onGuiBehaviourChangeCallback -= this.onGuiBehaviourChangeCallback;
			_pulseNode.onTimerChangeCallback -= this.onTimerChange;
		}

		// The tunnel is reached through _pulseNode, so this part depends on the node still being
		// set.
		if (_timerGfx != null) {
			_pulseNode.scene.logicDataTunnel.onValueChangeCallback -= onCalendarDaysLogicDataMessage;
			UnityEngine.GameObject.Destroy (_timerGfx.item.gameObject);
			_timerGfx = null;
		}

		// Both reply handlers are removed because either the ForceTimer or the TimerCalendar mode
		// may have opened this editor; removing a handler that was never added leaves the event as
		// it was.
		if (_forceTimerGfx != null) {
			_pulseNode.scene.logicDataTunnel.onValueChangeCallback -= this.onForceTimerLogicDataMessage;
			_pulseNode.scene.logicDataTunnel.onValueChangeCallback -= this.onTimerCalendarLogicDataMessage;


			UnityEngine.GameObject.Destroy (_forceTimerGfx.item.gameObject);
			_forceTimerGfx = null;
		}

		_eve = null;
		_pulseNode = null;
		_pulseGfx = null;
	}

	public void UpdatePresentation()
	{
		if (_pulseGfx != null) {
			_pulseGfx.Update ();
		}
	}

	/// <summary>
	/// The row hides when the node is flagged hidden or its view mode is Hidden.
	/// </summary>
	void onGuiBehaviourChangeCallback(syvelin.Eden.SceneGraph.Base sender)
	{
		_pulseGfx.IsHide = sender.isHide || sender.viewMode == syvelin.Eden.SceneGraph.EComponentGuiViewMode.Hidden;
		_pulseGfx.IsDisable = sender.isDisable;
		_pulseGfx.isBlinking = sender.isBlinking;
	}
	/// <summary>
	/// Automation changes are mirrored into the widget, with the feedback bar taken from
	/// isWaitingResponse. Model changes are sent out through _eve and turn the feedback bar on; a
	/// later Automation change sets the bar again.
	/// </summary>
	void onValueChangeCallback(syvelin.Eden.SceneGraph.Base sender, syvelin.Eden.SceneGraph.EChanger eChanger)
	{
		if (!isValid())
			return;
		
		syvelin.Eden.SceneGraph.Pulse	oPulse = sender as syvelin.Eden.SceneGraph.Pulse;

		if (eChanger == syvelin.Eden.SceneGraph.EChanger.Automation)
		{
			_pulseGfx.isFeedbackBarVisible = oPulse.isWaitingResponse;

			if (oPulse.value == 0)
			{
				_pulseGfx.SetValue (false);
			}
			else if (oPulse.value == 1)
			{
				_pulseGfx.SetValue (true);
			}
		}
		else if (eChanger == syvelin.Eden.SceneGraph.EChanger.Model)
		{
			_eve.DispatchNodeValue (sender);
			_pulseGfx.isFeedbackBarVisible = true;
		}
	}
		
	/// <summary>
	/// Runs on a row click, and the editor it opens depends on msUtility.editMode at that moment;
	/// modes with no case here do nothing.
	/// </summary>
	void onBuildOptions()
	{
		EEditMode mode = msUtility.editMode;

		switch (mode) {

		case EEditMode.TimerCalendar:
			_forceTimerGfx = msFactory.CreateForceTimer("_timerCalendar");

			// The editor is sized to the app screen and placed at local z -1; the resize handler
			// repeats the same three steps.
			_forceTimerGfx.item.size = new Vector3 (msScreen.AppWidth, msScreen.AppHeight);
			_forceTimerGfx.item.AlignToScreen (msScreen.AlignmentMode);
			_forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y,-1.0f);
			_forceTimerGfx.item.onScreenChangedCallback += delegate(float w, float h) {
				_forceTimerGfx.item.size = new Vector3 (msScreen.AppWidth, msScreen.AppHeight);
				_forceTimerGfx.item.AlignToScreen (msScreen.AlignmentMode);
				_forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y,-1.0f);
			};
			_forceTimerGfx.item.onLayerChangedCallback += delegate(GameObject Obj, int previousLayer) {
				_forceTimerGfx.item.layer = Obj.layer;
			};
			_forceTimerGfx.item.onTransparencyCallback += delegate(float transparency) {
				_forceTimerGfx.item.transparency = transparency;
			};
			// The editor starts on the row's layer and label, then follows later layer and
			// transparency changes through the handlers above.
			_forceTimerGfx.item.layer = _pulseGfx.item.layer;					
			_forceTimerGfx.label = _pulseGfx.baseItemRow.label;

			// Back merges and sends the rows if a reply has arrived, then destroys the editor and
			// detaches the reply handler.
			_forceTimerGfx.onBackCallback = delegate(syvelinIGui3dEveForceTimerProController sender) 
			{
				if (forceTimerTmp != null) {
					// Example: the reply held rows for components A and B, this node is A, and the
					// editor returns two rows; the list sent is B's rows plus those two new A
					// rows.
					forceTimerTmp.RemoveAll(x => x.ComponentID == nodeBase.reference); 

					List<ForceTimerModel> rows = sender.GetData ();
					forceTimerTmp.AddRange (rows);

					// The whole merged list goes as JSON under "set" to the TimerCalendar plugin,
					// addressed by this node's reference.
					string _json = ForceTimerModel.ToJSON (forceTimerTmp);
					Dictionary<string, string> requestParameters = new Dictionary<string, string> ();
					requestParameters.Add ("set", _json);
					LogicDataTunnelProtocol requestMessage = new LogicDataTunnelProtocol 
						(
							ELogicDataTunnelPluginType.TimerCalendar,
							ELogicDataTunnelCommandType.Request,
							msUtility.InstanceID (),
							LogicDataTunnelProtocol.EVELogicID,
							_pulseNode.reference,
							requestParameters
						);
				
					msUtility.logicDataTunnelManager ().SendMessage (requestMessage);
				}


				UnityEngine.GameObject.Destroy (_forceTimerGfx.item.gameObject);
				_forceTimerGfx = null;

				_pulseNode.scene.logicDataTunnel.onValueChangeCallback -= this.onTimerCalendarLogicDataMessage;
			};

			// Add appends a StartDate row that holds a cloned pulse widget shown as off.
			_forceTimerGfx.onAddCallback = delegate(syvelinIGui3dEveForceTimerProController sender) 
			{
				syvelinIGui3dEveRowForceTimerProController row = _forceTimerGfx.addEvent (EForceTimerRowStyle.StartDate);
				syvelinIGui3dEveRowPulseProController componentPulse = CloneComponent ();
				componentPulse.SetValue (false);
				row.AddComponent (componentPulse, nodeBase.reference);
				row.Update ();
			};

			// Back merges into the list of this editor's own reply only.
			forceTimerTmp = null;
			// The handler is attached before "get" is sent, so the reply finds it in place.
			_pulseNode.scene.logicDataTunnel.onValueChangeCallback += this.onTimerCalendarLogicDataMessage;
			Dictionary<string, string> requestKeyValues0 = new Dictionary<string, string> ();
			requestKeyValues0.Add ("get", "");
			LogicDataTunnelProtocol requestMessage0 = new LogicDataTunnelProtocol 
				(
					ELogicDataTunnelPluginType.TimerCalendar,
					ELogicDataTunnelCommandType.Request,
					msUtility.InstanceID (),
					LogicDataTunnelProtocol.EVELogicID,
					_pulseNode.reference,
					requestKeyValues0
				);
			msUtility.logicDataTunnelManager ().SendMessage (requestMessage0);

			break;

		// Same layout and flow as TimerCalendar, but with the ForceTimer plugin, StartEndDate
		// rows, and new rows taking the node's current value.
		case EEditMode.ForceTimer:
			_forceTimerGfx = msFactory.CreateForceTimer ("_forceTimer") ;

			_forceTimerGfx.item.size = new Vector3 (msScreen.AppWidth, msScreen.AppHeight);
			_forceTimerGfx.item.AlignToScreen (msScreen.AlignmentMode);
			_forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y,-1.0f);
			_forceTimerGfx.item.onScreenChangedCallback += delegate(float w, float h) {
				_forceTimerGfx.item.size = new Vector3 (msScreen.AppWidth, msScreen.AppHeight);
				_forceTimerGfx.item.AlignToScreen (msScreen.AlignmentMode);
				_forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y,-1.0f);
			};
			_forceTimerGfx.item.onLayerChangedCallback += delegate(GameObject Obj, int previousLayer) {
				_forceTimerGfx.item.layer = Obj.layer;
			};
			_forceTimerGfx.item.onTransparencyCallback += delegate(float transparency) {
				_forceTimerGfx.item.transparency = transparency;
			};
			_forceTimerGfx.item.layer = _pulseGfx.item.layer;					
			_forceTimerGfx.label = _pulseGfx.baseItemRow.label;

			_forceTimerGfx.onBackCallback = delegate(syvelinIGui3dEveForceTimerProController sender) 
			{
				if (forceTimerTmp != null) {
					forceTimerTmp.RemoveAll(x => x.ComponentID == nodeBase.reference); 

					List<ForceTimerModel> rows = sender.GetData ();
					forceTimerTmp.AddRange (rows);

					string _json = ForceTimerModel.ToJSON (forceTimerTmp);
					Dictionary<string, string> requestParameters = new Dictionary<string, string> ();
					requestParameters.Add ("set", _json);
					LogicDataTunnelProtocol requestMessage = new LogicDataTunnelProtocol 
						(
							ELogicDataTunnelPluginType.ForceTimer,
							ELogicDataTunnelCommandType.Request,
							msUtility.InstanceID (),
							LogicDataTunnelProtocol.EVELogicID,
							_pulseNode.reference,
							requestParameters
						);

						msUtility.logicDataTunnelManager ().SendMessage (requestMessage);
				}


				UnityEngine.GameObject.Destroy (_forceTimerGfx.item.gameObject);
				_forceTimerGfx = null;

				_pulseNode.scene.logicDataTunnel.onValueChangeCallback -= this.onForceTimerLogicDataMessage;
			};

			_forceTimerGfx.onAddCallback = delegate(syvelinIGui3dEveForceTimerProController sender) 
			{
				syvelinIGui3dEveRowForceTimerProController row = _forceTimerGfx.addEvent (EForceTimerRowStyle.StartEndDate);
				syvelinIGui3dEveRowPulseProController componentPulse = CloneComponent ();
				// Value 1 shows on; any other value shows off.
				componentPulse.SetValue (_pulseNode.value==1?true:false);
				row.AddComponent (componentPulse, nodeBase.reference);
				row.Update ();
			};

			// Back merges into the list of this editor's own reply only.
			forceTimerTmp = null;
			// Attached before the "get" request below, for the same reason as in TimerCalendar.
			_pulseNode.scene.logicDataTunnel.onValueChangeCallback += this.onForceTimerLogicDataMessage;

			Dictionary<string, string> requestKeyValues = new Dictionary<string, string> ();
			requestKeyValues.Add ("get", "");
			LogicDataTunnelProtocol requestMessage = new LogicDataTunnelProtocol 
				(
					ELogicDataTunnelPluginType.ForceTimer,
					ELogicDataTunnelCommandType.Request,
					msUtility.InstanceID (),
					LogicDataTunnelProtocol.EVELogicID,
					_pulseNode.reference,
					requestKeyValues
				);
				msUtility.logicDataTunnelManager ().SendMessage (requestMessage);
			break;

		// Weekly timer editor: one tab per week name, a shared event detail panel, and calendar
		// days handled over the tunnel.
		case EEditMode.Timer:
			timers = new syvelin.Eden.SceneWeekTimerCollection (_pulseNode.GetTimers ());
			_timerGfx = msFactory.CreateTimer ("_timer_" + _pulseGfx.baseItemRow.label);
			_timerGfx.item.size = new Vector3 (msScreen.AppWidth, msScreen.AppHeight);
			_timerGfx.item.AlignToScreen (msScreen.AlignmentMode);
			_timerGfx.item.transform.localPosition = new Vector3(_timerGfx.item.transform.localPosition.x, _timerGfx.item.transform.localPosition.y,-1.0f);

			_timerGfx.item.onScreenChangedCallback += delegate(float w, float h) {
				_timerGfx.item.size = new Vector3 (msScreen.AppWidth, msScreen.AppHeight);
				_timerGfx.item.AlignToScreen (msScreen.AlignmentMode);
				_timerGfx.item.transform.localPosition = new Vector3(_timerGfx.item.transform.localPosition.x, _timerGfx.item.transform.localPosition.y,-1.0f);
			};
			_timerGfx.item.onLayerChangedCallback += delegate(GameObject Obj, int previousLayer) {
				_timerGfx.item.layer = Obj.layer;
			};
			_timerGfx.item.onTransparencyCallback += delegate(float transparency) {
				_timerGfx.item.transparency = transparency;
			};
			_timerGfx.item.layer = _pulseGfx.item.layer;					
			_timerGfx.label = _pulseGfx.baseItemRow.label;
			// Event modes are offered only when sunrise/sunset support is present.
			_timerGfx.useModeInEvents = msUtility.isSunriseSunsetPresent;

			// Tabs are added in GetAllTimersWeekNames order; sender.currentTimer indexes these
			// tabs and is passed to timers.GetTimerWeekByIndex.
			foreach (string day in _pulseNode.GetTimers().GetAllTimersWeekNames()) {
				_timerGfx.AddTimer (day);
			}
			_timerGfx.currentTimer = 0;

			// Fills the summary list with the chosen week's events for the selected days; the day
			// mask is cast to byte, so only its low 8 bits count.
			syvelinGui3dEveTimerProControllerEvent timerIndexChangedDelegate = delegate(syvelinIGui3dEveTimerProController sender)
			{
				if (sender.currentTimer > -1) {
					syvelin.Eden.SceneWeekTimer timer = timers.GetTimerWeekByIndex (sender.currentTimer);

					if (timer != null) {
						List<syvelin.Eden.SceneWeekTimer.Event> events = timer.GetEventsByDaysMask ((byte)sender.currentDayMask);

						for (int i = 0; i < events.Count; i++) {
							var e = events [i];
							// Bit 128 of daysMask is the enabled flag, as the create handler sets
							// it for a summary that is not disabled; the last argument is true
							// only when the bit is clear, e.g. false for 0x83 and true for 0x03.
							syvelinIGui3dEveEventSummaryProController item = sender.AddEvent (e.daysMask, e.hour, e.minutes, e.mode, ((e.daysMask & 128) == 128 )?false:true);
							// The event object is stored on the summary so the remove, edit, state
							// and mode handlers can find it again.
							sender.SetEventUserData (item, e);

							syvelinIGui3dEveRowPulseProController componentPulse = CloneComponent ();
							componentPulse.SetValue (false);
							item.AddComponent (componentPulse);
							item.Update ();
						}
					}
				}
			};

			// The same refill runs when the day changes and when the list is rebuilt.
			_timerGfx.onDayCallback += timerIndexChangedDelegate;
			_timerGfx.onDayRebuildCallback += timerIndexChangedDelegate;


			// Example: days 0x05 on a summary that is not disabled give mask 0x85; the new event
			// is added to the week, linked to the summary, and the week is pushed to the node.
			_timerGfx.onCreateEventSummary += delegate(syvelinIGui3dEveTimerProController sender, syvelinIGui3dEveEventSummaryProController summary) {
				if (sender.currentTimer > -1) {
					byte mask = (byte)summary.maskDays;
					mask |= (byte)(summary.disable ? 0 : 128);

					syvelin.Eden.SceneWeekTimer _week = timers.GetTimerWeekByIndex (sender.currentTimer);

					if (_week != null) {
						syvelin.Eden.SceneWeekTimer.Event _e = _week.AddEvent (summary.hours, summary.minutes, 0, mask, summary.mode,"1");
						sender.SetEventUserData (summary, _e);
						_pulseNode.SetTimer (_week);
					}
				}
			};

			// Removal needs the event stored on the summary; with none, nothing changes.
			_timerGfx.onEventRemoveCallback += delegate(syvelinIGui3dEveTimerProController sender, syvelinIGui3dEveEventSummaryProController summary) {
				if (sender.currentTimer > -1) {
					syvelin.Eden.SceneWeekTimer _week = timers.GetTimerWeekByIndex (sender.currentTimer);

					if (_week != null) {
						syvelin.Eden.SceneWeekTimer.Event _e = (syvelin.Eden.SceneWeekTimer.Event)sender.GetEventUserData (summary);
						if (_e != null) {
							_week.RemoveEvent (_e);
							_pulseNode.SetTimer (_week);
						}
					}
				}
			};

			// An edit replaces the event: the old one is removed, and a new one is added with the
			// edit panel's time and days, the summary's mode and its enabled bit. Example: edit
			// days 0x03 on an enabled summary give 0x83.
			_timerGfx.onEventEditCallback += delegate(syvelinIGui3dEveTimerProController sender, syvelinIGui3dEventProController edit, syvelinIGui3dEveEventSummaryProController summary) {
				if (sender.currentTimer > -1) {
					int _mask = edit.maskDays;
					if (summary.disable == true) {
						// ~128 clears bit 7 only; the int is cast to byte when the event is added.
						_mask &= ~128;
					} else {
						_mask |= 128;
					}

					syvelin.Eden.SceneWeekTimer _week = timers.GetTimerWeekByIndex (sender.currentTimer);
					if (_week != null) {
						syvelin.Eden.SceneWeekTimer.Event _e = (syvelin.Eden.SceneWeekTimer.Event)sender.GetEventUserData (summary);
						if (_e != null) {
							_week.RemoveEvent (_e);
							syvelin.Eden.SceneWeekTimer.Event _er = _week.AddEvent (edit.hours, edit.minutes, 0, (byte)_mask, summary.mode, "1");
							sender.SetEventUserData (summary, _er);
							_pulseNode.SetTimer (_week);
						}
					}
				}
			};

			// Only the mode changes here: hour, minutes and days are copied from the stored event
			// before it is removed, then reused for the new one.
			_timerGfx.onEventEditValueCallback += delegate(syvelinIGui3dEveTimerProController sender, syvelinIGui3dEveEventSummaryProController summary) {
				if (sender.currentTimer > -1) {
					syvelin.Eden.SceneWeekTimer _week = timers.GetTimerWeekByIndex (sender.currentTimer);

					if (_week != null) {
						syvelin.Eden.SceneWeekTimer.Event _e = (syvelin.Eden.SceneWeekTimer.Event)sender.GetEventUserData (summary);
						if (_e != null) {
							byte hour = _e.hour;
							byte minutes = _e.minutes;
							byte daysMask = _e.daysMask;

							_week.RemoveEvent (_e);
							syvelin.Eden.SceneWeekTimer.Event _er = _week.AddEvent (hour, minutes, 0, daysMask, summary.mode,"1");
							sender.SetEventUserData (summary, _er);
							_pulseNode.SetTimer (_week);
						}
					}
				}
			};

			// Turning an event on or off rebuilds it from the summary's days with bit 128 set or
			// cleared to match summary.disable.
			_timerGfx.onEventStateCallback += delegate(syvelinIGui3dEveTimerProController sender, syvelinIGui3dEveEventSummaryProController summary) {
				if (sender.currentTimer > -1) {
					int _mask = summary.maskDays;
					if (summary.disable == true) {
						_mask &= ~128; 
					} else {
						_mask |= 128; 
					}

					syvelin.Eden.SceneWeekTimer _week = timers.GetTimerWeekByIndex (sender.currentTimer);

					if (_week != null) {
						syvelin.Eden.SceneWeekTimer.Event _e = (syvelin.Eden.SceneWeekTimer.Event)sender.GetEventUserData (summary);
						if (_e != null) {
							_week.RemoveEvent (_e);
							syvelin.Eden.SceneWeekTimer.Event _er = _week.AddEvent (summary.hours, summary.minutes, 0, (byte)_mask, summary.mode,"1");
							sender.SetEventUserData (summary, _er);
							_pulseNode.SetTimer (_week);
						}
					}
				}
			};

			// A mode change rebuilds the event from the summary, like the state handler, so the
			// new summary.mode is stored.
			_timerGfx.onEventModeCallback += delegate(syvelinIGui3dEveTimerProController sender, syvelinIGui3dEveEventSummaryProController summary) {
				if (sender.currentTimer > -1) {
					int _mask = summary.maskDays;
					if (summary.disable == true) {
						_mask &= ~128; 
					} else {
						_mask |= 128; 
					}

					syvelin.Eden.SceneWeekTimer _week = timers.GetTimerWeekByIndex (sender.currentTimer);

					if (_week != null) {
						syvelin.Eden.SceneWeekTimer.Event _e = (syvelin.Eden.SceneWeekTimer.Event)sender.GetEventUserData (summary);
						if (_e != null) {
							_week.RemoveEvent (_e);
							syvelin.Eden.SceneWeekTimer.Event _er = _week.AddEvent (summary.hours, summary.minutes, 0, (byte)_mask, summary.mode,"1");
							sender.SetEventUserData (summary, _er);
							_pulseNode.SetTimer (_week);
						}
					}
				}
			};


			// Back detaches the calendar-days reply handler and destroys the timer editor.
			_timerGfx.onBackCallback = delegate(syvelinIGui3dEveTimerProController sender) 
			{
				_pulseNode.scene.logicDataTunnel.onValueChangeCallback -= this.onCalendarDaysLogicDataMessage;

				UnityEngine.GameObject.Destroy (_timerGfx.item.gameObject);
				_timerGfx = null;
			};

			// The selected dates go out as a JSON array of strings under "days_set". Two dates
			// give ["d1","d2"]; the trailing comma is cut only when at least one date exists, so
			// no dates give "[]".
			_timerGfx.onCalendarDaysChangeCallback += delegate(syvelinIGui3dEveTimerProController sender) {
				DateTime[] days = sender.selectedDateInCalendar;

				string str = "[";
				foreach(DateTime day in days){
					// InvariantCulture matches the parse in onCalendarDaysLogicDataMessage, so the
					// dates read back the same on any locale.
					str += "\"" + day.ToString(CultureInfo.InvariantCulture) + "\",";
				}
				if (days != null && days.Length > 0) {
					str = str.Substring (0, str.Length - 1);
				}
				str += "]";
				Dictionary<string, string> requestKeyValues = new Dictionary<string, string> ();
				requestKeyValues.Add ("days_set", str);
				LogicDataTunnelProtocol requestMessage = new LogicDataTunnelProtocol 
					(
						ELogicDataTunnelPluginType.Timer,
						ELogicDataTunnelCommandType.Request,
						msUtility.InstanceID (),
						LogicDataTunnelProtocol.EVELogicID,
						_pulseNode.reference, 
						requestKeyValues
					);
				msUtility.logicDataTunnelManager ().SendMessage (requestMessage);
			};


			// The event detail panel starts inactive, and its Back and Delete both just hide it.
			syvelinIGui3dEventProController oEventGfx = syvelin.Unity.Gui.System.CreateEvent ();
			oEventGfx.onBackCallback += delegate(syvelinIGui3dEventProController senders) {
				oEventGfx.item.Show (false, true, 0, true);
			};
			oEventGfx.onDeleteCallback += delegate(syvelinIGui3dEventProController senders) {
				oEventGfx.item.Show (false, true, 0, true);
			};

			oEventGfx.item.size = new Vector3 (msScreen.AppWidth, msScreen.AppHeight);
			oEventGfx.item.AlignToScreen (msScreen.AlignmentMode);
			// It sits 0.1 below the timer editor's z, and its resize handler keeps that offset.
			oEventGfx.item.transform.localPosition = new Vector3(oEventGfx.item.transform.localPosition.x, oEventGfx.item.transform.localPosition.y,_timerGfx.item.transform.localPosition.z-0.1f);
			// Plain assignment here replaces any earlier resize handler instead of adding to it.
			oEventGfx.item.onScreenChangedCallback = delegate(float w, float h) {
				oEventGfx.item.size = new Vector3 (msScreen.AppWidth, msScreen.AppHeight);
				oEventGfx.item.AlignToScreen (msScreen.AlignmentMode);
				oEventGfx.item.transform.localPosition = new Vector3(oEventGfx.item.transform.localPosition.x, oEventGfx.item.transform.localPosition.y,_timerGfx.item.transform.localPosition.z-0.1f);
			};
			oEventGfx.item.isActive = false;

			_timerGfx.SetEventController (oEventGfx);
			oEventGfx.Update ();

			// These calls come after every handler above is attached, so any events they raise
			// reach them.
			_timerGfx.SelectToday ();
			_timerGfx.RemoveAllEvents ();
			_timerGfx.DispatchEvents ();
			_timerGfx.Update ();

			// Attached before "days_get" is sent, so the reply finds the handler in place.
			_pulseNode.scene.logicDataTunnel.onValueChangeCallback += this.onCalendarDaysLogicDataMessage;


			Dictionary<string, string> requestKeyValues1 = new Dictionary<string, string> ();
			requestKeyValues1.Add ("days_get", "");
			LogicDataTunnelProtocol requestMessage1 = new LogicDataTunnelProtocol 
				(
					ELogicDataTunnelPluginType.Timer,
					ELogicDataTunnelCommandType.Request,
					msUtility.InstanceID (),
					LogicDataTunnelProtocol.EVELogicID,
					_pulseNode.reference, 
					requestKeyValues1
				);
			msUtility.logicDataTunnelManager ().SendMessage (requestMessage1);

			break;
		case EEditMode.EditUI:
			// The remove action detaches the node from its parent, then refreshes the scene view
			// when a scene controller was given.
			editUIMVController _editUIMVController = new editUIMVController (_pulseNode, _pulseGfx, true);
			_editUIMVController.onRemoveClicked = delegate (editUIMVController sender) {
				_pulseNode.parent.RemoveChild(_pulseNode);
				if(_msSceneController != null) {
					_msSceneController.RefreshCurrentNode();
				}
			};


			break;
		// The confirm bar shows right after adding; onChangeEditMode sets the same bar from the
		// favourite list when the mode is entered.
		case EEditMode.Favorites:
			{
				if (_msSceneController == null) break;
				_msSceneController.AddFavoriteToCurrentNode (_pulseNode);
				_pulseGfx.baseItemRow.isConfirmActionBarVisible = true;
			}
			break;
		}
	}

	/// <summary>
	/// Automation changes rebuild the working copy and redraw an open editor, so later index
	/// lookups see the incoming weeks. Model changes are sent out through _eve.
	/// </summary>
	void onTimerChange(syvelin.Eden.SceneGraph.Base sender, syvelin.Eden.SceneWeekTimer oTimer, syvelin.Eden.SceneGraph.EChanger eChanger)
	{
		_pulseGfx.baseItemRow.isTimed = _pulseNode.isTimed;
		if (_timerGfx != null) {
			// The timer editor's feedback bar follows whether the node still waits for a reply for
			// this timer.
			_timerGfx.isFeedbackBarVisible = sender.IsWaitingTimerResponse (oTimer);
		}

		if (eChanger == syvelin.Eden.SceneGraph.EChanger.Automation)
		{
			timers = new syvelin.Eden.SceneWeekTimerCollection (sender.GetTimers());

			if (_timerGfx != null) {
				_timerGfx.RemoveAllEvents ();
				_timerGfx.DispatchEvents ();
				_timerGfx.Update ();
			}
		}
		else if (eChanger == syvelin.Eden.SceneGraph.EChanger.Model)
		{
			_eve.DispatchTimer (oTimer);
		}
	}

	/// <summary>
	/// Builds a background-less, summary-style copy of the row's pulse widget with the same label,
	/// icon and value; callers usually set its value again afterwards.
	/// </summary>
	private syvelinIGui3dEveRowPulseProController CloneComponent()
	{
		syvelinIGui3dEveRowPulseProController componentPulse = msFactory.CreatePulse (_pulseGfx.baseItemRow.label);
		componentPulse.SetIcon (_pulseGfx.GetIcon ());
		componentPulse.SetValue (_pulseGfx.GetValue ());
		componentPulse.baseItemRow.withoutBackground = true;
		componentPulse.item.eVisualStyle = syvelinGui3dItem.EVisualStyle.SummaryStyle;
		return componentPulse;
	}

	/// <summary>
	/// The confirm bar is cleared on every mode change. Info, Normal and Recording turn timer mode
	/// off, and the remaining listed modes turn it on.
	/// </summary>
	private void onChangeEditMode(EEditMode mode){

		if (_pulseGfx != null) {
			_pulseGfx.baseItemRow.isConfirmActionBarVisible = false;
		}

		switch (mode) {
		case EEditMode.Info:
			{
				if (_pulseGfx != null ) {
					_pulseGfx.isTimerMode = false;
				}
			}
			break;

		case EEditMode.Normal:
			{
				if (_pulseGfx != null ) {
					_pulseGfx.isTimerMode = false;
				}
			}
			break;

		case EEditMode.Recording:
			{
				if (_pulseGfx != null ) {
					_pulseGfx.isTimerMode = false;
				}
			}
			break;

		case EEditMode.Timer:
			{
				if (_pulseGfx != null ) {
					_pulseGfx.isTimerMode = true;
				}
			}
			break;

		case EEditMode.EditUI:
			{
				if (_pulseGfx != null ) {
					_pulseGfx.isTimerMode = true;
				}
			}
			break;

		case EEditMode.Favorites:
			{
				if (_pulseGfx != null ) {
					_pulseGfx.isTimerMode = true;
					if (_msSceneController != null && _msSceneController.currentFavoriteNode != null 
						&& _msSceneController.currentFavoriteNode.favoriteList != null) {
						// In Favorites mode the bar shows if any entry in the current favourite
						// list has this node's reference, e.g. a list with two entries where one
						// matches shows it.
						_pulseGfx.baseItemRow.isConfirmActionBarVisible = _msSceneController.currentFavoriteNode.favoriteList.Where
							(x => {
								return x.reference == _pulseNode.reference;
							}
						).Count () > 0;
					}
				}
			}
			break;

		case EEditMode.ForceTimer:
			{
				if (_pulseGfx != null ) {
					_pulseGfx.isTimerMode = true;
				}
			}
			break;

		case EEditMode.TimerCalendar:
			{
				if (_pulseGfx != null ) {
					_pulseGfx.isTimerMode = true;
				}
			}
			break;
		}
	}

	/// <summary>
	/// False after Destroy, and also when any of the three was null at construction.
	/// </summary>
	bool isValid()
	{
		return _pulseGfx != null && _eve != null && _pulseNode != null;
	}

	/// <summary>
	/// Acts only on Automation tunnel messages for this node from the Timer plugin, of command type
	/// Response, that carry "days_get"; the value is base64-decoded and then parsed as a JSON array
	/// of date strings.
	/// </summary>
	private void onCalendarDaysLogicDataMessage(syvelin.Eden.SceneGraph.Base sender_base, syvelin.Eden.SceneGraph.EChanger eChanger)
	{
		if (eChanger == syvelin.Eden.SceneGraph.EChanger.Automation)
		{
			LogicDataTunnelProtocol logicDataTunnelMessage = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol (sender_base.scene.logicDataTunnel.json, msUtility.InstanceID ());
			if (logicDataTunnelMessage != null
				&& logicDataTunnelMessage.componentReference == _pulseNode.reference 
				&& logicDataTunnelMessage.plugin == ELogicDataTunnelPluginType.Timer 
				&& logicDataTunnelMessage.command == ELogicDataTunnelCommandType.Response
				&& logicDataTunnelMessage.parameters.ContainsKey("days_get"))
			{
				DateTime[] days = new DateTime[0];
				string jsonString = LogicDataTunnelProtocol.DecodeBase64 (logicDataTunnelMessage.parameters ["days_get"]);
				if (!string.IsNullOrEmpty (jsonString)) {
					List<object> _days = syvelin.syvelinJson.ParseAsArray (jsonString);

					if (_days != null) {
						// foreach casts each array element to string.
						foreach(string d in _days){
							System.Array.Resize<DateTime> (ref days, days.Length + 1);
							// When parsing fails, TryParse writes default(DateTime) into the new
							// slot, so the array length still equals the element count.
							DateTime.TryParse (d, CultureInfo.InvariantCulture, DateTimeStyles.None, out days [days.Length - 1]);
						}
					}

					if (_timerGfx != null) {
						_timerGfx.selectedDateInCalendar = days;
					}

					syvelin.Console.WriteLine ("TIMER DAYS ARRIVED");
				}
			}
		}
	}

	/// <summary>
	/// Keeps every returned row in forceTimerTmp for the later merge on Back, but lists only rows
	/// whose ComponentID matches this node, shown as StartEndDate rows.
	/// </summary>
	private void onForceTimerLogicDataMessage(syvelin.Eden.SceneGraph.Base sender_base, syvelin.Eden.SceneGraph.EChanger eChanger)
	{
		if (eChanger == syvelin.Eden.SceneGraph.EChanger.Automation)
		{
			LogicDataTunnelProtocol logicDataTunnelMessage = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol (sender_base.scene.logicDataTunnel.json, msUtility.InstanceID ());
			if (logicDataTunnelMessage != null
				&& logicDataTunnelMessage.componentReference == _pulseNode.reference 
				&& logicDataTunnelMessage.plugin == ELogicDataTunnelPluginType.ForceTimer 
				&& logicDataTunnelMessage.command == ELogicDataTunnelCommandType.Response
				&& logicDataTunnelMessage.parameters.ContainsKey("get"))
			{
				List<ForceTimerModel> rows = ForceTimerModel.FromJSON (LogicDataTunnelProtocol.DecodeBase64 (logicDataTunnelMessage.parameters ["get"]));

				forceTimerTmp = rows;

				syvelin.Console.WriteLine ("DATA ARRIVED");

				// If the editor was closed before the reply arrived, only forceTimerTmp is
				// updated.
				if (_forceTimerGfx != null) {
					_forceTimerGfx.removeAllItemToList ();
					foreach(ForceTimerModel row in rows)
					{
						UnityEngine.Debug.Log ("row.ComponentID-->" + row.ComponentID);
						if (row.ComponentID == nodeBase.reference) {
							syvelinIGui3dEveRowForceTimerProController componentSource = _forceTimerGfx.addEvent (EForceTimerRowStyle.StartEndDate);
							syvelinIGui3dEveRowPulseProController subCmponent = CloneComponent ();
							subCmponent.SetValue (false);

							componentSource.startDateTime = row.StartDate;
							componentSource.endDateTime = row.EndDate;
							componentSource.uiStyle = EForceTimerRowStyle.StartEndDate;
							componentSource.AddComponent (subCmponent, nodeBase.reference);
							componentSource.Update ();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Same filtering and storage as the ForceTimer reply, but for the TimerCalendar plugin, and
	/// the rows are shown with the StartDate style.
	/// </summary>
	private void onTimerCalendarLogicDataMessage(syvelin.Eden.SceneGraph.Base sender_base, syvelin.Eden.SceneGraph.EChanger eChanger)
	{
		if (eChanger == syvelin.Eden.SceneGraph.EChanger.Automation)
		{
			LogicDataTunnelProtocol logicDataTunnelMessage = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol (sender_base.scene.logicDataTunnel.json, msUtility.InstanceID ());
			if (logicDataTunnelMessage != null
				&& logicDataTunnelMessage.componentReference == _pulseNode.reference 
				&& logicDataTunnelMessage.plugin == ELogicDataTunnelPluginType.TimerCalendar 
				&& logicDataTunnelMessage.command == ELogicDataTunnelCommandType.Response
				&& logicDataTunnelMessage.parameters.ContainsKey("get"))
			{
				List<ForceTimerModel> rows = ForceTimerModel.FromJSON (LogicDataTunnelProtocol.DecodeBase64 (logicDataTunnelMessage.parameters ["get"]));

				forceTimerTmp = rows;

				syvelin.Console.WriteLine ("DATA ARRIVED");

				if (_forceTimerGfx != null) {
					_forceTimerGfx.removeAllItemToList ();
					foreach(ForceTimerModel row in rows)
					{
						UnityEngine.Debug.Log ("row.ComponentID-->" + row.ComponentID);
						if (row.ComponentID == nodeBase.reference) {
							syvelinIGui3dEveRowForceTimerProController componentSource = _forceTimerGfx.addEvent (EForceTimerRowStyle.StartEndDate);
							syvelinIGui3dEveRowPulseProController subCmponent = CloneComponent ();
							subCmponent.SetValue (false);

							componentSource.startDateTime = row.StartDate;
							componentSource.endDateTime = row.EndDate;

							// This overrides the StartEndDate style passed to addEvent above; the
							// end date is still set on the row.
							componentSource.uiStyle = EForceTimerRowStyle.StartDate;
							componentSource.AddComponent (subCmponent, nodeBase.reference);
							componentSource.Update ();
						}
					}
				}
			}
		}
	}
}
