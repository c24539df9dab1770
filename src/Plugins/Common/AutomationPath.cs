using Microsoft.Extensions.Logging;
using UIAComWrapper;

namespace Plugins.Common;

/// <summary>
/// One step of a path: the control type of a child and, optionally, a test that it must pass.
/// </summary>
public class AutomationPathStep(ControlType controlType, Func<AutomationElement, bool>? test = null)
{
    public bool Matches(AutomationElement element) => element.Current.ControlType == controlType && (test == null || test(element));
}

/// <summary>
/// A path of steps walked down from a window's element, each step among the children of the
/// element that the step before it found.
/// </summary>
public class AutomationPath(IReadOnlyList<AutomationPathStep> steps, ILogger logger, bool searchAllMatches)
{
    public bool TestPath(IntPtr windowHandle) => Find(windowHandle) != null;

    /// <summary>
    /// The value of the element at the end of the path, or null when the path is not found.
    /// </summary>
    public string? GetTextValue(IntPtr windowHandle)
    {
        var element = Find(windowHandle);
        return element == null ? null : ((ValuePattern)element.GetCurrentPattern(ValuePattern.Pattern)).Current.Value;
    }

    private AutomationElement? Find(IntPtr windowHandle)
    {
        var window = AutomationElement.FromHandle(windowHandle);
        var found = window == null ? null : Walk(window, 0);
        if (found == null)
            logger.LogDebug("Automation path not found for window {WindowHandle}", windowHandle);
        return found;
    }

    /// <summary>
    /// Tries every matching child when searchAllMatches is set, else only the first.
    /// </summary>
    private AutomationElement? Walk(AutomationElement element, int step)
    {
        if (step == steps.Count)
            return element;
        var matches = element.FindAll(TreeScope.Children, Condition.TrueCondition).Cast<AutomationElement>().Where(steps[step].Matches);
        foreach (var child in searchAllMatches ? matches : matches.Take(1))
        {
            var found = Walk(child, step + 1);
            if (found != null)
                return found;
        }
        return null;
    }
}
