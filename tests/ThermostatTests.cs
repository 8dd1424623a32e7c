/*
 * Checks that a thermostat row rounds its set point to the node's step, both when the row is built
 * and when a value is reported. It also checks that the row shows a default unit and named values
 * and writes changes back to the node. The remaining facts reuse the shared Editors checks.
 */
using System.Collections.Generic;
using syvelin.Eden.SceneGraph;
using syvelin.Eden.SceneGraph.Shared;
using Xunit;

public class ThermostatTests
{
    static Thermostat Node()
    {
        return new Thermostat { reference = "thermostat", name = "Heating", min = 5, max = 30, step = 0.5f, value = 21.5f };
    }

    [Fact]
    public void SetPointIsRoundedToTheStep()
    {
        Thermostat node = Node();
        // With a step of 0.5, 21.37 rounds to 21.5.
        node.value = 21.37f;
        Thermostat named = Node();
        // The second node's TextFormat entry for 5 must reach its own row.
        named.TextFormat.Add(5, "Frost");
        using (Home home = new Home(node, named))
        {
            syvelinIGui3dEveRowTunerProController row = home.Row<syvelinIGui3dEveRowTunerProController>();
            Assert.Equal(21.5, row.GetValue());
            // The node has no suffix, yet the row shows °C.
            Assert.Equal("°C", row.measurementUnit);
            Assert.Equal("Frost", home.Row<syvelinIGui3dEveRowTunerProController>(1).TextFormat[5]);

            row.SetValue(22);
            row.onValueChangeCallback(row);
            Assert.Equal(22f, node.value);
            Assert.True(row.isFeedbackBarVisible);
            home.Frame();
            Assert.False(row.isFeedbackBarVisible);

            // 23.26 rounds to 23.5 on the 0.5 step, and the drawn text joins the name, the value
            // and the unit.
            home.eve.Report(node, 23.26f);
            home.Frame();
            Assert.Equal(23.5, row.GetValue());
            Assert.Equal("Heating: 23.5°C", row.drawnText);

            msUtility.editMode = EEditMode.Timer;
            Assert.True(row.isTimerMode);
        }
    }

    /// <summary>
    /// 22.5 lies on the step and is expected to be stored unchanged as "22.5".
    /// </summary>
    [Fact]
    public void WeekTimer() => Editors.WeekTimer(Node(), row => ((syvelinGui3dEveRowTunerProController)row).SetValue(22.5), "22.5");

    [Fact]
    public void ForceTimer() => Editors.ForceTimer(Node(), EEditMode.ForceTimer, ELogicDataTunnelPluginType.ForceTimer, EForceTimerRowStyle.StartEndDate, "21.5", "21.5");

    [Fact]
    public void TimerCalendar() => Editors.ForceTimer(Node(), EEditMode.TimerCalendar, ELogicDataTunnelPluginType.TimerCalendar, EForceTimerRowStyle.StartDate, "21.5", "21.5");

    [Fact]
    public void DecimalPointInACommaCulture() => Editors.DecimalPointInACommaCulture(Node(), "21.5", row => ((syvelinGui3dEveRowTunerProController)row).GetValue(), 21.5, 21.5);

    [Fact]
    public void EditUI() => Editors.EditUI(Node());

    [Fact]
    public void Favorites() => Editors.Favorites(Node(), (node, home) => new thermostatMVController((Thermostat)node, home.eve, msFactory.CreateTuner(node.name)));
}
