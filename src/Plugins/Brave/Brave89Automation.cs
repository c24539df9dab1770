/*
 * Reads the address text of a Brave window through UI Automation and turns it into a document
 * record. The path descends three Pane levels, then ToolBar, Group and Edit, and serves both
 * TestRules, which checks the path resolves, and GetDocumentFromProcess, which reads that Edit's
 * text. Brave89UrlRetreiver calls it for versions below 90.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Microsoft.Extensions.Logging;
using Plugins.Common;
using UIAComWrapper;

namespace Plugins.Brave;

public class Brave89Automation(ILoggerFactory loggerFactory) : IAutomationDocumentRetreiver
{
    private readonly AutomationPath _path = new AutomationPath(
    [
        new(ControlType.Pane),
        new(ControlType.Pane),
        new(ControlType.Pane),
        new(ControlType.ToolBar),
        new(ControlType.Group),
        new(ControlType.Edit)
    ], loggerFactory.CreateLogger<Brave89Automation>(), true);

    /// <summary>
    /// A second logger from the same factory, used only by TestRules; the path keeps its own.
    /// </summary>
    private ILogger<Brave89Automation> _logger = loggerFactory.CreateLogger<Brave89Automation>();

    public bool TestRules(IntPtr windowHandle)
    {
        _logger.LogDebug(StringResources.GetString(18769));
        return _path.TestPath(windowHandle);
    }

    /// <summary>
    /// Text that BrowserHelper.ToAddress does not turn into a Uri yields no document; otherwise the
    /// host becomes the group and the full address the name.
    /// </summary>
    public DocumentInfo? GetDocumentFromProcess(IntPtr windowHandle)
    {
        Uri? uri = BrowserHelper.ToAddress(_path.GetTextValue(windowHandle));
        if (uri != null)
        {
            return new DocumentInfo
            {
                DocumentGroupName = uri.Host,
                DocumentName = uri.ToString(),
                DocumentType = StringResources.GetString(19001)
            };
        }
        return null;
    }
}
