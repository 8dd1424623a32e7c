/*
 * Tests a switch row: the on or off state set on the row reaches the node, and a reported value
 * returns after a frame. Send-only modes are passed to the row. The timer panels are checked for
 * ignoring tunnel replies meant for other targets and for filtering a week timer by day. The
 * remaining facts reuse the shared Editors checks.
 */
using System;
using syvelin.Eden;
using syvelin.Eden.SceneGraph;
using Xunit;

public class SwitchTests
{
    static Switch Node()
    {
        return new Switch { reference = "switch", name = "Lamp", value = 1 };
    }

    [Fact]
    public void ValueGoesToTheControllerAndComesBack()
    {
        Switch node = Node();
        using (Home home = new Home(node))
        {
            syvelinIGui3dEveRowSwitchProController row = home.Row<syvelinIGui3dEveRowSwitchProController>();
            // A node value of 1 shows as true.
            Assert.True(row.GetValue());

            row.SetValue(false);
            row.onValueChangeCallback(row);
            Assert.Equal(0, node.value);
            Assert.True(row.isFeedbackBarVisible);
            home.Frame();
            Assert.False(row.isFeedbackBarVisible);

            home.eve.Report(node, 1);
            home.Frame();
            Assert.True(row.GetValue());

            // Favorites counts as a timer mode for the row, and Recording does not.
            msUtility.editMode = EEditMode.Favorites;
            Assert.True(row.isTimerMode);
            msUtility.editMode = EEditMode.Recording;
            Assert.False(row.isTimerMode);
        }
    }

    [Fact]
    public void SendOnlyModesReachTheRow()
    {
        Switch on = new Switch { reference = "on", switchMode = ESwitchMode.SendOnlyOn };
        Switch off = new Switch { reference = "off", switchMode = ESwitchMode.SendOnlyOff };
        // Row 0 is expected to be the on node and row 1 the off node, each with its mode mapped to
        // the matching EGfxSwitchMode value.
        using (Home home = new Home(on, off))
        {
            Assert.Equal(EGfxSwitchMode.SendOnlyOn, home.Row<syvelinIGui3dEveRowSwitchProController>(0).switchMode);
            Assert.Equal(EGfxSwitchMode.SendOnlyOff, home.Row<syvelinIGui3dEveRowSwitchProController>(1).switchMode);
        }
    }

    [Fact]
    public void WeekTimer() => Editors.WeekTimer(Node(), row => ((syvelinGui3dEveRowSwitchProController)row).SetValue(false), "0");

    [Fact]
    public void ForceTimer() => Editors.ForceTimer(Node(), EEditMode.ForceTimer, ELogicDataTunnelPluginType.ForceTimer, EForceTimerRowStyle.StartEndDate, "1", "1");

    [Fact]
    public void TimerCalendar() => Editors.ForceTimer(Node(), EEditMode.TimerCalendar, ELogicDataTunnelPluginType.TimerCalendar, EForceTimerRowStyle.StartDate, "1", "1");

    [Fact]
    public void EditUI() => Editors.EditUI(Node());

    [Fact]
    public void Favorites() => Editors.Favorites(Node(), (node, home) => new switchMVController((Switch)node, home.eve, msFactory.CreateSwitch(node.name)));

    [Fact]
    public void TunnelRepliesForAnotherComponentOrPluginAreLeftAlone()
    {
        using (Home home = new Home(Node()))
        {
            home.Click(EEditMode.ForceTimer);
            home.Frame();
            syvelinGui3dEveForceTimerProController panel = Home.Panel<syvelinGui3dEveForceTimerProController>();
            // After one row is added, two replies are sent: a ForceTimer reply for another
            // component and a TimerCalendar reply for this one. Neither may change the row count.
            panel.onAddCallback(panel);
            home.Send(ELogicDataTunnelPluginType.ForceTimer, "other", "get", "");
            home.Send(ELogicDataTunnelPluginType.TimerCalendar, "switch", "get", "");
            home.Frame();
            Assert.Single(panel.rows);
        }
    }

    [Fact]
    public void WeekTimerListsOnlyTheSelectedDayAndSendsAnEmptyCalendar()
    {
        Switch node = Node();
        SceneWeekTimer week = new SceneWeekTimer(node, "Week");
        // One enabled event at 7:30 on Monday, with the value "1".
        week.AddEvent(7, 30, 0, (byte)((int)ETimerDayMask.Monday | (int)ETimerMask.Enable), 0, "1");
        node.GetTimers().Add(week);
        using (Home home = new Home(node))
        {
            home.Click(EEditMode.Timer);
            syvelinGui3dEveTimerProController panel = Home.Panel<syvelinGui3dEveTimerProController>();
            panel.currentDayMask = (int)ETimerDayMask.Tuesday;
            // With Tuesday selected and the list cleared, the day callback finds no event.
            // Switching to Monday brings back the single event, whose row shows on.
            panel.RemoveAllEvents();
            panel.onDayCallback(panel);
            Assert.Empty(panel.events);
            panel.currentDayMask = (int)ETimerDayMask.Monday;
            panel.onDayCallback(panel);
            Assert.True(((syvelinGui3dEveRowSwitchProController)Assert.Single(panel.events).component).GetValue());

            // An empty date selection is sent as the JSON list "[]" under days_set.
            panel.selectedDateInCalendar = new DateTime[0];
            panel.onCalendarDaysChangeCallback(panel);
            Assert.Equal("[]", home.Sent().parameters["days_set"]);
        }
    }
}
