/*
 * Pulse rows: a tap's round trip through the node and Eve, then the shared editor runs with this
 * kind's expected values.
 */
using syvelin.Eden.SceneGraph;
using Xunit;

public class PulseTests
{
    static Pulse Node()
    {
        return new Pulse { reference = "pulse", name = "Gate", value = 1 };
    }

    [Fact]
    public void TapGoesToTheControllerAndComesBack()
    {
        Pulse node = Node();
        using (Home home = new Home(node))
        {
            syvelinIGui3dEveRowPulseProController row = home.Row<syvelinIGui3dEveRowPulseProController>();
            Assert.True(row.GetValue());

            row.SetValue(false);
            // The false tap writes 0 to the node; Eve's reported 1 turns the row true again, each
            // redraw after a frame.
            row.onValueChangeCallback(row);
            Assert.Equal(0, node.value);
            Assert.True(row.isFeedbackBarVisible);
            home.Frame();
            Assert.False(row.isFeedbackBarVisible);

            home.eve.Report(node, 1);
            home.Frame();
            Assert.True(row.GetValue());

            // Force-timer mode puts the row in timer mode.
            msUtility.editMode = EEditMode.ForceTimer;
            Assert.True(row.isTimerMode);
        }
    }

    [Fact]
    public void WeekTimer() => Editors.WeekTimer(Node(), row => ((syvelinGui3dEveRowPulseProController)row).SetValue(false), "1");

    [Fact]
    public void ForceTimer() => Editors.ForceTimer(Node(), EEditMode.ForceTimer, ELogicDataTunnelPluginType.ForceTimer, EForceTimerRowStyle.StartEndDate, "1", "0");

    [Fact]
    public void TimerCalendar() => Editors.ForceTimer(Node(), EEditMode.TimerCalendar, ELogicDataTunnelPluginType.TimerCalendar, EForceTimerRowStyle.StartDate, "0", "0");

    [Fact]
    public void EditUI() => Editors.EditUI(Node());

    [Fact]
    public void Favorites() => Editors.Favorites(Node(), (node, home) => new pulseMVController((Pulse)node, home.eve, msFactory.CreatePulse(node.name)));
}
