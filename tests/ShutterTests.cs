/*
 * Drives a shutter row through the Home harness: a position set on the row reaches the node, a
 * reported state returns after a frame, and a copy made in the force timer panel keeps the row's
 * icons. The remaining facts reuse the shared Editors checks.
 */
using syvelin.Eden.SceneGraph;
using Xunit;

public class ShutterTests
{
    static Shutter Node()
    {
        // Open shows on the row as position 3.
        return new Shutter { reference = "shutter", name = "Blind", value = EShutterValue.Open };
    }

    [Fact]
    public void PositionGoesToTheControllerAndComesBack()
    {
        Shutter node = Node();
        using (Home home = new Home(node))
        {
            syvelinIGui3dEveRowShutterProController row = home.Row<syvelinIGui3dEveRowShutterProController>();
            Assert.Equal(3, row.GetValue());

            // Position 1 maps to Close, and it reaches the node when the change callback runs.
            row.SetValue(1);
            row.onValueChangeCallback(row);
            Assert.Equal(EShutterValue.Close, node.value);
            Assert.True(row.isFeedbackBarVisible);
            // The next frame clears the feedback bar.
            home.Frame();
            Assert.False(row.isFeedbackBarVisible);

            // A reported Stop comes back as position 2 after a frame.
            home.eve.Report(node, EShutterValue.Stop);
            home.Frame();
            Assert.Equal(2, row.GetValue());

            // Position 4 is outside the three positions traced here, and after its callback the
            // node is not left waiting for a response.
            row.SetValue(4);
            row.onValueChangeCallback(row);
            Assert.False(node.isWaitingResponse);

            msUtility.editMode = EEditMode.EditUI;
            Assert.True(row.isTimerMode);
        }
    }

    [Fact]
    public void CopiesInEditorsKeepTheIcons()
    {
        using (Home home = new Home(Node()))
        {
            syvelinIGui3dEveRowShutterProController row = home.Row<syvelinIGui3dEveRowShutterProController>();
            IconModel left = new IconModel(), hand = new IconModel(), right = new IconModel();
            row.SetIcons(left, hand, right, EShutterValue.Open);
            home.Click(EEditMode.ForceTimer);
            // Assert.Same below needs the copy that onAddCallback adds to hold the very icon
            // instances set on the source row, not equal copies.
            syvelinGui3dEveForceTimerProController panel = Home.Panel<syvelinGui3dEveForceTimerProController>();
            panel.onAddCallback(panel);
            syvelinIGui3dEveRowShutterProController copy = (syvelinIGui3dEveRowShutterProController)panel.rows[0].component;
            Assert.Same(left, copy.arrowLeftIcon);
            Assert.Same(hand, copy.handIcon);
            Assert.Same(right, copy.arrowRightIcon);
            Assert.True(copy.isTimerRow);
        }
    }

    [Fact]
    public void WeekTimer() => Editors.WeekTimer(Node(), row => ((syvelinGui3dEveRowShutterProController)row).SetValue(2), "2");

    [Fact]
    public void ForceTimer() => Editors.ForceTimer(Node(), EEditMode.ForceTimer, ELogicDataTunnelPluginType.ForceTimer, EForceTimerRowStyle.StartEndDate, "3", "3");

    [Fact]
    public void TimerCalendar() => Editors.ForceTimer(Node(), EEditMode.TimerCalendar, ELogicDataTunnelPluginType.TimerCalendar, EForceTimerRowStyle.StartDate, "3", "3");

    [Fact]
    public void EditUI() => Editors.EditUI(Node());

    [Fact]
    public void Favorites() => Editors.Favorites(Node(), (node, home) => new shutterMVController((Shutter)node, home.eve, msFactory.CreateShutter(node.name)));
}
