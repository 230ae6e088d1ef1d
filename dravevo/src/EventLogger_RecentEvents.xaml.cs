/*
 * Modal list of the recent events kept through an EventLogger, shown newest first. The window
 * closes itself on load if CheckData fails. GetEvent makes the Use button visible, wires
 * double-click, blocks in ShowDialog and returns the chosen text, or false when nothing non-blank
 * was chosen. Remove writes the remaining rows back in stored order. Add New opens the add dialog
 * and then reloads the list.
 */
using dct;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace dravevo
{
	public partial class EventLogger_RecentEvents : Window
	{
		LngDictionary dictionary = null;
		MainData mainData = null;
		EventLogger eventLogger = null;
		string jobIdentifier = "";
		string recentEventText = "";
		string server = "";
		public EventLogger_RecentEvents(LngDictionary dictionary, MainData mainData, string jobIdentifier, string server)
		{
			InitializeComponent();
			Resources = dictionary.SetLanguage();
			this.dictionary = dictionary;
			this.mainData = mainData;
			this.jobIdentifier = jobIdentifier;
			this.server = server;
			eventLogger = new EventLogger(jobIdentifier, mainData, server);
		}
		/// <summary>
		/// This is the only place the double-click handler is attached. A window shown some other
		/// way supports only the buttons.
		/// </summary>
		public bool GetEvent(out string recentEventText)
		{
			lvEvents.MouseDoubleClick += LvEvents_MouseDoubleClick;
			btnUse.Visibility = Visibility.Visible;
			ShowDialog();
			recentEventText = this.recentEventText;
			if (string.IsNullOrWhiteSpace(recentEventText))
				return false;
			else
				return true;
		}
		public bool ShowButtonUse
		{
			set
			{
				if (btnUse != null)
				{
					if (value)
						btnUse.Visibility = Visibility.Visible;
					else
						btnUse.Visibility = Visibility.Hidden;
				}
			}
		}
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (!eventLogger.CheckData())
			{
				Close();
			}
			else
				RefreshListView();
		}

		private void RefreshListView()
		{
			if (lvEvents == null)
				return;
			lvEvents.Items.Clear();
			if (eventLogger.TryGetRecentEvents(false, out List<string> recentEvents))
			{
				// Iterating from the last index reverses the stored order, so stored [a, b, c] is
				// displayed as c, b, a.
				for (int i = recentEvents.Count - 1; i >= 0; i--)
				{
					RecentEventType recentEventType = new RecentEventType();
					recentEventType.eventText = recentEvents[i];
					lvEvents.Items.Add(recentEventType);
				}
			}
		}

		private class RecentEventType
		{
			public string firstLetter { get; set; }
			public string eventText { get; set; }
		}

		private void btnRemove_Click(object sender, RoutedEventArgs e)
		{
			// Drains every selected row, including multiple selections, before the remaining rows
			// are collected.
			while (lvEvents.SelectedIndex != -1)
			{
				lvEvents.Items.Remove(lvEvents.SelectedItem);
			}
			// The list shows the newest first; the file keeps the oldest first.
			List<string> eventList = new List<string>();
			foreach (object item in lvEvents.Items)
			{
				RecentEventType recentEventType = item as RecentEventType;
				// Inserting each row at index 0 undoes the display reversal, so displayed rows c,
				// a are written as [a, c].
				eventList.Insert(0, recentEventType.eventText);
			}
			eventLogger.WriteRecentEvents(eventList);
			RefreshListView();
		}

		private void btnUse_Click(object sender, RoutedEventArgs e)
		{
			if (lvEvents.SelectedIndex != -1)
			{
				RecentEventType recentEventType = lvEvents.SelectedItem as RecentEventType;
				recentEventText = recentEventType.eventText;
				Close();
			}
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Enables Use on any selection change. Nothing in this window disables it again.
		/// </summary>
		private void lvEvents_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (btnUse != null)
				btnUse.IsEnabled = true;
		}

		private void LvEvents_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Only a left double-click with a row selected picks that row and closes the window.
			if (lvEvents.SelectedIndex == -1) return;
			if (e.ChangedButton== MouseButton.Left)
			{
				if (lvEvents.SelectedIndex != -1)
				{
					RecentEventType recentEventType = lvEvents.SelectedItem as RecentEventType;
					recentEventText = recentEventType.eventText;
					Close();
				}
				return;
			}
		}

		private void btnAddNew_Click(object sender, RoutedEventArgs e)
		{
			EventLogger_AddEventToRecent eventLogger_AddEventToRecent = new EventLogger_AddEventToRecent(dictionary, mainData, jobIdentifier, server);
			eventLogger_AddEventToRecent.Owner = this;
			eventLogger_AddEventToRecent.ShowDialog();
			RefreshListView();
		}

		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (lvEvents == null)
				return;
			// Keeps the event column 50 units narrower than the window.
			clEvent.Width = this.ActualWidth - 50;
		}
	}
}
