// Stand-in for the Google Calendar API client (Google.Apis.Calendar.v3), which no registry serves
// here: the service, requests and data types that the Google calendar part calls, sending real
// requests through the served Google.Apis library. The base address is the GOOGLE_CALENDAR_URL
// environment variable, Google's own when it is not set.
using System;
using System.Collections.Generic;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService : BaseClientService
    {
        public const string BaseAddressSetting = "GOOGLE_CALENDAR_URL";

        public CalendarService(Initializer initializer) : base(initializer)
        {
            CalendarList = new CalendarListResource(this);
            Colors = new ColorsResource(this);
            Events = new EventsResource(this);
        }

        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }

        public CalendarListResource CalendarList { get; }
        public ColorsResource Colors { get; }
        public EventsResource Events { get; }

        public override string Name => "calendar";
        public override string BaseUri => Environment.GetEnvironmentVariable(BaseAddressSetting) ?? "https://www.googleapis.com/calendar/v3/";
        public override string BasePath => "calendar/v3/";
        public override string BatchUri => BaseUri + "batch";
        public override string BatchPath => "batch/calendar/v3";
        public override IList<string> Features => Array.Empty<string>();
    }

    /// <summary>A GET request of the calendar API; its parameters are its properties marked RequestParameter.</summary>
    public abstract class CalendarBaseServiceRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        private readonly string restPath;

        protected CalendarBaseServiceRequest(IClientService service, string methodName, string restPath) : base(service)
        {
            MethodName = methodName;
            this.restPath = restPath;
            InitParameters();
        }

        public override string MethodName { get; }
        public override string HttpMethod => "GET";
        public override string RestPath => restPath;

        protected void AddParameter(string name, string type) =>
            RequestParameters.Add(name, new Parameter { Name = name, IsRequired = type == "path", ParameterType = type });
    }

    public class CalendarListResource
    {
        private readonly IClientService service;

        public CalendarListResource(IClientService service) => this.service = service;

        public ListRequest List() => new(service);

        public GetRequest Get(string calendarId) => new(service, calendarId);

        public class ListRequest : CalendarBaseServiceRequest<CalendarList>
        {
            public ListRequest(IClientService service) : base(service, "list", "users/me/calendarList") => AddParameter("pageToken", "query");

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public string PageToken { get; set; }
        }

        public class GetRequest : CalendarBaseServiceRequest<CalendarListEntry>
        {
            public GetRequest(IClientService service, string calendarId) : base(service, "get", "users/me/calendarList/{calendarId}")
            {
                CalendarId = calendarId;
                AddParameter("calendarId", "path");
            }

            [RequestParameter("calendarId", RequestParameterType.Path)]
            public string CalendarId { get; }
        }
    }

    public class ColorsResource
    {
        private readonly IClientService service;

        public ColorsResource(IClientService service) => this.service = service;

        public GetRequest Get() => new(service);

        public class GetRequest : CalendarBaseServiceRequest<Colors>
        {
            public GetRequest(IClientService service) : base(service, "get", "colors")
            {
            }
        }
    }

    public class EventsResource
    {
        private readonly IClientService service;

        public EventsResource(IClientService service) => this.service = service;

        public ListRequest List(string calendarId) => new(service, calendarId);

        public class ListRequest : CalendarBaseServiceRequest<Events>
        {
            public ListRequest(IClientService service, string calendarId) : base(service, "list", "calendars/{calendarId}/events")
            {
                CalendarId = calendarId;
                AddParameter("calendarId", "path");
                AddParameter("timeMin", "query");
                AddParameter("timeMax", "query");
                AddParameter("singleEvents", "query");
                AddParameter("pageToken", "query");
            }

            [RequestParameter("calendarId", RequestParameterType.Path)]
            public string CalendarId { get; }

            [RequestParameter("timeMin", RequestParameterType.Query)]
            public string TimeMinRaw { get; private set; }

            [RequestParameter("timeMax", RequestParameterType.Query)]
            public string TimeMaxRaw { get; private set; }

            public DateTimeOffset? TimeMinDateTimeOffset
            {
                set => TimeMinRaw = Utilities.GetStringFromDateTimeOffset(value);
            }

            public DateTimeOffset? TimeMaxDateTimeOffset
            {
                set => TimeMaxRaw = Utilities.GetStringFromDateTimeOffset(value);
            }

            [RequestParameter("singleEvents", RequestParameterType.Query)]
            public bool? SingleEvents { get; set; }

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public string PageToken { get; set; }
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    public class CalendarList : IDirectResponseSchema
    {
        [JsonProperty("items")] public IList<CalendarListEntry> Items { get; set; }
        [JsonProperty("nextPageToken")] public string NextPageToken { get; set; }
        [JsonProperty("etag")] public string ETag { get; set; }
    }

    public class CalendarListEntry : IDirectResponseSchema
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("summary")] public string Summary { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("colorId")] public string ColorId { get; set; }
        [JsonProperty("backgroundColor")] public string BackgroundColor { get; set; }
        [JsonProperty("etag")] public string ETag { get; set; }
    }

    public class Colors : IDirectResponseSchema
    {
        [JsonProperty("calendar")] public IDictionary<string, ColorDefinition> Calendar { get; set; }
        [JsonProperty("etag")] public string ETag { get; set; }
    }

    public class ColorDefinition
    {
        [JsonProperty("background")] public string Background { get; set; }
    }

    public class Events : IDirectResponseSchema
    {
        [JsonProperty("items")] public IList<Event> Items { get; set; }
        [JsonProperty("nextPageToken")] public string NextPageToken { get; set; }
        [JsonProperty("etag")] public string ETag { get; set; }
    }

    public class Event
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("summary")] public string Summary { get; set; }
        [JsonProperty("location")] public string Location { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("start")] public EventDateTime Start { get; set; }
        [JsonProperty("end")] public EventDateTime End { get; set; }
    }

    /// <summary>An event's start or end: a date alone for an all-day event, else a date and time.</summary>
    public class EventDateTime
    {
        [JsonProperty("date")] public string Date { get; set; }
        [JsonProperty("dateTime")] public string DateTimeRaw { get; set; }
    }
}
