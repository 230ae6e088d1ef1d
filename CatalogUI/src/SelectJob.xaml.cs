/*
 * Shows a modal WPF dialog where the user picks a job planner entry and, when asked, a crew and a
 * stage. The client, fleet and pad combo boxes come from the local catalog, and each list starts
 * with "-", which means no filter. Every load or filter change rebuilds the planner list, newest
 * first. Choosing a planner entry fills the stage list and, when readJobList is set, fetches that
 * entry's jobs once through the API client. The caller creates the dialog and then calls
 * ShowWindow, which returns true only after the OK handler passes CheckData and copies the
 * selections into fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using catalog;
using catalog.dto;
using dct;
using dravevo;

namespace CatalogUI
{
    /// <summary>
    /// Interaction logic for SelectJob.xaml
    /// </summary>
    public partial class SelectJob : Window
    {
        private MainData mainData;
        private LngDictionary dictionary;
        private bool done = false;
        private Catalog catalog = new Catalog(Constants.DMS_MAIN_FOLDER);
        private CatalogApiClient catalogApiClient = new CatalogApiClient();
		/// <summary>
		/// The XAML binds to this instance through DataContext. It is cleared and refilled, never
		/// replaced, so the binding keeps following the same collection.
		/// </summary>
		public ObservableCollection<JobPlannerItem> JobPlannerItems { get; set; } = 
            new ObservableCollection<JobPlannerItem>();
		/// <summary>
		/// ShowWindow returns these starting values unless the OK handler or the file check in
		/// CheckData assigns them first.
		/// </summary>
		private JobPlannerItem selectedJob = null;
		private string selectedCrew = "";
		private int selectedStage = -1;
		private bool readJobList = true;
        private bool showCrewAndStage = true;
        private bool fileRequired = false;

        public SelectJob(MainData mainData, LngDictionary dictionary, bool readJobList = true, bool showCrewAndStage = true, bool fileRequired = false)
		{
            this.mainData = mainData;
			this.dictionary = dictionary;
            this.readJobList = readJobList;
            this.showCrewAndStage = showCrewAndStage;
            this.fileRequired = fileRequired;
            InitializeComponent();
            DataContext = this;
            // Hidden, unlike Collapsed, keeps the panel's layout space reserved while the crew and
            // stage controls are not shown.
            if (!showCrewAndStage)
                SpOtherSettings.Visibility = Visibility.Hidden;
        }

		public bool ShowWindow(
			out JobPlannerItem job,
			out string crew,
			out int stage)
		{
			// The DialogResult is true only when btnOK_Click passed validation. Closing the window
			// or pressing the close button gives false or null, and both count as false.
			bool? result = ShowDialog();
			job = selectedJob;
			crew = selectedCrew;
			stage = selectedStage;
			return result.HasValue && result.Value;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadAll();
        }

        /// <summary>
        /// Each loader ends by calling LoadJobPlannerItems, so the planner list is rebuilt once per
        /// loader. Crews come last and get no "-" entry because they are not a filter.
        /// </summary>
        private void LoadAll()
        {
            LoadClients();
            LoadFleets();
            LoadPads();
            LoadCrews();
		}

        private void LoadClients()
        {
            // Reading .Result blocks the UI thread until the catalog read finishes.
            List<string> clients = catalog.GetItemsShortAsync("Clients").Result;
            InsertItem(0, "-", ref clients);
            CbClients.ItemsSource = clients;
            if (CbClients.Items.Count > 0)
                CbClients.SelectedIndex = 0;
            LoadJobPlannerItems();
        }

        /// <summary>
        /// A position past the end appends the item. For example, an empty catalog list with
        /// position 0 becomes ["-"], so the filter box always has at least the no-filter entry.
        /// </summary>
        private void InsertItem(int position, string item, ref List<string> list)
        {
            if (position < list.Count)
                list.Insert(position, item);
            else
                list.Add(item);
        }

        private void LoadFleets()
		{
			List<string> fleets = catalog.GetItemsShortAsync("Fleets").Result;
            InsertItem(0, "-", ref fleets);
			CbFleets.ItemsSource = fleets;
			if (CbFleets.Items.Count > 0)
                CbFleets.SelectedIndex = 0;
            LoadJobPlannerItems();
        }

	    private void LoadPads()
		{
			List<string> pads = catalog.GetItemsShortAsync("Pads").Result;
            InsertItem(0, "-", ref pads);
			CbPads.ItemsSource = pads;
			if (CbPads.Items.Count > 0)
                CbPads.SelectedIndex = 0;
            LoadJobPlannerItems();
        }

		private void LoadCrews()
		{
			List<string> crews = catalog.GetItemsShortAsync("Crews").Result;
			CbCrews.ItemsSource = crews;
            LoadJobPlannerItems();
		}

		private void CbClients_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			LoadJobPlannerItems();
		}

		private void CbFleets_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			LoadJobPlannerItems();
		}

		private void CbPads_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            LoadJobPlannerItems();
        }

		/// <summary>
		/// Stages are cleared first so that a stage from an earlier planner selection is never left
		/// next to a new list. A filter value is set only when its box holds a real name. For
		/// example, client "ClientA" with fleet "-" filters by client alone.
		/// </summary>
		private void LoadJobPlannerItems()
		{
			CbStages.ItemsSource = null;
            CbStages.SelectedItem = null;
            JobFilter filter = new JobFilter();
            if (CbClients.SelectedItem != null && ((string)CbClients.SelectedItem != "-"))
                filter.ClientName = (string)CbClients.SelectedItem;
            if (CbFleets.SelectedItem != null && ((string)CbFleets.SelectedItem != "-"))
                filter.FleetName = (string)CbFleets.SelectedItem;
            if (CbPads.SelectedItem != null && ((string)CbPads.SelectedItem != "-"))
                filter.PadName = (string)CbPads.SelectedItem;
            List<JobPlannerItem> jobPlannerList = catalog.GetJobPlannerList(filter).Result;
			// The comparer compares y with x, so the order is descending by Date and the newest
			// entry comes first.
			jobPlannerList.Sort((x, y) => y.Date.CompareTo(x.Date));
			JobPlannerItems.Clear();
			foreach (JobPlannerItem item in jobPlannerList)
			{
				JobPlannerItems.Add(item);
			}
			LoadStages();
		}

		/// <summary>
		/// ConfigureAwait(true) resumes on the UI thread, which LoadStages needs because it touches
		/// controls.
		/// </summary>
		private async void LvJobPlanner_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (readJobList)
                await LoadJobs().ConfigureAwait(true);
            LoadStages();
		}

		private async Task LoadJobs()
		{
			if (LvJobPlanner.SelectedItem == null)
				return;
			JobPlannerItem ji = LvJobPlanner.SelectedItem as JobPlannerItem;
			// Jobs are fetched only once per planner item. If the call returns null the list stays
			// empty, so a later selection tries again.
			if (ji.JobPlannerJobs.Count > 0)
				return;
            List<JobPlannerJob> jobs = await catalogApiClient.GetJobsByJobPlannerId(ji.Id, 0, 100);
            if (jobs != null)
            {
                var jobsSorted = jobs.OrderByDescending(j => j.JobsPlannerStage).ToList();
                foreach (var item in jobsSorted)
                {
                    ji.JobPlannerJobs.Add(item);
                }
            }
        }

		private void LoadStages()
		{
			if (LvJobPlanner.SelectedItem == null) 
				return;
			JobPlannerItem ji = LvJobPlanner.SelectedItem as JobPlannerItem;
			// A planner with Stages = 3 yields "1", "2", "3". Zero or fewer stages yield the
			// single entry "0".
			var stages = ji.Stages > 0 
				? Enumerable
					.Range(1, ji.Stages)
					.Select(i => i.ToString())
					.ToList()
				: new List<string> { "0" };
			CbStages.ItemsSource = stages;
			// A single entry is auto-selected. This lets a planner without stages pass CheckData
			// with stage 0.
			if (CbStages.Items.Count == 1)
				CbStages.SelectedIndex = 0;
			else
				CbStages.SelectedItem = null;
		}

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckData())
                return;
            DialogResult = true;
            selectedJob = LvJobPlanner.SelectedItem as JobPlannerItem;
			selectedCrew = CbCrews.SelectedItem as string;
			// When no stage is selected, the stage is 0. Otherwise the chosen string is parsed
			// back to a number.
			selectedStage = CbStages.SelectedItem != null
				? int.Parse(CbStages.SelectedItem as string)
				: 0;
			this.Close();
        }

        /// <summary>
        /// When crew and stage are shown, the crew, the job and the stage are all required.
        /// Otherwise only the job is required. The file rule applies on top of either case.
        /// </summary>
        private bool CheckData()
        {
            if (showCrewAndStage)
            {
                if (CbCrews.SelectedItem == null || LvJobPlanner.SelectedItem == null ||
                    CbStages.SelectedItem == null)
                {
                    MessageBox.Show(
                        dictionary.Translate("PleaseSelectCrewJobAndStage"),
                        dictionary.Translate("Error"));
                    return false;
                }
            }
            else
            {
				if (LvJobPlanner.SelectedItem == null)
				{
					MessageBox.Show(
						dictionary.Translate("PleaseSelectJob"),
						dictionary.Translate("Error"));
					return false;
				}
			}
            if (fileRequired)
            {
	            // This assigns selectedJob as a side effect, even when the check then fails.
	            selectedJob = LvJobPlanner.SelectedItem as JobPlannerItem;
	            // A null Files list and an empty one both fail, because a null count makes the
	            // lifted comparison false.
	            if (!(selectedJob?.Files?.Count > 0))
	            {
		            MessageBox.Show(
			            dictionary.Translate("SelectedJobDoesntContainAnyFile!"),
			            dictionary.Translate("Error"));
		            return false;
	            }
			}
			return true;
		}

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        private void CbStages_DropDownOpened(object sender, EventArgs e)
        {
            // The stage list is empty until a planner entry is selected.
            if (CbStages.Items.Count == 0)
                MessageBox.Show(dictionary.Translate("SelectJobFromJobPlannerFirst"),
                    dictionary.Translate("Warning"));
        }

		/// <summary>
		/// This only warns and never blocks. It is skipped for "-", for "0", and when the item has
		/// no jobs loaded.
		/// </summary>
		private void CbStages_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (LvJobPlanner.SelectedItem == null || CbStages.SelectedItem == null) return;
			JobPlannerItem item = LvJobPlanner.SelectedItem as JobPlannerItem;
			if (item.JobPlannerJobs.Count == 0) return;
            string selectedStage = (string)CbStages.SelectedItem;
            if (selectedStage == "-")
			    return;
			if (selectedStage == "0")
				return;
			int stage = int.Parse(selectedStage);
            if (item.JobPlannerJobs.Any(x => x.JobsPlannerStage == selectedStage))
                MessageBox.Show(dictionary.Translate("JobForThisStageAlreadyExists"), dictionary.Translate("Warning"));
        }

        /// <summary>
        /// The catalog is refreshed through CatalogService. The message only reports the outcome,
        /// and LoadAll then reloads every list from the catalog whether or not the refresh
        /// succeeded.
        /// </summary>
        private async void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            CatalogService cs = new CatalogService(mainData, catalog);
            bool onSuccess = await cs.UpdateCatalogAsync();
            if (!onSuccess)
                MessageBox.Show(dictionary.Translate("UpdatingCatalogError"), dictionary.Translate("Info"));
            else
                MessageBox.Show(dictionary.Translate("CatalogUpdated"), dictionary.Translate("Info"));
            LoadAll();
		}
	}
}
