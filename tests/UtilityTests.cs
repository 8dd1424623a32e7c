/*
 * Unit checks for the shared helpers: step rounding, password hashing, the static edit mode and
 * its change event, JSON round trips of the force timer and time interval models, and parsing of
 * tunnel messages addressed to one instance.
 */
using System;
using System.Collections.Generic;
using Xunit;

public class UtilityTests
{
    [Fact]
    public void RoundsToTheStepThenToTheDigits()
    {
        Assert.Equal(21.5, msUtility.RoundWithStep(21.37f, 0.5f, 1));
        // 1.3 snaps to 1.25 on a quarter step, and rounding that to one digit is expected to give
        // 1.3.
        Assert.Equal(1.3, msUtility.RoundWithStep(1.3f, 0.25f, 1));
    }

    [Fact]
    public void HashesPasswordsAsLowerCaseHexMd5()
    {
        // The digest is expected as 32 lower-case hex characters.
        Assert.Equal("4a7d1ed414474e4033ac29ccb8653d9b", msUtility.CalculateMD5Hash("0000"));
    }

    [Fact]
    public void EditModeChangesAreAnnounced()
    {
        List<EEditMode> modes = new List<EEditMode>();
        Action<EEditMode> listener = modes.Add;
        msUtility.onChangeEditMode += listener;
        msUtility.editMode = EEditMode.Zwave;
        // The listener is removed before asserting, since the event is static and would otherwise
        // keep this list referenced across tests.
        msUtility.onChangeEditMode -= listener;
        Assert.Equal(new[] { EEditMode.Zwave }, modes);
        Assert.Equal(EEditMode.Zwave, msUtility.editMode);
    }

    [Fact]
    public void ForceTimerListsSurviveJson()
    {
        ForceTimerModel model = new ForceTimerModel { ComponentID = "lamp", Value = "1", StartDate = new DateTime(2026, 12, 24), EndDate = new DateTime(2026, 12, 26) };
        ForceTimerModel back = Assert.Single(ForceTimerModel.FromJSON(ForceTimerModel.ToJSON(new List<ForceTimerModel> { model })));
        Assert.Equal(new object[] { "lamp", "1", model.StartDate, model.EndDate }, new object[] { back.ComponentID, back.Value, back.StartDate, back.EndDate });
        // Empty text gives an empty list rather than failing.
        Assert.Empty(ForceTimerModel.FromJSON(""));
    }

    [Fact]
    public void TimeIntervalsSurviveJsonAndUnreadableTextIsRefused()
    {
        TimeIntervalModel model = new TimeIntervalModel { start = new TimeSpan(6, 0, 0), end = new TimeSpan(6, 30, 0) };
        TimeIntervalModel back = new TimeIntervalModel();
        Assert.True(back.FromJson(model.ToJson()));
        Assert.Equal(model.end, back.end);
        // A failed parse returns false and leaves the earlier end time in place.
        Assert.False(back.FromJson("06:00-06:30"));
        Assert.Equal(model.end, back.end);
    }

    [Fact]
    public void TunnelMessagesReachOnlyTheirInstance()
    {
        Dictionary<string, string> parameters = new Dictionary<string, string> { { "get", "W10=" } };
        string json = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.TimerCalendar, ELogicDataTunnelCommandType.Response, "EVE", "app", "lamp", parameters).ToJson();

        LogicDataTunnelProtocol message = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(json, "app");
        Assert.Equal(ELogicDataTunnelPluginType.TimerCalendar, message.plugin);
        Assert.Equal(ELogicDataTunnelCommandType.Response, message.command);
        Assert.Equal("lamp", message.componentReference);
        Assert.Equal("[]", LogicDataTunnelProtocol.DecodeBase64(message.parameters["get"]));

        // A message built for "app" is refused when read as another instance, and so is text that
        // is not a message. Both give null.
        Assert.Null(LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(json, "another app"));
        Assert.Null(LogicDataTunnelProtocol.ToLogicDataTunnelProtocol("not a message", "app"));
        // Invalid Base64 decodes to an empty string.
        Assert.Equal("", LogicDataTunnelProtocol.DecodeBase64("not base64!"));
    }
}
