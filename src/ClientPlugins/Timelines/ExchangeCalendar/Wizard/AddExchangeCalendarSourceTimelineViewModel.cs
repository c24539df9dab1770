/*
 * Drives the final wizard page that adds or edits an Exchange calendar timeline using Office 365
 * credentials. A connection test silently refreshes the token, then loads the calendars and
 * pre-checks those saved on an edited timeline. Moving on runs Authenticate on a worker task.
 * Authenticate switches to the UI dispatcher, normalizes the update interval and calls
 * SaveAndClosePopup. That method fills a new or existing timeline from the form and the shared
 * credentials, then adds or updates it in the wizard state. When editing, the test starts on view
 * load and the manual test button is disabled.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
	public class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
	{
		private readonly ITimelineFactory _timelineFactory;
		private readonly Office365Authentication _authentication;
		private readonly Office365Credentials _credentials;
		private readonly Office365CalendarService _calendarService;
		/// <summary>
		/// Set only when an existing timeline is opened. TestConnection passes its negation to
		/// RefreshTokenSilentlyAsync, so an edit passes false and a new timeline passes true.
		/// </summary>
		private bool _ignoreCache;
		private DelegateCommand? _testConnectionCommand;
		private string? _updateInterval;
		private string? _title;
		private bool _connectionStatusVisible;
		private bool _isAuthSuccess;
		private Exception? _error;
		private bool _noCalendarsSelectedMessageVisible;
		private string? _connectionErrorHelpTopic;
		private bool _calendarListVisible;
		private Office365CalendarViewModelItem[]? _calendarList;
		/// <summary>
		/// Non-null only while a test is running. OnCancel uses it to decide whether to cancel and
		/// close, and TestConnection's finally block clears it.
		/// </summary>
		private CancellationTokenSource? _refreshCancelTokenSource;

		public DelegateCommand? TestConnectionCommand
		{
			get => _testConnectionCommand;
			set => _testConnectionCommand = value;
		}

		public string? UpdateInterval
		{
			get => _updateInterval;
			set
			{
				if (_updateInterval == value) return;
				_updateInterval = value;
				OnPropertyChanged(nameof(UpdateInterval));
			}
		}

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

		public bool ConnectionStatusVisible
		{
			get => _connectionStatusVisible;
			set
			{
				if (_connectionStatusVisible == value) return;
				_connectionStatusVisible = value;
				OnPropertyChanged(nameof(ConnectionStatusVisible));
			}
		}

		public bool IsAuthSuccess
		{
			get => _isAuthSuccess;
			set
			{
				if (_isAuthSuccess == value) return;
				_isAuthSuccess = value;
				OnPropertyChanged(nameof(IsAuthSuccess));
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

		public string? ConnectionErrorHelpTopic
		{
			get => _connectionErrorHelpTopic;
			set
			{
				if (_connectionErrorHelpTopic == value) return;
				_connectionErrorHelpTopic = value;
				OnPropertyChanged(nameof(ConnectionErrorHelpTopic));
			}
		}

		public bool CalendarListVisible
		{
			get => _calendarListVisible;
			set
			{
				if (_calendarListVisible == value) return;
				_calendarListVisible = value;
				OnPropertyChanged(nameof(CalendarListVisible));
			}
		}

		public Office365CalendarViewModelItem[]? CalendarList
		{
			get => _calendarList;
			set
			{
				if (_calendarList == value) return;
				_calendarList = value;
				OnPropertyChanged(nameof(CalendarList));
			}
		}

		public AddExchangeCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, Office365Credentials credentials, Office365Authentication authentication, Office365CalendarService office365CalenderService)
		{
			_timelineFactory = timelineFactory;
			_credentials = credentials;
			_authentication = authentication;
			_calendarService = office365CalenderService;

			Name = Translation.Current["Wizard_Exchange_TimelineSource_Description"];
			Title = Translation.Current["Wizard_Exchange_TimelineSource_Description"];
			// The interval text is in minutes, so the default is 5 minutes.
			UpdateInterval = "5";

			HelpTopic = WebTopics.HelpAddExchangeTimeline;

			IsAuthSuccess = false;

			// Enabled at first. OnViewLoaded disables it for edits, and ResetActiveTest enables it
			// again after a failed test.
			TestConnectionCommand = new DelegateCommand(TestConnection) { CanExecute = true };
			ConnectionErrorHelpTopic = WebTopics.AuthenticationIssues;
		}

		public override void OnViewLoaded(bool isReloaded)
		{
			base.OnViewLoaded(isReloaded);
			if (State.EditedTimeline != null)
			{
				Title = !string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? State.EditedTimeline.DisplayName : Translation.Current["Wizard_Exchange_TimelineSource_Description"];
				var timeline = (ExchangeCalendarTimeline)State.EditedTimeline;
				// Stored intervals are written back as minutes, e.g. 300 seconds shows as "5", in
				// invariant culture so int.Parse can read it again.
				UpdateInterval = State.EditedTimeline.UpdateInterval.TotalMinutes.ToString(CultureInfo.InvariantCulture);
				// The stored token is copied into the shared credentials before TestConnection
				// starts, and only when one exists.
				if (timeline.AccessToken != null)
					_credentials.SetGlobalCredentialsFromTimelineOptions(timeline);
				// Must be set before TestConnection, which reads it when it builds the refresh
				// call.
				_ignoreCache = true;
				TestConnection();

				// TestConnection is async void, so this line can run while the test is still
				// awaiting. If the test then fails, ResetActiveTest turns the button back on.
				TestConnectionCommand!.CanExecute = false;
			}
		}

		/// <summary>
		/// Exceptions never leave this method; they are stored in Error instead. Because of
		/// ConfigureAwait(false), code after each await may run off the UI thread, which is why
		/// ResetActiveTest is sent through the dispatcher.
		/// </summary>
		private async void TestConnection()
		{
			// Clears the previous attempt's result before each new attempt.
			Error = null;
			ConnectionStatusVisible = false;
			NoCalendarsSelectedMessageVisible = false;
			try
			{
				IsRefreshing = true;
				_refreshCancelTokenSource = new CancellationTokenSource();
				ShowCancelButton = true;
				await _authentication.RefreshTokenSilentlyAsync(!_ignoreCache, _refreshCancelTokenSource.Token).ConfigureAwait(false);
				await LoadCalendarsAsync().ConfigureAwait(false);
				// Reached only when both the token refresh and the calendar load succeed.
				IsAuthSuccess = true;
			}
			catch (Exception ex)
			{
				Error = ex;
				ApplicationLog.WriteError(ex);
				IsAuthSuccess = false;
				CalendarListVisible = false;
				ConnectionStatusVisible = true;
				Application.Current.Dispatcher.Invoke(ResetActiveTest);
			}
			finally
			{
				ShowCancelButton = false;
				IsRefreshing = false;
				// Clearing the source means a later OnCancel neither cancels nor closes.
				_refreshCancelTokenSource = null;
			}
		}

		/// <summary>
		/// The wizard gets a task, while Authenticate itself does its work on the dispatcher.
		/// </summary>
		public override System.Threading.Tasks.Task<bool> CanMoveToNextPage()
		{
			return System.Threading.Tasks.Task.Run(Authenticate);
		}

		private async Task LoadCalendarsAsync()
		{
			// Null when a new timeline is being added, and then nothing is pre-checked.
			var timeline = (ExchangeCalendarTimeline?)State.EditedTimeline;
			CalendarList = await _calendarService.GetCalendarViewModelItems();
			if (timeline != null
				&& timeline.SelectedCalendars != null)
			{
				// Checks each item whose Id is in the saved list. Other items keep the state the
				// service gave them.
				CalendarList.Each(c => { if (timeline.SelectedCalendars.Contains(c.Id)) c.IsChecked = true; });
			}
			CalendarListVisible = true;
		}

		public override WizardModel<TimelineEditorWizardState>? GetNextPage()
		{
			return null;
		}
		/// <summary>
		/// There is no next page, so GetNextPage returns null and saving happens in
		/// CanMoveToNextPage.
		/// </summary>
		public override bool IsLastPage => true;
		private bool SaveAndClosePopup()
		{
			try
			{
				// A new timeline is created using the type name for both arguments. An edited one
				// is reused, so the changes below apply to that same object.
				var timeline = State.EditedTimeline == null ? (ExchangeCalendarTimeline)_timelineFactory.Create(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, ExchangeCalendarLoaderPluginConstants.TimelineTypeName) : (ExchangeCalendarTimeline)State.EditedTimeline;
				if (State.EditedTimeline == null)
					timeline.SourceTypeName = ExchangeCalendarLoaderPluginConstants.SourceTypeName;

				timeline.DisplayName = !string.IsNullOrEmpty(Title) ? Title : Translation.Current["Wizard_Exchange_TimelineSource_Description"];
				// The value is read as minutes; the "5" default becomes 5 minutes, as does an empty
				// text.
				timeline.UpdateInterval = TimeSpan.FromMinutes(string.IsNullOrEmpty(UpdateInterval) ? 5 : int.Parse(UpdateInterval));
				// Stores the credential expiry as ISO 8601 text.
				timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(_credentials.ValidUntilUtc);

				timeline.AccessToken = _credentials.AccessToken;
				timeline.SerializedTokenCacheFormat = _credentials.SerializedTokenCacheFormat;
				timeline.Color = GetColor();
				((ConcurrentDictionary<string, object>)timeline.Properties).TryRemove(StringResources.GetString(26968), out _);
				((ConcurrentDictionary<string, object>)timeline.Properties).TryRemove(StringResources.GetString(27055), out _);

				if (_credentials.SerializedTokenCache != null)
				{
					// Each byte is widened to an int, so 0xFF becomes 255. When the cache is null,
					// the timeline keeps whatever value it had.
					timeline.SerializedTokenCache = _credentials.SerializedTokenCache.Select(b => (int)b).ToArray();
				}

				timeline.SourceAddress = "";
				// If no calendars were loaded, this access throws and the catch below reports it
				// through Error.
				var calendars = CalendarList!.Where(cc => cc.IsChecked).ToArray();
				// The warning box appears and the flag is set. Authenticate reads that flag so it
				// does not also show the connection status.
				if (!calendars.Any())
				{
					ViewHelper.ShowMessage(Application.Current.MainWindow, Translation.Current["Wizard_Exchange_SelectCalendars_NoCalendarSelected"], Translation.Current["ExchangeCalendarPlugin_WarningTitle"],
						MessageButtons.Ok);
					NoCalendarsSelectedMessageVisible = true;
					return false;
				}
				NoCalendarsSelectedMessageVisible = false;
				timeline.SelectedCalendars = calendars.Select(a => a.Id).ToArray();

				// Whether to add or update depends only on whether the page opened with an
				// existing timeline.
				if (State.EditedTimeline == null)
					State.AddTimeline(timeline);
				else
					State.UpdateTimeline(timeline);
			}
			catch (Exception ex)
			{
				// Any exception while building the timeline sets Error, marks authentication as
				// failed and keeps the wizard on this page.
				IsAuthSuccess = false;
				Error = ex;
				return false;
			}
			return true;
		}

		/// <summary>
		/// New timelines get the fixed RGB value 0x00, 0x88, 0xcc, while edited ones keep their
		/// stored color.
		/// </summary>
		private int GetColor() => State.EditedTimeline == null ? ColorHelper.RgbValuesToColor(0x00, 0x88, 0xcc) : ((ExchangeCalendarTimeline)State.EditedTimeline).Color;

		/// <summary>
		/// Acts only while a test is running: it cancels the refresh token, disposes the source and
		/// closes with Cancel. Otherwise it does nothing.
		/// </summary>
		protected override void OnCancel()
		{
			if (_refreshCancelTokenSource != null)
			{
				_refreshCancelTokenSource.Cancel();
				_refreshCancelTokenSource.Dispose();
				OnCloseRequested(MessageButtons.Cancel);
			}
		}
		/// <summary>
		/// The assignment evaluates to true, so the method fits Dispatcher.Invoke as a
		/// Func&lt;bool&gt;.
		/// </summary>
		private bool ResetActiveTest()
		{
			return TestConnectionCommand!.CanExecute = true;
		}

		/// <summary>
		/// The body runs on the UI dispatcher because it updates bound properties and may show a
		/// message box.
		/// </summary>
		private bool Authenticate()
		{
			return Application.Current.Dispatcher.Invoke(() =>
			{
				// For example, "" or "abc" becomes "5", so int.Parse in SaveAndClosePopup
				// succeeds. Values such as "0" or "-3" pass TryParse and are kept.
				if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
					UpdateInterval = "5";
				if (SaveAndClosePopup())
					return true;
				// Shows the connection status only for failures other than the no-calendars case,
				// such as an exception caught in SaveAndClosePopup.
				ConnectionStatusVisible = !NoCalendarsSelectedMessageVisible;
				return false;
			});
		}
	}
}
