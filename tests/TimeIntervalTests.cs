/*
 * Tests a time interval row whose node value is JSON text holding start and end times. An edit is
 * written back as JSON, and the row stays disabled with feedback showing until the next frame.
 * Reported text that cannot be read leaves the shown interval unchanged.
 */
using syvelin.Eden.SceneGraph;
using Xunit;

public class TimeIntervalTests
{
    static TimeInterval Node()
    {
        return new TimeInterval { reference = "interval", name = "Watering", value = "{\"start\":\"06:00:00\",\"end\":\"06:30:00\"}" };
    }

    [Fact]
    public void IntervalGoesToTheControllerAsJsonAndComesBack()
    {
        TimeInterval node = Node();
        using (Home home = new Home(node))
        {
            syvelinIGui3dEveRowTimeIntervalProController row = home.Row<syvelinIGui3dEveRowTimeIntervalProController>();
            Assert.Equal("06:30:00", row.Value.end.ToString());

            row.Value = new TimeIntervalModel { start = new System.TimeSpan(7, 0, 0), end = new System.TimeSpan(8, 0, 0) };
            row.onValueChange(row);
            Assert.Equal(row.Value.ToJson(), node.value);
            // The row stays disabled only until the next frame.
            Assert.True(row.IsDisable);
            Assert.True(row.baseItemRow.isFeedbackBarVisible);
            home.Frame();
            Assert.False(row.IsDisable);
            Assert.False(row.baseItemRow.isFeedbackBarVisible);

            home.eve.Report(node, "{\"start\":\"20:00:00\",\"end\":\"21:00:00\"}");
            home.Frame();
            Assert.Equal(20, row.Value.start.Hours);
            // Text that is not an interval keeps the 20:00 start from the previous report.
            home.eve.Report(node, "not an interval");
            home.Frame();
            Assert.Equal(20, row.Value.start.Hours);

            msUtility.editMode = EEditMode.EditUI;
            Assert.True(row.isTimerMode);
        }
    }

    [Fact]
    public void NodeDisabledInItsOwnRightStartsDisabled()
    {
        TimeInterval node = Node();
        // The node's own disable flag is set before Home builds the row.
        node.isDisable = true;
        using (Home home = new Home(node))
            Assert.True(home.Row<syvelinIGui3dEveRowTimeIntervalProController>().IsDisable);
    }

    [Fact]
    public void EditUI() => Editors.EditUI(Node());
}
