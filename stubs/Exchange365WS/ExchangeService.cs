// Stands in for the EWS client that is generated from Microsoft's WSDL: only the types and
// members that LegacyApi/ExchangeCalendarService.cs uses, with the XML names and namespaces of
// the EWS schema, so that FindItem goes out as real SOAP over System.ServiceModel.
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace Exchange365WS
{
    public static class Ns
    {
        public const string Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
        public const string Types = "http://schemas.microsoft.com/exchange/services/2006/types";
    }

    [ServiceContract(Namespace = Ns.Messages, ConfigurationName = "Exchange365WS.ExchangeServicePortType")]
    public interface ExchangeServicePortType
    {
        [OperationContract(Action = Ns.Messages + "/FindItem", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        [ServiceKnownType(typeof(CalendarItemType))]
        FindItemResponse FindItem(FindItemRequest request);
    }

    public class ExchangeServicePortTypeClient : ClientBase<ExchangeServicePortType>, ExchangeServicePortType
    {
        public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public FindItemResponse FindItem(FindItemRequest request) => Channel.FindItem(request);
    }

    [MessageContract(IsWrapped = false)]
    public class FindItemRequest
    {
        [MessageHeader(Namespace = Ns.Types)]
        public ExchangeImpersonationType? ExchangeImpersonation;

        [MessageHeader(Namespace = Ns.Types)]
        public MailboxCultureType? MailboxCulture;

        [MessageHeader(Namespace = Ns.Types)]
        public RequestServerVersion? RequestServerVersion;

        [MessageHeader(Namespace = Ns.Types)]
        public TimeZoneContextType? TimeZoneContext;

        [MessageHeader(Namespace = Ns.Types)]
        public DateTimePrecisionType DateTimePrecision;

        [MessageHeader(Namespace = Ns.Types)]
        public ManagementRoleType? ManagementRole;

        [MessageBodyMember(Namespace = Ns.Messages, Order = 0)]
        public FindItemType FindItem;

        public FindItemRequest()
        {
        }

        public FindItemRequest(ExchangeImpersonationType? exchangeImpersonation, MailboxCultureType? mailboxCulture, RequestServerVersion? requestServerVersion,
            TimeZoneContextType? timeZoneContext, DateTimePrecisionType dateTimePrecision, ManagementRoleType? managementRole, FindItemType findItem)
        {
            ExchangeImpersonation = exchangeImpersonation;
            MailboxCulture = mailboxCulture;
            RequestServerVersion = requestServerVersion;
            TimeZoneContext = timeZoneContext;
            DateTimePrecision = dateTimePrecision;
            ManagementRole = managementRole;
            FindItem = findItem;
        }
    }

    [MessageContract(IsWrapped = false)]
    public class FindItemResponse
    {
        [MessageBodyMember(Name = "FindItemResponse", Namespace = Ns.Messages, Order = 0)]
        public FindItemResponseType FindItemResponse1 = new();
    }

    [XmlType(Namespace = Ns.Types)]
    public class ExchangeImpersonationType
    {
    }

    [XmlType(Namespace = Ns.Types)]
    public class MailboxCultureType
    {
        [XmlText]
        public string? Value;
    }

    /// <summary>
    /// Empty here, so the header goes out without the Version attribute that the EWS schema
    /// requires and the generated class carries.
    /// </summary>
    [XmlType(Namespace = Ns.Types)]
    public class RequestServerVersion
    {
    }

    [XmlType(Namespace = Ns.Types)]
    public class TimeZoneContextType
    {
    }

    [XmlType(Namespace = Ns.Types)]
    public class ManagementRoleType
    {
    }

    [XmlType(Namespace = Ns.Types)]
    public enum DateTimePrecisionType
    {
        Seconds,
        Milliseconds
    }

    [XmlType(Namespace = Ns.Messages)]
    public class FindItemType
    {
        [XmlElement(Order = 0, Namespace = Ns.Messages)]
        public ItemResponseShapeType? ItemShape;

        [XmlElement("CalendarView", typeof(CalendarViewType), Order = 1, Namespace = Ns.Messages)]
        public object? Item;

        [XmlArray(Order = 2, Namespace = Ns.Messages)]
        [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = Ns.Types)]
        public BaseFolderIdType[]? ParentFolderIds;

        [XmlAttribute]
        public ItemQueryTraversalType Traversal;
    }

    [XmlType(Namespace = Ns.Types)]
    public class ItemResponseShapeType
    {
        public DefaultShapeNamesType BaseShape;
    }

    [XmlType(Namespace = Ns.Types)]
    public enum DefaultShapeNamesType
    {
        IdOnly,
        Default,
        AllProperties
    }

    [XmlType(Namespace = Ns.Types)]
    public enum ItemQueryTraversalType
    {
        Shallow,
        SoftDeleted,
        Associated
    }

    [XmlType(Namespace = Ns.Types)]
    public class CalendarViewType
    {
        [XmlAttribute]
        public int MaxEntriesReturned;

        [XmlIgnore]
        public bool MaxEntriesReturnedSpecified;

        [XmlAttribute]
        public DateTime StartDate;

        [XmlAttribute]
        public DateTime EndDate;
    }

    [XmlType(Namespace = Ns.Types)]
    [XmlInclude(typeof(DistinguishedFolderIdType))]
    public abstract class BaseFolderIdType
    {
    }

    [XmlType(Namespace = Ns.Types)]
    public class DistinguishedFolderIdType : BaseFolderIdType
    {
        [XmlAttribute]
        public DistinguishedFolderIdNameType Id;
    }

    [XmlType(Namespace = Ns.Types)]
    public enum DistinguishedFolderIdNameType
    {
        calendar,
        inbox,
        contacts
    }

    [XmlType(Namespace = Ns.Messages)]
    public class FindItemResponseType
    {
        public ArrayOfResponseMessagesType ResponseMessages = new();
    }

    [XmlType(Namespace = Ns.Messages)]
    public class ArrayOfResponseMessagesType
    {
        [XmlElement("FindItemResponseMessage", typeof(FindItemResponseMessageType))]
        public ResponseMessageType[] Items = [];
    }

    [XmlType(Namespace = Ns.Messages)]
    [XmlInclude(typeof(FindItemResponseMessageType))]
    public class ResponseMessageType
    {
        [XmlElement(Order = 0)]
        public string? MessageText;

        [XmlElement(Order = 1)]
        public string? ResponseCode;

        [XmlAttribute]
        public ResponseClassType ResponseClass;
    }

    [XmlType(Namespace = Ns.Types)]
    public enum ResponseClassType
    {
        Success,
        Warning,
        Error
    }

    [XmlType(Namespace = Ns.Messages)]
    public class FindItemResponseMessageType : ResponseMessageType
    {
        [XmlElement(Order = 2)]
        public FindItemParentType? RootFolder;
    }

    [XmlType(Namespace = Ns.Types)]
    public class FindItemParentType
    {
        /// <summary>
        /// The generated class also maps Groups and the paging attributes, such as
        /// IncludesLastItemInRange; this stub reads only Items.
        /// </summary>
        [XmlElement("Items", typeof(ArrayOfRealItemsType))]
        public object? Item;
    }

    [XmlType(Namespace = Ns.Types)]
    public class ArrayOfRealItemsType
    {
        [XmlElement("CalendarItem", typeof(CalendarItemType))]
        public ItemType[]? Items;
    }

    [XmlType(Namespace = Ns.Types)]
    [XmlInclude(typeof(CalendarItemType))]
    public class ItemType
    {
        [XmlElement(Order = 0)]
        public ItemIdType? ItemId;

        [XmlElement(Order = 1)]
        public string? Subject;

        [XmlArray(Order = 2)]
        [XmlArrayItem("String")]
        public string[]? Categories;
    }

    [XmlType(Namespace = Ns.Types)]
    public class ItemIdType
    {
        [XmlAttribute]
        public string? Id;
    }

    [XmlType(Namespace = Ns.Types)]
    public class CalendarItemType : ItemType
    {
        /// <summary>
        /// Unlike the generated class, no StartSpecified or EndSpecified flag follows, so a missing
        /// Start or End reads as DateTime.MinValue.
        /// </summary>
        [XmlElement(Order = 3)]
        public DateTime Start;

        [XmlElement(Order = 4)]
        public DateTime End;

        [XmlElement(Order = 5)]
        public bool IsAllDayEvent;

        [XmlElement(Order = 6)]
        public string? Location;
    }
}
