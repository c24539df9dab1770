using System;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
	/// <summary>
	/// Wizard page that lists Outlook's calendar folders and adds or updates a single timeline
	/// over the checked ones; it is always the last page.
	/// </summary>
	public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
	{
		private readonly ITimelineFactory _timelineFactory;
		private string? _title;
		private Exception? _error;
		private bool _noCalendarsSelectedMessageVisible;
		private OutlookCalendarModelItem[] _calendarList = [];

		public string? Title
		{
			get => _title;
			set
			{
				if (_title == value) return;
				_title = value;
				OnPropertyChanged(nameof(Title));
			}
		}

		public Exception? Error
		{
			get => _error;
			set
			{
				if (_error == value) return;
				_error = value;
				OnPropertyChanged(nameof(Error));
			}
		}

		public bool NoCalendarsSelectedMessageVisible
		{
			get => _noCalendarsSelectedMessageVisible;
			set
			{
				if (_noCalendarsSelectedMessageVisible == value) return;
				_noCalendarsSelectedMessageVisible = value;
				OnPropertyChanged(nameof(NoCalendarsSelectedMessageVisible));
			}
		}

		public OutlookCalendarModelItem[] CalendarList
		{
			get => _calendarList;
			set
			{
				// The comparison is by reference, so a new array with the same items still
				// notifies.
				if (_calendarList == value) return;
				_calendarList = value;
				OnPropertyChanged(nameof(CalendarList));
			}
		}

		public AddOutlookCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory)
		{
			_timelineFactory = timelineFactory;

			// Title starts as the source name and is replaced in OnViewLoaded when a named
			// timeline is edited.
			Name = Translation.Current[OutlookCalendarPlugin.SourceNameResourceKey];
			Title = Translation.Current[OutlookCalendarPlugin.SourceNameResourceKey];
		}

		public override void OnViewLoaded(bool isReloaded)
		{
			base.OnViewLoaded(isReloaded);
			// A null EditedTimeline means a new timeline is being added. Any other type of
			// timeline makes the cast throw.
			var timeline = (OutlookCalendarTimeline?)State.EditedTimeline;
			if (timeline != null)
				Title = !string.IsNullOrEmpty(timeline.DisplayName) ? timeline.DisplayName : Translation.Current[OutlookCalendarPlugin.SourceNameResourceKey];
			try
			{
				// The edited timeline's calendars are checked again by their folder id.
				CalendarList = OutlookCalendarImporter.GetAllCalendarFolders()
					.Select(f => new OutlookCalendarModelItem { OutlookCalendarFolder = f, IsChecked = timeline != null && timeline.OutlookCalendars.Any(c => c.OutlookCalendarId == f.Id) })
					.ToArray();
			}
			catch (Exception ex)
			{
				// On failure CalendarList keeps its previous value, empty at first. Saving is then
				// blocked by the no-calendar message.
				Error = ex;
				ApplicationLog.WriteError(ex);
			}
		}

		public override Task<bool> CanMoveToNextPage()
		{
			// Moving forward is the save itself; it returns false while nothing is checked.
			return Task.FromResult(SaveAndClosePopup());
		}

		public override WizardModel<TimelineEditorWizardState>? GetNextPage()
		{
			// There is no next page, since this is the last one.
			return null;
		}

		public override bool IsLastPage => true;

		private bool SaveAndClosePopup()
		{
			var calendars = CalendarList.Where(c => c.IsChecked).ToArray();
			// With no calendar checked the page stays open and shows the no-calendar message.
			NoCalendarsSelectedMessageVisible = !calendars.Any();
			if (NoCalendarsSelectedMessageVisible)
				return false;

			// Only a new timeline gets its source type set; an edited one keeps its own.
			var timeline = State.EditedTimeline == null ? (OutlookCalendarTimeline)_timelineFactory.Create(OutlookCalendarPlugin.TimelineTypeName, OutlookCalendarPlugin.TimelineTypeName) : (OutlookCalendarTimeline)State.EditedTimeline;
			if (State.EditedTimeline == null)
				timeline.SourceTypeName = OutlookCalendarPlugin.SourceTypeName;
			// An empty title falls back to the source name.
			timeline.DisplayName = !string.IsNullOrEmpty(Title) ? Title : Translation.Current[OutlookCalendarPlugin.SourceNameResourceKey];
			timeline.SourceAddress = "";
			// Each calendar's colour follows its name, as the importer colours its categories.
			timeline.OutlookCalendars = calendars.Select(c => new OutlookCalendar
			{
				Name = c.OutlookCalendarFolder.Name,
				OutlookCalendarId = c.OutlookCalendarFolder.Id,
				Color = RandomColorGenerator.GetRandomColor(c.OutlookCalendarFolder.Name)
			}).ToList();

			// The timeline is added or updated according to whether it was being edited.
			if (State.EditedTimeline == null)
				State.AddTimeline(timeline);
			else
				State.UpdateTimeline(timeline);
			return true;
		}
	}
}
