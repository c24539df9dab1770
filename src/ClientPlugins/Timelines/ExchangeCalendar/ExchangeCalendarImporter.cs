/*
 * Turns calendar items from one of two sources into ManicTime activities for the range from to to.
 * GetEvents picks the source from the timeline's state. A stored login and password lead to the
 * legacy Exchange web service, and those items go through GetActivitiesFromItems into one shared
 * group. An access token leads to Office 365 calendars and the mailbox time zone, which
 * GetActivitiesFromO365 turns into one group per calendar. Both paths fetch a window widened by 14
 * days on each side, then filter it: all-day items become inactive activities spanning the whole
 * range, and timed items are limited to the range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Exchange365WS;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public static class ExchangeCalendarImporter
{
    public static Activity[] GetEvents(ExchangeCalendarTimeline timeline, Func<Group> getNewGroup,
        Func<Activity> getNewActivity, DateTime from, DateTime to, Office365CalendarService office365CalenderService,
        Func<string, string> decryptPassword, TimeSpan dayStartShift)
    {
        // Legacy timelines still using login and password
        if (timeline.Properties.TryGetValue("password", out var oPassword) &&
            timeline.Properties.TryGetValue("login", out var oLogin))
        {
            // The stored property values are cast straight to string, and the password is
            // decrypted before the call. For a range covering one day, items are fetched from 14
            // days before to 14 days after that day.
            var items = ExchangeCalendarService.GetCalendarItems((string) oLogin, decryptPassword((string) oPassword),
                from.AddDays(-14), to.AddDays(14));

            return GetActivitiesFromItems(getNewActivity, getNewGroup, items.ToArray(), from, to, dayStartShift);
        }

        if (timeline.AccessToken != null)
        {
            // Result blocks the calling thread until every selected calendar and its items have
            // been read into an array.
            var items = office365CalenderService.GetSelectedCalendarsWithItems(from.AddDays(-14), to.AddDays(14), timeline)
                .ToArrayAsync().Result;
            
            // The mailbox time zone is needed later to convert Office 365 item times in
            // GetActivitiesFromO365.
            var timezone = office365CalenderService.GetTimezoneSetting(timeline).Result;
            
            // An empty or null calendar selection marks the default-calendar mode, where each
            // calendar's items are filed under the fixed "Default Calendar" group.
            return GetActivitiesFromO365(getNewActivity, getNewGroup, items, from, to, dayStartShift, timezone,timeline.SelectedCalendars.IsNullOrEmpty());
        }

        
        // Reached when the timeline has neither the login and password pair nor an access token.
        throw new Exception("Invalid timeline state");
    }

    private static Activity[] GetActivitiesFromO365(Func<Activity> getNewActivity, Func<Group> getNewGroup,
        CalendarWithItems[] items, DateTime from, DateTime to, TimeSpan dayStartShift, Office365TimeZone timeZone,
        bool isDefaultCalendar)
    {
        // The Office 365 time zone id must exist on this machine; FindSystemTimeZoneById throws if
        // it does not.
        var timezone = TimeZoneInfo.FindSystemTimeZoneById(timeZone.TimeZone);
        var res = new List<Activity>();
        foreach (var calendarWithItems in items)
        {
            // getNewGroup is called once per calendar, so each calendar gets its own Group object
            // even in default mode, where they share one name and SourceId.
            var group = (isDefaultCalendar ? getNewGroup().ToDefaultGroup() : getNewGroup().ToGroup(calendarWithItems.Calendar.Name, calendarWithItems.Calendar.Color));
            foreach (var i in calendarWithItems.Items)
            {
                if (i.IsAllDay)
                {
                    // An all-day item is kept only when its start equals the range start after
                    // GetShiftedTime applies dayStartShift. Every other all-day item in the
                    // widened window is dropped.
                    if (from.GetShiftedTime(dayStartShift) != i.Start.DateTime)
                        continue;
                }

                // GetTimes receives the shifted range bounds. A null result means the item does
                // not fall inside that range.
                var itemTimes = CalendarItemService.GetTimes(i, timezone,
                    from.GetShiftedTime(dayStartShift), to.GetShiftedTime(dayStartShift));

                // A null result skips only timed items, because all-day items never read
                // itemTimes.
                if (i.IsAllDay == false)
                {
                    if (itemTimes == null)
                    {
                        continue;
                    }
                }
                
                var a = getNewActivity();
                a.SourceId = i.Id;
                // For example, subject "Standup", location "Room 4" and categories Team and Daily
                // give "Standup (Room 4) [Team, Daily]".
                a.DisplayName = i.Subject
                                + ((string.IsNullOrEmpty(i.Location?.DisplayName) == false)
                                    ? " (" + i.Location.DisplayName + ")"
                                    : "")
                                + ((i.Categories != null && i.Categories.Count > 0)
                                    ? " [" + string.Join(", ", i.Categories) + "]"
                                    : "");
                var name = i.Subject;
                a.DetailsDescription = a.DisplayName.GetPluginDetailsDescription(name);
                a.TooltipDescription = a.DisplayName.GetPluginTooltipDescription(name);
                a.Group = group;

                if (i.IsAllDay)
                {
                    // All-day activities cover the unshifted requested range and are marked
                    // inactive.
                    a.StartTime = from;
                    a.EndTime = to;
                    a.IsActive = false;
                }
                else
                {
                    a.StartTime = itemTimes.StartTime;
                    a.EndTime = itemTimes.EndTime;
                }

                res.Add(a);
            }
        }

        return res.ToArray();
    }

    /// <summary>
    /// The SourceId is fixed, so every default-mode group has the same identity whichever calendar
    /// it came from.
    /// </summary>
    private static Group ToDefaultGroup(this Group group)
    {
        group.DisplayName = "Default Calendar";
        group.Color = ColorHelper.RgbValuesToColor(00, 250, 154);
        group.SourceId = "Default Calendar"; // Because this is first level
        group.DisplayKey = group.DisplayName;
        
        return group;
    }
    
    /// <summary>
    /// The calendar name serves as display name, key and SourceId, so two calendars with the same
    /// name share one identity. Without a colour, the same fallback RGB values as the default group
    /// are used.
    /// </summary>
    private static Group ToGroup(this Group group, string name, string color)
    {
        group.DisplayName = name;
        group.DisplayKey = group.DisplayName;
        group.Color = color != null ? ColorHelper.ToRgb(color) : ColorHelper.RgbValuesToColor(00, 250, 154);
        group.SourceId = name; // Because this is first level
        
        return group;
    }

    private static Activity[] GetActivitiesFromItems(Func<Activity> getNewActivity, Func<Group> getNewGroup,
        CalendarItemType[] items, DateTime from, DateTime to, TimeSpan dayStartShift)
    {
        var res = new List<Activity>();
        // A single group is created before the loop and shared by every activity from the legacy
        // service.
        var group = getNewGroup();
        group.DisplayName = "Exchange Calendar";
        group.SourceId = "Exchange Calendar"; // Because this is first level
        group.Color = ColorHelper.RgbValuesToColor(00, 250, 154);
        group.DisplayKey = group.DisplayName;

        foreach (var i in items)
        {
            if (i.IsAllDayEvent)
            {
                // The item start is converted to local time before it is compared with the shifted
                // range start.
                if (from.GetShiftedTime(dayStartShift) != i.Start.ToLocalTime())
                    continue;
            }
            // A timed item that the widened window found outside the range is skipped.
            else if (i.Start.ToLocalTime() >= to || i.End.ToLocalTime() <= from)
                continue;

            var a = getNewActivity();
            a.SourceId = i.ItemId.Id;
            a.DisplayName = i.Subject
                            + (string.IsNullOrEmpty(i.Location) ? "" : " (" + i.Location + ")")
                            + (i.Categories == null || i.Categories.Length == 0
                                ? ""
                                : " [" + string.Join(", ", i.Categories) + "]");
            var name = i.Subject;
            a.DetailsDescription = a.DisplayName.GetPluginDetailsDescription(name);
            a.TooltipDescription = a.DisplayName.GetPluginTooltipDescription(name);
            a.Group = group;

            if (i.IsAllDayEvent)
            {
                a.StartTime = from;
                a.EndTime = to;
                a.IsActive = false;
            }
            else
            {
                // Timed items are limited to the range: an item from 08:00 to 12:00 in a range
                // from 09:00 to 17:00 becomes 09:00 to 12:00.
                a.StartTime = (from > i.Start.ToLocalTime()) ? from : i.Start.ToLocalTime();
                a.EndTime = (to < i.End.ToLocalTime()) ? to : i.End.ToLocalTime();
            }

            res.Add(a);
        }

        return res.ToArray();
    }
}
