/*
 * A user control whose Text property reads and writes its inner tbBox directly.
 */
using System.Windows;
using System.Windows.Controls;

namespace dravevo
{
	public partial class TextBoxWithButton : UserControl
	{
		public TextBoxWithButton()
		{
			InitializeComponent();
		}

		public string Text 
		{
			get { return tbBox.Text; }
			set 
			{ 
				tbBox.Text = value;
			}
		}
	}
}
