/*
 * Checks a tuner row: the value is rounded to the step, and the digits and suffix are passed
 * through. A TextFormat entry replaces the number when the rounded value matches its key, and
 * edits reach the node. The remaining facts reuse the shared Editors checks.
 */
using syvelin.Eden.SceneGraph;
using Xunit;

public class TunerTests
{
    static Tuner Node()
    {
        return new Tuner { reference = "tuner", name = "Volume", min = 0, max = 10, step = 0.5f, digits = 1, suffix = " dB", value = 4.5f };
    }

    [Fact]
    public void ValueIsRoundedToTheStepAndNamedByTheTextFormat()
    {
        Tuner node = Node();
        // On a 0.5 step, 4.3 shows as 4.5.
        node.value = 4.3f;
        node.TextFormat.Add(0, "Mute");
        Tuner plain = Node();
        using (Home home = new Home(node, plain))
        {
            syvelinIGui3dEveRowTunerProController row = home.Row<syvelinIGui3dEveRowTunerProController>();
            Assert.Equal(4.5, row.GetValue());
            Assert.Equal(1, row.numberOfDigit);
            // The second node, left as built, shows its suffix as the unit.
            Assert.Equal(" dB", home.Row<syvelinIGui3dEveRowTunerProController>(1).measurementUnit);

            row.SetValue(6);
            row.onValueChangeCallback(row);
            Assert.Equal(6f, node.value);
            Assert.True(row.isFeedbackBarVisible);
            home.Frame();
            Assert.False(row.isFeedbackBarVisible);

            // A reported 0.1 rounds to 0, and the TextFormat entry for 0 replaces the number in
            // the drawn text.
            home.eve.Report(node, 0.1f);
            home.Frame();
            Assert.Equal(0, row.GetValue());
            Assert.Equal("Volume: Mute", row.drawnText);

            // ForceTimer also counts as a timer mode for the row.
            msUtility.editMode = EEditMode.ForceTimer;
            Assert.True(row.isTimerMode);
        }
    }

    /// <summary>
    /// 7.5 lies on the step and is expected to be stored as "7.5".
    /// </summary>
    [Fact]
    public void WeekTimer() => Editors.WeekTimer(Node(), row => ((syvelinGui3dEveRowTunerProController)row).SetValue(7.5), "7.5");

    [Fact]
    public void ForceTimer() => Editors.ForceTimer(Node(), EEditMode.ForceTimer, ELogicDataTunnelPluginType.ForceTimer, EForceTimerRowStyle.StartEndDate, "4.5", "4.5");

    [Fact]
    public void TimerCalendar() => Editors.ForceTimer(Node(), EEditMode.TimerCalendar, ELogicDataTunnelPluginType.TimerCalendar, EForceTimerRowStyle.StartDate, "4.5", "4.5");

    [Fact]
    public void DecimalPointInACommaCulture() => Editors.DecimalPointInACommaCulture(Node(), "4.5", row => ((syvelinGui3dEveRowTunerProController)row).GetValue(), 4.5, 4.5);

    [Fact]
    public void EditUI() => Editors.EditUI(Node());

    [Fact]
    public void Favorites() => Editors.Favorites(Node(), (node, home) => new tunerMVController((Tuner)node, home.eve, msFactory.CreateTuner(node.name)));
}
