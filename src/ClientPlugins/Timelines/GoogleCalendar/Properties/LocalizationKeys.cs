namespace ClientPlugins.Timelines.GoogleCalendar.Properties
{
    /// <summary>
    /// Translation keys, each its own name, except the timeline key, which names the plugin's
    /// timeline type.
    /// </summary>
    public static class LocalizationKeys
    {
        public const string AddSourceDialogTitleGoogleCalendar = nameof(AddSourceDialogTitleGoogleCalendar);
        public const string TrackGoogleCalendar = nameof(TrackGoogleCalendar);
        public const string Timelines_GoogleCalendar = GoogleCalendarPlugin.TimelineTypeName;
        public const string Timelines_GoogleCalendar_Description = nameof(Timelines_GoogleCalendar_Description);
        public const string ConnectionFailure = nameof(ConnectionFailure);
    }
}
