/*
 * A modal dialog that creates a new logged event for a job, or edits an existing one, through an
 * EventLogger. Every constructor funnels into EventLogger_AddEventInit. It starts a one-second
 * timer that keeps the second date picker on the current time, builds the logger and fills a panel
 * of preset buttons from the common-events file. AddEvent or EditEvent sets the mode and shows the
 * dialog. SaveEvent, reached from Save or from a preset button, takes the time from one of the two
 * pickers, saves or updates the event, records its text as recent and closes the window. The done
 * flag returned to the caller is true only when the save or update reports success.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Controls;

namespace dravevo
{
	public partial class EventLogger_AddEvent : Window
	{
		/// <summary>
		/// Decides whether SaveEvent creates a new event or modifies eventToEdit.
		/// </summary>
		private enum Mode { Add, Edit };

		private dct.LngDictionary dictionary = null;
		private MainData mainData = null;
		private EventLogger eventLogger = null;
		private string jobIdentifier = "";
		private string server = "";

		private bool done = false;
		private Mode mode = Mode.Add;
		/// <summary>
		/// Set only by EditEvent; in Add mode it stays null and is never touched.
		/// </summary>
		private EventLogger.EventType eventToEdit = null;
		
		/// <summary>
		/// Ticks once a second to keep dtpDateTime2 on the current time for the current-time
		/// option.
		/// </summary>
		DispatcherTimer timer1 = new DispatcherTimer();

		public EventLogger_AddEvent(dct.LngDictionary dictionary, MainData mainData, string jobIdentifier, string server)
		{
			InitializeComponent();
			// With no time given, the event time defaults to the moment the dialog is built.
			EventLogger_AddEventInit(dictionary, mainData, jobIdentifier, DateTime.Now, "", server);
		}

		public EventLogger_AddEvent(dct.LngDictionary dictionary, MainData mainData, string jobIdentifier, DateTime eventDateTime, string server)
		{
			InitializeComponent();
			EventLogger_AddEventInit(dictionary, mainData, jobIdentifier, eventDateTime, "", server);
		}

		public EventLogger_AddEvent(dct.LngDictionary dictionary, MainData mainData, string jobIdentifier, DateTime eventDateTime, string eventText, string server)
		{
			InitializeComponent();
			EventLogger_AddEventInit(dictionary, mainData, jobIdentifier, eventDateTime, eventText, server);
		}

		/// <summary>
		/// Setter-only; it does nothing if called before the controls exist. Hidden keeps the
		/// button's layout space rather than collapsing it.
		/// </summary>
		public bool ShowButtonRecentEvents
        {
			set
            {
				if (btnRecentEvents != null)
				{
					if (value) btnRecentEvents.Visibility = Visibility.Visible; else btnRecentEvents.Visibility = Visibility.Hidden;
				}
            }
        }

		public bool ShowButtonSavedEvents
		{
			set
			{
				if (btnRecentEvents != null)
				{
					if (value) btnSavedEvents.Visibility = Visibility.Visible; else btnSavedEvents.Visibility = Visibility.Hidden;
				}
			}
		}


		public bool AddEvent()
		{
			mode = Mode.Add;
			ShowDialog();
			return done;
		}

		/// <summary>
		/// The date and text controls are filled by the constructor, not from eventToEdit, so the
		/// caller must pass the event's time and text when constructing the dialog for editing.
		/// </summary>
		public bool EditEvent(EventLogger.EventType eventToEdit)
		{
			this.Title = dictionary.Translate("EditEvent");
			this.eventToEdit = eventToEdit;
			mode = Mode.Edit;
			ShowDialog();
			return done;
		}

		public void EventLogger_AddEventInit(dct.LngDictionary dictionary, MainData mainData, string jobIdentifier, DateTime eventDateTime, string eventText, string server)
		{
			timer1.Tick += new EventHandler(timer1_Timer);
			timer1.Interval = TimeSpan.FromSeconds(1);
			timer1.Start();
			// Stopping and unhooking the timer on close prevents further ticks from writing to a
			// closed window.
			this.Closed += (s, e) => { timer1.Stop(); timer1.Tick -= timer1_Timer; };

			this.Resources = dictionary.SetLanguage();
			this.dictionary = dictionary;
			this.mainData = mainData;
			this.jobIdentifier = jobIdentifier;
			this.eventLogger = new EventLogger(jobIdentifier, mainData, server);
			this.server = server;

			dtpDateTime.Value = eventDateTime;
			dtpDateTime2.Value = DateTime.Now;
			// When no text is given, the translated placeholder is shown; tbEventText_GotFocus
			// clears it on focus.
			if (!string.IsNullOrWhiteSpace(eventText)) tbEventText.Text = eventText; else tbEventText.Text = dictionary.Translate("NewEventOrComment");

			LoadButtons();
		}

		private void LoadButtons()
        {
			if (eventLogger == null) return;

			// On first use, three placeholder entries are written so the preset panel is not
			// empty.
			if (!System.IO.File.Exists(eventLogger.CommonEventsFilepath))
			{
				System.Collections.Generic.List<string> commonEvents = new System.Collections.Generic.List<string> { "Custom event 1", "Custom event 2", "Custom event 3" };
				eventLogger.WriteCommonEvents(commonEvents);
			}

			wpButtons.Children.Clear();
			if (eventLogger.TryGetCommonEvents(out System.Collections.Generic.List<string> commonEvents1))
            {
				foreach (string commonEvent in commonEvents1)
                {
					wpButtons.Children.Add(createCustomEventButton(commonEvent));
				}
            }

			if (wpButtons.Children.Count > 0)
			{				
				// Three buttons fit per row, so this is a ceiling division capped at 10 rows. Each
				// row adds 46 pixels: a 40-pixel button plus 3-pixel margins above and below. For
				// example, 7 buttons give (6 / 3) + 1 = 3 rows and a height of 250 + 138 = 388.
				int rows = (wpButtons.Children.Count - 1) / 3 + 1;
				if (rows > 10)
				{
					rows = 10;
				}
				this.Height = 250 + rows * (40 + 6);
			}
			else this.Height = 290;
		}

		private Button createCustomEventButton(string text)
        {
			TextBlock tb = new TextBlock
			{
				TextWrapping = TextWrapping.Wrap,
				TextAlignment = TextAlignment.Center,
				Text = text
			};

			Button btn = new Button
			{
				Margin = new Thickness(3),
				Width = 160,
				Height = 40,
				Content = tb
			};
			btn.Click += Btn_Click;
			return btn;
		}

		/// <summary>
		/// Relies on Content being the TextBlock created by createCustomEventButton.
		/// </summary>
		private string GetCustomEventText(Button btn)
        {
			TextBlock textBlock = btn.Content as TextBlock;
			return textBlock.Text;
        }

		/// <summary>
		/// A preset click saves at once with the preset text, without waiting for Save.
		/// </summary>
		private void Btn_Click(object sender, RoutedEventArgs e)
		{
			tbEventText.Text = GetCustomEventText(sender as Button);
			SaveEvent();
		}

		private void timer1_Timer(object sender, EventArgs e)
		{
			dtpDateTime2.Value = DateTime.Now;
		}


		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// If the logger's data check fails, the window closes during load, so done stays
			// false.
			if (!eventLogger.CheckData())
			{
				Close();
			}
		}

		private void btnSave_Click(object sender, RoutedEventArgs e)
		{
			SaveEvent();
		}

		private void SaveEvent()
		{ 
			if (!dtpDateTime.Value.HasValue) return;
			if (string.IsNullOrWhiteSpace(tbEventText.Text)) return;

			// Removes only one trailing line break, and takes off two characters for
			// Environment.NewLine, which is "\r\n" on Windows.
			if (tbEventText.Text.EndsWith(System.Environment.NewLine)) tbEventText.Text = tbEventText.Text.Remove(tbEventText.Text.Length - 2);
			if (string.IsNullOrWhiteSpace(tbEventText.Text)) return;

			DateTime dateTime = dtpDateTime.Value.Value;
			// With the current-time option checked, the time comes from the timer-updated picker
			// instead of the chosen one.
			if (rbCurrentTime.IsChecked.GetValueOrDefault()) dateTime = dtpDateTime2.Value.Value;
			
			if (mode == Mode.Add)
			{
				EventLogger.EventType newEvent = new EventLogger.EventType()
				{
					Datetime = dateTime,
					Text = tbEventText.Text,
					SenderName = "DMS",
					SenderUID = Globals.GetSenderUID(mainData)
				};

				// The text is added to recent events whether or not the save succeeds; only done
				// depends on the result.
				if (eventLogger.SaveEvent(newEvent, false, null)) done = true;
				eventLogger.AddEventToRecentEvents(newEvent.Text);
			}
			else
			{
				eventToEdit.Datetime = dateTime;
				eventToEdit.Text = tbEventText.Text;
				
				if (eventLogger.UpdateEvent(eventToEdit)) done = true;
				eventLogger.AddEventToRecentEvents(eventToEdit.Text);
			}

			Close();
		}

		private void tbEventText_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Keeps the text at 100 characters or fewer even when it is pasted or set from code.
			if (tbEventText.Text.Length > 100) tbEventText.Text = tbEventText.Text.Remove(100);
		}

		private void btnCommonEvents_Click(object sender, RoutedEventArgs e)
		{
			EventLogger_CommonEvents wnd = new EventLogger_CommonEvents(dictionary, mainData, jobIdentifier, server);
			wnd.Owner = this;
			string eventText = "";
			if (wnd.GetEvent(out eventText)) tbEventText.Text = eventText;
			// The buttons are rebuilt because the common-events window may have changed the list.
			LoadButtons();
		}

		private void btnRecentEvents_Click(object sender, RoutedEventArgs e)
		{
			EventLogger_RecentEvents wnd = new EventLogger_RecentEvents(dictionary, mainData, jobIdentifier, server);
			wnd.Owner = this;
			string eventText = "";
			if (wnd.GetEvent(out eventText)) tbEventText.Text = eventText;
		}

		private void btnSavedEvents_Click(object sender, RoutedEventArgs e)
		{
			EventLogger_ShowList wnd = new EventLogger_ShowList(dictionary, mainData, jobIdentifier, server);
			wnd.Owner = this;
			wnd.ShowDialog();
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

        private void tbEventText_PreviewKeyUp(object sender, KeyEventArgs e)
        {
			if (tbEventText.Text.Length > 100) 
			{
				tbEventText.Text = tbEventText.Text.Remove(100);
				// After cutting, the caret moves to the end, since replacing Text would otherwise
				// reset it.
				tbEventText.CaretIndex = tbEventText.Text.Length;
			}
		}

        private void tbEventText_KeyUp(object sender, KeyEventArgs e)
        {
			if (!string.IsNullOrWhiteSpace(tbEventText.Text))
			{

			}
        }

        private void tbEventText_GotFocus(object sender, RoutedEventArgs e)
        {
			// Clears the box only when it still holds the exact translated placeholder, so real
			// text is kept.
			if (tbEventText.Text == dictionary.Translate("NewEventOrComment")) tbEventText.Text = "";
		}
    }
}
