// Stands in for Google.Apis.Calendar.v3 (not served): CalendarService on the real Google.Apis
// BaseClientService, with only the resources, requests and data classes that GoogleApiService
// calls. Its base URI comes from the setting GOOGLE_CALENDAR_URL, else Google's own.
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Google.Apis.Calendar.v3.Data;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService : BaseClientService
    {
        public CalendarService(Initializer initializer) : base(initializer)
        {
            CalendarList = new CalendarListResource(this);
            Colors = new ColorsResource(this);
            Events = new EventsResource(this);
        }

        public override IList<string> Features => Array.Empty<string>();

        public override string Name => "calendar";

        /// <summary>
        /// The library's service takes its base from Initializer.BaseUri when that is set; this
        /// stub ignores it and reads only GOOGLE_CALENDAR_URL.
        /// </summary>
        public override string BaseUri =>
            (Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_URL") ?? "https://www.googleapis.com/calendar/v3").TrimEnd('/') + "/";

        public override string BasePath => "calendar/v3/";

        public CalendarListResource CalendarList { get; }

        public ColorsResource Colors { get; }

        public EventsResource Events { get; }

        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }
    }

    public abstract class CalendarBaseServiceRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        protected CalendarBaseServiceRequest(IClientService service) : base(service)
        {
            InitParameters();
        }

        public override string HttpMethod => "GET";
    }

    public class CalendarListResource(IClientService service)
    {
        public ListRequest List() => new(service);

        /// <summary>
        /// Unlike the library, this request has no PageToken and CalendarList has no NextPageToken,
        /// so only the first page of calendars is read.
        /// </summary>
        public class ListRequest(IClientService service) : CalendarBaseServiceRequest<CalendarList>(service)
        {
            public override string MethodName => "list";

            public override string RestPath => "users/me/calendarList";
        }
    }

    public class ColorsResource(IClientService service)
    {
        public GetRequest Get() => new(service);

        public class GetRequest(IClientService service) : CalendarBaseServiceRequest<Colors>(service)
        {
            public override string MethodName => "get";

            public override string RestPath => "colors";
        }
    }

    public class EventsResource(IClientService service)
    {
        public ListRequest List(string calendarId) => new(service, calendarId);

        public class ListRequest : CalendarBaseServiceRequest<Events>
        {
            public ListRequest(IClientService service, string calendarId) : base(service)
            {
                CalendarId = calendarId;
            }

            [RequestParameter("calendarId", RequestParameterType.Path)]
            public string CalendarId { get; }

            [RequestParameter("timeMin", RequestParameterType.Query)]
            public string? TimeMinRaw => TimeMinDateTimeOffset?.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz");

            public DateTimeOffset? TimeMinDateTimeOffset { get; set; }

            [RequestParameter("timeMax", RequestParameterType.Query)]
            public string? TimeMaxRaw => TimeMaxDateTimeOffset?.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz");

            public DateTimeOffset? TimeMaxDateTimeOffset { get; set; }

            [RequestParameter("singleEvents", RequestParameterType.Query)]
            public bool? SingleEvents { get; set; }

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public string? PageToken { get; set; }

            public override string MethodName => "list";

            public override string RestPath => "calendars/{calendarId}/events";

            protected override void InitParameters()
            {
                base.InitParameters();
                RequestParameters.Add("calendarId", new Parameter { Name = "calendarId", IsRequired = true, ParameterType = "path" });
                foreach (var name in new[] { "timeMin", "timeMax", "singleEvents", "pageToken" })
                    RequestParameters.Add(name, new Parameter { Name = name, IsRequired = false, ParameterType = "query" });
            }
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    public class CalendarList : IDirectResponseSchema
    {
        [Newtonsoft.Json.JsonProperty("items")]
        public IList<CalendarListEntry>? Items { get; set; }

        public string? ETag { get; set; }
    }

    public class CalendarListEntry
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public string? Id { get; set; }

        [Newtonsoft.Json.JsonProperty("summary")]
        public string? Summary { get; set; }

        [Newtonsoft.Json.JsonProperty("description")]
        public string? Description { get; set; }

        [Newtonsoft.Json.JsonProperty("backgroundColor")]
        public string? BackgroundColor { get; set; }

        [Newtonsoft.Json.JsonProperty("colorId")]
        public string? ColorId { get; set; }
    }

    public class ColorDefinition
    {
        [Newtonsoft.Json.JsonProperty("background")]
        public string? Background { get; set; }

        [Newtonsoft.Json.JsonProperty("foreground")]
        public string? Foreground { get; set; }
    }

    public class Colors : IDirectResponseSchema
    {
        /// <summary>
        /// The library's Colors also has an Event map and an Updated time, which this stub leaves
        /// out.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("calendar")]
        public IDictionary<string, ColorDefinition>? Calendar { get; set; }

        public string? ETag { get; set; }
    }

    public class Events : IDirectResponseSchema
    {
        [Newtonsoft.Json.JsonProperty("items")]
        public IList<Event>? Items { get; set; }

        [Newtonsoft.Json.JsonProperty("nextPageToken")]
        public string? NextPageToken { get; set; }

        public string? ETag { get; set; }
    }

    public class Event
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public string? Id { get; set; }

        [Newtonsoft.Json.JsonProperty("summary")]
        public string? Summary { get; set; }

        [Newtonsoft.Json.JsonProperty("location")]
        public string? Location { get; set; }

        [Newtonsoft.Json.JsonProperty("description")]
        public string? Description { get; set; }

        [Newtonsoft.Json.JsonProperty("start")]
        public EventDateTime? Start { get; set; }

        [Newtonsoft.Json.JsonProperty("end")]
        public EventDateTime? End { get; set; }
    }

    public class EventDateTime
    {
        /// <summary>
        /// Set for an all-day event only, as yyyy-mm-dd.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("date")]
        public string? Date { get; set; }

        [Newtonsoft.Json.JsonProperty("dateTime")]
        public DateTimeOffset? DateTimeDateTimeOffset { get; set; }
    }
}
