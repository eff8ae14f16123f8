/*
 * Fetches calendar items in a date range from an Exchange Web Services endpoint over SOAP. The
 * public method builds a basic-auth client and a calendar view, then the private overload sends a
 * FindItem query against the calendar folder and unwraps the first response message.
 */
using Exchange365WS;
using ManicTime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi
{
	public class ExchangeCalendarService
	{
		/// <summary>
		/// The EWS address: the EXCHANGE_EWS_URL environment variable, the customer's server when
		/// it is not set.
		/// </summary>
		public const string UrlSetting = "EXCHANGE_EWS_URL";

		public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
		{
			var url = Environment.GetEnvironmentVariable(UrlSetting) ?? "https://mail.customer.example/EWS/Exchange.asmx";
			// Transport security needs an https address; the Basic credentials are the username
			// and password set below.
			var binding = new BasicHttpBinding()		
			{
				 Security = { Mode = BasicHttpSecurityMode.Transport, Transport = { ClientCredentialType  = HttpClientCredentialType.Basic} }
			};
			
			var endpoint = new EndpointAddress(new Uri(url));
			var exchangeClient = new ExchangeServicePortTypeClient(binding, endpoint);
			exchangeClient.ClientCredentials.UserName.UserName = username;
			exchangeClient.ClientCredentials.UserName.Password = password;

			// MaxEntriesReturned is only serialized because its Specified flag is true.
			var calendarView = new CalendarViewType()
			{
				StartDate = from,
				EndDate = to,
				MaxEntriesReturned = 5000,
				MaxEntriesReturnedSpecified = true,
			};

			return GetCalendarItems(exchangeClient, calendarView);
		}

		private static IEnumerable<CalendarItemType> GetCalendarItems(ExchangeServicePortTypeClient exchangeService, CalendarViewType calendarView)
		{
			var findItem = new FindItemType();
			// The array is typed by the base class, so the cast is needed to set the calendar
			// folder id.
			findItem.ParentFolderIds = new BaseFolderIdType[] { new DistinguishedFolderIdType() };
			((DistinguishedFolderIdType)findItem.ParentFolderIds[0]).Id = DistinguishedFolderIdNameType.calendar;
			findItem.Item = calendarView;
			findItem.Traversal = ItemQueryTraversalType.Shallow;
			findItem.ItemShape = new ItemResponseShapeType
			{
				BaseShape = DefaultShapeNamesType.Default
			};
			
			// Date-time values in the response come back at seconds precision.
			var response = exchangeService.FindItem(new FindItemRequest(null, null, null, null, DateTimePrecisionType.Seconds, null, findItem));

			// Any class other than Success, warnings included, throws with the first message's
			// code and text.
			if (response.FindItemResponse1.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
				throw new Exception($"Unable to get items for calendar: {response.FindItemResponse1.ResponseMessages.Items[0].ResponseCode}, {response.FindItemResponse1.ResponseMessages.Items[0].MessageText}");
			
			var items = (ArrayOfRealItemsType)((FindItemResponseMessageType)response.FindItemResponse1.ResponseMessages.Items[0]).RootFolder.Item;
			// An empty range yields null Items, returned here as an empty array.
			if (items.Items == null)
				return new CalendarItemType[0];

			// Cast is lazy, so an item of another type throws only while the caller enumerates.
			return items.Items.Cast<CalendarItemType>();
		}
	}
}
