/*
 * Binds one time-interval scene-graph node to its 3D row widget and keeps the two in step in both
 * directions. The constructor parses the node's JSON value into a TimeIntervalModel for the
 * widget. It then subscribes to the node's behaviour and value events, to the widget's edit and
 * click events, and to the static edit-mode event. While the node waits for a reply, the widget is
 * disabled and shows a feedback bar. Destroy unhooks the node and edit-mode handlers and drops all
 * three references.
 */
using UnityEngine;

public class timeIntervalMVController : IBaseMVController {
    syvelin.Eden.SceneGraph.TimeInterval _timeIntervalNode;
    syvelin.Eden.IEveClientController _eve;
    syvelinIGui3dEveRowTimeIntervalProController _timeIntervalGfx;
    msSceneController _msSceneController;

    public syvelin.Eden.SceneGraph.TimeInterval TimeIntervalNode
    {
        get { return _timeIntervalNode; }
    }

    public syvelin.Eden.IEveClientController Eve
    {
        get { return _eve; }
    }

    public syvelinIGui3dEveRowTimeIntervalProController TimeIntervalGfx
    {
        get { return _timeIntervalGfx; }
    }

    public syvelinIGui3dBaseController baseGfx {
        get { return _timeIntervalGfx; }
    }

    public string referenceID
    {
        get
        {
            if(_timeIntervalNode != null)
            {
                return _timeIntervalNode.reference;
            }

            return "-1";
        }
    }

    public syvelin.Eden.SceneGraph.Base nodeBase
    {
        // The as cast yields null when no node is bound.
        get { return _timeIntervalNode as syvelin.Eden.SceneGraph.Base; }
    }

    public timeIntervalMVController(syvelin.Eden.SceneGraph.TimeInterval timeIntervalNode, syvelin.Eden.IEveClientController eve, syvelinIGui3dEveRowTimeIntervalProController timeIntervalGfx, msSceneController msSceneController = null) {
        _timeIntervalNode = timeIntervalNode;
        _eve = eve;
        _timeIntervalGfx = timeIntervalGfx;
        _msSceneController = msSceneController;

        // Applies the current edit mode before subscribing, so the widget starts in the right
        // timer state even if the mode never changes.
        onChangeEditMode(msUtility.editMode);
        msUtility.onChangeEditMode += onChangeEditMode;

        if (_timeIntervalNode != null && _timeIntervalGfx != null) {

            _timeIntervalGfx.baseItemRow.boldText = _timeIntervalNode.boldText;
            TimeIntervalModel model = new TimeIntervalModel();
            model.FromJson(_timeIntervalNode.value);
            _timeIntervalGfx.Value = model;

            _timeIntervalNode.onGuiBehaviourChangeCallback += onGuiBehaviourChangeCallback;
            _timeIntervalNode.onValueChangeCallback        += onValueChangeCallback;
            // Each widget edit is serialized with ToJson and stored on the node, closing the loop
            // from widget to node.
            _timeIntervalGfx.onValueChange                 +=sender => { _timeIntervalNode.SetValue(sender.Value.ToJson());};
            _timeIntervalGfx.onClickComponentCallback      += onBuildOptions;
            // Runs after the behaviour handler is attached, so any behaviour callback it raises
            // reaches this controller.
            _timeIntervalNode.ComputeGuiBehaviour();

            // Sets the starting disabled state and waiting bar for a reply that is already
            // pending; a node disabled in its own right stays disabled.
            _timeIntervalGfx.IsDisable = _timeIntervalNode.isDisable || _timeIntervalNode.isWaitingResponse;
            _timeIntervalGfx.baseItemRow.isFeedbackBarVisible = _timeIntervalNode.isWaitingResponse;
        }
    }

    public void Destroy()
    {
        // The static event would otherwise keep this controller reachable and keep invoking it.
        msUtility.onChangeEditMode -= onChangeEditMode;
        if(_timeIntervalNode != null)
        {
            _timeIntervalNode.onValueChangeCallback -= onValueChangeCallback;
            _timeIntervalNode.onGuiBehaviourChangeCallback -= onGuiBehaviourChangeCallback;
        }

        _eve = null;
        _timeIntervalNode = null;
        _timeIntervalGfx = null;
    }

