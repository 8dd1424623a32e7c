/*
 * Seeker rows: the value's round trip, the copy a force-timer editor makes of the row, and the
 * shared editor runs.
 */
using syvelin.Eden.SceneGraph;
using Xunit;

public class SeekerTests
{
    static Seeker Node()
    {
        return new Seeker { reference = "seeker", name = "Radio", value = ESeekerValue.PrevPlay };
    }

    [Fact]
    public void ValueGoesToTheControllerAndComesBack()
    {
        Seeker node = Node();
        using (Home home = new Home(node))
        {
            syvelinIGui3dEveRowSeekerProController row = home.Row<syvelinIGui3dEveRowSeekerProController>();
            Assert.Equal(ESeekerValue.PrevPlay, row.GetValue());

            row.SetValue(ESeekerValue.NextPlay);
            // The change callback gets the new value and writes it to the node; the feedback bar
            // lasts until the next frame.
            row.onValueChangeCallback(row, ESeekerValue.NextPlay);
            Assert.Equal(ESeekerValue.NextPlay, node.value);
            Assert.True(row.isFeedbackBarVisible);
            home.Frame();
            Assert.False(row.isFeedbackBarVisible);

            // Eve's report of Idle reaches the row after a frame.
            home.eve.Report(node, ESeekerValue.Idle);
            home.Frame();
            Assert.Equal(ESeekerValue.Idle, row.GetValue());

            // Timer-calendar mode also puts the row in timer mode.
            msUtility.editMode = EEditMode.TimerCalendar;
            Assert.True(row.isTimerMode);
        }
    }

    [Fact]
    public void CopiesInEditorsKeepTheIconsAndOnlySelect()
    {
        using (Home home = new Home(Node()))
        {
            syvelinIGui3dEveRowSeekerProController row = home.Row<syvelinIGui3dEveRowSeekerProController>();
            IconModel prev = new IconModel(), next = new IconModel();
            // Icons are set on the listed row before the editor opens.
            row.SetIcon(prev, next);
            home.Click(EEditMode.ForceTimer);
            syvelinGui3dEveForceTimerProController panel = Home.Panel<syvelinGui3dEveForceTimerProController>();
            panel.onAddCallback(panel);
            // The row the editor adds holds the same icon objects, not copies, works in selection
            // mode and starts from the node's PrevPlay.
            syvelinGui3dEveRowSeekerProController copy = (syvelinGui3dEveRowSeekerProController)panel.rows[0].component;
            Assert.Same(prev, copy.prevIcon);
            Assert.Same(next, copy.nextIcon);
            Assert.Equal(ESeekerInteractionMode.Selection, copy.interactionMode);
            Assert.Equal(ESeekerValue.PrevPlay, copy.GetValue());
        }
    }

    [Fact]
    public void WeekTimer() => Editors.WeekTimer(Node(), row => ((syvelinGui3dEveRowSeekerProController)row).SetValue(ESeekerValue.NextStop), "4");

    [Fact]
    public void ForceTimer() => Editors.ForceTimer(Node(), EEditMode.ForceTimer, ELogicDataTunnelPluginType.ForceTimer, EForceTimerRowStyle.StartEndDate, "1", "1");

    [Fact]
    public void TimerCalendar() => Editors.ForceTimer(Node(), EEditMode.TimerCalendar, ELogicDataTunnelPluginType.TimerCalendar, EForceTimerRowStyle.StartDate, "1", "1");

    [Fact]
    public void EditUI() => Editors.EditUI(Node());

    /// <summary>
    /// Built straight from the factory, with no scene view, so its click adds no favourite.
    /// </summary>
    [Fact]
    public void Favorites() => Editors.Favorites(Node(), (node, home) => new seekerMVController((Seeker)node, home.eve, msFactory.CreateSeeker(node.name)));
}
