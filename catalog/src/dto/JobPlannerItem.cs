/*
 * A planned job with location names, date, stage count and attached files, plus a list of recorded
 * runs that is kept out of JSON and raises change notices for bound views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Newtonsoft.Json;

namespace catalog.dto
{
    public class JobPlannerItem : INotifyPropertyChanged
    {
        public string? Id { get; set; }
        public string? Name { get; set; }
        public string? ClientName { get; set; }
        public string? FleetName { get; set; }
        public string? AreaName { get; set; }
        public string? PadName { get; set; }
        public string? WellName { get; set; }
        public string? WellApiNumber { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// Short date in the current culture.
        /// </summary>
        public string DateString => Date.ToShortDateString();
        public int Stages { get; set; }
        /// <summary>
        /// Recomputed on each read as names joined by ", "; no change notice is raised for it.
        /// </summary>
        public string FileNames => Files is null
                                    ? string.Empty
                                    : string.Join(", ", Files.Select(x => x.Name));
        /// <summary>
        /// Starts empty, so FileNames gives an empty string until files are added.
        /// </summary>
        public List<FileItem> Files { get; set; } = new();

        [JsonIgnore]
        public ObservableCollection<JobPlannerJob> JobPlannerJobs { get; } = new ();

        public JobPlannerItem()
        {
            // Any add, remove or clear on JobPlannerJobs raises PropertyChanged for HasJobs, so
            // bindings to it refresh.
            JobPlannerJobs.CollectionChanged += (_, __) =>
            {
                OnPropertyChanged("HasJobs");
            };
        }

        [JsonIgnore]
        public bool HasJobs => JobPlannerJobs.Any();

        public event PropertyChangedEventHandler? PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
