/*
 * Builds the GUI parts that the scene view and other callers show. Timer and force-timer panels
 * are added as components to a new GameObject that carries the given name, while each row
 * controller is constructed straight from its label. Every method returns the interface type, so
 * callers never depend on the concrete controller.
 */
using UnityEngine;

/// <summary>
/// Makes the GUI's rows and panels, each on a GameObject of the given name or label.
/// </summary>
public static class msFactory
{
    /// <summary>
    /// The panel is a component of its own new GameObject, and destroying that GameObject takes the
    /// panel with it.
    /// </summary>
    public static syvelinIGui3dEveTimerProController CreateTimer(string name)
    {
        return new GameObject(name).AddComponent<syvelinGui3dEveTimerProController>();
    }

    public static syvelinIGui3dEveForceTimerProController CreateForceTimer(string name)
    {
        return new GameObject(name).AddComponent<syvelinGui3dEveForceTimerProController>();
    }

    /// <summary>
    /// msSceneController passes the node's name as the label, so it is the text the row shows.
    /// </summary>
    public static syvelinIGui3dEveRowLockProController CreateLock(string label)
    {
        return new syvelinGui3dEveRowLockProController(label);
    }

    public static syvelinIGui3dEveRowPulseProController CreatePulse(string label)
    {
        return new syvelinGui3dEveRowPulseProController(label);
    }

    public static syvelinIGui3dEveRowSeekerProController CreateSeeker(string label)
    {
        return new syvelinGui3dEveRowSeekerProController(label);
    }

    public static syvelinIGui3dEveRowShutterProController CreateShutter(string label)
    {
        return new syvelinGui3dEveRowShutterProController(label);
    }

    public static syvelinIGui3dEveRowSliderProController CreateSlider(string label)
    {
        return new syvelinGui3dEveRowSliderProController(label);
    }

    public static syvelinIGui3dEveRowSwitchProController CreateSwitch(string label)
    {
        return new syvelinGui3dEveRowSwitchProController(label);
    }

    /// <summary>
    /// Thermostat nodes have no row kind of their own, so msSceneController also builds their rows
    /// here.
    /// </summary>
    public static syvelinIGui3dEveRowTunerProController CreateTuner(string label)
    {
        return new syvelinGui3dEveRowTunerProController(label);
    }

    public static syvelinIGui3dEveRowTimeIntervalProController CreateTimeInterval(string label)
    {
        return new syvelinGui3dEveRowTimeIntervalProController(label);
    }
}
