// Stands in for the host's shared helpers that the plug-ins call: threads, the application log,
// colours, enumerables, dates, activity descriptions and COM activation.
using System.Globalization;
using System.Runtime.InteropServices;

namespace Finkit.ManicTime.Shared
{
    public static class ObjectExtensions
    {
        public static bool IsAnyOf<T>(this T value, params T[] values) => values.Contains(value);
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class ThreadHelper
    {
        /// <summary>
        /// Runs the work on the thread pool; what it throws goes to the application log.
        /// </summary>
        public static void QueueUserWorkItem(Action action) => ThreadPool.QueueUserWorkItem(_ =>
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Logging.ApplicationLog.WriteError(e);
            }
        });
    }

    public static class ColorHelper
    {
        public static int RgbValuesToColor(byte r, byte g, byte b) => (r << 16) | (g << 8) | b;

        /// <summary>
        /// "#rrggbb" (or "#aarrggbb") to an RGB value, the alpha left out.
        /// </summary>
        public static int ToRgb(string color) => ToArgb(color) & 0xFFFFFF;

        /// <summary>
        /// "#rrggbb" to an opaque ARGB value; "#aarrggbb" keeps its alpha.
        /// </summary>
        public static int ToArgb(string color)
        {
            var hex = color.TrimStart('#');
            var value = int.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return hex.Length <= 6 ? unchecked((int)0xFF000000) | value : value;
        }
    }

    public static class EnumerableHelper
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T>? items) => items == null || !items.Any();

        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }

    public static class SharedDateTimeHelper
    {
        public static string FormatIso8601(this DateTimeOffset value) => value.ToString("o", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A colour of its own for each name, the same every time for the same name.
    /// </summary>
    public static class RandomColorGenerator
    {
        public static int GetRandomColor(string name)
        {
            var hash = 17;
            foreach (var c in name)
                hash = unchecked(hash * 31 + c);
            return hash & 0xFFFFFF;
        }
    }
}

namespace Finkit.ManicTime.Shared.Logging
{
    public static class ApplicationLog
    {
        public static void WriteError(Exception exception) => Console.Error.WriteLine($"[error] {exception.GetType().Name}: {exception.Message}");
    }
}

namespace Finkit.ManicTime.Shared.Reporting.ActivityReport
{
    public static class PluginDescriptionExtensions
    {
        public static string GetPluginDetailsDescription(this string displayName, string? description) =>
            string.IsNullOrEmpty(description) ? displayName : displayName + Environment.NewLine + description;

        public static string GetPluginTooltipDescription(this string displayName, string? description) =>
            string.IsNullOrEmpty(description) ? displayName : description;
    }
}

namespace Finkit.ManicTime.Client.Main.Logic
{
    public static class ClientColorHelper
    {
        public static System.Windows.Media.Color FromArgb(int argb) =>
            System.Windows.Media.Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
    }
}

namespace Finkit.ManicTime.Common.Win32.COM
{
    public static class MarshalEx
    {
        private const int MK_E_UNAVAILABLE = unchecked((int)0x800401E3);

        /// <summary>
        /// No COM server runs on this machine: fails as Windows does when the program is not
        /// running.
        /// </summary>
        public static object GetActiveObject(string progId) =>
            throw new COMException($"Operation unavailable: no running instance of {progId}", MK_E_UNAVAILABLE);
    }
}
