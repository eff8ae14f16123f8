// Stand-in for the Exchange Web Services client proxy (generated code, not served): the types and
// members that the Exchange calendar part uses. FindItem posts a real SOAP FindItem request.
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Exchange365WS
{
    public enum DistinguishedFolderIdNameType { calendar }

    public enum ItemQueryTraversalType { Shallow }

    public enum DefaultShapeNamesType { Default }

    public enum DateTimePrecisionType { Seconds }

    public enum ResponseClassType { Success, Warning, Error }

    public class BaseFolderIdType
    {
    }

    public class DistinguishedFolderIdType : BaseFolderIdType
    {
        public DistinguishedFolderIdNameType Id { get; set; }
    }

    public class CalendarViewType
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int MaxEntriesReturned { get; set; }
        public bool MaxEntriesReturnedSpecified { get; set; }
    }

    public class ItemResponseShapeType
    {
        public DefaultShapeNamesType BaseShape { get; set; }
    }

    public class FindItemType
    {
        public BaseFolderIdType[] ParentFolderIds { get; set; }
        public object Item { get; set; }
        public ItemQueryTraversalType Traversal { get; set; }
        public ItemResponseShapeType ItemShape { get; set; }
    }

    public class FindItemRequest
    {
        public FindItemRequest(object exchangeImpersonation, object serializedSecurityContext, object mailboxCulture, object requestServerVersion,
            DateTimePrecisionType dateTimePrecision, object timeZoneContext, FindItemType findItem)
        {
            DateTimePrecision = dateTimePrecision;
            FindItem = findItem;
        }

        public DateTimePrecisionType DateTimePrecision { get; }
        public FindItemType FindItem { get; }
    }

    public class FindItemResponse
    {
        public FindItemResponseType FindItemResponse1 { get; set; }
    }

    public class FindItemResponseType
    {
        public ArrayOfResponseMessagesType ResponseMessages { get; set; }
    }

    public class ArrayOfResponseMessagesType
    {
        public ResponseMessageType[] Items { get; set; }
    }

    public class ResponseMessageType
    {
        public ResponseClassType ResponseClass { get; set; }
        public string ResponseCode { get; set; }
        public string MessageText { get; set; }
    }

    public class FindItemResponseMessageType : ResponseMessageType
    {
        public FindItemParentType RootFolder { get; set; }
    }

    public class FindItemParentType
    {
        public object Item { get; set; }
    }

    public class ArrayOfRealItemsType
    {
        public ItemType[] Items { get; set; }
    }

    public class ItemIdType
    {
        public string Id { get; set; }
    }

    public class ItemType
    {
        public ItemIdType ItemId { get; set; }
        public string Subject { get; set; }
        public string[] Categories { get; set; }
    }

    public class CalendarItemType : ItemType
    {
        public string Location { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool IsAllDayEvent { get; set; }
    }

    public class ExchangeServicePortTypeClient
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Types = "http://schemas.microsoft.com/exchange/services/2006/types";
        private static readonly XNamespace Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
        private readonly EndpointAddress endpoint;

        public ExchangeServicePortTypeClient(Binding binding, EndpointAddress endpoint)
        {
            this.endpoint = endpoint;
        }

        public ClientCredentials ClientCredentials { get; } = new();

        /// <summary>
        /// Posts the request with the user name and password as Basic credentials, over the
        /// endpoint's own scheme, and reads the response messages and their calendar items.
        /// </summary>
        public FindItemResponse FindItem(FindItemRequest request)
        {
            var view = (CalendarViewType)request.FindItem.Item;
            var body = new XElement(Messages + "FindItem", new XAttribute("Traversal", request.FindItem.Traversal),
                new XElement(Messages + "ItemShape", new XElement(Types + "BaseShape", request.FindItem.ItemShape.BaseShape)),
                new XElement(Messages + "CalendarView",
                    new XAttribute("MaxEntriesReturned", view.MaxEntriesReturned),
                    new XAttribute("StartDate", XmlConvert.ToString(view.StartDate, XmlDateTimeSerializationMode.Utc)),
                    new XAttribute("EndDate", XmlConvert.ToString(view.EndDate, XmlDateTimeSerializationMode.Utc))),
                new XElement(Messages + "ParentFolderIds", request.FindItem.ParentFolderIds.OfType<DistinguishedFolderIdType>()
                    .Select(f => new XElement(Types + "DistinguishedFolderId", new XAttribute("Id", f.Id)))));
            var envelope = new XDocument(new XElement(Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", Soap), new XAttribute(XNamespace.Xmlns + "t", Types), new XAttribute(XNamespace.Xmlns + "m", Messages),
                new XElement(Soap + "Header", new XElement(Types + "DateTimePrecision", request.DateTimePrecision)),
                new XElement(Soap + "Body", body)));

            using var http = new HttpClient();
            var message = new HttpRequestMessage(HttpMethod.Post, endpoint.Uri) { Content = new StringContent(envelope.ToString(), Encoding.UTF8, "text/xml") };
            var credentials = ClientCredentials.UserName;
            message.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials.UserName + ":" + credentials.Password)));
            message.Headers.Add("SOAPAction", "http://schemas.microsoft.com/exchange/services/2006/messages/FindItem");
            var response = http.Send(message);
            response.EnsureSuccessStatusCode();
            var answer = XDocument.Load(response.Content.ReadAsStream());

            return new FindItemResponse
            {
                FindItemResponse1 = new FindItemResponseType
                {
                    ResponseMessages = new ArrayOfResponseMessagesType
                    {
                        Items = answer.Descendants(Messages + "FindItemResponseMessage").Select(m => new FindItemResponseMessageType
                        {
                            ResponseClass = Enum.Parse<ResponseClassType>((string)m.Attribute("ResponseClass")),
                            ResponseCode = (string)m.Element(Messages + "ResponseCode"),
                            MessageText = (string)m.Element(Messages + "MessageText"),
                            RootFolder = m.Element(Messages + "RootFolder") is XElement root ? new FindItemParentType
                            {
                                Item = new ArrayOfRealItemsType
                                {
                                    Items = root.Element(Types + "Items")?.Elements(Types + "CalendarItem").Select(ReadCalendarItem).ToArray<ItemType>() is { Length: > 0 } items ? items : null
                                }
                            } : null
                        }).ToArray<ResponseMessageType>()
                    }
                }
            };
        }

        private static CalendarItemType ReadCalendarItem(XElement item) => new()
        {
            ItemId = new ItemIdType { Id = (string)item.Element(Types + "ItemId")?.Attribute("Id") },
            Subject = (string)item.Element(Types + "Subject"),
            Location = (string)item.Element(Types + "Location"),
            Categories = item.Element(Types + "Categories")?.Elements(Types + "String").Select(c => c.Value).ToArray(),
            Start = XmlConvert.ToDateTime((string)item.Element(Types + "Start"), XmlDateTimeSerializationMode.Utc),
            End = XmlConvert.ToDateTime((string)item.Element(Types + "End"), XmlDateTimeSerializationMode.Utc),
            IsAllDayEvent = (bool?)item.Element(Types + "IsAllDayEvent") ?? false
        };
    }
}
