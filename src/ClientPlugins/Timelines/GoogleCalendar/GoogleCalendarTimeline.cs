/*
 * Defines a timeline type whose three settings are stored in the base class's property bag, and a
 * WPF validation rule that rejects text shorter than three characters.
 */
namespace ClientPlugins.Timelines.GoogleCalendar
{
  using Finkit.ManicTime.Plugins.Timelines;
  using System;
  using System.Globalization;
  using System.Windows.Controls;


  public class GoogleCalendarTimeline : Timeline
  {
    /// <summary>
    /// Each setting reads through GetPropertyValueOrDefault and writes straight into Properties
    /// under its own property name, so the getter and setter of a setting always use the same key.
    /// </summary>
    public int GroupColor
    {
      get => GetPropertyValueOrDefault<int>(nameof(GroupColor));
      set => this.Properties[nameof(GroupColor)]= value;
    }

    public string[] CalendarsToShow
    {
      get => GetPropertyValueOrDefault<string[]>(nameof(CalendarsToShow));
      set => this.Properties[nameof(CalendarsToShow)]= value;
    }

    public string TimelineKey
    {
      get => GetPropertyValueOrDefault<string>(nameof(TimelineKey));
      set => this.Properties[nameof(TimelineKey)]= value;
    }

    public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
    {
    }
  }

  public class RequiredValidationRule : ValidationRule
  {
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      var retVal = new ValidationResult(true, null);

      // Null is treated as empty text, so it fails the length check instead of throwing on
      // ToString.
      if (value == null)
        value = string.Empty;
      // A value passes only when its text has at least three characters.
      if (value.ToString().Length < 3)
        retVal = new ValidationResult(false, "Value must have at least 3 characters.");

      return retVal;
    }
  }
}
