/*
 * Viewer and editor of a job's saved events, loaded through an EventLogger; the window closes on
 * load if CheckData fails. After a successful load, a one-second DispatcherTimer rereads the saved
 * events. The rows are rebuilt only when the events differ from what is shown, so an unchanged
 * list keeps its selection between ticks. The timer stops when the window closes. Edit and Remove
 * are enabled only on the primary server with a row selected, and Remove refuses read-only events.
 */
using dct;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace dravevo
{
	public partial class EventLogger_ShowList : Window
	{
		LngDictionary dictionary = null;
		MainData mainData = null;
		EventLogger eventLogger = null;
		string jobIdentifier = "";
		string server = "";
		/// <summary>
		/// Created with the window but started only in Window_Loaded, after CheckData succeeds.
		/// </summary>
		System.Windows.Threading.DispatcherTimer timer1 = new System.Windows.Threading.DispatcherTimer();

		public EventLogger_ShowList(LngDictionary dictionary, MainData mainData, string jobIdentifier, string server)
		{
			InitializeComponent();
			this.dictionary = dictionary;
			this.Resources = dictionary.SetLanguage();
			this.mainData = mainData;
			eventLogger = new EventLogger(jobIdentifier, mainData, server);
			this.jobIdentifier = jobIdentifier;
			this.server = server;
		}
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (!eventLogger.CheckData())
			{
				Close();
			}
			else
			{
                RefreshListView();
				EnableDisableButtons();
				timer1.Tick += new EventHandler(timer1_Timer);
				timer1.Interval = TimeSpan.FromSeconds(1);
				timer1.Start();
				// Stopping on Closed ends the ticks that would otherwise keep rereading events for
				// a closed window.
				Closed += (s, args) => timer1.Stop();
			}
		}
		private void timer1_Timer(object sender, EventArgs e)
		{
			RefreshListView();
		}
		private void RefreshListView() { RefreshListView(true); }
		/// <summary>
		/// With compare true, the rows are replaced only when the saved events differ from the
		/// displayed ones; false always rebuilds them. If the events cannot be read, the list is
		/// emptied.
		/// </summary>
		private void RefreshListView(bool compare)
		{
			if (eventLogger == null)
				return;
			if (lvEvents == null)
				return;

			if (eventLogger.TryGetSavedEvents(out List<EventLogger.EventType> events))
			{
				if (!CompareWithEventList(events)|| !compare)
				{
					lvEvents.Items.Clear();
					foreach (EventLogger.EventType e in events)
						lvEvents.Items.Add(e);
				}
			}
			else
				lvEvents.Items.Clear();
		}
		/// <summary>
		/// Returns true only when both lists are non-empty, equal in length, and match item by item
		/// on Datetime, Text and eventNumber. An empty side counts as different, so an empty result
		/// is cleared and refilled on every tick.
		/// </summary>
		private bool CompareWithEventList(List<EventLogger.EventType> eventList)
		{
			if (lvEvents == null) return false;
			else if (lvEvents.Items == null) return false;
			else if (lvEvents.Items.Count == 0) return false;
			else if (eventList == null) return false;
			else if (eventList.Count == 0) return false;
			else if (lvEvents.Items.Count != eventList.Count) return false;
			
			for (int i = 0; i < lvEvents.Items.Count; i++)
            {
				EventLogger.EventType ev = lvEvents.Items[i] as EventLogger.EventType;
				if (eventList[i].Datetime != ev.Datetime) return false;
				if (eventList[i].Text != ev.Text) return false;
				if (eventList[i].eventNumber != ev.eventNumber) return false;
			}
			return true;
		}

		private void lvEvents_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			EnableDisableButtons();
		}

		private void btnRemove_Click(object sender, RoutedEventArgs e)
		{
			if (lvEvents.SelectedIndex != -1)
			{
				EventLogger.EventType eventType = lvEvents.SelectedItem as EventLogger.EventType;
				if (eventType.IsReadOnly)
				{
					MessageBox.Show(dictionary.Translate("CannotEditOrRemoveReadOnlyEvents"), dictionary.Translate("Error"));
				}
				else
				{
					// Deletes from the store and from the rows only after the user confirms. The
					// refresh that follows rereads the store in either case.
					if (MyMessageBox.ShowWindow(this, dictionary.Translate("DoYouWantToRemoveEvent?"), dictionary.Translate("Warning")))
					{
						eventLogger.DeleteEvent(eventType);
						lvEvents.Items.Remove(eventType);
					}
				}
			}
			EnableDisableButtons();
			RefreshListView();
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (lvEvents == null)
				return;
			if (clEvent == null)
				return;
			// Keeps the event column 250 units narrower than the window.
			clEvent.Width = this.ActualWidth - 250;
		}

		private void btnEdit_Click(object sender, RoutedEventArgs e)
		{
			if (lvEvents.SelectedIndex == -1)
				return;
            EventLogger.EventType eventType = lvEvents.SelectedItem as EventLogger.EventType;
			// Passes the selected event's time and text to the editor and hides the editor's
			// saved-events button. The rows are then rebuilt without comparing.
			EventLogger_AddEvent eventLogger_AddEvent = new EventLogger_AddEvent(dictionary, mainData, jobIdentifier, eventType.Datetime, eventType.Text, server);
			eventLogger_AddEvent.ShowButtonSavedEvents = false;
			eventLogger_AddEvent.EditEvent(eventType);
			RefreshListView(false);
			EnableDisableButtons();
		}

		private void EnableDisableButtons()
		{
			// Any role other than PrimaryServer keeps both buttons disabled whatever is selected.
			if (mainData.roleInSystem == RoleInSystem.PrimaryServer)
			{
				if (lvEvents != null)
				{
					if (lvEvents.SelectedIndex != -1)
					{
						btnEdit.IsEnabled = true;
						btnRemove.IsEnabled = true;
					}
					else
					{
						btnEdit.IsEnabled = false;
						btnRemove.IsEnabled = false;
					}
				}
			}
			else
			{
				btnEdit.IsEnabled = false;
				btnRemove.IsEnabled = false;
			}
		}

		private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
			RefreshListView();
        }
    }
}
