// Stands in for UIAComWrapper (Windows UI Automation), which is not served and has no desktop to
// read here: a caller builds a tree of elements and attaches it to a window handle, and the
// members that the plug-ins call walk that tree.
namespace UIAComWrapper;

public sealed class ControlType
{
    public static readonly ControlType Pane = new("Pane");
    public static readonly ControlType Button = new("Button");
    public static readonly ControlType ToolBar = new("ToolBar");
    public static readonly ControlType Group = new("Group");
    public static readonly ControlType Edit = new("Edit");

    private ControlType(string programmaticName) => ProgrammaticName = "ControlType." + programmaticName;

    public string ProgrammaticName { get; }

    public override string ToString() => ProgrammaticName;
}

public enum TreeScope
{
    Children
}

public class Condition
{
    public static readonly Condition TrueCondition = new();
}

public class AutomationElementInformation(string name, ControlType controlType)
{
    public string Name { get; } = name;

    public ControlType ControlType { get; } = controlType;
}

public class ValuePattern(string value)
{
    public static readonly object Pattern = new();

    public ValuePatternInformation Current { get; } = new(value);

    public class ValuePatternInformation(string value)
    {
        public string Value { get; } = value;
    }
}

public class AutomationElement(ControlType controlType, string name, string? value, params AutomationElement[] children)
{
    private static readonly Dictionary<IntPtr, AutomationElement> Windows = new();

    public AutomationElementInformation Current { get; } = new(name, controlType);

    public static void Attach(IntPtr windowHandle, AutomationElement window)
    {
        lock (Windows)
            Windows[windowHandle] = window;
    }

    /// <summary>
    /// The element of a window, or null for a handle that no tree is attached to.
    /// </summary>
    public static AutomationElement? FromHandle(IntPtr windowHandle)
    {
        lock (Windows)
            return Windows.GetValueOrDefault(windowHandle);
    }

    public AutomationElementCollection FindAll(TreeScope scope, Condition condition) => new(children);

    /// <summary>
    /// Only the value pattern exists here, and only on elements that carry a value.
    /// </summary>
    public object GetCurrentPattern(object pattern) =>
        pattern == ValuePattern.Pattern && value != null
            ? new ValuePattern(value)
            : throw new InvalidOperationException("Unsupported pattern.");
}

/// <summary>
/// The elements that FindAll found, enumerated without a type as the real collection is.
/// </summary>
public class AutomationElementCollection(AutomationElement[] elements) : System.Collections.IEnumerable
{
    public System.Collections.IEnumerator GetEnumerator() => elements.GetEnumerator();
}
