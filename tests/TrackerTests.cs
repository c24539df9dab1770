using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging.Abstractions;
using Plugins.AutoDeskInventor;
using Plugins.Brave;
using Plugins.Common;
using Plugins.FileExplorer;
using Plugins.MsProject;
using UIAComWrapper;

namespace Plugins.Tests;

public class TrackerTests
{
    /// <summary>
    /// Handles are handed out with Interlocked.Increment, so each window gets its own handle even
    /// when tests run in parallel.
    /// </summary>
    private static int _lastHandle = 7000;

    private static ApplicationInfo App(string process, int version, IntPtr handle = default) =>
        new() { ProcessName = process, ProductMajorPart = version, WindowHandle = handle, WindowTitle = "Title" };

    private static AutomationElement Node(ControlType type, params AutomationElement[] children) => new(type, "", null, children);

    /// <summary>
    /// A Brave window whose address bar lies below the given number of panes.
    /// </summary>
    private static IntPtr BraveWindow(int panes, string address, string title = "Page - Brave")
    {
        // The tree is built inside out: Edit in Group in ToolBar, then wrapped in the given number
        // of panes under a titled root Pane. With 3 panes that is root, Pane, Pane, Pane, ToolBar,
        // Group, Edit.
        var element = new AutomationElement(ControlType.Edit, "Address", address);
        element = Node(ControlType.ToolBar, Node(ControlType.Group, element));
        for (var i = 0; i < panes; i++)
            element = Node(ControlType.Pane, element);
        var handle = (IntPtr)Interlocked.Increment(ref _lastHandle);
        AutomationElement.Attach(handle, new AutomationElement(ControlType.Pane, title, null, element));
        return handle;
    }

    [Fact]
    public void ComRetrieversTakeOnlyTheirOwnProcess()
    {
        IDocumentRetreiver[] retrievers = [new InventorRetriever(), new MsProjectRetriever(), new FileExplorerRetriever()];
        string[] processes = ["Inventor", "WINPROJ", "explorer"];

        for (var i = 0; i < retrievers.Length; i++)
        {
            // Taken: the retriever goes on to COM, which does not run here.
            Assert.ThrowsAny<Exception>(() => retrievers[i].GetDocument(App(processes[i], 1)));
            // A foreign process gives null before any COM call is made.
            Assert.Null(retrievers[i].GetDocument(App("notepad", 1)));
        }
    }

    [Fact]
    public void BraveTrackersTakeOnlyBraveInTheirVersionRange()
    {
        // Four panes are used here because that is how deep the tested Brave retriever looks for
        // the address bar.
        var handle = BraveWindow(4, "https://example.org/page");
        var retriever = new Brave92UrlRetreiver(NullLoggerFactory.Instance);
        var status = new Brave70ApplicationStatusProvider(NullLoggerFactory.Instance);

        // Taken: the address is read and the answer stops at the hidden string table.
        Assert.ThrowsAny<TypeInitializationException>(() => retriever.GetDocument(App("brave-browser", 92, handle)));
        // Version 93 lies outside this retriever's range, and "chrome" is not a Brave process,
        // even at version 92.
        Assert.Null(retriever.GetDocument(App("brave", 93, handle)));
        Assert.Null(retriever.GetDocument(App("chrome", 92, handle)));
        Assert.ThrowsAny<TypeInitializationException>(() => status.GetApplicationStatus(new ActiveProcess { ProcessName = "brave", ProductMajorPart = 115 }, handle));
        // The status provider takes version 115 and refuses 116.
        Assert.Null(status.GetApplicationStatus(new ActiveProcess { ProcessName = "brave", ProductMajorPart = 116 }, handle));
        Assert.Null(new Brave89UrlRetreiver(NullLoggerFactory.Instance).GetDocument(App("brave", 90, handle)));
    }

    [Fact]
    public void AutomationPathWalksTheStepsToTheEditsText()
    {
        var handle = BraveWindow(3, "example.com/docs");
        var path = new AutomationPath([new(ControlType.Pane), new(ControlType.Pane), new(ControlType.Pane), new(ControlType.ToolBar), new(ControlType.Group), new(ControlType.Edit)],
            NullLogger.Instance, true);
        var deeper = new AutomationPath([new(ControlType.Pane), new(ControlType.Pane), new(ControlType.Pane), new(ControlType.Pane), new(ControlType.ToolBar)],
            NullLogger.Instance, true);

        Assert.True(path.TestPath(handle));
        Assert.Equal("example.com/docs", path.GetTextValue(handle));
        // The path asks for a fourth pane where the window has a ToolBar, so the test fails and no
        // text is read.
        Assert.False(deeper.TestPath(handle));
        Assert.Null(deeper.GetTextValue(handle));
        // No tree is attached to handle 1, so the path does not match.
        Assert.False(path.TestPath(1));
    }

    [Fact]
    public void AddressBarTextBecomesAnAddressOrNothing()
    {
        Assert.Equal("https://example.org/a?b=1", BrowserHelper.ToAddress("https://example.org/a?b=1")!.ToString());
        Assert.Equal("http://example.com/docs", BrowserHelper.ToAddress(" example.com/docs ")!.ToString());
        // Text with spaces, or a single word with no dot, is treated as a search and gives no
        // address.
        Assert.Null(BrowserHelper.ToAddress("how to bake bread"));
        Assert.Null(BrowserHelper.ToAddress("bread"));
    }
}
