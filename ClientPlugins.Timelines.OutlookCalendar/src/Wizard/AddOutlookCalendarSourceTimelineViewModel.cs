/*
 * Wizard page that lets the user pick Outlook calendar folders, a title, an update interval and
 * whether to use categories, then builds or updates an Outlook calendar timeline in the wizard
 * state. On view load it fills the calendar list from the importer; when a timeline is being
 * edited, it checks that timeline's folders and copies its settings. Moving on runs validation on
 * a thread-pool task that hops back to the UI dispatcher, then builds the timeline, imports one
 * day of events and adds or updates it in State. Any failure stores the exception in Error and
 * blocks the move.
 */
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client.Helpers;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
	public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
	{
		readonly ITimelineFactory timelineFactory;
		readonly ITimelineEntityFactory timelineEntityFactory;
		readonly GlobalAppSettings globalAppSettings;

		public string UpdateInterval
		{
			get => updateInterval; 
			set
			{
				if (updateInterval == value) return;

				updateInterval = value;
				OnPropertyChanged(nameof(UpdateInterval));
			}
		}
		string updateInterval;

		public string Title
		{
			get => title;
			set
			{
				if (title == value) return;

				title = value;
				OnPropertyChanged(nameof(Title));
			}
		}
		string title;

		public List<OutlookCalendarModelItem> OutlookCalendars
		{
			get => outlookCalendars;
			set
			{
				if (outlookCalendars == value) return;

				outlookCalendars = value;
				OnPropertyChanged(nameof(OutlookCalendars));
				// MultipleCalendars is derived from this list, so its change is raised here as
				// well.
				OnPropertyChanged(nameof(MultipleCalendars));
			}
		}
		List<OutlookCalendarModelItem> outlookCalendars;

		public bool ConnectionStatusVisible
		{
			get => connectionStatusVisible;
			set
			{
				if (connectionStatusVisible == value) return;

				connectionStatusVisible = value;
				OnPropertyChanged(nameof(ConnectionStatusVisible));
			}
		}
		bool connectionStatusVisible;

		public Exception Error
		{
			get => error;
			set
			{
				if (error == value) return;

				error = value;
				OnPropertyChanged(nameof(Error));
			}
		}
		Exception error;

		/// <summary>
		/// A null list counts as not multiple; two folders give true.
		/// </summary>
		public bool MultipleCalendars => OutlookCalendars != null ? OutlookCalendars.Count > 1 : false;

		public bool UseCategories
		{
			get => useCategories;
			set
			{
				if (useCategories == value) return;

				useCategories = value;
				OnPropertyChanged(nameof(UseCategories));
			}
		}
		bool useCategories;

		public AddOutlookCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory,
			ITimelineEntityFactory timelineEntityFactory,
			GlobalAppSettings globalAppSettings)
		{
			this.timelineFactory = timelineFactory;
			this.timelineEntityFactory = timelineEntityFactory;
			this.globalAppSettings = globalAppSettings;

			Name = Translation.Current[nameof(Local.Timeline_Name_OutlookCalendar)];
			Title = Translation.Current[nameof(Local.Timeline_Name_OutlookCalendar)];
			UpdateInterval = Local.Settings_DefaultUpdateInterval;
			this.HelpTopic = WebTopics.HelpAddOutlookTimeline;
			UseCategories = true;
		}

		public override void OnViewLoaded(bool isReloaded)
		{
			base.OnViewLoaded(isReloaded);
			OutlookCalendars = OutlookCalendarImporter.GetAllCalendarFolders()
				.Select(x => new OutlookCalendarModelItem
				{
					OutlookCalendarFolder = x
				}).ToList();

			// A single available folder is pre-checked so the user can continue without ticking
			// it.
			if (OutlookCalendars.Count() == 1) OutlookCalendars[0].IsChecked = true;

			if (State.EditedTimeline != null)
			{
				// Folders are matched by Id; timeline entries whose folder no longer exists match
				// nothing. The cast assumes the edited timeline is an OutlookCalendarTimeline.
				OutlookCalendars.Where(a => ((OutlookCalendarTimeline)State.EditedTimeline).OutlookCalendars.Any(b => b.OutlookCalendarId == a.OutlookCalendarFolder.Id))
					.Each(a => a.IsChecked = true);

				Title = (string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current[nameof(Local.Timeline_DefaultName)] : State.EditedTimeline.DisplayName);
				// The interval is shown in seconds, so 5 minutes becomes "300". A fractional value
				// such as "1.5" fails the later integer check and is reset to the default.
				UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();
				UseCategories = ((OutlookCalendarTimeline)State.EditedTimeline).UseCategories;
			}

			OnPropertyChanged("ShowConfigurationButton");
		}

		/// <summary>
		/// The check is started on the thread pool, but the work runs through the dispatcher
		/// because the bound properties belong to the UI thread.
		/// </summary>
		public override Task<bool> CanMoveToNextPage() => Task.Run(CanMoveToNextPageAction);

		bool CanMoveToNextPageAction()
		{
			//dispatcher
			return System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				// Empty or non-integer text such as "abc" is replaced by the default before
				// parsing; only the format is checked, not the range.
				if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
				{
					UpdateInterval = Local.Settings_DefaultUpdateInterval;
				}

				if (!CreateCalendarTimeline())
				{
					// Shown for any failure, including when no calendar is checked.
					ConnectionStatusVisible = true;
					return false;
				}

				return true;
			});
		}

		/// <summary>
		/// Keeps the colour a folder already has on the edited timeline, otherwise uses a fixed
		/// default. Duplicate Ids make SingleOrDefault throw, which the caller's catch turns into
		/// Error.
		/// </summary>
		private int GetColor(string folderId)
		{
			if (State.EditedTimeline != null)
			{
				var folder = ((OutlookCalendarTimeline)State.EditedTimeline).OutlookCalendars.SingleOrDefault(a => a.OutlookCalendarId == folderId);
				if (folder != null)
				{
					return folder.Color;
				}
			}

			return ColorHelper.RgbValuesToColor(255, 111, 111);
		}

		bool CreateCalendarTimeline()
		{
			try
			{
				var outlookCalendarList = OutlookCalendars
					.Where(a => a.IsChecked)
					.Select(a => new OutlookCalendar
					{
						Name = a.OutlookCalendarFolder.Name,
						OutlookCalendarId = a.OutlookCalendarFolder.Id,
						Color = GetColor(a.OutlookCalendarFolder.Id)
					}).ToList();

				// No checked calendar fails without setting Error.
				if (!outlookCalendarList.Any())
				{
					return false;
				}

				OutlookCalendarTimeline newCalendarTimeline;
				// A new timeline comes from the factory; when editing, the existing object is
				// changed in place.
				if (State.EditedTimeline == null)
				{
					newCalendarTimeline = (OutlookCalendarTimeline)timelineFactory.Create(Local.SourceTypeNames_OutlookCalendar, Local.SourceTypeNames_OutlookCalendar);
					newCalendarTimeline.SourceTypeName = Local.SourceTypeNames_OutlookCalendar;
				}
				else
				{
					newCalendarTimeline = (OutlookCalendarTimeline)State.EditedTimeline;
				}
				newCalendarTimeline.DisplayName = ((string.IsNullOrEmpty(Title)) ? Translation.Current[nameof(Local.Timeline_DefaultName)] : Title);
				// UpdateInterval was already normalised by the caller, so int.Parse only sees
				// integer text here.
				newCalendarTimeline.UpdateInterval = TimeSpan.FromSeconds(((string.IsNullOrEmpty(UpdateInterval)) ? TimelineDefaults.UpdateIntervalSeconds : int.Parse(UpdateInterval)));

				newCalendarTimeline.OutlookCalendars = outlookCalendarList;
				newCalendarTimeline.UseCategories = UseCategories;
				newCalendarTimeline.SourceAddress = "";

				// The range runs from midnight today to midnight tomorrow; at 14:30 it still
				// covers the whole day.
				var start = Clock.Now().Date;
				var end = Clock.Now().AddDays(1).Date;

				// Groups and activities are created through the entity factory for this timeline.
				// Any exception raised during the import lands in the catch below, so the timeline
				// is not added.
				OutlookCalendarImporter.GetEvents(outlookCalendarList, UseCategories, () =>
				{
					return timelineEntityFactory.Create<Group>(newCalendarTimeline);
				}, () =>
				{
					return timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Activities.Activity>(newCalendarTimeline);
				}, start, end, globalAppSettings.GetSnapshot().GetDayStartShift());

				// The same null check as above decides between adding and updating, keeping both
				// branches consistent.
				if (State.EditedTimeline == null)
				{
					State.AddTimeline(newCalendarTimeline);
				}
				else
				{
					State.UpdateTimeline(newCalendarTimeline);
				}

				return true;
			}
			catch (Exception ex)
			{
				// The exception is kept for the view, and the method falls through to return
				// false.
				Error = ex;
			}
			return false;
		}

		public override WizardModel<TimelineEditorWizardState> GetNextPage()
		{
			// No page follows; IsLastPage also reports this as the final page.
			return null;
		}

		public override bool IsLastPage => true;
	}
}
