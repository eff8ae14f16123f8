/*
 * Drives a single-page wizard for adding or editing an Exchange calendar timeline, exposing the
 * title, update interval and connection status to the bound view. Connection testing refreshes the
 * Office 365 token and then requests today's calendar items, recording any failure in Error and
 * ConnectionStatusVisible. When an existing timeline is being edited, OnViewLoaded fills the
 * fields from it, may hand its stored token to the shared credentials, and runs the test at once.
 * CanMoveToNextPage normalises the interval and blocks leaving the page when the connection check
 * fails.
 */
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
    
        #region Private members
    
        private readonly ITimelineFactory _timelineFactory;
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Authentication _authentication;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalenderService;
        private readonly IPE _ipe;
        private readonly GlobalAppSettings _globalAppSettings;
        /// <summary>
        /// Set to true once an existing timeline is loaded; its negation is what
        /// RefreshTokenSilentlyAsync receives, so it gets true before that point and false
        /// afterwards.
        /// </summary>
        private bool _isErrorShowed;
        private DelegateCommand _testConnectionCommand;
        private string _updateInterval;
        private String _title;
        private bool _connectionStatusVisible;
        private bool _isAuthSuccess;
        private Exception _error;

        #endregion
        
        #region Public members
        
        public DelegateCommand TestConnectionCommand
        {
            get { return this._testConnectionCommand; }
            set { this._testConnectionCommand = value; }
        }
        
        /// <summary>
        /// Held as text for binding; OnViewLoaded fills it with the edited timeline's interval in
        /// seconds, and CanMoveToNextPage replaces empty or non-integer text with "5".
        /// </summary>
        public string UpdateInterval
        {
            get { return _updateInterval; }
            set { if (this._updateInterval != value)
                {
                    this._updateInterval = value;
                    this.OnPropertyChanged("UpdateInterval");
                } }
        }

        public String Title
        {
            get { return this._title; }
            set
            {
                if (this._title != value)
                {
                    this._title = value;
                    this.OnPropertyChanged("Title");
                }
            }
        }

        public bool ConnectionStatusVisible
        {
            get { return this._connectionStatusVisible; }
            set
            {
                if (this._connectionStatusVisible != value)
                {
                    this._connectionStatusVisible = value; 
                    this.OnPropertyChanged("ConnectionStatusVisible");
                }
            }
        }

        public bool IsAuthSuccess
        {
            get { return this._isAuthSuccess;}
            set
            {
                if (this._isAuthSuccess != value)
                {
                    this._isAuthSuccess = value; 
                    this.OnPropertyChanged("IsAuthSuccess");
                }
            }   
        }

        /// <summary>
        /// Compared by reference, so assigning the same exception object again raises no
        /// notification; TestConnection clears it to null at the start of each run.
        /// </summary>
        public Exception Error
        {
            get => this._error;
            set
            {
                if(this._error == value)
                    return;
                this._error = value;
                this.OnPropertyChanged("Error");
            }
        }


        #endregion
        
        #region Constructors

        /// <summary>
        /// Stores the injected services and sets defaults: the translated name and title, an
        /// interval of "10", authentication not yet successful, and a test command that can always
        /// execute.
        /// </summary>
        public AddExchangeCalendarSourceTimelineViewModel(
            ITimelineFactory timelineFactory,
            ITimelineEntityFactory timelineEntityFactory, 
            Office365Credentials credentials, 
            Office365Authentication authentication,
            Office365CalendarService office365CalenderService,
            IPE ipe,
            GlobalAppSettings globalAppSettings)
        {
            this._timelineFactory = timelineFactory;
            this._timelineEntityFactory = timelineEntityFactory;
            this._authentication = authentication;
            this._credentials = credentials;
            this._office365CalenderService = office365CalenderService;
            this._ipe = ipe;
            this._globalAppSettings = globalAppSettings;
            
            this.Name = Translation.Current["MicrosoftExchangeCalendar"];
            this.Title = Translation.Current["MicrosoftExchangeCalendar"];
            this.UpdateInterval = "10";
            this.HelpTopic = WebTopics.HelpAddExchangeTimeline;
            this.IsAuthSuccess = false;
            this.TestConnectionCommand = new DelegateCommand(TestConnection) { CanExecute = true };
        }    
            
        /// <summary>
        /// Extra work happens only when the wizard state carries an existing timeline, that is in
        /// edit mode; for a new timeline nothing is tested until the command is used.
        /// </summary>
        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);
            if (this.State.EditedTimeline != null)
            {
                // A null or empty display name falls back to the translated "DisplayName" text
                // rather than leaving the title blank.
                Title = string.IsNullOrEmpty(this.State.EditedTimeline.DisplayName)
                    ? Translation.Current["DisplayName"]
                    : this.State.EditedTimeline.DisplayName;
                this.UpdateInterval = this.State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();
                // The cast requires the edited timeline to be an ExchangeCalendarTimeline; any
                // other type throws InvalidCastException here.
                var editedTimeline = (ExchangeCalendarTimeline)this.State.EditedTimeline;

                // Only a timeline that has a stored access token passes its options to the shared
                // credentials object before the test runs.
                if (editedTimeline.AccessToken != null)
                {
                    _credentials.SetGlobalCredentialsFromTimelineOptions(editedTimeline);
                }

                // Set before the test, so RefreshTokenSilentlyAsync receives false on this run and
                // on every later run of this instance.
                _isErrorShowed = true;
                TestConnection();
            }
        }

        /// <summary>
        /// Clears the previous error and hides the status first, then runs both steps inside one
        /// try, so an exception from either one is stored, shown, logged and marks authentication
        /// as failed.
        /// </summary>
        private async void TestConnection()
        {
            this.Error = null;
            this.ConnectionStatusVisible = false;
            try
            {
                // ConfigureAwait(false) lets the rest of the method, including the setters that
                // raise change notifications, continue on a thread-pool thread instead of the UI
                // thread.
                await this._authentication.RefreshTokenSilentlyAsync(!_isErrorShowed).ConfigureAwait(false);
                // Start and end are both today's date and the result is discarded; only whether
                // the call throws decides success.
                await this._office365CalenderService.GetCalendarItems(Clock.Now().Date, Clock.Now().Date, null);
                this.IsAuthSuccess = true;
            }
            catch (Exception e)
            {
                this.Error = e;
                this.ConnectionStatusVisible = true;
                this.IsAuthSuccess = false;
                ApplicationLog.WriteError(e);
            }
        }
        
        /// <summary>
        /// Task.Run gives the caller a task to await, while Dispatcher.Invoke runs the check on the
        /// UI thread where the bound properties are read and written.
        /// </summary>
        public override Task<bool> CanMoveToNextPage()
        {
            return Task.Run(() => Application.Current.Dispatcher.Invoke(() =>
            {
                // Example: "", "abc" and "7.5" all fail Int32.TryParse and become "5"; "15" is
                // kept unchanged.
                if (string.IsNullOrEmpty(UpdateInterval) || !Int32.TryParse(UpdateInterval, out _))
                    UpdateInterval = "5";

                // When the check fails, the status area is shown and the wizard stays on this
                // page.
                if (!IsConnectionValid())
                {
                    this.ConnectionStatusVisible = true;
                    return false;
                }
                return true;
            }));
        }

        /// <summary>
        /// In edit mode the timeline's stored color is kept; a new timeline gets the color built
        /// from RGB 185, 100, 255.
        /// </summary>
        private int GetTimelineColorCode()
        {
            if (State.EditedTimeline != null)
            {
                return ((ExchangeCalendarTimeline)State.EditedTimeline).Color;
            }
            else
            {
                return ColorHelper.RgbValuesToColor(185, 100, 255);
            }
        }

        /// <summary>
        /// No page follows this one; together with IsLastPage being true, this makes it the final
        /// page of the wizard.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            return null;
        }
        
        public override bool IsLastPage => true;

        #endregion
        
    }
}
