// Stands in for the host's settings and its day-start-shift time helpers. Day numbers are
// DateOnly.DayNumber; a shifted day runs from its midnight plus the shift to the next day's.
using Finkit.ManicTime.Shared.DayStartShifting;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public class GlobalAppSettings
    {
        public TimeSpan DayStartShift { get; set; }

        public AppSettingsSnapshot GetSnapshot() => new(DayStartShift);
    }

    public class AppSettingsSnapshot(TimeSpan dayStartShift)
    {
        public DayStartShift GetDayStartShift() => new(dayStartShift);
    }
}

namespace Finkit.ManicTime.Shared.DayStartShifting
{
    public readonly struct DayStartShift(TimeSpan shift)
    {
        public TimeSpan Shift { get; } = shift;

        public static implicit operator TimeSpan(DayStartShift dayStartShift) => dayStartShift.Shift;
    }

    public static class WindowsDayStartShiftHelper
    {
        public static DateTime AsStartDateTime(this int dayNumber, TimeSpan dayStartShift) =>
            DateOnly.FromDayNumber(dayNumber).ToDateTime(TimeOnly.MinValue) + dayStartShift;

        public static DateTime AsEndDateTime(this int dayNumber, TimeSpan dayStartShift) =>
            AsStartDateTime(dayNumber + 1, dayStartShift);

        /// <summary>
        /// The day (at midnight) that a local time belongs to under the shift.
        /// </summary>
        public static DateTime AsStartDate(this DateTime localTime, TimeSpan dayStartShift) => (localTime - dayStartShift).Date;

        /// <summary>
        /// A local time moved back by the shift, onto the unshifted clock.
        /// </summary>
        public static DateTime GetShiftedTime(this DateTime localTime, TimeSpan dayStartShift) => localTime - dayStartShift;
    }

    public static class DateTimeHelper
    {
        /// <summary>
        /// A time that no shift applies to, as a local time.
        /// </summary>
        public static DateTime FromUnshiftedDateTime(this DateTime dateTime) =>
            dateTime.Kind == DateTimeKind.Utc ? dateTime.ToLocalTime() : dateTime;
    }
}
