/*
 * Modal picker over the common events stored through an EventLogger. On load the list is filled
 * only if CheckData succeeds; otherwise the window closes at once. GetEvent wires double-click
 * selection, blocks in ShowDialog, and reports whether a non-blank text was picked with Use or a
 * double-click. Remove rewrites the stored list from the rows that remain. Add New opens a child
 * dialog and then reloads the list.
 */
using dct;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace dravevo
{
	public partial class EventLogger_CommonEvents : Window
	{
		LngDictionary dictionary = null;
		MainData mainData = null;
		EventLogger eventLogger = null;
		string jobIdentifier = "";
		string commonEventText = "";
		string server = "";
		public EventLogger_CommonEvents(LngDictionary dictionary, MainData mainData, string jobIdentifier, string server)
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
		/// This is the only place the double-click handler is attached, so a window shown any other
		/// way can pick only through Use. It returns false when the window closed without a choice,
		/// because commonEventText stays empty.
		/// </summary>
		public bool GetEvent(out string commonEventText)
		{
			lvEvents.MouseDoubleClick += LvEvents_MouseDoubleClick;
			ShowDialog();
			commonEventText = this.commonEventText;
			if (string.IsNullOrWhiteSpace(commonEventText))
				return false;
			else
				return true;
		}
		/// <summary>
		/// Does nothing if btnUse is null. Hidden, unlike Collapsed, keeps the button's layout
		/// space.
		/// </summary>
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
			if (eventLogger.TryGetCommonEvents(out List<string> commonEvents))
			{
				for (int i = 0; i < commonEvents.Count; i++)
				{
					RecentEventType recentEventType = new RecentEventType();
					recentEventType.eventText = commonEvents[i];
					lvEvents.Items.Add(recentEventType);
				}
			}
		}

		/// <summary>
		/// Row model for the list view. Only eventText is set in this window.
		/// </summary>
		private class RecentEventType
		{
			public string firstLetter { get; set; }
			public string eventText { get; set; }
		}

		private void btnRemove_Click(object sender, RoutedEventArgs e)
		{
			// Removes selected rows one at a time until none is selected, so multi-selection
			// works. The remaining rows, in displayed order, become the new stored list.
			while (lvEvents.SelectedIndex != -1)
			{
				lvEvents.Items.Remove(lvEvents.SelectedItem);
			}
			List<string> commonEvents = new List<string>();
			foreach (object item in lvEvents.Items)
			{
				RecentEventType recentEventType = item as RecentEventType;
				commonEvents.Add(recentEventType.eventText);
			}
			eventLogger.WriteCommonEvents(commonEvents);
			btnRemove.IsEnabled = false;
			btnUse.IsEnabled = false;
			RefreshListView();
		}

		private void btnUse_Click(object sender, RoutedEventArgs e)
		{
			if (lvEvents.SelectedIndex != -1)
			{
				RecentEventType recentEventType = lvEvents.SelectedItem as RecentEventType;
				commonEventText = recentEventType.eventText;
				Close();
			}
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void lvEvents_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (btnRemove != null)
				btnRemove.IsEnabled = true;
			if (btnUse != null)
				btnUse.IsEnabled = true;
		}

		/// <summary>
		/// Only a left double-click with a row selected picks that row. A double-click with nothing
		/// selected returns at once.
		/// </summary>
		private void LvEvents_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (lvEvents.SelectedIndex == -1) return;
			if (e.ChangedButton == MouseButton.Left)
			{
				if (lvEvents.SelectedIndex != -1)
				{
					RecentEventType recentEventType = lvEvents.SelectedItem as RecentEventType;
					commonEventText = recentEventType.eventText;
					Close();
				}
				return;
			}
		}

		private void btnAddNew_Click(object sender, RoutedEventArgs e)
		{
			EventLogger_AddEventToCommon eventLogger_AddEventToCommon = new EventLogger_AddEventToCommon(dictionary, mainData, jobIdentifier, server);
			eventLogger_AddEventToCommon.Owner = this;
			eventLogger_AddEventToCommon.ShowDialog();
			RefreshListView();
		}

		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (lvEvents == null)
				return;
			// Keeps the event column 50 units narrower than the window. The null check skips size
			// changes raised before the list exists.
			clEvent.Width = this.ActualWidth - 50;
		}
	}
}
