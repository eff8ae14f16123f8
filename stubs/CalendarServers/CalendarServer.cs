// Stand-in calendar servers on loopback, for runs and tests: one program that reads a calendar
// from a JSON file and answers as Microsoft Graph (/graph/v1.0/…) and as Exchange Web Services
// (/ews/Exchange.asmx) and as the Google Calendar API (/google/calendar/v3/…) would, with the
// events that overlap the asked window.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace CalendarServers
{
    public sealed class CalendarServer : IDisposable
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Types = "http://schemas.microsoft.com/exchange/services/2006/types";
        private static readonly XNamespace Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
        private readonly HttpListener listener = new();
        private readonly JsonNode calendar;
        private readonly TimeZoneInfo zone;

        /// <summary>Starts answering on the address (http://127.0.0.1:port/) from the calendar file.</summary>
        public CalendarServer(string url, string calendarFile)
        {
            calendar = JsonNode.Parse(File.ReadAllText(calendarFile));
            zone = TimeZoneInfo.FindSystemTimeZoneById((string)calendar["timeZone"]);
            listener.Prefixes.Add(url.TrimEnd('/') + "/");
            listener.Start();
            Task.Run(Serve);
        }

        public static void Main(string[] args)
        {
            string Option(string name) => args[Array.IndexOf(args, name) + 1];
            using var server = new CalendarServer(Option("--urls"), Option("--data"));
            Console.WriteLine($"listening on {Option("--urls")}; Ctrl+C or kill stops");
            Thread.Sleep(Timeout.Infinite);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                try
                {
                    var (status, type, body) = Answer(context.Request);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = type;
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.OutputStream.Write(bytes);
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 400;
                    context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(ex.Message));
                }
                context.Response.Close();
            }
        }

        private (int, string, string) Answer(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath;
            var authorization = request.Headers["Authorization"] ?? "";
            if (path.StartsWith("/graph/v1.0/"))
            {
                if (authorization != "Bearer " + (string)calendar["token"])
                    return (401, "application/json", "{\"error\":{\"code\":\"InvalidAuthenticationToken\"}}");
                if (path.EndsWith("/me/mailboxSettings"))
                    return (200, "application/json", new JsonObject { ["timeZone"] = (string)calendar["timeZone"] }.ToJsonString());
                if (path.EndsWith("/me/calendarView"))
                    return (200, "application/json", GraphCalendarView(DateTimeOffset.Parse(request.QueryString["startDateTime"]), DateTimeOffset.Parse(request.QueryString["endDateTime"])));
            }
            if (path.StartsWith("/google/calendar/v3/"))
            {
                if (authorization != "Bearer " + (string)calendar["google"]["token"])
                    return (401, "application/json", "{\"error\":{\"code\":401,\"message\":\"Invalid Credentials\"}}");
                return Google(path["/google/calendar/v3/".Length..].Split('/').Select(Uri.UnescapeDataString).ToArray(), request.QueryString);
            }
            if (path == "/ews/Exchange.asmx" && request.HttpMethod == "POST")
            {
                if (authorization != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{calendar["user"]}:{calendar["password"]}")))
                    return (401, "text/plain", "Unauthorized");
                using var reader = new StreamReader(request.InputStream);
                return (200, "text/xml; charset=utf-8", EwsFindItem(XDocument.Parse(reader.ReadToEnd())));
            }
            return (404, "text/plain", "Not found");
        }

        /// <summary>The file's events with their start and end in UTC; an all-day event spans its dates.</summary>
        private IEnumerable<(JsonNode Event, DateTimeOffset Start, DateTimeOffset End)> Events(DateTimeOffset from, DateTimeOffset to, JsonNode events = null) =>
            (events ?? calendar["events"]).AsArray()
                .Select(e => (Event: e, Start: Utc((string)e["start"]), End: Utc((string)e["end"])))
                .Where(e => e.Start < to && e.End > from);

        private DateTimeOffset Utc(string localTime) =>
            new(TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse(localTime, System.Globalization.CultureInfo.InvariantCulture), zone), TimeSpan.Zero);

        private string GraphCalendarView(DateTimeOffset from, DateTimeOffset to) => new JsonObject
        {
            ["value"] = new JsonArray(Events(from, to).Select(e => (JsonNode)new JsonObject
            {
                ["id"] = (string)e.Event["id"],
                ["subject"] = (string)e.Event["subject"],
                ["isAllDay"] = (bool?)e.Event["isAllDay"] ?? false,
                ["start"] = new JsonObject { ["dateTime"] = (string)e.Event["start"], ["timeZone"] = (string)calendar["timeZone"] },
                ["end"] = new JsonObject { ["dateTime"] = (string)e.Event["end"], ["timeZone"] = (string)calendar["timeZone"] },
                ["location"] = new JsonObject { ["displayName"] = (string)e.Event["location"] ?? "" },
                ["categories"] = e.Event["categories"]?.DeepClone() ?? new JsonArray()
            }).ToArray())
        }.ToJsonString();

        /// <summary>
        /// users/me/calendarList[/id], colors, calendars/id/events (timeMin, timeMax): the
        /// calendars of the file's "google" part; a calendar id it does not hold is not found.
        /// </summary>
        private (int, string, string) Google(string[] path, System.Collections.Specialized.NameValueCollection query)
        {
            var google = calendar["google"];
            JsonNode Calendar(string id) => google["calendars"].AsArray().FirstOrDefault(c => (string)c["id"] == id);
            JsonNode Entry(JsonNode c) => new JsonObject
            {
                ["id"] = (string)c["id"], ["summary"] = (string)c["summary"], ["colorId"] = (string)c["colorId"],
                ["backgroundColor"] = (string)google["colors"][(string)c["colorId"]]
            };
            JsonNode answer = path switch
            {
                ["users", "me", "calendarList"] => new JsonObject { ["items"] = new JsonArray(google["calendars"].AsArray().Select(Entry).ToArray()) },
                ["users", "me", "calendarList", var id] when Calendar(id) != null => Entry(Calendar(id)),
                ["colors"] => new JsonObject { ["calendar"] = new JsonObject(google["colors"].AsObject().Select(c => KeyValuePair.Create(c.Key, (JsonNode)new JsonObject { ["background"] = (string)c.Value }))) },
                ["calendars", var id, "events"] when Calendar(id) != null => new JsonObject
                {
                    ["items"] = new JsonArray(Events(DateTimeOffset.Parse(query["timeMin"]), DateTimeOffset.Parse(query["timeMax"]), Calendar(id)["events"]).Select(e => (JsonNode)new JsonObject
                    {
                        ["id"] = (string)e.Event["id"], ["summary"] = (string)e.Event["subject"], ["location"] = (string)e.Event["location"],
                        ["description"] = (string)e.Event["description"],
                        ["start"] = GoogleTime(e.Event, e.Start), ["end"] = GoogleTime(e.Event, e.End)
                    }).ToArray())
                },
                _ => null
            };
            return answer == null ? (404, "application/json", "{\"error\":{\"code\":404,\"message\":\"Not Found\"}}") : (200, "application/json", answer.ToJsonString());
        }

        /// <summary>An all-day event's date alone, else its time with the file zone's offset.</summary>
        private JsonNode GoogleTime(JsonNode calendarEvent, DateTimeOffset utc) => (bool?)calendarEvent["isAllDay"] == true
            ? new JsonObject { ["date"] = TimeZoneInfo.ConvertTime(utc, zone).ToString("yyyy-MM-dd") }
            : new JsonObject { ["dateTime"] = TimeZoneInfo.ConvertTime(utc, zone).ToString("yyyy-MM-dd'T'HH:mm:ssK") };

        private string EwsFindItem(XDocument request)
        {
            var view = request.Descendants(Messages + "CalendarView").Single();
            var from = XmlConvert.ToDateTimeOffset((string)view.Attribute("StartDate"));
            var to = XmlConvert.ToDateTimeOffset((string)view.Attribute("EndDate"));
            var items = Events(from, to).Select(e => new XElement(Types + "CalendarItem",
                new XElement(Types + "ItemId", new XAttribute("Id", (string)e.Event["id"])),
                new XElement(Types + "Subject", (string)e.Event["subject"]),
                new XElement(Types + "Categories", e.Event["categories"]?.AsArray().Select(c => new XElement(Types + "String", (string)c))),
                new XElement(Types + "Start", XmlConvert.ToString(e.Start.UtcDateTime, XmlDateTimeSerializationMode.Utc)),
                new XElement(Types + "End", XmlConvert.ToString(e.End.UtcDateTime, XmlDateTimeSerializationMode.Utc)),
                new XElement(Types + "IsAllDayEvent", (bool?)e.Event["isAllDay"] ?? false),
                new XElement(Types + "Location", (string)e.Event["location"] ?? ""))).ToArray();
            return new XDocument(new XElement(Soap + "Envelope", new XElement(Soap + "Body",
                new XElement(Messages + "FindItemResponse",
                    new XElement(Messages + "ResponseMessages",
                        new XElement(Messages + "FindItemResponseMessage", new XAttribute("ResponseClass", "Success"),
                            new XElement(Messages + "ResponseCode", "NoError"),
                            new XElement(Messages + "RootFolder", new XAttribute("TotalItemsInView", items.Length), new XAttribute("IncludesLastItemInRange", true),
                                new XElement(Types + "Items", items)))))))).ToString();
        }

        public void Dispose() => listener.Close();
    }
}
