/*
 * Reads appointments from Outlook through late-bound COM calls and turns them into timeline
 * activities, and separately lists the Outlook folders that can act as calendars. GetEvents
 * attaches to a running Outlook or starts one, loads the mailbox categories into an OutlookGroups
 * list, then walks each requested calendar's restricted, recurrence-expanded item list, clips
 * matching appointments to the from–to window and assigns each a group. GetAllCalendarFolders
 * creates an Outlook instance and hands the top-level folder collection to
 * EnumerateFoldersRecursive, which builds slash-separated folder paths. COM objects are released
 * with Marshal.ReleaseComObject once the code is done with them, and the Outlook application
 * object is released in a finally block.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;



namespace ClientPlugins.Timelines.OutlookCalendar
{
    public static class OutlookCalendarImporter
    {
        /// <summary>
        /// Returns one activity per appointment that passes the window test, across the given
        /// calendars in list order, with items inside a calendar in ascending start order.
        /// getNewGroup and getNewActivity are factories for fresh objects: groups are made per
        /// category, per calendar, and per subject when useCategories is false.
        /// </summary>
        public static Activity[] GetEvents(List<ClientPlugins.Timelines.OutlookCalendar.OutlookCalendar> outlookCalendars, bool useCategories, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            object outlook = null;
            try
            {
                try
                {
                    try
                    {
                        // Prefers an Outlook that is already running; a COMException from this
                        // call or from the retry below lands in the outer catch, which creates a
                        // new instance instead.
                        outlook = MarshalEx.GetActiveObject("Outlook.Application");
                    }
                    catch (FileNotFoundException fex)
                    {
                        // Only this exact module-not-found message gets a logged second attempt;
                        // any other FileNotFoundException propagates out of GetEvents.
                        if (!fex.Message.Contains("The specified module could not be found."))
                        {
                            throw;
                        }

                        ApplicationLog.WriteError(fex);
                        outlook = MarshalEx.GetActiveObject("Outlook.Application");
                    }
                }
                catch (COMException e)
                {
                    ApplicationLog.WriteError(e);
                    // If this also fails, the exception leaves the method and the finally block
                    // sees outlook still null.
                    outlook = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
                }

                // Both session and objNS are kept because a calendar without an id is opened
                // through objNS and one with an id through session.
                var session = outlook.GetType().InvokeMember(StringResources.GetString(39348), System.Reflection.BindingFlags.GetProperty, null, outlook, new object[] { });
                var objNS = outlook.GetType().InvokeMember("GetNamespace", System.Reflection.BindingFlags.InvokeMethod, null, outlook, new object[] { "MAPI" });

                var receivedActivities = new List<Activity>();
                // Shared by every calendar in the loop: the category groups stay, while
                // SetDefaultGroup swaps in each calendar's own default.
                var groups = new OutlookGroups();
                try
                {
                    // A COMException while reading categories is swallowed, leaving whatever
                    // groups were added before it; appointments whose category has no group then
                    // fall back to the calendar default in GetGroup.
                    var outlookCategories = (System.Collections.IEnumerable)objNS.GetType().InvokeMember("Categories", System.Reflection.BindingFlags.GetProperty, null, objNS, new object[] { });
                    foreach (var category in outlookCategories)
                    {
                        var group = getNewGroup();

                        group.DisplayName = category.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, category, new object[] { }).ToString();
                        group.DisplayKey = group.DisplayName;
                        // The color index is unboxed as int and mapped; MapOutlookColorToColor
                        // accepts only 0 to 25.
                        group.Color = OutlookGroups.MapOutlookColorToColor((int)category.GetType().InvokeMember("Color", System.Reflection.BindingFlags.GetProperty, null, category, new object[] { }));
                        // SourceId and DisplayKey mirror the category name, which is also the
                        // value GetGroup matches on.
                        group.SourceId = group.DisplayName;

                        groups.Add(group);
                    }

                    Marshal.ReleaseComObject(outlookCategories);
                }
                catch (COMException)
                { }

                // The filter uses strings in the current culture: the end with its time, the start
                // as a whole day; the exact time overlap is checked again per item.
                var appointmentFilter = "[Start]<= '" + to.ToString("g") + "' AND [End]>= '" + from.ToString("d") + "'";

                foreach (var currentOutlookCalendar in outlookCalendars)
                {
                    object calendarFolder;
                    // A null id takes the objNS call with a fixed constant argument instead of a
                    // lookup by id; the default group below then also gets a null SourceId.
                    if (currentOutlookCalendar.OutlookCalendarId == null)
                    {
                        calendarFolder = objNS.GetType().InvokeMember(StringResources.GetString(39270), System.Reflection.BindingFlags.InvokeMethod, null, objNS, new object[] { ConstantData.GetInt(76) });
                    }
                    else
                    {
                        calendarFolder = session.GetType().InvokeMember(StringResources.GetString(39281), System.Reflection.BindingFlags.InvokeMethod, null, session, new object[] { currentOutlookCalendar.OutlookCalendarId });
                    }

                    var items = calendarFolder.GetType().InvokeMember("Items", System.Reflection.BindingFlags.InvokeMethod, null, calendarFolder, null);

                    // A new default group is made for every calendar from its name and color; with
                    // useCategories it receives that calendar's appointments whose first category
                    // matches no group.
                    var defaultGroup = getNewGroup();
                    defaultGroup.Color = currentOutlookCalendar.Color;
                    defaultGroup.DisplayName = currentOutlookCalendar.Name;
                    defaultGroup.DisplayKey = defaultGroup.DisplayName;
                    defaultGroup.SourceId = currentOutlookCalendar.OutlookCalendarId;
                    groups.SetDefaultGroup(defaultGroup);

                    // Items are sorted by Start ascending (false means not descending) before
                    // IncludeRecurrences is set and before Restrict, because Outlook only expands
                    // recurring appointments into separate occurrences in a collection sorted by
                    // start.
                    items.GetType().InvokeMember("Sort", System.Reflection.BindingFlags.InvokeMethod, null, items, new object[] { "[Start]", false });
                    items.GetType().InvokeMember("IncludeRecurrences", System.Reflection.BindingFlags.SetProperty, null, items, new object[] { true });
                    var filteredItems = items.GetType().InvokeMember("Restrict", System.Reflection.BindingFlags.InvokeMethod, null, items, new object[] { appointmentFilter });

                    // The walk ends when GetFirst or GetNext returns null, so an empty restricted
                    // collection adds nothing.
                    var item = filteredItems.GetType().InvokeMember("GetFirst", System.Reflection.BindingFlags.InvokeMethod, null, filteredItems, null);

                    // Subject groups are keyed by the lowercased subject and rebuilt per calendar,
                    // so "Standup" and "standup" in one calendar share the group named after
                    // whichever came first, while the same subject in two calendars gets two
                    // groups.
                    var colouredCategories = new Dictionary<string, Group>();

                    while (item != null)
                    {
                        // StartUTC and EndUTC are compared with from and to without conversion, so
                        // the window must be given in the same time basis.
                        var startTime = (DateTime)item.GetType().InvokeMember("StartUTC", System.Reflection.BindingFlags.GetProperty, null, item, null);
                        var endTime = (DateTime)item.GetType().InvokeMember("EndUTC", System.Reflection.BindingFlags.GetProperty, null, item, null);
                        var isAllDayEvent = (bool)item.GetType().InvokeMember("AllDayEvent", System.Reflection.BindingFlags.GetProperty, null, item, null);

                        // Timed items must overlap the window and have positive length: with from
                        // 09:00 and to 17:00, 08:00–10:00 passes, 17:30–18:00 fails, 10:00–10:00
                        // fails start<end, and 08:00–09:00 passes because end >= from, becoming
                        // 09:00–09:00 after clipping. All-day items pass when their start,
                        // converted by FromUnshiftedDateTime, is not after from's start date under
                        // dayStartShift.
                        if (!isAllDayEvent && startTime <= to && endTime >= from && startTime < endTime
                            || isAllDayEvent && DateTimeHelper.FromUnshiftedDateTime(startTime) <= from.AsStartDate(dayStartShift))
                        {
                            var subject = item.GetType().InvokeMember("Subject", System.Reflection.BindingFlags.GetProperty, null, item, null).ToString();

                            var entryId = item.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty, null, item, null).ToString();
                            var tooltipDetail = item.GetType().InvokeMember(StringResources.GetString(39678), System.Reflection.BindingFlags.GetProperty, null, item, null).ToString();

                            var activity = getNewActivity();
                            activity.SourceId = entryId;

                            var incomingActivityDescription = item.GetType().InvokeMember("Body", System.Reflection.BindingFlags.GetProperty, null, item, null).ToString();
                            var location = item.GetType().InvokeMember("Location", System.Reflection.BindingFlags.GetProperty, null, item, null).ToString();

                            // Example: subject "Review" with location "Room 4" gives "Review (@
                            // Room 4)"; an empty location leaves just the subject.
                            activity.DisplayName = subject + (!string.IsNullOrEmpty(location) ? " (@ " + location + ")" : "");

                            var categories = item.GetType().InvokeMember("Categories", System.Reflection.BindingFlags.GetProperty, null, item, null).ToString();

                            if (useCategories)
                            {
                                // GetGroup uses only the first comma-separated category and
                                // otherwise falls back to this calendar's default group.
                                activity.Group = groups.GetGroup(categories);
                            }
                            else
                            {
                                var categoryName = subject;

                                if (!colouredCategories.ContainsKey(categoryName.ToLower()))
                                {
                                    var group = getNewGroup();
                                    group.DisplayName = categoryName;
                                    group.DisplayKey = group.DisplayName;
                                    // The color is derived from the subject as written, not from
                                    // its lowercased key.
                                    group.Color = RandomColorGenerator.GetRandomColor(categoryName);
                                    group.SourceId = categoryName;

                                    colouredCategories.Add(categoryName.ToLower(), group);
                                }
                                activity.Group = colouredCategories[categoryName.ToLower()];
                            }

                            string tooltipText;
                            // Detail "A" with body "B" gives "Location: A", a newline, then "B";
                            // detail alone gives "Location: A"; body alone gives "B"; neither
                            // gives an empty string.
                            if (!string.IsNullOrEmpty(tooltipDetail) || !string.IsNullOrEmpty(incomingActivityDescription))
                            {
                                if (!string.IsNullOrEmpty(tooltipDetail))
                                {
                                    tooltipText = !string.IsNullOrEmpty(incomingActivityDescription)
                                        ? "Location: " + tooltipDetail + Environment.NewLine + incomingActivityDescription
                                        : "Location: " + tooltipDetail;
                                }
                                else
                                {
                                    tooltipText = incomingActivityDescription;
                                }
                            }
                            else
                            {
                                tooltipText = "";
                            }

                            activity.TooltipDescription = tooltipText;

                            activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(tooltipText);

                            // This replaces the raw tooltipText assigned above; DetailsDescription
                            // was already built from that same raw text.
                            activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(tooltipText);


                            // All-day items ignore their own times: they span the whole requested
                            // window and are marked inactive.
                            if (isAllDayEvent)
                            {
                                activity.StartTime = from;
                                activity.EndTime = to;
                                activity.IsActive = false;
                            }
                            else
                            {
                                // Timed items are clipped to the window: 08:00–10:00 against
                                // 09:00–17:00 becomes 09:00–10:00.
                                activity.StartTime = startTime > from ? startTime : from;
                                activity.EndTime = endTime < to ? endTime : to;
                            }

                            receivedActivities.Add(activity);
                        }
                        // Each item is released before GetNext fetches the next, so the loop holds
                        // one item reference at a time.
                        Marshal.ReleaseComObject(item);
                        item = filteredItems.GetType().InvokeMember("GetNext", System.Reflection.BindingFlags.InvokeMethod, null, filteredItems, null);
                    }

                    Marshal.ReleaseComObject(items);
                    Marshal.ReleaseComObject(calendarFolder);
                }

                Marshal.ReleaseComObject(objNS);
                Marshal.ReleaseComObject(session);

                // Activities from all calendars are concatenated in the order of outlookCalendars.
                return receivedActivities.ToArray();
            }
            finally
            {
                if (outlook != null)
                {
                    Marshal.ReleaseComObject(outlook);
                }
            }
        }

        /// <summary>
        /// Unlike GetEvents, this creates an instance through the ProgID without first looking for
        /// a running one, and throws InvalidOperationException when the ProgID is not registered.
        /// </summary>
        public static List<OutlookCalendarFolder> GetAllCalendarFolders()
        {

            object outlook = null;
            try
            {
                var outlookType = Type.GetTypeFromProgID("Outlook.Application");
                if (outlookType == null)
                {
                    throw new InvalidOperationException("Outlook.Application type could not be found.");
                }
                
                outlook = Activator.CreateInstance(outlookType);
                
                var ns = outlook.GetType().InvokeMember(StringResources.GetString(40185),
                    System.Reflection.BindingFlags.GetProperty, null, outlook, new object[] { });

                var folders = ns.GetType().InvokeMember("Folders",
                    System.Reflection.BindingFlags.GetProperty, null, ns, new object[] { });

                var folderList = new List<OutlookCalendarFolder>();

                // Start recursive enumeration from root folders (top-level)
                EnumerateFoldersRecursive(folderList, "", folders, 0);

                // Clean COM references
                Marshal.ReleaseComObject(ns);
                Marshal.ReleaseComObject(folders);

                return folderList;
            }
            finally
            {
                if (outlook != null)
                {
                    Marshal.ReleaseComObject(outlook);
                }
            }
        }

        /// <summary>
        /// Walks one Folders collection with GetFirst/GetNext, appending calendar folders with
        /// their slash-joined path and EntryID in visit order, a parent before its children;
        /// recursionDepth is 0 for the top-level collection.
        /// </summary>
        private static void EnumerateFoldersRecursive(List<OutlookCalendarFolder> folderList, string parentPath, object foldersCollection, int recursionDepth)
        {
            var subFolder = foldersCollection.GetType().InvokeMember(
                "GetFirst",
                System.Reflection.BindingFlags.InvokeMethod,
                null,
                foldersCollection,
                null
            );

            while (subFolder != null)
            {
                // An exception for one folder is logged and that folder's subtree is skipped,
                // while the finally still releases it and moves to the next sibling.
                try
                {
                    var folderClass = subFolder.GetType().InvokeMember(
                        "DefaultItemType",
                        System.Reflection.BindingFlags.GetProperty,
                        null,
                        subFolder,
                        new object[] { }
                    );

                    var folderName = subFolder.GetType().InvokeMember(
                        "Name",
                        System.Reflection.BindingFlags.GetProperty,
                        null,
                        subFolder,
                        new object[] { }
                    );

                    // Build the current folder path
                    var folderPath = string.IsNullOrEmpty(parentPath) ? folderName.ToString() : parentPath + @"/" + folderName;

                    // Only add folders that hold appointment items (1 = olAppointmentItem)
                    if ((int)folderClass == 1)
                    {
                        folderList.Add(new OutlookCalendarFolder
                        {
                            Name = folderPath,
                            Id = subFolder.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty, null, subFolder, new object[] { }).ToString()
                        });
                    }

                    var subFolders = subFolder.GetType().InvokeMember(
                        "Folders",
                        System.Reflection.BindingFlags.GetProperty,
                        null,
                        subFolder,
                        new object[] { }
                    );

                    // Drill into calendar folders and the top two levels of the store hierarchy
                    if ((int)folderClass == 1 || recursionDepth <= 1)
                    {
                        // Example: "Mailbox" at depth 0 and a non-calendar "Mail" inside it at
                        // depth 1 are both descended, but a non-calendar folder at depth 2 is not,
                        // so calendars beneath it are not listed; a calendar folder at any depth
                        // is descended, giving paths like "Mailbox/Calendar/Team".
                        EnumerateFoldersRecursive(folderList, folderPath, subFolders, recursionDepth + 1);
                    }

                    Marshal.ReleaseComObject(subFolders);
                }
                catch (Exception ex)
                {
                    // Log but continue with next folder
                    ApplicationLog.WriteError(ex);
                }
                finally
                {
                    // The sibling loop ends when GetNext returns null.
                    Marshal.ReleaseComObject(subFolder);
                    subFolder = foldersCollection.GetType().InvokeMember(
                        "GetNext",
                        System.Reflection.BindingFlags.InvokeMethod,
                        null,
                        foldersCollection,
                        null
                    );
                }
            }
        }
    }
}
