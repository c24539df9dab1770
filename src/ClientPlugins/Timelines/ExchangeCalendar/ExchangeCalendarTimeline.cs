/*
 * A timeline subclass whose settings live as entries in the base class's Properties collection
 * rather than in fields. Each getter reads its key through GetPropertyValueOrDefault, so an unset
 * key yields the type's default, and each setter assigns by key.
 */
using System;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Timelines;
using ManicTime.Office365Calendar;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarTimeline : Timeline
    {
        public int Color 
        {
            get => GetPropertyValueOrDefault<int>("color");
            set => Properties["color"] = value;
        }
        public string AccessToken
        {
            get => GetPropertyValueOrDefault<string>("access_token");
            set => Properties["access_token"] = value;
        }
        /// <summary>
        /// Held as an int array with its format string in a separate key; the two properties are
        /// set independently.
        /// </summary>
        public int[] SerializedTokenCache
        {
            get => GetPropertyValueOrDefault<int[]>("serialized_token_cache");
            set => Properties["serialized_token_cache"] = value;
        }
        /// <summary>
        /// Kept as a string, not a DateTime, so any parsing happens wherever it is read.
        /// </summary>
        public string ValidUntilUtc
        {
            get => GetPropertyValueOrDefault<string>("valid_until_utc");
            set => Properties["valid_until_utc"] = value;
        }

        public string SerializedTokenCacheFormat
        {
            get => GetPropertyValueOrDefault<string>("serialized_token_cache_format");
            set => Properties["serialized_token_cache_format"] = value;
        }
        public ExchangeCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName) { }
        /// <summary>
        /// Unlike the snake_case keys above, this key comes from nameof, so renaming the property
        /// changes the key and earlier stored values are no longer found.
        /// </summary>
        public string ExchangeCalendarId 
        { 
            get => GetPropertyValueOrDefault<string>(nameof(ExchangeCalendarId)); 
            set => Properties[nameof(ExchangeCalendarId)] = value;
        }

        public string[] SelectedCalendars
        {
            get => GetPropertyValueOrDefault<string[]>(nameof(SelectedCalendars));
            set => Properties[nameof(SelectedCalendars)] = value;
        }
    }
}
