/*
 * Reads a Brave window's address through UI Automation like Brave89Automation, but the path has
 * four Pane levels before ToolBar, Group and Edit, and the document type comes from a different
 * resource string. Brave92UrlRetreiver uses it for versions below 93; TestRules only reports
 * whether the path resolves.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Microsoft.Extensions.Logging;
using Plugins.Common;
using UIAComWrapper;

namespace Plugins.Brave;

public class Brave92Automation(ILoggerFactory loggerFactory) : IAutomationDocumentRetreiver
{
    private readonly AutomationPath _path = new AutomationPath(
    [
        new(ControlType.Pane),
        new(ControlType.Pane),
        new(ControlType.Pane),
        new(ControlType.Pane),
        new(ControlType.ToolBar),
        new(ControlType.Group),
        new(ControlType.Edit)
    ], loggerFactory.CreateLogger<Brave92Automation>(), true);

    private readonly ILogger<Brave92Automation> _logger = loggerFactory.CreateLogger<Brave92Automation>();

    public bool TestRules(IntPtr windowHandle)
    {
        _logger.LogDebug(StringResources.GetString(18839));
        return _path.TestPath(windowHandle);
    }

    public DocumentInfo? GetDocumentFromProcess(IntPtr windowHandle)
    {
        Uri? uri = BrowserHelper.ToAddress(_path.GetTextValue(windowHandle));
        // A null Uri means the text did not parse as an address, so no document is reported.
        if (uri != null)
        {
            return new DocumentInfo
            {
                DocumentGroupName = uri.Host,
                DocumentName = uri.ToString(),
                DocumentType = StringResources.GetString(18890)
            };
        }
        return null;
    }
}
