/*
 * Supplies documents for Brave windows with major version 0 to 89, handing the address reading to
 * Brave89Automation and returning null for other processes or on any failure.
 */
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Microsoft.Extensions.Logging;
using Plugins.Common;
using UIAComWrapper;

namespace Plugins.Brave;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.Window, CallOrder = 3)]
public class Brave89UrlRetreiver(ILoggerFactory loggerFactory) : IDocumentRetreiver
{
    private Brave89Automation AutomationDocumentRetreiver = new Brave89Automation(loggerFactory);
    private ILogger<Brave89UrlRetreiver> _logger = loggerFactory.CreateLogger<Brave89UrlRetreiver>();

    public DocumentInfo? GetDocument(ApplicationInfo application)
    {
        if (IsAcceptableProcess(application.ProcessName, application.ProductMajorPart, application.WindowTitle))
        {
            try
            {
                return AutomationDocumentRetreiver.GetDocumentFromProcess(application.WindowHandle);
            }
            catch (Exception exception)
            {
                // Automation errors go to the application log and the method falls through to
                // null.
                ApplicationLog.WriteError(exception);
            }
        }
        return null;
    }

    /// <summary>
    /// Version 89 passes and 90 fails; a null version fails because lifted comparisons with null
    /// are false.
    /// </summary>
    private static bool IsAcceptableProcess(string? process, int? majorVersion, string? title) => !String.IsNullOrEmpty(process) && StringExtensions.EqualsAnyIgnoreCase(process, "brave", "brave-browser") && 0 <= majorVersion && majorVersion < 90;
}
