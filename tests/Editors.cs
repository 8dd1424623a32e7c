using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using syvelin.Eden;
using syvelin.Eden.SceneGraph;
using Xunit;

/// <summary>
/// The editors every kind of row opens (jobs 5 to 9), driven as a user would through the panels.
/// Each kind's test class runs them on its own controller.
/// </summary>
public static class Editors
{
    /// <summary>
    /// Week timer: the node's week with one event every day at 07:30 is listed; each edit goes
    /// through SetTimer to DispatchTimer and the controller's copy redraws the panel. Calendar
    /// days are sent with "days_set" and selected again from the "days_get" reply.
    /// </summary>
    public static void WeekTimer(Base node, Action<syvelinGui3dRowProController> changeValue, string storedValue)
    {
        SceneWeekTimer week = new SceneWeekTimer(node, "Week");
        week.AddEvent(7, 30, 0, 0xFF, 0, "1");
        node.GetTimers().Add(week);
        using (Home home = new Home(node))
        {
            home.Click(EEditMode.Timer);
            syvelinGui3dEveTimerProController panel = Home.Panel<syvelinGui3dEveTimerProController>();
            Assert.Equal(new[] { "Week" }, panel.weekNames);
            Assert.Equal(30, Assert.Single(panel.events).minutes);

            syvelinIGui3dEveEventSummaryProController added = panel.AddEvent(0x7F, 8, 0, 0, false);
            panel.onCreateEventSummary(panel, added);
            Assert.True(node.IsWaitingTimerResponse(week));
            Assert.True(panel.isFeedbackBarVisible);
            home.Frame();
            Assert.False(panel.isFeedbackBarVisible);
            Assert.Equal(2, panel.events.Count);

            syvelinGui3dEventProController editor = (syvelinGui3dEventProController)panel.eventController;
            editor.maskDays = 0x01;
            editor.hours = 9;
            panel.onEventEditCallback(panel, editor, Summary(panel, 8));
            home.Frame();
            Assert.Equal(0x81, Event(node, 9).daysMask);

            Summary(panel, 7).disable = true;
            panel.onEventStateCallback(panel, Summary(panel, 7));
            home.Frame();
            Assert.Equal(0x7F, Event(node, 7).daysMask);

            Summary(panel, 7).mode = 1;
            panel.onEventModeCallback(panel, Summary(panel, 7));
            home.Frame();
            Assert.Equal((EOnOffMode)1, Event(node, 7).mode);

            changeValue(Summary(panel, 7).component);
            panel.onEventEditValueCallback(panel, Summary(panel, 7));
            home.Frame();
            Assert.Equal(storedValue, Event(node, 7).value);

            panel.onEventRemoveCallback(panel, Summary(panel, 7));
            home.Frame();
            Assert.Equal(9, Assert.Single(node.GetTimers()[0].events).hour);

            DateTime day = new DateTime(2026, 12, 24);
            panel.selectedDateInCalendar = new[] { day };
            panel.onCalendarDaysChangeCallback(panel);
            Assert.Equal("[\"12/24/2026 00:00:00\"]", home.Sent().parameters["days_set"]);

            panel.onBackCallback(panel);
            Assert.Null(Home.Panel<syvelinGui3dEveTimerProController>());
            home.Click(EEditMode.Timer);
            home.Frame();
            Assert.Equal(new[] { day }, Home.Panel<syvelinGui3dEveTimerProController>().selectedDateInCalendar);

            // A rebuild with the panel open releases it; the old row answers no tunnel reply.
            panel = Home.Panel<syvelinGui3dEveTimerProController>();
            panel.onBackCallback(panel);
            home.Click(EEditMode.Timer);
            home.view.RefreshCurrentNode();
            home.Frame();
            Assert.Null(Home.Panel<syvelinGui3dEveTimerProController>());
        }
    }

    static syvelinGui3dEveEventSummaryProController Summary(syvelinGui3dEveTimerProController panel, int hours)
    {
        return panel.events.Single(summary => summary.hours == hours);
    }

    static SceneWeekTimer.Event Event(Base node, int hour)
    {
        return node.GetTimers()[0].events.Single(e => e.hour == hour);
    }

