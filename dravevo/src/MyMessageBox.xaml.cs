/*
 * A modal message window with two layouts on a tab control: text with yes/no buttons, or text with
 * a combo box of choices and OK/Cancel. The static ShowWindow methods build the window on the
 * owner's dispatcher, show it modally, and then read the result from static fields that the button
 * handlers set before closing. Because the result lives in static fields, every instance shares
 * it.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace dravevo
{
    /// <summary>
    /// Logika interakcji dla klasy MyMessageBox.xaml
    /// </summary>
    public partial class MyMessageBox : Window
    {
        /// <summary>
        /// Reset by each ShowWindow call; only the yes and OK buttons set it to true.
        /// </summary>
        private static bool isBtnOkPressed = false;
        private static int cbSelectedIndex = -1;

        public MyMessageBox(Window owner, string text, string caption)
        {
            Owner = owner;
            InitializeComponent();

            tbText1.Text = text;
            // The tab index picks the layout; Window_Loaded reads it to size the window.
            tcOption.SelectedIndex = 0;
            Title = caption;
        }

        public MyMessageBox(Window owner, string text, string caption, List<string> comboBoxItems)
        {
            Owner = owner;
            InitializeComponent();

            tbText2.Text = text;
            this.Width = 450;
            tcOption.SelectedIndex = 1;
            Title = caption;
            foreach (string item in comboBoxItems) cbAction.Items.Add(item);
            if (cbAction.Items.Count > 0) cbAction.SelectedIndex = 0;

            // Starts as 0, or -1 for an empty list; ShowWindow returns it only after OK.
            cbSelectedIndex = cbAction.SelectedIndex;
        }

        public static bool ShowWindow(Window owner, string text, string caption)
        {
            isBtnOkPressed = false;
            // Invoke runs the dialog on the owner's UI thread and waits until it closes, so the
            // flag is read only after the user has answered.
            owner.Dispatcher.Invoke(new Action(() =>
            {
                MyMessageBox mb = new MyMessageBox(owner, text, caption);
                mb.ShowDialog();
            }));
            return isBtnOkPressed;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Height grows by 15 per text line: 3 lines in the first layout give 130 + 45 = 175.
            if (tcOption.SelectedIndex == 0) this.Height = 130 + tbText1.LineCount * 15;
            else if (tcOption.SelectedIndex == 1) this.Height = 160 + tbText2.LineCount * 15;
        }

        /// <summary>
        /// Okno z tekstem i listą do wyboru
        /// </summary>
        /// <param name="owner">Okno będące właścicielem, dla którego elementy zostaną wyśwuetlone</param>
        /// <param name="text">Treść, która pojawi się na ekranie</param>
        /// <param name="caption">Tytuł okna</param>
        /// <param name="comboBoxItems">Elementy List Box (wszystkie elementy string w liście)</param>
        /// <returns>Indeks wybranego elementu gdy kliknie BtnOk, -1 w przeciwnym razie</returns>
        public static int ShowWindow(Window owner, string text, string caption, List<string> comboBoxItems)
        {
            isBtnOkPressed = false;
            owner.Dispatcher.Invoke(new Action(() =>
            {
                MyMessageBox mb = new MyMessageBox(owner, text, caption, comboBoxItems);
                mb.ShowDialog();
            }));

            // Cancel or closing the window returns -1, as does OK with an empty list.
            if (isBtnOkPressed) return cbSelectedIndex;
            else return -1;
        }

        private void btnNo_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnYes_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            isBtnOkPressed = true;
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            isBtnOkPressed = true;
            cbSelectedIndex = cbAction.SelectedIndex;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
