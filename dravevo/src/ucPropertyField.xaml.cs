/*
 * A WPF user control that edits one named property, either as free text with an optional drop-down
 * of items or as a date-time picker. The constructor runs the property name through
 * SpecialBookmarks to set PropertyKey and decide whether the field holds a date, and the Loaded
 * handler then shows the matching editor. PropertyValue reads and writes whichever editor is
 * active, converting dates to and from the SQL text format used by DateTimeFunction. IsChanged
 * compares that value with PreviousPropertyValue, which callers set. Picking an item or leaving
 * the text box of a catalog field raises catalogPropertyChanged, and picker edits raise
 * dateTimeChanged.
 */
using dct;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace dravevo
{
    /// <summary>
    /// Логика взаимодействия для ucPropertyField.xaml
    /// </summary>
    public partial class ucPropertyField : UserControl
    {
        public int PropertyID { get; set; }
        public string PropertyKey { get; set; }
        /// <summary>
        /// Recomputed on every read by comparing PropertyValue with PreviousPropertyValue as
        /// strings; the setter ignores assigned values.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                if (PreviousPropertyValue != PropertyValue)
                    return true;
                else
                    return false;
            }
            set { } 
        }
        public bool IsInternal { get; set; }
        public string PropertyName
        {
            get { return _propertyName; }
            private set { _propertyName = value; }
        }

        public string DefaultText { get; set; }
        public string PropertyValue
        {
            get
            {
                // In date mode an empty picker reads as "", so it compares equal to a
                // PreviousPropertyValue of "".
                if (!isDateTime) return this.tbText.Text; else
                {
                    if (dtpDateTime.Value.HasValue)
                    {
                        DateTime dateTime = dtpDateTime.Value.Value;
                        return DateTimeFunction.ConvertToSqlFormat(dateTime);
                    }
                    else
                        return "";
                }
            }
            set
            {
                if (!isDateTime) this.tbText.Text = value; else
                {
                    DateTime dateTime;
                    // If the text does not parse, the picker keeps its current value, but isLoaded
                    // is still set below.
                    if (DateTimeFunction.ParseFromSQLFormat(value, out dateTime))
                    {
                        dtpDateTime.Value = dateTime;
                    }
                    else { }
                    // Setting this flag lets later picker edits raise dateTimeChanged, so values
                    // pushed in by code before the first PropertyValue assignment do not raise it.
                    isLoaded = true;
                }
            }
        }
        public string PreviousPropertyValue { get; set; }
        public List<string> Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
                // A null or empty list is still stored but leaves the combo box as it was, so one
                // already shown stays visible with its old items.
                if (items != null && items.Count > 0)
                {
                    CbItems.Visibility = Visibility.Visible;
                    CbItems.ItemsSource = items;
                }
            }
        }

        public int SelectedIndex
        {
            get => CbItems.SelectedIndex;
        }
        public Xceed.Wpf.Toolkit.DateTimePicker DtpDateTime
        {
            get { return dtpDateTime; }
            set { dtpDateTime = value; }
        }
        public bool PropertyFromFile { get; set; }
        public bool PropertyFromDatabase { get; set; }
        public bool PropertyFromTemplate { get; set; }
        public bool PropertyFromCatalog { get; set; }
        public bool PropertyFromJobsPlanner { get; set; }

        public delegate void DateTimeChanged(ucPropertyField sender);
        public event DateTimeChanged dateTimeChanged;

        public delegate void CatalogPropertyChanged(ucPropertyField sender);
        public event CatalogPropertyChanged catalogPropertyChanged;

        private LngDictionary dictionary = null;
        private bool isDateTime = false;
        private bool isLoaded = false;
        private List<string> items = new List<string>();
        private string _propertyName = "";

        /// <summary>
        /// isDateTime is decided here, before InitializeComponent, because UserControl_Loaded reads
        /// it to choose between the text grid and the date picker.
        /// </summary>
        public ucPropertyField(LngDictionary dictionary, string propertyName, int propertyId)
        {
            this.dictionary = dictionary;
            PropertyName = propertyName;
            PropertyID = propertyId;
            SpecialBookmarks specialBookmarks = new SpecialBookmarks(dictionary);
            if (specialBookmarks.TryParse(propertyName, out SpecialBookmarks.SpecialBookmarkType mark))
            {
                PropertyKey = mark.Function.Key;
                if (mark.Function.IsDateTime)
                {
                    isDateTime = true;
                }
            }
            InitializeComponent();
            // Named elements such as tbBookmarkName exist only after InitializeComponent has run.
            tbBookmarkName.Text = PropertyName;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (isDateTime)
            {
                GdText.Visibility = Visibility.Collapsed;
                spDateTimePicker.Visibility = Visibility.Visible;
            }
            dateTimeChanged += new DateTimeChanged(ucBookmarkField_dateTimeChanged);
        }

        private void ucBookmarkField_dateTimeChanged(ucPropertyField sender) { }

        /// <summary>
        /// The getter reports only the text box state; the setter enables or disables the text box
        /// and the combo box together, and the date picker is not affected.
        /// </summary>
        public bool CanEdit 
        {
            get { return this.tbText.IsEnabled; }
            set 
            {
                this.tbText.IsEnabled = value;
                this.CbItems.IsEnabled = value;
            }
        }

        /// <summary>
        /// Acts only when DefaultText parses in the SQL date format; blank or unparseable text
        /// leaves the value unchanged.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(DefaultText))
            {
                DateTime dateTime;
                if (DateTimeFunction.ParseFromSQLFormat(DefaultText, out dateTime))
                {
                    // A parsed date other than default(DateTime) is copied as is; one equal to
                    // default(DateTime) becomes the current time.
                    if (dateTime != default) PropertyValue = DefaultText;
                    else PropertyValue = DateTimeFunction.ConvertToSqlFormat(DateTime.Now);
                }
                
            }
        }

        private void dtpDateTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Without this check, setting the picker while the control is being filled would
            // already raise dateTimeChanged.
            if (isLoaded)
            {
                dateTimeChanged?.Invoke(this);
            }
        }

        private void CbItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the selection is cleared, SelectedItem is null, and null is assigned to
            // PropertyValue.
            this.PropertyValue = (string)this.CbItems.SelectedItem;
            // Raised on every selection change, whether or not PropertyFromCatalog is set.
            catalogPropertyChanged?.Invoke(this);
        }

        private void tbText_LostFocus(object sender, RoutedEventArgs e)
        {
            // For catalog fields, typed text is reported only when the box loses focus, not on
            // each keystroke.
            if (PropertyFromCatalog) catalogPropertyChanged?.Invoke(this);
        }
    }
}
