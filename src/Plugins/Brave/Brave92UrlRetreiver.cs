/*
 * Supplies documents for Brave windows with major version 0 to 92 through Brave92Automation,
 * logging any automation exception and returning null then or for other processes.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;
using Plugins.Common;

namespace Plugins.Brave;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.Window, CallOrder = 3)]
public class Brave92UrlRetreiver(ILoggerFactory loggerFactory) : IDocumentRetreiver
{
    private readonly ILogger<Brave92UrlRetreiver> _logger = loggerFactory.CreateLogger<Brave92UrlRetreiver>();
    private readonly Brave92Automation _automation = new(loggerFactory);

    public DocumentInfo? GetDocument(ApplicationInfo application)
    {
        if (IsAcceptableProcess(application.ProcessName, application.ProductMajorPart, application.WindowTitle))
        {
            try
            {
                return _automation.GetDocumentFromProcess(application.WindowHandle);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, StringResources.GetString(18766));
            }
        }
        return null;
    }

    private static bool IsAcceptableProcess(string? process, int? majorVersion, string? title)
    {
        // Versions below 90 also pass Brave89UrlRetreiver's filter, so both retrievers, with the
        // same CallOrder, accept those windows.
        return !String.IsNullOrEmpty(process) && StringExtensions.EqualsAnyIgnoreCase(process, "brave", "brave-browser") && 0 <= majorVersion && majorVersion < 93;
    }
}