    /// <summary>
    /// Force timer or timer calendar: the "get" reply lists this node's rows only, Add starts a row
    /// at the node's value, and Back sends "set" with the rows merged into the other nodes'.
    /// </summary>
    public static void ForceTimer(Base node, EEditMode mode, ELogicDataTunnelPluginType plugin, EForceTimerRowStyle style, string addedValue, string listedValue)
    {
        using (Home home = new Home(node))
        {
            ForceTimerModel other = new ForceTimerModel { ComponentID = "other", Value = "1" };
            home.Send(plugin, "other", "set", ForceTimerModel.ToJSON(new List<ForceTimerModel> { other }));
            // Back before the reply has no list to merge into, so it sends no "set".
            home.Click(mode);
            syvelinGui3dEveForceTimerProController panel = Home.Panel<syvelinGui3dEveForceTimerProController>();
            panel.onBackCallback(panel);
            Assert.True(home.Sent().parameters.ContainsKey("get"));
            home.Frame();

            home.Click(mode);
            Assert.Equal(plugin, home.Sent().plugin);
            Assert.True(home.Sent().parameters.ContainsKey("get"));
            home.Frame();
            panel = Home.Panel<syvelinGui3dEveForceTimerProController>();
            Assert.Empty(panel.rows);

            panel.onAddCallback(panel);
            syvelinGui3dEveRowForceTimerProController row = Assert.Single(panel.rows);
            Assert.Equal(addedValue, row.component.ValueText());
            row.startDateTime = new DateTime(2026, 12, 24);
            panel.onBackCallback(panel);
            Assert.Null(Home.Panel<syvelinGui3dEveForceTimerProController>());
            Assert.Equal(new[] { "other", node.reference }, ForceTimerModel.FromJSON(home.Sent().parameters["set"]).Select(m => m.ComponentID));

            home.Click(mode);
            home.Frame();
            panel = Home.Panel<syvelinGui3dEveForceTimerProController>();
            row = Assert.Single(panel.rows);
            Assert.Equal(new DateTime(2026, 12, 24), row.startDateTime);
            Assert.Equal(style, row.uiStyle);
            Assert.Equal(listedValue, row.component.ValueText());
            panel.onBackCallback(panel);
            Assert.Equal(new[] { "other", node.reference }, ForceTimerModel.FromJSON(home.Sent().parameters["set"]).Select(m => m.ComponentID));

            // Nor does the other editor's Back before its own reply, with this editor's list.
            home.Click(mode == EEditMode.ForceTimer ? EEditMode.TimerCalendar : EEditMode.ForceTimer);
            panel = Home.Panel<syvelinGui3dEveForceTimerProController>();
            panel.onBackCallback(panel);
            Assert.True(home.Sent().parameters.ContainsKey("get"));
        }
    }

    /// <summary>EditUI: confirming the row's removal takes the node out and the view rebuilds.</summary>
    public static void EditUI(Base node)
    {
        using (Home home = new Home(node, new Switch { reference = "kept" }))
        {
            home.Click(EEditMode.EditUI);
            syvelinGui3dBaseItemRow bar = home.view.controllers[0].baseGfx.baseItemRow;
            Assert.True(bar.isConfirmActionBarVisible);
            bar.onConfirmActionCallback();
            Assert.DoesNotContain(node, home.room.children);
            Assert.Equal("kept", Assert.Single(home.view.controllers).referenceID);
        }
    }

    /// <summary>
    /// Favourites: a click adds the node; the mode shows the bar on rows already added. A row
    /// controller made without the scene view has no favourites node: its click adds nothing.
    /// </summary>
    public static void Favorites(Base node, Func<Base, Home, IBaseMVController> withoutView)
    {
        using (Home home = new Home(node))
        {
            home.Click(EEditMode.Favorites);
            Assert.Same(node, Assert.Single(home.favorites.favoriteList));
            syvelinGui3dBaseItemRow bar = home.view.controllers[0].baseGfx.baseItemRow;
            Assert.True(bar.isConfirmActionBarVisible);
            msUtility.editMode = EEditMode.Normal;
            Assert.False(bar.isConfirmActionBarVisible);
            msUtility.editMode = EEditMode.Favorites;
            Assert.True(bar.isConfirmActionBarVisible);

            IBaseMVController alone = withoutView(node, home);
            alone.baseGfx.onClickComponentCallback();
            Assert.False(alone.baseGfx.baseItemRow.isConfirmActionBarVisible);
            alone.Destroy();
        }
    }

    /// <summary>
    /// A device whose culture writes a decimal comma still reads a stored value with a decimal
    /// point, in a week-timer event and in a forced value, and stores an edited event the same way.
    /// </summary>
    public static void DecimalPointInACommaCulture(Base node, string stored, Func<syvelinGui3dRowProController, double> value, double week, double forced)
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo.CurrentCulture = comma;
        SceneWeekTimer timer = new SceneWeekTimer(node, "Week");
        timer.AddEvent(7, 30, 0, 0xFF, 0, stored);
        node.GetTimers().Add(timer);
        try
        {
            using (Home home = new Home(node))
            {
                home.Click(EEditMode.Timer);
                syvelinGui3dEveTimerProController panel = Home.Panel<syvelinGui3dEveTimerProController>();
                Assert.Equal(week, value(Summary(panel, 7).component));
                panel.onEventEditValueCallback(panel, Summary(panel, 7));
                home.Frame();
                Assert.Equal(stored, Event(node, 7).value);
                panel.onBackCallback(panel);

                ForceTimerModel row = new ForceTimerModel { ComponentID = node.reference, Value = stored };
                home.Send(ELogicDataTunnelPluginType.ForceTimer, node.reference, "set", ForceTimerModel.ToJSON(new List<ForceTimerModel> { row }));
                home.Click(EEditMode.ForceTimer);
                home.Frame();
                Assert.Equal(forced, value(Assert.Single(Home.Panel<syvelinGui3dEveForceTimerProController>().rows).component));
            }
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
