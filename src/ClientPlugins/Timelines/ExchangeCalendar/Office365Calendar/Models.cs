using System.Text.Json.Serialization;

namespace ManicTime.Office365Calendar.Models;

public class Office365Calendar
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    private string _color;

    /// <summary>
    /// "#rrggbb", or null when the calendar has no colour of its own (Graph sends it empty).
    /// </summary>
    [JsonPropertyName("hexColor")]
    public string Color
    {
        get => _color;
        set => _color = string.IsNullOrEmpty(value) ? null : value;
    }

    [JsonPropertyName("isDefaultCalendar")]
    public bool IsDefault { get; set; }
}

/// <summary>
/// The deserializer sets these properties; fields absent from the JSON stay null.
/// </summary>
public class Office365CalendarItem
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("subject")]
    public string Subject { get; set; }

    [JsonPropertyName("location")]
    public Office365Location Location { get; set; }

    [JsonPropertyName("categories")]
    public List<string> Categories { get; set; }

    [JsonPropertyName("start")]
    public Office365DateTime Start { get; set; }

    [JsonPropertyName("end")]
    public Office365DateTime End { get; set; }

    [JsonPropertyName("isAllDay")]
    public bool IsAllDay { get; set; }
}

public class Office365Location
{
    [JsonPropertyName("displayName")]
    public string DisplayName { get; set; }
}

public class Office365DateTime
{
    [JsonPropertyName("dateTime")]
    public DateTime DateTime { get; set; }

    [JsonPropertyName("timeZone")]
    public string TimeZone { get; set; }
}

public class CalendarWithItems(Office365Calendar calendar, Office365CalendarItem[] items)
{
    public Office365Calendar Calendar { get; } = calendar;

    public Office365CalendarItem[] Items { get; } = items;
}

public class Office365TimeZone
{
    [JsonPropertyName("value")]
    public string TimeZone { get; set; }
}

public class CalendarItemTimes(DateTime startTime, DateTime endTime)
{
    public DateTime StartTime { get; } = startTime;

    public DateTime EndTime { get; } = endTime;
}
