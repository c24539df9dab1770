using ClientPlugins.Timelines.GoogleCalendar;
using Finkit.ManicTime.Plugins.Timelines;

namespace Plugins.Tests;

[Collection("cloud")]
public class GoogleCalendarTests(Cloud cloud)
{
    /// <summary>
    /// Sign-in is not rebuilt: the timeline's key gets an unexpired token in the plug-in's data
    /// store, as a finished sign-in leaves it.
    /// </summary>
    private Timeline Google(string key, params string[] calendars)
    {
        var folder = Path.Combine(Path.GetTempPath(), "plugin-tests", "ClientPlugins.Timelines.GoogleCalendar");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + key),
            $$"""{"access_token":"google-token-carla","token_type":"Bearer","expires_in":3600,"IssuedUtc":"{{DateTime.UtcNow:o}}"}""");
        return cloud.Timeline(GoogleCalendarPlugin.TimelineTypeName, key, new { TimelineKey = key, CalendarsToShow = calendars });
    }

    [Fact]
    public void DayViewShowsEachTimelinesOwnCalendarsAsGroups()
    {
        var personal = Google("personal", "carla@example.com");
        var team = Google("team", "team@example.com");

        var reports = cloud.LoadDay(personal, team);

        var personalActivities = reports.Single(r => r.Results.ContainsKey(personal)).Results[personal].Activities;
        // All-day "Conference" and the day before's "Yesterday" are left out.
        Assert.Equal(new[] { "Carla|Gym|07:00-08:00|False", "Carla|Lunch with Dan (Corner cafe)|12:00-13:00|False" },
            personalActivities.Select(Cloud.Describe).Order());
        Assert.Equal(0x42d692, personalActivities[0].Group!.Color);
        // "On call" runs past the day's end and is clamped to it.
        Assert.Equal(new[] { "Team|On call|22:00-00:00|False", "Team|Release|16:00-17:00|False", "Team|Team sync|10:00-10:30|False" },
            reports.Single(r => r.Results.ContainsKey(team)).Results[team].Activities.Select(Cloud.Describe).Order());
    }

    [Fact]
    public void FetcherLoadsTheAskedDay()
    {
        var activities = cloud.Fetch(Google("fetch", "carla@example.com")).Select(a => a.DisplayName);

        Assert.Equal(new[] { "Gym", "Lunch with Dan (Corner cafe)" }, activities.Order());
    }
}
