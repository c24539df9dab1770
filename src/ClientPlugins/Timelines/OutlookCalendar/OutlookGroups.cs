/*
 * Holds the groups an Outlook import can assign activities to: category groups plus one
 * replaceable default group, with a lookup from an appointment's category string to a group. The
 * importer first adds category groups, calls SetDefaultGroup once per calendar, then resolves each
 * appointment through GetGroup, which needs the default set beforehand. A static helper maps
 * Outlook's numeric category colors to color values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// The default group is stored in the list itself, so enumerating or searching the list
    /// includes it alongside the category groups.
    /// </summary>
    public class OutlookGroups : List<Group>
    {
        /// <summary>
        /// Stays null until the first SetDefaultGroup call; GetGroup throws while it is null.
        /// </summary>
        private Group _defaultGroup;

        public Group DefaultGroup
        {
            get { return _defaultGroup; }
        }

        /// <summary>
        /// The previous default is removed before the new one is added, so repeated calls swap
        /// defaults instead of piling them up; the new group goes to the end of the list, after
        /// category groups already added.
        /// </summary>
        public void SetDefaultGroup(Group defaultGroup)
        {
            if (Contains(_defaultGroup))
            {
                Remove(_defaultGroup);
            }

            _defaultGroup = defaultGroup;
            Add(_defaultGroup);
        }

        /// <summary>
        /// Accepts color indexes 0 to 25 and builds each color from a byte triple read from
        /// ConstantData, with some components shared between cases; any other value, negative ones
        /// included, ends in ArgumentOutOfRangeException.
        /// </summary>
        public static int MapOutlookColorToColor(int outlookColor)
        {
            switch (outlookColor)
            {
                case 0:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(4), (byte)ConstantData.GetInt(5), (byte)ConstantData.GetInt(6));
                case 1:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(7), (byte)ConstantData.GetInt(8), (byte)ConstantData.GetInt(9));
                case 2:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(10), (byte)ConstantData.GetInt(11), (byte)ConstantData.GetInt(12));
                case 3:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(13), (byte)ConstantData.GetInt(14), (byte)ConstantData.GetInt(15));
                case 4:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(16), (byte)ConstantData.GetInt(17), (byte)ConstantData.GetInt(18));
                case 5:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(19), (byte)ConstantData.GetInt(20), (byte)ConstantData.GetInt(21));
                case 6:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(22), (byte)ConstantData.GetInt(23), (byte)ConstantData.GetInt(24));
                case 7:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(25), (byte)ConstantData.GetInt(26), (byte)ConstantData.GetInt(27));
                case 8:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(28), (byte)ConstantData.GetInt(29), (byte)ConstantData.GetInt(30));
                case 9:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(31), (byte)ConstantData.GetInt(8), (byte)ConstantData.GetInt(32));
                case 10:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(33), (byte)ConstantData.GetInt(34), (byte)ConstantData.GetInt(35));
                case 11:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(33), (byte)ConstantData.GetInt(36), (byte)ConstantData.GetInt(23));
                case 12:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(37), (byte)ConstantData.GetInt(38), (byte)ConstantData.GetInt(39));
                case 13:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(40), (byte)ConstantData.GetInt(40), (byte)ConstantData.GetInt(40));
                case 14:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(41), (byte)ConstantData.GetInt(41), (byte)ConstantData.GetInt(41));
                case 15:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(42), (byte)ConstantData.GetInt(42), (byte)ConstantData.GetInt(42));
                case 16:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(43), (byte)ConstantData.GetInt(44), (byte)ConstantData.GetInt(45));
                case 17:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(32), (byte)ConstantData.GetInt(46), (byte)ConstantData.GetInt(47));
                case 18:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(48), (byte)ConstantData.GetInt(49), (byte)ConstantData.GetInt(50));
                case 19:
                    // The blue component here is a literal zero rather than a ConstantData lookup.
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(51), (byte)ConstantData.GetInt(52), 0);
                case 20:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(53), (byte)ConstantData.GetInt(15), (byte)ConstantData.GetInt(54));
                case 21:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(55), (byte)ConstantData.GetInt(56), (byte)ConstantData.GetInt(57));
                case 22:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(58), (byte)ConstantData.GetInt(59), (byte)ConstantData.GetInt(60));
                case 23:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(61), (byte)ConstantData.GetInt(62), (byte)ConstantData.GetInt(63));
                case 24:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(64), (byte)ConstantData.GetInt(65), (byte)ConstantData.GetInt(66));
                case 25:
                    return ColorHelper.RgbValuesToColor((byte)ConstantData.GetInt(67), (byte)ConstantData.GetInt(68), (byte)ConstantData.GetInt(37));
            }

            throw new ArgumentOutOfRangeException("outlookColor");
        }

        /// <summary>
        /// Example: "Work, Urgent" yields "Work", matched exactly and case-sensitively against
        /// DisplayName; the earliest match in list order wins, so a category named like the
        /// calendar resolves to the category group added before the default. A null or empty
        /// string, a whitespace-only one such as " " (trimmed to empty), or a name with no match
        /// returns DefaultGroup.
        /// </summary>
        public Group GetGroup(string categories)
        {
            if (DefaultGroup == null)
            {
                throw new Exception("Default group has not been set.");
            }

            if (string.IsNullOrEmpty(categories))
            {
                return DefaultGroup;
            }

            var mainCategory = categories.Split(',', StringSplitOptions.None).First().Trim();
            var group = this.FirstOrDefault(g => g.DisplayName == mainCategory);
            if (group == null)
            {
                group = DefaultGroup;
            }

            return group;
        }
    }
}