    public void UpdatePresentation()
    {
        if (_timeIntervalGfx != null) {
            _timeIntervalGfx.Update();
        }
    }

    void onGuiBehaviourChangeCallback(syvelin.Eden.SceneGraph.Base sender) {
        _timeIntervalGfx.IsHide = sender.isHide || (sender.viewMode == syvelin.Eden.SceneGraph.EComponentGuiViewMode.Hidden);
        // A pending reply overrides the node's own state: a node with isDisable false is still
        // shown disabled while isWaitingResponse is true.
        if (!_timeIntervalNode.isWaitingResponse) {
            _timeIntervalGfx.IsDisable = sender.isDisable;
        }else{
            _timeIntervalGfx.IsDisable = true;
		}
    }

    void onValueChangeCallback(syvelin.Eden.SceneGraph.Base sender, syvelin.Eden.SceneGraph.EChanger eChanger)
    {
        // After Destroy nulls the references, late callbacks stop here.
        if (!isValid()) {
            return;
        }

        switch (eChanger) {
        // For a controller-side change, the parsed model replaces the display only when FromJson
        // returns true, so an unparsable value leaves the previous display in place.
        case syvelin.Eden.SceneGraph.EChanger.Controller:
            _timeIntervalGfx.baseItemRow.isFeedbackBarVisible = sender.isWaitingResponse;
            if (_timeIntervalGfx != null) {
                TimeIntervalModel model = new TimeIntervalModel();

                if (model.FromJson(_timeIntervalNode.value)) {

                    _timeIntervalGfx.Value = model;
                }
            }
            break;

        // For a model-side change, the node is forwarded through the client controller before the
        // feedback bar is updated.
        case syvelin.Eden.SceneGraph.EChanger.Model:
            _eve.DispatchNodeValue(sender);
            _timeIntervalGfx.baseItemRow.isFeedbackBarVisible = sender.isWaitingResponse;

            break;

        default:
            break;
        }

        // Re-derives the disabled state after either case; a node disabled in its own right keeps
        // whatever state it already had.
        if (!_timeIntervalNode.isDisable) {
            _timeIntervalGfx.IsDisable = _timeIntervalNode.isWaitingResponse;
        }
    }

    /// <summary>
    /// ForceTimer, Timer, TimerCalendar, Favorites and EditUI switch the widget into timer mode;
    /// Info, Normal and Recording switch it out; Zwave and unlisted modes leave it unchanged. The
    /// widget null checks matter because the constructor calls this before testing the widget.
    /// </summary>
    void onChangeEditMode(EEditMode mode) {
        switch (mode) {

        case EEditMode.Zwave:
            break;

        case EEditMode.ForceTimer:
        case EEditMode.Timer:
        case EEditMode.TimerCalendar:
        case EEditMode.Favorites:
        case EEditMode.EditUI:
            if (_timeIntervalGfx != null) {
                _timeIntervalGfx.isTimerMode = true;
            }
            break;
        case EEditMode.Info:
        case EEditMode.Normal:
        case EEditMode.Recording:
            if (_timeIntervalGfx != null) {
                _timeIntervalGfx.isTimerMode = false;
            }
            break;
        default:
            break;
        }
    }

    bool isValid() {
        return _eve != null && _timeIntervalGfx != null && _timeIntervalNode != null;
    }

    /// <summary>
    /// A widget click builds an editing controller only in EditUI mode; every other mode does
    /// nothing.
    /// </summary>
    void onBuildOptions() {
        EEditMode mode = msUtility.editMode;
        switch (mode) {
        case EEditMode.Normal: {

        } break;

        case EEditMode.EditUI: {
            editUIMVController edit = new editUIMVController(_timeIntervalNode, _timeIntervalGfx, true);
                edit.onRemoveClicked = sender => {
                    // Removing the node from its parent is followed by a refresh of the current
                    // node, but only when a scene controller was passed in.
                    _timeIntervalNode.parent.RemoveChild(_timeIntervalNode);
                    if (_msSceneController != null) {
                        _msSceneController.RefreshCurrentNode();
                    }
                };
        } break;

        default: break;
        }
    }
}
