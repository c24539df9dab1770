// Stands in for Microsoft Graph (calendars, calendar view, mailbox time zone), Google Calendar
// (colours, calendar list, events) and EWS (FindItem on the calendar folder, Basic auth). Answers
// are computed from a JSON data file; the self-signed certificate is written to a PEM file that
// clients trust through SSL_CERT_FILE.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace CloudServer;

public sealed class CloudServer : IAsyncDisposable
{
    private readonly JsonNode _data;

    private CloudServer(JsonNode data, WebApplication app)
    {
        _data = data;
        App = app;
    }

    public WebApplication App { get; }

    public string Url => App.Urls.First();

    private int PageSize => (int?)_data["pageSize"] ?? 10;

    public static CloudServer Start(string dataFile, string pemFile, int port)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        names.AddDnsName("localhost");
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
        var certificate = X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null);
        File.WriteAllText(pemFile, certificate.ExportCertificatePem());

        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, o => o.UseHttps(certificate)));
        var server = new CloudServer(JsonNode.Parse(File.ReadAllText(dataFile))!, builder.Build());
        server.Map();
        server.App.StartAsync().GetAwaiter().GetResult();
        return server;
    }

    public async ValueTask DisposeAsync()
    {
        await App.StopAsync();
        await App.DisposeAsync();
    }

    private void Map()
    {
        App.MapGet("/graph/me/calendars", (HttpContext c) =>
            WithBearer(c, "mailboxes", mailbox => Page(c, mailbox["calendars"]!.AsArray().Select(GraphCalendar).ToList(), "value", "@odata.nextLink")));
        App.MapGet("/graph/me/mailboxSettings/timeZone", (HttpContext c) =>
            WithBearer(c, "mailboxes", mailbox => Results.Json(new JsonObject { ["value"] = (string?)mailbox["timeZone"] })));
        App.MapGet("/graph/me/calendars/{id}/calendarView", (HttpContext c, string id) =>
            WithBearer(c, "mailboxes", mailbox => GraphCalendarView(c, mailbox, id)));
        App.MapGet("/google/calendar/v3/colors", (HttpContext c) =>
            WithBearer(c, "googleAccounts", _ => Results.Json(new JsonObject { ["calendar"] = _data["googleColors"]!.DeepClone() })));
        App.MapGet("/google/calendar/v3/users/me/calendarList", (HttpContext c) =>
            WithBearer(c, "googleAccounts", account => Page(c, account["calendars"]!.AsArray()
                .Select(cal => (JsonNode)new JsonObject
                {
                    ["id"] = (string?)cal!["id"], ["summary"] = (string?)cal["summary"], ["description"] = (string?)cal["description"],
                    ["colorId"] = (string?)cal["colorId"], ["backgroundColor"] = (string?)cal["backgroundColor"]
                }).ToList(), "items", "nextPageToken")));
        // The singleEvents argument is not read. Events come back as the data file holds them,
        // while Google expands recurring events into instances when it is true.
        App.MapGet("/google/calendar/v3/calendars/{id}/events", (HttpContext c, string id) =>
            WithBearer(c, "googleAccounts", account => GoogleEvents(c, account, id)));
        App.MapPost("/ews/Exchange.asmx", FindItem);
    }

    /// <summary>
    /// Runs the answer for the account that holds the request's bearer token; 401 for any other.
    /// </summary>
    private IResult WithBearer(HttpContext context, string accounts, Func<JsonNode, IResult> answer)
    {
        var header = context.Request.Headers.Authorization.ToString();
        var account = header.StartsWith("Bearer ")
            ? _data[accounts]?.AsArray().FirstOrDefault(a => (string?)a!["token"] == header["Bearer ".Length..])
            : null;
        return account == null ? Results.Unauthorized() : answer(account);
    }

    /// <summary>
    /// One page of the list; the link or token to the next page carries the offset.
    /// </summary>
    private IResult Page(HttpContext context, List<JsonNode> items, string itemsName, string nextName)
    {
        var skip = int.TryParse(context.Request.Query[itemsName == "value" ? "$skip" : "pageToken"], out var s) ? s : 0;
        var page = new JsonObject { [itemsName] = new JsonArray(items.Skip(skip).Take(PageSize).Select(i => i.DeepClone()).ToArray()) };
        if (skip + PageSize < items.Count)
        {
            var next = (skip + PageSize).ToString();
            page[nextName] = itemsName == "value"
                ? $"{context.Request.Scheme}://{context.Request.Host}{context.Request.Path}{QueryWith(context, "$skip", next)}"
                : next;
        }
        return Results.Json(page);
    }

    private static string QueryWith(HttpContext context, string name, string value) =>
        "?" + string.Join("&", context.Request.Query.Where(q => q.Key != name).Select(q => $"{q.Key}={Uri.EscapeDataString(q.Value!)}")
            .Append($"{name}={value}"));

    private static JsonNode GraphCalendar(JsonNode? calendar) => new JsonObject
    {
        ["id"] = (string?)calendar!["id"], ["name"] = (string?)calendar["name"],
        ["hexColor"] = (string?)calendar["color"] ?? "", ["isDefaultCalendar"] = (bool?)calendar["isDefault"] ?? false
    };

    /// <summary>
    /// The calendar's events that overlap the asked range, in the zone that the Prefer header
    /// names, else UTC. The data file holds them in the mailbox's zone.
    /// </summary>
    private IResult GraphCalendarView(HttpContext context, JsonNode mailbox, string calendarId)
    {
        var calendar = mailbox["calendars"]!.AsArray().FirstOrDefault(c => (string?)c!["id"] == calendarId);
        if (calendar == null)
            return Results.NotFound();
        var from = DateTimeOffset.Parse(context.Request.Query["startDateTime"]!).UtcDateTime;
        var to = DateTimeOffset.Parse(context.Request.Query["endDateTime"]!).UtcDateTime;
        var mailboxZone = TimeZoneInfo.FindSystemTimeZoneById((string)mailbox["timeZone"]!);
        var prefer = context.Request.Headers["Prefer"].ToString();
        var zoneName = prefer.StartsWith("outlook.timezone=") ? prefer["outlook.timezone=".Length..].Trim('"') : "UTC";
        var zone = TimeZoneInfo.FindSystemTimeZoneById(zoneName);
        var items = new List<JsonNode>();
        foreach (var e in calendar["events"]!.AsArray())
        {
            var start = TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse((string)e!["start"]!), mailboxZone);
            var end = TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse((string)e["end"]!), mailboxZone);
            if (start >= to || end <= from)
                continue;
            items.Add(new JsonObject
            {
                ["id"] = (string?)e["id"], ["subject"] = (string?)e["subject"],
                ["location"] = new JsonObject { ["displayName"] = (string?)e["location"] ?? "" },
                ["categories"] = e["categories"]?.DeepClone() ?? new JsonArray(),
                ["isAllDay"] = (bool?)e["isAllDay"] ?? false,
                ["start"] = new JsonObject { ["dateTime"] = TimeZoneInfo.ConvertTimeFromUtc(start, zone).ToString("s"), ["timeZone"] = zoneName },
                ["end"] = new JsonObject { ["dateTime"] = TimeZoneInfo.ConvertTimeFromUtc(end, zone).ToString("s"), ["timeZone"] = zoneName }
            });
        }
        return Page(context, items, "value", "@odata.nextLink");
    }

    /// <summary>
    /// The calendar's events that overlap timeMin to timeMax; all-day events carry dates only.
    /// </summary>
    private IResult GoogleEvents(HttpContext context, JsonNode account, string calendarId)
    {
        var calendar = account["calendars"]!.AsArray().FirstOrDefault(c => (string?)c!["id"] == calendarId);
        if (calendar == null)
            return Results.NotFound();
        var from = DateTimeOffset.Parse(context.Request.Query["timeMin"]!);
        var to = DateTimeOffset.Parse(context.Request.Query["timeMax"]!);
        var items = new List<JsonNode>();
        foreach (var e in calendar["events"]!.AsArray())
        {
            var allDay = (bool?)e!["isAllDay"] ?? false;
            var start = DateTimeOffset.Parse((string)e["start"]!);
            var end = DateTimeOffset.Parse((string)e["end"]!);
            if (start >= to || end <= from)
                continue;
            items.Add(new JsonObject
            {
                ["id"] = (string?)e["id"], ["summary"] = (string?)e["summary"], ["location"] = (string?)e["location"],
                ["description"] = (string?)e["description"],
                ["start"] = allDay ? new JsonObject { ["date"] = start.ToString("yyyy-MM-dd") } : new JsonObject { ["dateTime"] = start.ToString("o") },
                ["end"] = allDay ? new JsonObject { ["date"] = end.ToString("yyyy-MM-dd") } : new JsonObject { ["dateTime"] = end.ToString("o") }
            });
        }
        return Page(context, items, "items", "nextPageToken");
    }

    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace M = "http://schemas.microsoft.com/exchange/services/2006/messages";
    private static readonly XNamespace T = "http://schemas.microsoft.com/exchange/services/2006/types";

    /// <summary>
    /// FindItem on the calendar folder with a calendar view, for the user of the Basic
    /// credentials; a request that it cannot answer gets an Error response class.
    /// </summary>
    private async Task FindItem(HttpContext context)
    {
        var header = context.Request.Headers.Authorization.ToString();
        var login = header.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(header["Basic ".Length..])).Split(':', 2) : null;
        var user = login?.Length == 2
            ? _data["ewsUsers"]?.AsArray().FirstOrDefault(u => (string?)u!["login"] == login[0] && (string?)u["password"] == login[1])
            : null;
        if (user == null)
        {
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            context.Response.Headers.WWWAuthenticate = "Basic realm=\"EWS\"";
            return;
        }

        var request = await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted);
        var findItem = request.Descendants(M + "FindItem").FirstOrDefault();
        var view = findItem?.Element(M + "CalendarView");
        var folder = (string?)findItem?.Descendants(T + "DistinguishedFolderId").FirstOrDefault()?.Attribute("Id");
        XElement message;
        if (view == null || folder != "calendar")
            message = Failure("ErrorInvalidRequest", "Only FindItem with a calendar view on the calendar folder is served.");
        else if ((DateTime)view.Attribute("EndDate")! < (DateTime)view.Attribute("StartDate")!)
            message = Failure("ErrorCalendarEndDateIsEarlierThanStartDate", "EndDate is earlier than StartDate.");
        else
        {
            var from = ((DateTime)view.Attribute("StartDate")!).ToUniversalTime();
            var to = ((DateTime)view.Attribute("EndDate")!).ToUniversalTime();
            var max = (int?)view.Attribute("MaxEntriesReturned") ?? int.MaxValue;
            var items = user["items"]!.AsArray()
                .Where(i => DateTime.Parse((string)i!["start"]!).ToUniversalTime() < to && DateTime.Parse((string)i["end"]!).ToUniversalTime() > from)
                .Take(max)
                .Select(i => new XElement(T + "CalendarItem",
                    new XElement(T + "ItemId", new XAttribute("Id", (string)i!["id"]!)),
                    new XElement(T + "Subject", (string?)i["subject"]),
                    new XElement(T + "Categories", i["categories"]?.AsArray().Select(c => new XElement(T + "String", (string?)c))),
                    new XElement(T + "Start", DateTime.Parse((string)i["start"]!).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ")),
                    new XElement(T + "End", DateTime.Parse((string)i["end"]!).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ")),
                    new XElement(T + "IsAllDayEvent", ((bool?)i["isAllDay"] ?? false) ? "true" : "false"),
                    new XElement(T + "Location", (string?)i["location"])));
            message = new XElement(M + "FindItemResponseMessage", new XAttribute("ResponseClass", "Success"),
                new XElement(M + "ResponseCode", "NoError"),
                new XElement(M + "RootFolder", new XElement(T + "Items", items)));
        }

        var response = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap),
            new XElement(Soap + "Body", new XElement(M + "FindItemResponse", new XAttribute(XNamespace.Xmlns + "m", M), new XAttribute(XNamespace.Xmlns + "t", T),
                new XElement(M + "ResponseMessages", message)))));
        context.Response.ContentType = "text/xml; charset=utf-8";
        await context.Response.WriteAsync(response.ToString(SaveOptions.DisableFormatting));
    }

    private static XElement Failure(string code, string text) =>
        new(M + "FindItemResponseMessage", new XAttribute("ResponseClass", "Error"),
            new XElement(M + "MessageText", text), new XElement(M + "ResponseCode", code));
}
