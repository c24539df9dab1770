namespace Plugins.Common;

public static class StringExtensions
{
    /// <summary>
    /// The comparison is ordinal and ignores case. No candidates gives false, and a null value
    /// matches only a null candidate.
    /// </summary>
    public static bool EqualsAnyIgnoreCase(this string value, params string[] candidates) =>
        candidates.Any(c => string.Equals(value, c, StringComparison.OrdinalIgnoreCase));
}
