/*
 * Asks for a job name in a modal dialog and returns it from ShowWindow. The field starts with a
 * default, either "Job " plus the given time or the old name. Enter or the save button returns the
 * typed text, while closing the dialog any other way returns the default.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace dravevo
{
	/// <summary>
	/// Interaction logic for jobname.xaml
	/// </summary>
	public partial class JobName : Window
	{
		private bool saved = false;
		private string defaultName = "";
		private string jobName = "";

		public JobName(DateTime dateTime)
		{
			InitializeComponent();
			defaultName = "Job " + dateTime.ToString();
		}

		public JobName(string oldName)
		{
			InitializeComponent();
			defaultName = oldName;
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (!saved)
			{
				jobName = defaultName;
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			tbJobName.Text = defaultName;
			tbJobName.Focus();
			tbJobName.SelectionStart = tbJobName.Text.Length;
			saved = false;
		}

		public string ShowWindow()
		{
			// display dialog
			this.ShowDialog();

			return jobName;
		}

		private void tbJobName_KeyDown(object sender, KeyEventArgs e)
		{
			// From 100 characters on, the key is marked handled; Enter is still checked below and
			// saves.
			if (!(tbJobName.Text.Length < 100))
				e.Handled = true;
			if (e.Key == Key.Return)
			{
				jobName = tbJobName.Text;
				saved = true;
				this.Close();
			}
		}

		private void btnDefault_Click(object sender, RoutedEventArgs e)
		{
			tbJobName.Text = defaultName;
		}

		private void btnSaveAndExit_Click(object sender, RoutedEventArgs e)
		{
			jobName = tbJobName.Text;
			saved = true;
			this.Close();
		}
	}
}
