using ClientPlugins.Timelines.ExchangeCalendar;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Finkit.ManicTime.Plugins.Timelines;

namespace Plugins.Tests;

[Collection("cloud")]
public class Office365Tests(Cloud cloud)
{
    private const string Type = ExchangeCalendarLoaderPluginConstants.TimelineTypeName;

    private Timeline Anna() => O365("Anna", "o365-token-anna", ["anna-calendar", "anna-projects"]);

    /// <summary>
    /// A null selection is stored as a JSON null, which Ben's timeline needs so that it has no
    /// selected calendars.
    /// </summary>
    private Timeline O365(string name, string token, string[]? selectedCalendars = null) => cloud.Timeline(Type, name, new Dictionary<string, object?>
    {
        ["access_token"] = token, ["valid_until_utc"] = "2099-01-01T00:00:00Z", ["serialized_token_cache"] = Array.Empty<int>(),
        ["SelectedCalendars"] = selectedCalendars
    });

    [Fact]
    public void DayViewReportsEachTimelineWithItsOwnCalendarsAndGroups()
    {
        var anna = Anna();
        var ben = O365("Ben", "o365-token-ben");

        var reports = cloud.LoadDay(anna, ben);

        // Each callback carries a single timeline's result, so two timelines give two reports.
        Assert.All(reports, r => Assert.Single(r.Results));
        var annaGroups = reports.Single(r => r.Results.ContainsKey(anna)).Results[anna].Activities.Select(a => a.Group!.DisplayName).Distinct();
        // Sorting keeps the check independent of the order the server returns items in.
        Assert.Equal(new[] { "Calendar", "Projects" }, annaGroups.Order());
        // No selection: only the default calendar, under the "Default Calendar" group.
        Assert.Equal(new[] { "Default Calendar|Customer visit (Seattle)|04:00-05:30|True", "Default Calendar|Night deploy|23:00-00:00|True" },
            reports.Single(r => r.Results.ContainsKey(ben)).Results[ben].Activities.Select(Cloud.Describe).Order());
    }

    [Fact]
    public void FetcherClipsItemsToTheDayAndSpansAllDayEvents()
    {
        var activities = cloud.Fetch(Anna()).Select(Cloud.Describe).Order().ToArray();

        // "Late call" is cut off at midnight, and the inactive "Holiday prep" spans the whole day
        // from midnight to midnight.
        Assert.Equal(new[]
        {
            "Calendar|Design review|12:00-13:30|True",
            "Calendar|Holiday prep|00:00-00:00|False",
            "Calendar|Late call|23:30-00:00|True",
            "Calendar|Standup (Room 4) [Team]|08:00-08:15|True",
            "Projects|Sprint planning (Blue room) [Project, Planning]|09:00-10:00|True"
        }, activities);
    }

    [Fact]
    public void RefusedTokenFailsTheFetchAndIsReportedByTheDayView()
    {
        var nobody = O365("Nobody", "expired-token");
        var error = Assert.ThrowsAny<Exception>(() => cloud.Fetch(nobody));

        // The 401 status appears only in the innermost exception, so the base exception is the one
        // checked.
        Assert.Contains("401", error.GetBaseException().Message);
        // Unlike the fetcher, the day view does not throw: it reports a null result together with
        // the error.
        var report = Assert.Single(cloud.LoadDay(nobody));
        Assert.Null(report.Results[nobody]);
        Assert.Contains("401", report.Error.GetBaseException().Message);
    }

    [Fact]
    public void LegacyTimelineLoadsThroughEwsUnderOneGroup()
    {
        // With a login and password instead of a token, the same timeline type goes through EWS.
        var dana = cloud.Timeline(Type, "Dana", new { login = "dana@example.com", password = "c2XwntU3AQHrmvB=" });

        var reports = cloud.LoadDay(dana);

        Assert.Equal(new[]
        {
            "Exchange Calendar|Budget meeting (Board room) [Finance]|11:00-12:00|True",
            "Exchange Calendar|Early shift|00:00-02:00|True",
            "Exchange Calendar|Office closed|00:00-00:00|False"
        }, reports.Single().Results[dana].Activities.Select(Cloud.Describe).Order());
    }

    [Fact]
    public void LegacyLoginThatTheServerRefusesFails()
    {
        var dana = cloud.Timeline(Type, "Dana", new { login = "dana@example.com", password = "d3Jvbmc=" });

        // The refused login surfaces as a WCF security exception, not as a response carrying an
        // error code.
        Assert.ThrowsAny<System.ServiceModel.Security.MessageSecurityException>(() => cloud.Fetch(dana));
    }

    [Fact]
    public void EwsResponseOtherThanSuccessThrowsWithItsCodeAndText()
    {
        var from = Cloud.Day.ToDateTime(TimeOnly.MinValue);

        // The end lies one day before the start, so the server answers with an error code, and
        // that code and its text end up in the exception message.
        var error = Assert.Throws<Exception>(() => ExchangeCalendarService.GetCalendarItems("dana@example.com", "secret-dana", from, from.AddDays(-1)));

        Assert.Equal("Failed to get calendar items: ErrorCalendarEndDateIsEarlierThanStartDate: EndDate is earlier than StartDate.", error.Message);
    }
}
