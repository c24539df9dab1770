/*
 * Reads the calendar entries between two times from an Exchange Web Services SOAP endpoint using a
 * username and password. The public method builds the client and a calendar view, then hands both
 * to the private overload. The overload runs a shallow FindItem on the calendar folder, throws if
 * the first response message is not a success, and returns that message's items, or an empty array
 * when there are none.
 */
using System.ServiceModel;
using Exchange365WS;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;

public class ExchangeCalendarService
{
    public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
    {
        // When the OFFICE365_EWS_URL environment variable is set, its value replaces the built-in
        // URL.
        var endpoint = new Uri(Environment.GetEnvironmentVariable("OFFICE365_EWS_URL") ?? @"https://outlook.office365.com/EWS/Exchange.asmx");
        var binding = new BasicHttpBinding();
        binding.Security.Mode = BasicHttpSecurityMode.Transport;
        // The credentials are sent as HTTP Basic auth, and the Transport security mode requires
        // HTTPS.
        binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
        var address = new EndpointAddress(endpoint);
        var client = new ExchangeServicePortTypeClient(binding, address);
        client.ClientCredentials.UserName.UserName = username;
        client.ClientCredentials.UserName.Password = password;
        // At most 100 entries come back. The Specified flag must be true or the cap is not
        // serialized.
        var view = new CalendarViewType
        {
            StartDate = from, EndDate = to, MaxEntriesReturned = 100, MaxEntriesReturnedSpecified = true
        };
        return GetCalendarItems(client, view);
    }

    private static IEnumerable<CalendarItemType> GetCalendarItems(ExchangeServicePortTypeClient client, CalendarViewType view)
    {
        // https://docs.microsoft.com/en-us/exchange/client-developer/exchange-web-services/how-to-get-item-and-folder-information-by-using-ews-in-exchange
        // https://learn.microsoft.com/en-us/exchange/client-developer/exchange-web-services/folder-and-item-operations-in-ews-in-exchange
        var findItem = new FindItemType
        {
            ParentFolderIds = [new DistinguishedFolderIdType()],
            ItemShape = new ItemResponseShapeType { BaseShape = DefaultShapeNamesType.Default },
        };
        ((DistinguishedFolderIdType)findItem.ParentFolderIds[0]).Id = DistinguishedFolderIdNameType.calendar;
        findItem.Item = view;
        findItem.Traversal = ItemQueryTraversalType.Shallow;
        // Of the request's headers, only the time precision is set, to seconds.
        var response = client.FindItem(new FindItemRequest(null, null, null, null, DateTimePrecisionType.Seconds, null, findItem));
        // Only the first response message is checked.
        if (response.FindItemResponse1.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
        {
            throw new Exception($"Failed to get calendar items: {response.FindItemResponse1.ResponseMessages.Items[0].ResponseCode}: {response.FindItemResponse1.ResponseMessages.Items[0].MessageText}");
        }
        var item = (ArrayOfRealItemsType)((FindItemResponseMessageType)response.FindItemResponse1.ResponseMessages.Items[0]).RootFolder.Item;
        if (item.Items == null)
        {
            // Items is null when nothing falls in the range.
            return new CalendarItemType[0];
        }
        else
        {
            // Cast is lazy, so an element that is not a calendar item throws only when it is
            // enumerated.
            return item.Items.Cast<CalendarItemType>();
        }
    }
}
