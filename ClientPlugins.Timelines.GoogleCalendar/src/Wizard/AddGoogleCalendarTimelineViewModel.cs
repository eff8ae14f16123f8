/*
 * Drives a one-page wizard step that adds a Google Calendar timeline or edits an existing one. For
 * a new timeline, the authorize command signs in under a freshly generated key and then loads the
 * calendar list. For an existing timeline, the list is loaded when the view loads, using the
 * timeline's stored key, and its earlier choices are pre-checked. The credential field and
 * State.EditedTimeline together decide ConnectionSuccessful and whether a save may create a
 * timeline. Moving on runs SaveTimeline on the UI dispatcher, which writes the checked calendars
 * into the wizard state.
 */
using System;
using System.Linq;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;

        private readonly GoogleCalendarService googleCalendarService;

        /// <summary>
        /// Generated once per view model and used both to request credentials and as the new
        /// timeline's key, so sign-in and the saved timeline refer to the same key.
        /// </summary>
        private readonly string timelineKey = Guid.NewGuid().ToString();

        private DelegateCommand authorizeCommand;

        private string title;

        private bool connectionStatusVisible;

        private Exception error;

        private GoogleCalendarListItem[] calendarList;

        private bool calendarListVisible;

        /// <summary>
        /// Set only by RequestCredentialsAsync and cleared when sign-in fails; a non-null value is
        /// what allows SaveTimeline to create a new timeline.
        /// </summary>
        private Google.Apis.Auth.OAuth2.UserCredential credential;

        /// <summary>
        /// Non-null only while a sign-in is running, which is how OnCancel tells that case apart.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        public DelegateCommand AuthorizeCommand
        {
            get { return authorizeCommand; }
            private set { authorizeCommand = value; }
        }

        public string Title
        {
            get { return title; }
            set
            {
                if (title == value)
                    return;
                title = value;
                OnPropertyChanged("Title");
            }
        }

        public bool ConnectionStatusVisible
        {
            get { return connectionStatusVisible; }
            set
            {
                if (connectionStatusVisible == value)
                    return;
                connectionStatusVisible = value;
                OnPropertyChanged("HasConnectionError");
                OnPropertyChanged("HasConnectionSuccess");
            }
        }

        public Exception Error
        {
            get { return error; }
            set
            {
                if (error == value) 
                    return;
                error = value;
                OnPropertyChanged(nameof(ConnectionSuccessful));
                // Each changed value re-evaluates ConnectionSuccessful and is passed to ViewHelper
                // for display.
                ViewHelper.ShowError(WindowHost, error);
            }
        }

        public GoogleCalendarListItem[] CalendarList
        {
            get { return calendarList; }
            set
            {
                if (calendarList == value)
                    return;
                calendarList = value;
                OnPropertyChanged(nameof(CalendarList));
            }
        }

        public bool CalendarListVisible
        {
            get { return calendarListVisible; }
            set
            {
                if (calendarListVisible == value)
                    return;
                calendarListVisible = value;
                OnPropertyChanged(nameof(CalendarListVisible));
            }
        }

        public bool ConnectionSuccessful
        {
            get
            {
                // A new timeline is not connected until a credential exists, even with no error;
                // an edited timeline counts as connected whenever Error is null, without any
                // credential.
                if (State.EditedTimeline == null && credential == null)
                    return false;
                return Error == null;
            }
        }

        public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
        {
            this.timelineFactory = timelineFactory;
            this.googleCalendarService = googleCalendarService;
            Name = Translation.Current["Google Calendar"];
            Title = Translation.Current["Google Calendar"];
            HelpTopic = Finkit.ManicTime.Common.WebTopics.HelpAddGoogleTimeline;
            AuthorizeCommand = new DelegateCommand(Authorize);
        }

        public override async void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);
            bool isNewTimeline = State.EditedTimeline == null;
            // Editing an existing timeline: the title falls back to a localized default when
            // blank, and load failures are routed to Error instead of escaping this async void
            // method.
            if (!isNewTimeline)
            {
                Title = (string.IsNullOrEmpty(State.EditedTimeline.DisplayName)) ? Translation.Current["NewTimelineWindow_DisplayNameDefault"] : State.EditedTimeline.DisplayName;
                try
                {
                    await LoadCalendarList();
                }
                catch (Exception ex)
                {
                    Error = ex;
                }
            }
            // Sign-in is offered only for a new timeline, since an edited one already carries its
            // own key.
            AuthorizeCommand.CanExecute = isNewTimeline;
        }

        private async void Authorize()
        {
            try
            {
                // The busy flag and cancel button stay on until the finally block, whatever way
                // sign-in ends.
                IsRefreshing = true;
                cancellationTokenSource = new CancellationTokenSource();
                ShowCancelButton = true;
                await RequestCredentialsAsync(cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Clearing the credential keeps SaveTimeline from creating a timeline after a
                // failed sign-in.
                credential = null;
                Error = ex;
            }
            finally
            {
                ShowCancelButton = false;
                IsRefreshing = false;
                // Dropping the source after sign-in ends makes a later OnCancel a no-op for it.
                cancellationTokenSource = null;
            }

            // Runs only once sign-in has given a credential, so a cancelled or failed sign-in does
            // not ask again; any failure here replaces the shown error.
            if (credential != null)
            {
                try
                {
                    await LoadCalendarList();
                }
                catch (Exception ex)
                {
                    Error = ex;
                }
            }
            // Status is refreshed and shown after every attempt, including a cancelled one.
            OnPropertyChanged("ConnectionSuccessful");
            ConnectionStatusVisible = true;
        }

        private async Task LoadCalendarList()
        {
            // A null edited timeline means a new one, so the list is fetched with this model's own
            // key.
            GoogleCalendarTimeline timeline = (GoogleCalendarTimeline)State.EditedTimeline;
            if (timeline == null)
            {
                CalendarList = await googleCalendarService.GetCalendarList(timelineKey);
            }
            else
            {
                CalendarList = await googleCalendarService.GetCalendarList(timeline.TimelineKey);
                // Items whose Id appears in CalendarsToShow are checked; the others keep IsChecked
                // as the service returned it.
                if (timeline.CalendarsToShow != null)
                {
                    CalendarList.Each(item =>
                    {
                        if (timeline.CalendarsToShow.Contains(item.Id))
                            item.IsChecked = true;
                    });
                }
            }
            CalendarListVisible = true;
        }

        public async override Task<bool> CanMoveToNextPage()
        {
            // SaveTimeline sets bound properties and may show an error, so it runs on the
            // application dispatcher; calling the blocking Invoke from a pool task lets the
            // awaiting caller stay free until the save returns.
            return await Task.Factory.StartNew(() => Application.Current.Dispatcher.Invoke(() => SaveTimeline()));
        }

        private async Task<bool> RequestCredentialsAsync(CancellationToken ct)
        {
            // The credential is kept in the field; the returned flag only reports whether one came
            // back.
            credential = await googleCalendarService.GetCredentialsAsync(timelineKey, ct);
            return credential != null;
        }

        private bool SaveTimeline()
        {
            // Hidden before validating and shown again only when validation fails.
            ConnectionStatusVisible = false;
            GoogleCalendarTimeline googleCalendarTimeline;
            if (State.EditedTimeline == null)
            {
                // A new timeline with no completed sign-in cannot be saved, and nothing is
                // reported.
                if (credential == null)
                    return false;
                googleCalendarTimeline = (GoogleCalendarTimeline)timelineFactory.Create(GoogleCalendarPlugin.SourceTypeName, GoogleCalendarPlugin.TimelineTypeName);
                googleCalendarTimeline.SourceAddress = "";
                googleCalendarTimeline.TimelineKey = timelineKey;
                googleCalendarTimeline.SourceTypeName = GoogleCalendarPlugin.SourceTypeName;
            }
            else
            {
                googleCalendarTimeline = (GoogleCalendarTimeline)State.EditedTimeline;
            }
            // A blank title falls back to the localized plugin name; the update interval is fixed
            // at five minutes.
            googleCalendarTimeline.DisplayName = (!string.IsNullOrEmpty(Title)) ? Title : Translation.Current["Plugin.Timeline_Google.name"];
            googleCalendarTimeline.UpdateInterval = TimeSpan.FromMinutes(5.0);
            // A list that never loaded is treated as empty.
            GoogleCalendarListItem[] selectedCalendars = (CalendarList ?? new GoogleCalendarListItem[0]).Where(item => item.IsChecked).ToArray();
            // At least one calendar must be checked, also when the list failed to load; the message
            // key is passed on as the error text.
            if (!selectedCalendars.Any())
            {
                Error = new ArgumentException("GoogleCalendar_ConfigurationPage_AtLeastOneSelected");
                ConnectionStatusVisible = true;
                return false;
            }
            // Only the ids are stored; for example, with calendars a, b and c listed and a and c
            // checked, CalendarsToShow becomes [a, c].
            googleCalendarTimeline.CalendarsToShow = selectedCalendars.Select(item => item.Id).ToArray();
            // The same null test as above picks between adding to the wizard state and updating
            // the existing entry.
            if (State.EditedTimeline == null)
                State.AddTimeline(googleCalendarTimeline);
            else
                State.UpdateTimeline(googleCalendarTimeline);
            return true;
        }

        /// <summary>
        /// This is the wizard's only page, so there is no next page and IsLastPage is always true.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            return null;
        }

        public override bool IsLastPage
        {
            get
            {
                return true;
            }
        }

        protected override void OnCancel()
        {
            // Only a sign-in in progress is cancelled, and the window closes with Cancel; if the
            // cancel surfaces as OperationCanceledException, Authorize swallows it without setting
            // Error.
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
                OnCloseRequested(MessageButtons.Cancel);
            }
        }
    }
}
