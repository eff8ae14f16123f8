using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using ManicTime.Office365Calendar.Models;

namespace ManicTime.Office365Calendar
{
    /// <summary>
    /// Reads the signed-in user's calendar through Microsoft Graph. The base address is the
    /// OFFICE365_GRAPH_URL environment variable, Graph's own when it is not set.
    /// </summary>
    public class DataAccessApi
    {
        public const string BaseAddressSetting = "OFFICE365_GRAPH_URL";
        private static readonly HttpClient Http = new HttpClient();
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        private static string BaseAddress => (Environment.GetEnvironmentVariable(BaseAddressSetting) ?? "https://graph.microsoft.com/v1.0/").TrimEnd('/') + "/";

        /// <summary>The calendar view over from..to (local times), every page of it.</summary>
        public async Task<CalendarItem[]> GetCalendarItems(string accessToken, DateTime from, DateTime to)
        {
            var items = new List<CalendarItem>();
            var url = $"{BaseAddress}me/calendarView?startDateTime={Uri.EscapeDataString(new DateTimeOffset(from).ToString("o"))}&endDateTime={Uri.EscapeDataString(new DateTimeOffset(to).ToString("o"))}";
            while (url != null)
            {
                var page = await Get<CalendarItemPage>(accessToken, url).ConfigureAwait(false);
                items.AddRange(page.Value);
                url = page.NextLink;
            }
            return items.ToArray();
        }

        /// <summary>The mailbox's time zone.</summary>
        public Task<Office365TimeZone> GetCalendarTimeZoneSetting(string accessToken)
        {
            return Get<Office365TimeZone>(accessToken, BaseAddress + "me/mailboxSettings");
        }

        private static async Task<T> Get<T>(string accessToken, string url)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            using var response = await Http.SendAsync(request).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return JsonSerializer.Deserialize<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false), Json);
        }
    }
}
