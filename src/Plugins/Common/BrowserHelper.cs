using UIAComWrapper;

namespace Plugins.Common;

internal static class BrowserHelper
{
    /// <summary>
    /// Address-bar text as a web address; text without a scheme is taken as http. Null for text
    /// that is no address, such as a search.
    /// </summary>
    public static Uri? ToAddress(string? text)
    {
        if (string.IsNullOrWhiteSpace(text) || text.Trim().Any(char.IsWhiteSpace))
            return null;
        var address = text.Trim();
        if (!address.Contains("://"))
            address = "http://" + address;
        return Uri.TryCreate(address, UriKind.Absolute, out var uri) && (uri.Host.Contains('.') || uri.IsLoopback) ? uri : null;
    }

    /// <summary>
    /// The window title's page part: the window's name up to its last " - " separator, or null
    /// when the window has no element or its name no separator.
    /// </summary>
    public static string? GetPageTitle(IntPtr hwnd)
    {
        var name = AutomationElement.FromHandle(hwnd)?.Current.Name;
        var separator = name?.LastIndexOf(" - ", StringComparison.Ordinal) ?? -1;
        return separator < 0 ? null : name!.Substring(0, separator);
    }
}
