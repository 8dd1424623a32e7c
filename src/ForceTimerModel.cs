using System;
using System.Collections.Generic;
using System.Text.Json;

/// <summary>
/// One forced value (ForceTimer) or calendar start (TimerCalendar) of a component, as the logic
/// data tunnel carries it.
/// </summary>
public class ForceTimerModel
{
    public string ComponentID { get; set; }
    public string Value { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }

    public static List<ForceTimerModel> FromJSON(string json)
    {
        if (string.IsNullOrEmpty(json))
            return new List<ForceTimerModel>();
        return JsonSerializer.Deserialize<List<ForceTimerModel>>(json) ?? new List<ForceTimerModel>();
    }

    public static string ToJSON(List<ForceTimerModel> list)
    {
        return JsonSerializer.Serialize(list);
    }
}
