using ManicTime.Office365Calendar.Models;

namespace ManicTime.Office365Calendar;

public static class CalendarItemService
{
    /// <summary>
    /// The item's times, given in the mailbox's time zone, as local times clipped to from/to; null
    /// when the item lies outside the range.
    /// </summary>
    public static CalendarItemTimes? GetTimes(Office365CalendarItem item, TimeZoneInfo mailboxTimeZone, DateTime from, DateTime to)
    {
        var start = TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(item.Start.DateTime, DateTimeKind.Unspecified), mailboxTimeZone, TimeZoneInfo.Local);
        var end = TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(item.End.DateTime, DateTimeKind.Unspecified), mailboxTimeZone, TimeZoneInfo.Local);
        if (end <= from || start >= to)
            return null;
        return new CalendarItemTimes(start < from ? from : start, end > to ? to : end);
    }
}
