using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

public enum ELogicDataTunnelPluginType
{
    Timer,
    ForceTimer,
    TimerCalendar
}

public enum ELogicDataTunnelCommandType
{
    Request,
    Response
}

/// <summary>
/// A message on the scene's logic data tunnel, from one instance to another: a plug-in, a command
/// and its parameters for one component.
/// </summary>
public class LogicDataTunnelProtocol
{
    public static readonly string EVELogicID = "EVE";

    public ELogicDataTunnelPluginType plugin { get; }
    public ELogicDataTunnelCommandType command { get; }
    public string sourceID { get; }
    public string targetID { get; }
    public string componentReference { get; }
    public Dictionary<string, string> parameters { get; }

    public LogicDataTunnelProtocol(ELogicDataTunnelPluginType plugin, ELogicDataTunnelCommandType command, string sourceID, string targetID,
                                   string componentReference, Dictionary<string, string> parameters)
    {
        this.plugin = plugin;
        this.command = command;
        this.sourceID = sourceID;
        this.targetID = targetID;
        this.componentReference = componentReference;
        this.parameters = parameters;
    }

    public string ToJson()
    {
        return JsonSerializer.Serialize(this);
    }

    /// <summary>
    /// Null for text that is not a message, and for a message to another instance.
    /// </summary>
    public static LogicDataTunnelProtocol ToLogicDataTunnelProtocol(string json, string instanceID)
    {
        try
        {
            LogicDataTunnelProtocol message = JsonSerializer.Deserialize<LogicDataTunnelProtocol>(json);
            return message != null && message.targetID == instanceID ? message : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Empty for text that is not base64.
    /// </summary>
    public static string DecodeBase64(string base64)
    {
        try
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
        catch (FormatException)
        {
            return "";
        }
    }
}
