/*
 * Runs a one-page wizard that adds a Google Calendar timeline or edits an existing one. In add
 * mode, Authorize fetches OAuth credentials under a fresh key and then loads the calendar list. In
 * edit mode, the list loads when the view loads, using the timeline's own key, and authorization
 * is disabled. On finish, CanMoveToNextPage runs AddTimelineSync on the UI dispatcher, which saves
 * the checked calendar IDs into the new or edited timeline and adds or updates it in the shared
 * wizard state.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ClientPlugins.Timelines.GoogleCalendar.Properties;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
	public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
	{
		/// <summary>
		/// Generated once per instance and used for the credential request, the add-mode calendar
		/// fetch and the new timeline's TimelineKey, so all three share the same key.
		/// </summary>
		private readonly string timelineKey = Guid.NewGuid().ToString();

		private readonly ITimelineFactory timelineFactory;

		private readonly GoogleCalendarService googleCalendarService;

		private UserCredential googleUserCredential;

		/// <summary>
		/// Set only while authorization is running; OnCancel uses its presence to decide whether to
		/// cancel and close.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource;

		public DelegateCommand AuthorizeCommand { get; private set; }

		public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
		{
			this.timelineFactory = timelineFactory;
			this.googleCalendarService = googleCalendarService;
			Name = Translation.Current[LocalizationKeys.AddSourceDialogTitleGoogleCalendar];
			Title = Translation.Current[LocalizationKeys.AddSourceDialogTitleGoogleCalendar];
			HelpTopic = WebTopics.HelpAddGoogleTimeline;
			AuthorizeCommand = new DelegateCommand(Authorize);
			ConnectionErrorHelpTopic = WebTopics.AuthenticationIssues;
		}

		private string title;

		public string Title
		{
			get
			{
				return title;
			}
			set
			{
				if (Equals(title, value)) return;
				title = value;
				OnPropertyChanged(nameof(Title));
			}
		}

		private bool connectionStatusVisible;

		public bool ConnectionStatusVisible
		{
			get
			{
				return connectionStatusVisible;
			}

			set
			{
				if (Equals(connectionStatusVisible, value)) return;
				connectionStatusVisible = value;
				OnPropertyChanged(nameof(ConnectionStatusVisible));
				// ConnectionSuccessful has no backing field, so its change is announced alongside
				// the visibility change.
				OnPropertyChanged(nameof(ConnectionSuccessful));
			}
		}

		private Exception error;

		public Exception Error
		{
			get
			{
				return error;
			}
			set
			{
				// Compared by reference, so assigning the same exception object again does not
				// show the error a second time.
				if (ReferenceEquals(error, value)) return;
				error = value;
				OnPropertyChanged(nameof(Error));
				// Each distinct assignment also shows the error to the user, so setting Error is
				// the error display path.
				ViewHelper.ShowError(WindowHost, error);
			}
		}

		private GoogleCalendarListItem[] calendarList;

		public GoogleCalendarListItem[] CalendarList
		{
			get
			{
				return calendarList;
			}

			set
			{
				if (Equals(calendarList, value)) return;
				calendarList = value;
				OnPropertyChanged(nameof(CalendarList));
			}
		}

		private bool calendarListVisible;

		public bool CalendarListVisible
		{
			get
			{
				return calendarListVisible;
			}

			set
			{
				if (Equals(calendarListVisible, value)) return;
				calendarListVisible = value;
				OnPropertyChanged(nameof(CalendarListVisible));
			}
		}

		private string connectionErrorHelpTopic;

		public string ConnectionErrorHelpTopic
		{
			get
			{
				return connectionErrorHelpTopic;
			}
			set
			{
				if (Equals(connectionErrorHelpTopic, value)) return;
				connectionErrorHelpTopic = value;
				OnPropertyChanged(nameof(ConnectionErrorHelpTopic));
			}
		}

		public bool ConnectionSuccessful
		{
			get
			{
				// Returns false only when neither editing nor authorized. Otherwise success means
				// no Error is recorded; for example, a failed authorization clears the credential
				// and sets Error, so the result is false.
				if (State.EditedTimeline == null && googleUserCredential == null)
					return false;
				return Error == null;
			}
		}

		public override async void OnViewLoaded(bool isReloaded)
		{
			base.OnViewLoaded(isReloaded);
			var isEditing = State.EditedTimeline != null;
			if (isEditing)
			{
				Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ?
					Translation.Current[LocalizationKeys.TrackGoogleCalendar] : State.EditedTimeline.DisplayName;

				try
				{
					await RetrieveCalendarList();
				}
				catch (Exception ex)
				{
					Error = ex;
				}
			}

			// An edited timeline already holds a key with stored credentials, so authorizing again
			// is disabled in edit mode.
			AuthorizeCommand.CanExecute = !isEditing;
		}

		private async void Authorize()
		{
			IsRefreshing = true;
			ShowCancelButton = true;
			cancellationTokenSource = new CancellationTokenSource();
			try
			{
				// A cancellation is swallowed silently, and the calendar list is still requested
				// below either way; any failure there becomes Error.
				await RetrieveCredentials(cancellationTokenSource.Token);
			}
			catch (OperationCanceledException)
			{
				// ignore
			}
			catch (Exception ex)
			{
				googleUserCredential = null;
				Error = ex;
			}
			finally
			{
				ShowCancelButton = false;
				IsRefreshing = false;
				// Cleared so that a later cancel no longer tries to cancel or close the dialog.
				cancellationTokenSource = null;
			}

			try
			{
				await RetrieveCalendarList();
			}
			catch (Exception ex)
			{
				Error = ex;
			}

			OnPropertyChanged(nameof(ConnectionSuccessful));
			ConnectionStatusVisible = true;
		}

		private async Task RetrieveCalendarList()
		{
			// Null in add mode, which selects the branch that uses this view model's own key.
			var googleCalendarTimeline = (GoogleCalendarTimeline)State.EditedTimeline;
			if (googleCalendarTimeline == null)
			{
				// Uses the same key the credentials were requested under.
				CalendarList = await googleCalendarService.GetCalendarList(timelineKey).ConfigureAwait(true);
			}
			else
			{
				CalendarList = await googleCalendarService.GetCalendarList(googleCalendarTimeline.TimelineKey).ConfigureAwait(true);
				// Pre-checks the calendars already saved on the timeline so the list shows the
				// current selection.
				if (googleCalendarTimeline.CalendarsToShow != null)
				{
					CalendarList.Each(calendar =>
					{
						if (googleCalendarTimeline.CalendarsToShow.Contains(calendar.Id))
							calendar.IsChecked = true;
					});
				}
			}

			CalendarListVisible = true;
		}

		public override async Task<bool> CanMoveToNextPage()
		{
			// Starts AddTimeline on a pool thread, which then blocks on the UI dispatcher; true
			// lets the wizard finish.
			return await Task.Factory.StartNew(AddTimeline);
		}

		private async Task<bool> RetrieveCredentials(CancellationToken cancellationToken)
		{
			googleUserCredential = await googleCalendarService.GetCredentialsAsync(timelineKey, cancellationToken);
			return googleUserCredential != null;
		}

		private bool AddTimeline()
		{
			return Application.Current.Dispatcher.Invoke(() => AddTimelineSync());
		}

		public override WizardModel<TimelineEditorWizardState> GetNextPage()
		{
			// The wizard has only this page, so there is no next page and IsLastPage is true.
			return null;
		}

		public override bool IsLastPage => true;

		protected override void OnCancel()
		{
			// Acts only while authorization is in flight. It cancels and disposes the token source
			// and closes the dialog with Cancel.
			if (cancellationTokenSource != null)
			{
				cancellationTokenSource.Cancel();
				cancellationTokenSource.Dispose();
				OnCloseRequested(MessageButtons.Cancel);
			}
		}

		private bool AddTimelineSync()
		{
			// Hides the previous status before validating; it is shown again only if validation
			// fails.
			ConnectionStatusVisible = false;
			GoogleCalendarTimeline timeline;
			if (State.EditedTimeline == null)
			{
				if (googleUserCredential != null)
				{
					timeline = (GoogleCalendarTimeline)timelineFactory.Create(LocalizationKeys.Timelines_GoogleCalendar, LocalizationKeys.Timelines_GoogleCalendar_Description);
					timeline.SourceAddress = "";
					// The key ties the timeline to the credentials stored during Authorize.
					timeline.TimelineKey = timelineKey;
					timeline.SourceTypeName = LocalizationKeys.Timelines_GoogleCalendar;
				}
				else
				{
					// Adding without credentials fails without setting Error, so the page stays
					// open with no message.
					return false;
				}
			}
			else
			{
				timeline = (GoogleCalendarTimeline)State.EditedTimeline;
			}

			timeline.DisplayName = string.IsNullOrEmpty(Title) ? Translation.Current[LocalizationKeys.TrackGoogleCalendar] : Title;
			// Every saved timeline gets a fixed 30-minute refresh interval.
			timeline.UpdateInterval = TimeSpan.FromMinutes(30);
			// A list that was never loaded counts as empty.
			var calendarIds = (CalendarList ?? []).Where(calendarListItem => calendarListItem.IsChecked).ToArray();
			// At least one calendar must be checked, from a list that was retrieved; otherwise the
			// page reports an error and stays open.
			if (!calendarIds.Any())
			{
				Error = new ArgumentException(LocalizationKeys.ConnectionFailure);
				ConnectionStatusVisible = true;
				return false;
			}
			// Only the calendar IDs are stored on the timeline.
			timeline.CalendarsToShow = calendarIds.Select(value => value.Id).ToArray();
			// Chooses between add and update on the same condition as above, so a new timeline is
			// added exactly once.
			if (State.EditedTimeline == null)
			{
				State.AddTimeline(timeline);
			}
			else
			{
				State.UpdateTimeline(timeline);
			}
			return true;
		}
	}
}
