/*
 * Binds one Seeker scene node to its 3D row control and to the client controller. It also opens
 * whichever editor the current edit mode calls for when the row is clicked. Node changes flow to
 * the row and, when they come from the model, on to the client; row edits go straight back into
 * the node. The weekly timer editor edits a working copy of the node's timers and writes each
 * changed week back with SetTimer. The calendar, force-timer and timer-calendar editors each
 * attach a logic-data-tunnel reply handler, send a request, and fill themselves from the matching
 * response. Destroy detaches the named handlers added here and closes any editor still open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using syvelin;
using syvelin.Eden;
using syvelin.Eden.SceneGraph;
using syvelin.Unity.Gui;
using UnityEngine;

public class seekerMVController : IBaseMVController
{
    /// <summary>
    /// Null after Destroy; referenceID then falls back to "-1".
    /// </summary>
    private Seeker _seekerNode;
    private IEveClientController _eve;
    /// <summary>
    /// The row shown in the list, and the source of label, layer, icons and value for every editor
    /// and clone row this controller creates.
    /// </summary>
    private syvelinIGui3dEveRowSeekerProController _seekerGfx;
    /// <summary>
    /// The open weekly timer editor, or null when none is open; its Back callback and Destroy both
    /// destroy its game object and reset this field.
    /// </summary>
    private syvelinIGui3dEveTimerProController _timerGfx=null;
    /// <summary>
    /// The ForceTimer and TimerCalendar editors both use this field, so Destroy removes both tunnel
    /// reply handlers whenever it is set.
    /// </summary>
    private syvelinIGui3dEveForceTimerProController _forceTimerGfx=null;
    /// <summary>
    /// Working copy of the node's week timers that the timer editor's handlers read and edit; it is
    /// rebuilt when the editor opens and on each Init timer change.
    /// </summary>
    private SceneWeekTimerCollection timers;

    public Seeker SeekerNode
    {
        get { return _seekerNode; }
    }

    public IEveClientController Eve
    {
        get { return _eve; }
    }

    public syvelinIGui3dEveRowSeekerProController SeekerGfx
    {
        get { return _seekerGfx; }
    }

    /// <summary>
    /// baseGfx and nodeBase hand out the same row and node as _seekerGfx and _seekerNode, typed as
    /// their base classes.
    /// </summary>
    public syvelinIGui3dBaseController baseGfx
    {
        get { return _seekerGfx; }
    }

    public string referenceID
    {
        get { return _seekerNode != null ? _seekerNode.reference : "-1"; }
    }

    public Base nodeBase
    {
        get { return _seekerNode; }
    }

    /// <summary>
    /// Holds the full list from the last force-timer or timer-calendar get reply, covering every
    /// component and not just this node. Back replaces only this node's entries before sending it
    /// all back under set. It is null from the moment one of those editors opens until its reply
    /// arrives.
    /// </summary>
    List<ForceTimerModel > forceTimerTmp= new List<ForceTimerModel>(); 


    /// <summary>
    /// Optional; without it Favorites does nothing and an EditUI removal skips the scene refresh.
    /// </summary>
    private msSceneController _msSceneController;

    public seekerMVController(Seeker seekerNode, IEveClientController eve,
        syvelinIGui3dEveRowSeekerProController seekerGfx, msSceneController msSceneController = null)
    {
        _seekerNode = seekerNode;
        _eve = eve;
        _seekerGfx = seekerGfx;
        _msSceneController = msSceneController;

        // Applied once with the current mode before subscribing, so the row starts in the right
        // timer-mode state and later switches arrive through the event.
        onChangeEditMode(msUtility.editMode);

        msUtility.onChangeEditMode += onChangeEditMode;

        // With no node or no row, no node or row handlers are added and the row is never filled.
        if (_seekerNode != null && _seekerGfx != null)
        {
            _seekerGfx.baseItemRow.boldText = _seekerNode.boldText;

            _seekerNode.onGuiBehaviourChangeCallback += onGuiBehaviourChangeCallback;
            _seekerNode.onValueChangeCallback += onValueChangeCallback;

            _seekerGfx.baseItemRow.isTimed = _seekerNode.isTimed;
            // Row edits are written straight into the node through SetValue.
            _seekerGfx.onValueChangeCallback += (sender, value) => { _seekerNode.SetValue(value); };
            _seekerGfx.onClickComponentCallback += onBuildOptions;
            _seekerNode.onTimerChangeCallback += onTimerChange;

            // Shows the node's current value before any change notification arrives.
            _seekerGfx.SetValue(_seekerNode.value);


            // Runs after the handlers are attached, so a behaviour change it reports reaches
            // onGuiBehaviourChangeCallback and sets the row's hide and disable state.
            _seekerNode.ComputeGuiBehaviour();
        }
    }

    /// <summary>
    /// Detaches the edit-mode handler and the node's three named handlers, closes any open editor
    /// together with its tunnel reply handlers, then drops the references so isValid turns false
    /// for late callbacks.
    /// </summary>
    public void Destroy()
    {
        msUtility.onChangeEditMode -= onChangeEditMode;

        if (_seekerNode != null)
        {
            _seekerNode.onValueChangeCallback -= onValueChangeCallback;
            _seekerNode.onGuiBehaviourChangeCallback -= onGuiBehaviourChangeCallback;
            _seekerNode.onTimerChangeCallback -= onTimerChange;
        }

        if (_timerGfx != null)
        {
            // The calendar-days handler is removed only while the node is still known; the editor
            // is destroyed either way.
            if (_seekerNode != null)
                _seekerNode.scene.logicDataTunnel.onValueChangeCallback -= onCalendarDaysLogicDataMessage;

            GameObject.Destroy(_timerGfx.item.gameObject);
            _timerGfx = null;
        }

        if (_forceTimerGfx != null)
        {
            // Both reply handlers are removed because this field holds whichever of the two
            // editors is open; removing a delegate that was never added has no effect.
            _seekerNode.scene.logicDataTunnel.onValueChangeCallback -= onForceTimerLogicDataMessage;
            _seekerNode.scene.logicDataTunnel.onValueChangeCallback -= onTimerCalendarLogicDataMessage;

            GameObject.Destroy(_forceTimerGfx.item.gameObject);
            _forceTimerGfx = null;
        }

        _eve = null;
        _seekerNode = null;
        _seekerGfx = null;
    }

    /// <summary>
    /// Forwards the refresh to the row while it still exists.
    /// </summary>
    public void UpdatePresentation()
    {
        if (_seekerGfx != null)
            _seekerGfx.Update();
    }

    private void onGuiBehaviourChangeCallback(Base sender)
    {
        // The row hides when the node says so or when its view mode is Hidden; disabling follows
        // the node's flag alone.
        _seekerGfx.IsHide = sender.isHide || sender.viewMode == EComponentGuiViewMode.Hidden;
        _seekerGfx.IsDisable = sender.isDisable;
    }

    private void onValueChangeCallback(Base sender, EChanger eChanger)
    {
        // Does nothing after Destroy, or when the controller was built without a node, client or
        // row.
        if (!isValid()) return;

        var oSeeker = sender as Seeker;
        switch (eChanger)
        {
            // Init carries the node's confirmed state: the row shows its value and keeps the
            // feedback bar only while the node still waits for a response.
            case EChanger.Init:
                _seekerGfx.isFeedbackBarVisible = oSeeker.isWaitingResponse;
                _seekerGfx.SetValue(oSeeker.value);
                break;
            // Model means the value changed locally and must go out: the node is sent to the
            // client, and the feedback bar stays up until a later Init sets it from
            // isWaitingResponse.
            case EChanger.Model:
                _eve.DispatchNodeValue(sender);
                _seekerGfx.isFeedbackBarVisible = true;
                break;
        }
    }

    /// <summary>
    /// Runs on each row click. The editor that opens depends on the edit mode at that moment;
    /// Normal and the other unlisted modes do nothing here.
    /// </summary>
    private void onBuildOptions()
    {
        var mode = msUtility.editMode;
        switch (mode)
        {
            case EEditMode.Timer:
                // The editor's handlers edit this copy and push each changed week back to the node
                // through SetTimer.
                timers = new SceneWeekTimerCollection(_seekerNode.GetTimers());

                {
                    // Full-screen editor named after the row label and placed at z -1; it is laid
                    // out again the same way on every screen change.
                    _timerGfx = msFactory.CreateTimer("_timer_" + _seekerGfx.baseItemRow.label);

                    _timerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                    _timerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    _timerGfx.item.transform.localPosition = new Vector3(_timerGfx.item.transform.localPosition.x, _timerGfx.item.transform.localPosition.y, -1f);
                    _timerGfx.item.onScreenChangedCallback += (w, h) =>
                    {
                        _timerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                        _timerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                        _timerGfx.item.transform.localPosition = new Vector3(_timerGfx.item.transform.localPosition.x, _timerGfx.item.transform.localPosition.y, -1f);
                    };

                    _timerGfx.item.onLayerChangedCallback += (Obj, previousLayer) =>
                    {
                        _timerGfx.item.layer = Obj.layer;
                    };
                    _timerGfx.item.onTransparencyCallback += (transparency) =>
                    {
                        _timerGfx.item.transparency = transparency;
                    };

                    // The editor starts on the row's layer and shows the row's label.
                    _timerGfx.item.layer = _seekerGfx.item.layer;
                    _timerGfx.label = _seekerGfx.baseItemRow.label;
                    _timerGfx.useModeInEvents = msUtility.isSunriseSunsetPresent;

                    // Adds one tab per week timer the node has, in the order GetAllTimersWeekNames
                    // returns them.
                    foreach (var dayname in _seekerNode.GetTimers().GetAllTimersWeekNames())
                        _timerGfx.AddTimer(dayname);

                    // Selects the first week. Every handler below treats a current timer of -1 as
                    // no week selected and does nothing.
                    _timerGfx.currentTimer = 0;


                    {
                        // Fills the event list for the selected week and day mask. Each stored
                        // event becomes a summary that carries the event as user data, plus a
                        // clone row showing its stored value.
                        syvelinGui3dEveTimerProControllerEvent onDaysLoadCallback = (sender =>
                        {
                            if (sender.currentTimer > -1)//non e' vuoto
                            {
                                var timerweek = timers.GetTimerWeekByIndex(sender.currentTimer);
                                if (timerweek!=null)
                                {
                                    // The editor's day mask is cut to a byte before the lookup.
                                    var events= timerweek.GetEventsByDaysMask((byte)sender.currentDayMask);
                                    for (int i = 0; i < events.Count; i++)
                                    {
                                        var e = events[i];
                                        // Bit 0x80 marks an enabled event, as the create and edit
                                        // handlers write it, so the last argument is true only
                                        // when that bit is clear: a mask of 0x85 passes false, and
                                        // 0x05 passes true.
                                        var summary=sender.AddEvent(e.daysMask, e.hour, e.minutes, e.mode, ((e.daysMask & 0x80) == 0x80) ? false : true);
                                        // The event is kept as user data so that later remove and
                                        // edit callbacks can find it again.
                                        sender.SetEventUserData(summary, e);

                                        // Stored values are numeric text. byte.Parse throws on
                                        // anything that is not a whole number from 0 to 255, which
                                        // stops the fill for the remaining events.
                                        byte index = byte.Parse(e.value);

                                        var row = CloneComponent();
                                        // Indices 0 to 4 map to the five seeker states; any other
                                        // index leaves the clone at the live row's value copied by
                                        // CloneComponent.
                                        switch (index)
                                        {
                                            case 0:
                                                row.SetValue(ESeekerValue.Idle);
                                                break;
                                            case 1:
                                                row.SetValue(ESeekerValue.PrevPlay);
                                                break;
                                            case 2:
                                                row.SetValue(ESeekerValue.PrevStop);
                                                break;
                                            case 3:
                                                row.SetValue(ESeekerValue.NextPlay);
                                                break;
                                            case 4:
                                                row.SetValue(ESeekerValue.NextStop);
                                                break;
                                        }
                                        summary.AddComponent(row);
                                        summary.Update();
                                    }
                                }
                            }
                        });
                        // Selecting a day and rebuilding a day both refill the list in the same
                        // way.
                        _timerGfx.onDayCallback += onDaysLoadCallback;
                        _timerGfx.onDayRebuildCallback += onDaysLoadCallback;

                        // A new summary becomes a new event with second 0 and value "0", which
                        // shows as Idle when the list is refilled.
                        _timerGfx.onCreateEventSummary += (sender, summary) =>
                        {
                            if (sender.currentTimer > -1)//non e' vuoto
                            {

                                byte maskday = (byte)summary.maskDays;
                                // Sets bit 0x80 for an enabled summary and leaves the mask as it
                                // came for a disabled one. Example: mask 0x03, enabled, gives
                                // 0x83; disabled, it stays 0x03.
                                maskday = (byte)(maskday | (summary.disable ? 0 : 0x80));

                                var timerweek = timers.GetTimerWeekByIndex(sender.currentTimer);
                                if (timerweek!=null)
                                {
                                    var e = timerweek.AddEvent(summary.hours, summary.minutes, 0, maskday, summary.mode,
                                        "0");
                                    sender.SetEventUserData(summary, e);
                                    // Pushes the whole edited week back to the node.
                                    _seekerNode.SetTimer(timerweek);
                                }
                            }
                        };
                        // Removes the event bound to the summary; a summary without user data is
                        // ignored.
                        _timerGfx.onEventRemoveCallback += (sender, summary) =>
                        {
                            if (sender.currentTimer > -1)//non e' vuoto
                            {
                                var timerweek = timers.GetTimerWeekByIndex(sender.currentTimer);
                                if (timerweek!=null)
                                {
                                    var e = (SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                    if (e!=null)
                                    {
                                        timerweek.RemoveEvent(e);
                                        _seekerNode.SetTimer(timerweek);
                                    }
                                }
                            }
                        };
                        // Events are replaced rather than changed. The old one is removed and a
                        // new one is added with the edited time and days, the summary's mode and
                        // the old value. The new event is then rebound to the summary so later
                        // callbacks find it.
                        _timerGfx.onEventEditCallback += (sender, edit, summary) =>
                        {
                            if (sender.currentTimer > -1)//non e' vuoto
                            {
                                // Bit 0x80 is set or cleared from the summary's disable flag, so
                                // the edit's own bit never survives. Example: edit mask 0x83 with
                                // a disabled summary gives 0x03.
                                int maskday = (int)edit.maskDays;
                                if (summary.disable)
                                    maskday &= ~0x80;
                                else
                                    maskday |= 0x80;


                                var timerweek = timers.GetTimerWeekByIndex(sender.currentTimer);
                                if (timerweek!=null)
                                {
                                    var e = (SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                    if (e!=null)
                                    {
                                        var value = e.value;
                                        timerweek.RemoveEvent(e);
                                        var e1 = timerweek.AddEvent(edit.hours, edit.minutes, 0, (byte)maskday,
                                            summary.mode, value);
                                        sender.SetEventUserData(summary, e1);
                                        _seekerNode.SetTimer(timerweek);
                                    }
                                }
                            }
                        };
                        // Keeps the event's hour, minutes and full day mask, including its enable
                        // bit, and swaps in the summary's current value.
                        _timerGfx.onEventEditValueCallback += (sender, summary) =>
                        {
                            if (sender.currentTimer > -1)//non e' vuoto
                            {
                                var timerweek = timers.GetTimerWeekByIndex(sender.currentTimer);
                                if (timerweek!=null)
                                {
                                    var e = (SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                    if (e!=null)
                                    {
                                        var hh = e.hour;
                                        var mm = e.minutes;
                                        var md = e.daysMask;
                                        timerweek.RemoveEvent(e);
                                        var e1 = timerweek.AddEvent(hh, mm, 0, md, summary.mode, summary.GetValue());
                                        sender.SetEventUserData(summary, e1);
                                        _seekerNode.SetTimer(timerweek);
                                    }
                                }
                            }
                        };
                        // On an enable toggle, time and days come from the summary, the stored
                        // value is kept, and bit 0x80 follows the disable flag.
                        _timerGfx.onEventStateCallback += (sender, summary) =>
                        {
                            if (sender.currentTimer > -1)//non e' vuoto
                            {
                                int maskday = (int)summary.maskDays;
                                if (summary.disable)
                                    maskday &= ~0x80;
                                else
                                    maskday |= 0x80;

                                var timerweek = timers.GetTimerWeekByIndex(sender.currentTimer);
                                if (timerweek!=null)
                                {
                                    var e = (SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                    if (e!=null)
                                    {
                                        var value = e.value;
                                        timerweek.RemoveEvent(e);
                                        var e1 = timerweek.AddEvent(summary.hours, summary.minutes, 0, (byte)maskday,
                                            summary.mode, value);
                                        sender.SetEventUserData(summary, e1);
                                        _seekerNode.SetTimer(timerweek);
                                    }
                                }
                            }
                        };
                        // On a mode change, the event is rebuilt exactly as for a state change,
                        // taking the new mode from the summary.
                        _timerGfx.onEventModeCallback += (sender, summary) =>
                        {
                            if (sender.currentTimer > -1)//non e' vuoto
                            {
                                int maskday = (int)summary.maskDays;
                                if (summary.disable)
                                    maskday &= ~0x80;
                                else
                                    maskday |= 0x80;

                                var timerweek = timers.GetTimerWeekByIndex(sender.currentTimer);
                                if (timerweek!=null)
                                {
                                    var e = (SceneWeekTimer.Event)sender.GetEventUserData(summary);
                                    if (e!=null)
                                    {
                                        var value = e.value;
                                        timerweek.RemoveEvent(e);
                                        var e1 = timerweek.AddEvent(summary.hours, summary.minutes, 0, (byte)maskday,
                                            summary.mode, value);
                                        sender.SetEventUserData(summary, e1);
                                        _seekerNode.SetTimer(timerweek);
                                    }
                                }
                            }
                        };
                    }

                    // Assigned rather than added, so this is the only back handler: it stops
                    // listening for calendar replies and destroys the editor.
                    _timerGfx.onBackCallback = sender =>
                    {
                        _seekerNode.scene.logicDataTunnel.onValueChangeCallback -= onCalendarDaysLogicDataMessage;
                        GameObject.Destroy(_timerGfx.item.gameObject);
                        _timerGfx = null;
                    };


                    // Sends the selected calendar days under days_set as a JSON array of
                    // invariant-culture date strings; the reply handler parses them back with the
                    // same culture. Example: two days give ["a","b"] once the trailing comma is
                    // cut, and no days give [].
                    _timerGfx.onCalendarDaysChangeCallback += (sender) =>
                    {
                        string json = "[";
                        foreach (DateTime day in sender.selectedDateInCalendar)
                        {
                            json += "\"" + day.ToString(CultureInfo.InvariantCulture) + "\",";
                        }
                        // A trailing comma exists only when at least one day was appended.
                        if (sender.selectedDateInCalendar != null && sender.selectedDateInCalendar.Length > 0)
                            json = json.Substring(0, json.Length - 1);
                        json += "]";

                        var parm = new Dictionary<string, string>();
                        parm.Add("days_set", json);
                        // A request from this instance to the logic side, addressed by the node's
                        // reference.
                        var data = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.Timer,
                            ELogicDataTunnelCommandType.Request,
                            msUtility.InstanceID(), LogicDataTunnelProtocol.EVELogicID,
                            _seekerNode.reference, parm);
                        msUtility.logicDataTunnelManager().SendMessage(data);
                    
                    };
                }


                {
                    // Event sub-editor attached to the timer editor. Back and delete hide it
                    // rather than destroy it, and every layout keeps it at 0.1 below the timer
                    // editor's z.
                    var oEventGfx = syvelin.Unity.Gui.System.CreateEvent();
                    oEventGfx.onBackCallback += senders =>
                    {
                        oEventGfx.item.Show(false, true);
                    };
                    oEventGfx.onDeleteCallback += senders =>
                    {
                        oEventGfx.item.Show(false, true);
                    };
                    oEventGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                    oEventGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    oEventGfx.item.transform.localPosition = new Vector3(oEventGfx.item.transform.localPosition.x, oEventGfx.item.transform.localPosition.y, _timerGfx.item.transform.localPosition.z - 0.1f);
                    oEventGfx.item.onScreenChangedCallback = (w, h) =>
                    {
                        oEventGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                        oEventGfx.item.AlignToScreen(msScreen.AlignmentMode);
                        oEventGfx.item.transform.localPosition = new Vector3(oEventGfx.item.transform.localPosition.x, oEventGfx.item.transform.localPosition.y, _timerGfx.item.transform.localPosition.z - 0.1f);
                    };

                    // Starts inactive until the timer editor shows it.
                    oEventGfx.item.isActive = false;
                    _timerGfx.SetEventController(oEventGfx);
                    oEventGfx.Update();
                }

                // Runs after every handler is attached, so any day callback raised while today is
                // selected and events are dispatched fills the list from timers.
                _timerGfx.SelectToday();
                _timerGfx.RemoveAllEvents();
                _timerGfx.DispatchEvents();
                _timerGfx.Update();

                // Subscribes before days_get is sent so the reply cannot arrive unheard; Back and
                // Destroy remove this handler.
                _seekerNode.scene.logicDataTunnel.onValueChangeCallback += onCalendarDaysLogicDataMessage;

                {
                    var parm = new Dictionary<string, string>();
                    parm.Add("days_get", "");
                    var data = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.Timer, ELogicDataTunnelCommandType.Request,
                        msUtility.InstanceID(), LogicDataTunnelProtocol.EVELogicID, _seekerNode.reference, parm);
                    msUtility.logicDataTunnelManager().SendMessage(data);
                }

                break;
            case EEditMode.EditUI:
                {
                    // Edit menu for this row. Removing takes the node out of its parent and, when
                    // a scene controller exists, refreshes the current scene node.
                    var menu = new editUIMVController(_seekerNode, _seekerGfx, true);
                    menu.onRemoveClicked = sender =>
                    {
                        _seekerNode.parent.RemoveChild(_seekerNode);
                        if (_msSceneController != null)
                            _msSceneController.RefreshCurrentNode();
                    };
                }
                break;
            case EEditMode.Favorites:
                // Without a scene controller there is no favourites node to add to.
                if (_msSceneController == null) break;
                // Adds the node to the favourites and shows the confirm bar, the same bar
                // onChangeEditMode shows for nodes already in the list.
                _msSceneController.AddFavoriteToCurrentNode(_seekerNode);
                _seekerGfx.baseItemRow.isConfirmActionBarVisible = true;
                break;
            case EEditMode.ForceTimer:
                {
                    // Force-timer editor, with the same full-screen layout at z -1 as the timer
                    // editor.
                    _forceTimerGfx = msFactory.CreateForceTimer("_forceTimer");

                    _forceTimerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                    _forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    _forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y, -1f);
                    _forceTimerGfx.item.onScreenChangedCallback += (w, h) =>
                    {
                        _forceTimerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                        _forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                        _forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y, -1f);
                    };

                    _forceTimerGfx.item.onLayerChangedCallback += (Obj, previousLayer) =>
                    {
                        _forceTimerGfx.item.layer = Obj.layer;
                    };
                    _forceTimerGfx.item.onTransparencyCallback += (transparency) =>
                    {
                        _forceTimerGfx.item.transparency = transparency;
                    };

                    _forceTimerGfx.item.layer = _seekerGfx.item.layer;
                    _forceTimerGfx.label = _seekerGfx.baseItemRow.label;


                    // Back merges and saves only once the get reply has arrived; either way the
                    // editor is destroyed and its reply handler removed.
                    _forceTimerGfx.onBackCallback = sender =>
                    {


                        if (forceTimerTmp != null)
                        {
                            // Entries for other components are kept, and this node's entries are
                            // replaced by what the editor returns. Example: a reply with 2 rows
                            // for this node and 3 for others, with GetData returning 3 rows, sends
                            // 3 + 3 = 6.
                            forceTimerTmp.RemoveAll(x => x.ComponentID == nodeBase.reference);

                            List<ForceTimerModel> list = sender.GetData();
                            forceTimerTmp.AddRange(list);

                            // The whole list goes out under set, so the logic side receives every
                            // component's entries, not just this node's.
                            string json = ForceTimerModel.ToJSON(forceTimerTmp);
                        
                            var parm = new Dictionary<string, string>();
                            parm.Add("set", json);
                            var data = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.ForceTimer,
                                ELogicDataTunnelCommandType.Request,
                                msUtility.InstanceID(), LogicDataTunnelProtocol.EVELogicID,
                                _seekerNode.reference, parm);
                        msUtility.logicDataTunnelManager().SendMessage(data);
                        }




                        GameObject.Destroy(_forceTimerGfx.item.gameObject);
                        _forceTimerGfx = null;
                        _seekerNode.scene.logicDataTunnel.onValueChangeCallback -= onForceTimerLogicDataMessage;
                    };


                    // Add creates a start-and-end-date row holding a clone set to the node's
                    // current value, tagged with the node's reference, the key the reply handler
                    // matches ComponentID against.
                    _forceTimerGfx.onAddCallback = sender =>
                    {
                        var row = _forceTimerGfx.addEvent(EForceTimerRowStyle.StartEndDate);
                        var row2 = CloneComponent();
                        row2.SetValue(_seekerNode.value);
                        row.AddComponent(row2, nodeBase.reference);
                        row.Update();
                    };



                    // Back merges into the list of this editor's own reply only.
                    forceTimerTmp = null;
                    // Attached before the get request goes out so the reply is caught; Back
                    // removes it again.
                    _seekerNode.scene.logicDataTunnel.onValueChangeCallback += onForceTimerLogicDataMessage;


                    {
                        var parm = new Dictionary<string, string>();
                        parm.Add("get", "");
                        var data = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.ForceTimer, ELogicDataTunnelCommandType.Request,
                            msUtility.InstanceID(), LogicDataTunnelProtocol.EVELogicID, _seekerNode.reference, parm);
                        msUtility.logicDataTunnelManager().SendMessage(data);
                    }

                }
                break;
            case EEditMode.TimerCalendar:
                {
                    // Timer-calendar editor, built like the force-timer editor but talking to the
                    // TimerCalendar plugin and using start-date rows.
                    _forceTimerGfx = msFactory.CreateForceTimer("_timerCalendar");

                    _forceTimerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                    _forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                    _forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y, -1f);
                    _forceTimerGfx.item.onScreenChangedCallback += (w, h) =>
                    {
                        _forceTimerGfx.item.size = new Vector3(msScreen.AppWidth, msScreen.AppHeight);
                        _forceTimerGfx.item.AlignToScreen(msScreen.AlignmentMode);
                        _forceTimerGfx.item.transform.localPosition = new Vector3(_forceTimerGfx.item.transform.localPosition.x, _forceTimerGfx.item.transform.localPosition.y, -1f);
                    };

                    _forceTimerGfx.item.onLayerChangedCallback += (Obj, previousLayer) =>
                    {
                        _forceTimerGfx.item.layer = Obj.layer;
                    };
                    _forceTimerGfx.item.onTransparencyCallback += (transparency) =>
                    {
                        _forceTimerGfx.item.transparency = transparency;
                    };

                    _forceTimerGfx.item.layer = _seekerGfx.item.layer;
                    _forceTimerGfx.label = _seekerGfx.baseItemRow.label;


                    // Same merge-and-save as the force-timer Back, but sent to the TimerCalendar
                    // plugin and removing that plugin's reply handler.
                    _forceTimerGfx.onBackCallback = sender =>
                    {


                        if (forceTimerTmp != null)
                        {
                            forceTimerTmp.RemoveAll(x => x.ComponentID == nodeBase.reference);

                            List<ForceTimerModel> list = sender.GetData();
                            forceTimerTmp.AddRange(list);

                            var json = ForceTimerModel.ToJSON(forceTimerTmp);
                        
                            var parm = new Dictionary<string, string>();
                            parm.Add("set", json);
                            var data = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.TimerCalendar,
                                ELogicDataTunnelCommandType.Request,
                                msUtility.InstanceID(), LogicDataTunnelProtocol.EVELogicID,
                                _seekerNode.reference, parm);
                        msUtility.logicDataTunnelManager().SendMessage(data);
                        }




                        GameObject.Destroy(_forceTimerGfx.item.gameObject);
                        _forceTimerGfx = null;
                        _seekerNode.scene.logicDataTunnel.onValueChangeCallback -= onTimerCalendarLogicDataMessage;
                    };


                    _forceTimerGfx.onAddCallback = sender =>
                    {
                        // Adds start-date rows only, unlike the force-timer editor.
                        var row = _forceTimerGfx.addEvent(EForceTimerRowStyle.StartDate);
                        var row2 = CloneComponent();
                        row2.SetValue(_seekerNode.value);
                        row.AddComponent(row2, nodeBase.reference);
                        row.Update();
                    };


                    // Back merges into the list of this editor's own reply only.
                    forceTimerTmp = null;
                    // As with the force-timer editor, the reply handler is attached before the get
                    // request.
                    _seekerNode.scene.logicDataTunnel.onValueChangeCallback += onTimerCalendarLogicDataMessage;

                    {
                        var parm = new Dictionary<string, string>();
                        parm.Add("get", "");
                        var data = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.TimerCalendar, ELogicDataTunnelCommandType.Request,
                            msUtility.InstanceID(), LogicDataTunnelProtocol.EVELogicID, _seekerNode.reference, parm);
                        msUtility.logicDataTunnelManager().SendMessage(data);
                    }

                }
                break;
        }
    }

    /// <summary>
    /// Keeps the row's timed marker and the timer editor's feedback bar in step with the node, then
    /// acts on where the change came from.
    /// </summary>
    private void onTimerChange(Base sender, SceneWeekTimer oTimer, EChanger eChanger)
    {
        _seekerGfx.baseItemRow.isTimed = _seekerNode.isTimed;
        if (_timerGfx != null)
        {
            _timerGfx.isFeedbackBarVisible = sender.IsWaitingTimerResponse(oTimer);
        }

        switch (eChanger)
        {
            case EChanger.Init:
                // Confirmed timers replace the working copy, and an open editor is cleared and
                // redrawn from it.
                timers = new SceneWeekTimerCollection(sender.GetTimers());
                if (_timerGfx != null)
                {
                    _timerGfx.RemoveAllEvents();
                    _timerGfx.DispatchEvents();
                    _timerGfx.Update();
                }
                break;
            case EChanger.Dispatch:
                break;
            case EChanger.Model:
                // Locally changed timers are sent to the client; Dispatch needs no action.
                _eve.DispatchTimer(oTimer);
                break;
        }
    }


    /// <summary>
    /// Builds a display copy of the live row for editor lists: same label, icons and current value,
    /// with no background, selection-only interaction and icon style. Callers then overwrite the
    /// value with the one they store.
    /// </summary>
    private syvelinIGui3dEveRowSeekerProController CloneComponent()
    {
        var row = msFactory.CreateSeeker(_seekerGfx.baseItemRow.label);
        row.SetIcon(_seekerGfx.prevIcon, _seekerGfx.nextIcon);
        row.SetValue(_seekerGfx.GetValue());
        row.baseItemRow.withoutBackground = true;
        row.interactionMode = ESeekerInteractionMode.Selection;
        row.item.eVisualStyle = syvelinGui3dItem.EVisualStyle.IconStyle;
        return row;
    }

    /// <summary>
    /// Clears the confirm bar, then sets isTimerMode: on for the editing modes and Favorites, off
    /// for Normal, Info and Recording. Each step skips a null row, as when the constructor runs
    /// without one.
    /// </summary>
    private void onChangeEditMode(EEditMode mode)
    {
        // The confirm bar is cleared on every switch; only Favorites can turn it back on.
        if (_seekerGfx != null) _seekerGfx.baseItemRow.isConfirmActionBarVisible = false;
        switch (mode)
        {
            case EEditMode.Normal:
                if (_seekerGfx != null)
                    _seekerGfx.isTimerMode = false;
                break;
            case EEditMode.Timer:
            case EEditMode.EditUI:
            case EEditMode.ForceTimer:
            case EEditMode.TimerCalendar:
                if (_seekerGfx != null)
                    _seekerGfx.isTimerMode = true;
                break;
            // Zwave and any mode not listed leave isTimerMode as it was.
            case EEditMode.Zwave:
                break;
            case EEditMode.Info:
                if (_seekerGfx != null)
                    _seekerGfx.isTimerMode = false;
                break;
            case EEditMode.Recording:
                if (_seekerGfx != null)
                    _seekerGfx.isTimerMode = false;
                break;
            case EEditMode.Favorites:
                if (_seekerGfx != null)
                {
                    _seekerGfx.isTimerMode = true;
                    // The confirm bar shows when this node's reference is already in the current
                    // favourites list.
                    if (_msSceneController != null && _msSceneController.currentFavoriteNode != null && _msSceneController.currentFavoriteNode.favoriteList != null)
                        _seekerGfx.baseItemRow.isConfirmActionBarVisible = _msSceneController.currentFavoriteNode.favoriteList.Where(x => x.reference == _seekerNode.reference).Count() > 0;
                }
                break;
        }
    }


    /// <summary>
    /// True only while node, client and row are all set; it turns false after Destroy, so late
    /// value callbacks do nothing.
    /// </summary>
    private bool isValid()
    {
        return _seekerGfx != null && _eve != null && _seekerNode != null;
    }
    /// <summary>
    /// Reply handler for the timer editor's days_get request; only Init changes carry a tunnel
    /// message to act on.
    /// </summary>
    private void onCalendarDaysLogicDataMessage(Base sender_base, EChanger eChanger)
    {
        switch (eChanger)
        {
            case EChanger.Init:
                // Decodes the tunnel's current message for this instance; only a Timer response
                // for this node that carries days_get is used.
                var data = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(sender_base.scene.logicDataTunnel.json, msUtility.InstanceID());
                if (data != null && data.componentReference == _seekerNode.reference &&
                    data.plugin == ELogicDataTunnelPluginType.Timer &&
                    data.command == ELogicDataTunnelCommandType.Response && data.parameters.ContainsKey("days_get"))
                {
                    // Dates are collected one at a time by growing the array. A string that does
                    // not parse leaves DateTime.MinValue in its slot instead of being dropped.
                    DateTime[] dates = new DateTime[0];

                    var json = LogicDataTunnelProtocol.DecodeBase64(data.parameters["days_get"]);
                    // An empty reply leaves the editor's selection unchanged.
                    if (!string.IsNullOrEmpty(json))
                    {
                        var array = syvelinJson.ParseAsArray(json);
                        if (array != null)
                            foreach (string str in array)
                            {
                                Array.Resize(ref dates, dates.Length + 1);
                                DateTime.TryParse(str, CultureInfo.InvariantCulture, DateTimeStyles.None, out dates[dates.Length - 1]);
                            }

                        // The editor may have been closed before the reply came.
                        if (_timerGfx != null)
                            _timerGfx.selectedDateInCalendar = dates;
                        
                        syvelin.Console.WriteLine("TIMER DAYS ARRIVED");
                    }
                }

                break;
            case EChanger.Dispatch:
                break;
            case EChanger.Model:
                break;
        }
    }

    /// <summary>
    /// Reply handler for the force-timer get request; it stores the full list and draws this node's
    /// entries.
    /// </summary>
    private void onForceTimerLogicDataMessage(Base sender_base, EChanger eChanger)
    {
        switch (eChanger)
        {
            case EChanger.Init:
                // Only a ForceTimer response for this node that carries get is used; TimerCalendar
                // responses go to the handler below.
                var data = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(sender_base.scene.logicDataTunnel.json, msUtility.InstanceID());
                if (data != null && data.componentReference == _seekerNode.reference &&
                    data.plugin == ELogicDataTunnelPluginType.ForceTimer &&
                    data.command == ELogicDataTunnelCommandType.Response && data.parameters.ContainsKey("get"))
                {

                        // The reply list is stored whole for Back to merge into, while only this
                        // node's rows are drawn.
                        var json = LogicDataTunnelProtocol.DecodeBase64(data.parameters["get"]);
                        var forceTimerList = ForceTimerModel.FromJSON(json);
                        this.forceTimerTmp = forceTimerList;
                        syvelin.Console.WriteLine("DATA ARRIVED");
                        if (_forceTimerGfx != null)
                        {
                            // Clears the list before drawing so that a repeated reply does not
                            // duplicate rows.
                            _forceTimerGfx.removeAllItemToList();
                            foreach (var row in forceTimerList)
                            {
                            Debug.Log("row.ComponentID-->" + row.ComponentID);
                            if (row.ComponentID==nodeBase.reference)
                            {
                                var newEvent=_forceTimerGfx.addEvent(EForceTimerRowStyle.StartEndDate);
                                var newSeekerRow = CloneComponent();
                                // A value that is not a number, or not 0 to 4, leaves the clone at
                                // the live row's value.
                                int val = int.MinValue;
                                if (int.TryParse(row.Value, out val))
                                {
                                    switch (val)
                                        {
                                            case 0:
                                                newSeekerRow.SetValue(ESeekerValue.Idle);
                                                break;
                                            case 1:
                                                newSeekerRow.SetValue(ESeekerValue.PrevPlay);
                                                break;
                                            case 2:
                                                newSeekerRow.SetValue(ESeekerValue.PrevStop);
                                                break;
                                            case 3:
                                                newSeekerRow.SetValue(ESeekerValue.NextPlay);
                                                break;
                                            case 4:
                                                newSeekerRow.SetValue(ESeekerValue.NextStop);
                                                break;
                                        }

                                    }
                                    // Start and end dates come from the stored entry.
                                    newEvent.startDateTime = row.StartDate;
                                    newEvent.endDateTime = row.EndDate;
                                    newEvent.uiStyle = EForceTimerRowStyle.StartEndDate;

                                    newEvent.AddComponent(newSeekerRow, nodeBase.reference);
                                    newEvent.Update();
                                }
                            }

                        }
                }

                break;
            case EChanger.Dispatch:
                break;
            case EChanger.Model:
                break;
        }
    }

    /// <summary>
    /// Reply handler for the timer-calendar get request, matching the force-timer handler except
    /// for plugin and row style.
    /// </summary>
    private void onTimerCalendarLogicDataMessage(Base sender_base, EChanger eChanger)
    {
        switch (eChanger)
        {
            case EChanger.Init:
                // Only a TimerCalendar response for this node that carries get is used.
                var data = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(sender_base.scene.logicDataTunnel.json, msUtility.InstanceID());
                if (data != null && data.componentReference == _seekerNode.reference &&
                    data.plugin == ELogicDataTunnelPluginType.TimerCalendar &&
                    data.command == ELogicDataTunnelCommandType.Response && data.parameters.ContainsKey("get"))
                {
                    var json = LogicDataTunnelProtocol.DecodeBase64(data.parameters["get"]);
                    var forceTimerList = ForceTimerModel.FromJSON(json);
                    this.forceTimerTmp = forceTimerList;
                    syvelin.Console.WriteLine("DATA ARRIVED");
                    if (_forceTimerGfx != null)
                    {
                        _forceTimerGfx.removeAllItemToList();
                        foreach (var row in forceTimerList)
                        {
                            Debug.Log("row.ComponentID-->" + row.ComponentID);
                            if (row.ComponentID == nodeBase.reference)
                            {
                                // Created as a start-and-end row and switched to start-date style
                                // below, matching the rows this editor's Add makes.
                                var newEvent = _forceTimerGfx.addEvent(EForceTimerRowStyle.StartEndDate);
                                var newSeekerRow = CloneComponent();
                                int val = int.MinValue;
                                if (int.TryParse(row.Value, out val))
                                {
                                    switch (val)
                                    {
                                        case 0:
                                            newSeekerRow.SetValue(ESeekerValue.Idle);
                                            break;
                                        case 1:
                                            newSeekerRow.SetValue(ESeekerValue.PrevPlay);
                                            break;
                                        case 2:
                                            newSeekerRow.SetValue(ESeekerValue.PrevStop);
                                            break;
                                        case 3:
                                            newSeekerRow.SetValue(ESeekerValue.NextPlay);
                                            break;
                                        case 4:
                                            newSeekerRow.SetValue(ESeekerValue.NextStop);
                                            break;
                                    }

                                }
                                newEvent.startDateTime = row.StartDate;
                                newEvent.endDateTime = row.EndDate;
                                newEvent.uiStyle = EForceTimerRowStyle.StartDate;

                                newEvent.AddComponent(newSeekerRow, nodeBase.reference);
                                newEvent.Update();
                            }

                        }

                    }
                }

                break;
            case EChanger.Dispatch:
                break;
            case EChanger.Model:
                break;
        }
    }

}
