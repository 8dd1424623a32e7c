using System;
using System.Text.Json;

/// <summary>
/// The interval a time-interval node holds, from start to end.
/// </summary>
public class TimeIntervalModel
{
    public TimeSpan start { get; set; }
    public TimeSpan end { get; set; }

    /// <summary>
    /// False, leaving the model as it was, when the text is not an interval.
    /// </summary>
    public bool FromJson(string json)
    {
        try
        {
            TimeIntervalModel model = JsonSerializer.Deserialize<TimeIntervalModel>(json);
            if (model == null)
                return false;
            start = model.start;
            end = model.end;
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public string ToJson()
    {
        return JsonSerializer.Serialize(this);
    }
}
