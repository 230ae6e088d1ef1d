/*
 * Stores the catalog as JSON files under the given folder's catalog subfolder: settings.json, the
 * table metadata, one file per table, and a files subfolder for local copies of referenced files.
 * Table and metadata reads and writes pass one at a time through a shared semaphore. Settings load
 * once in the constructor and are written back only when SaveSettings is called. The query methods
 * build on ReadTableAsync: they drop deleted items, collect the files that item details list, and
 * build job planner rows by looking up the well and pad items each job refers to in their own
 * tables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Xml.Serialization;
using catalog.dto;

namespace catalog
{
    public class Catalog
    {
        public static readonly string[] FILES_FILTER = new string[] { ".zip" };
        private readonly string _folder;
        private const string CATALOG_FOLDER = "catalog";
        private const string TABLES_NAME = "tables";
        private const string FILES_FOLDER = "files";
        /// <summary>
        /// Count and maximum are both 1, so only one table or metadata file operation runs at a
        /// time across all tables. SemaphoreSlim is not reentrant, so a method holding it must not
        /// call another method that takes it.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Files are written with camelCase names but read with default settings; Newtonsoft
        /// matches property names case-insensitively, so camelCase files still load.
        /// </summary>
        private JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        /// <summary>
        /// Changes made here, including through UpdatePreferences, stay in memory until
        /// SaveSettings writes them.
        /// </summary>
        public CatalogSettings Settings;
        /// <summary>
        /// Recomputed on every read as six months before the current UTC time.
        /// </summary>
        public DateTime Retention { get { return DateTime.UtcNow.AddMonths(-6); } }
        public Catalog(string folder)
        {
            _folder = folder;
            // Runs synchronously and never throws for a missing or unreadable settings file,
            // because ReadSettings falls back to defaults.
            Settings = ReadSettings();
        }

        /// <summary>
        /// Gets catalog table path by name 
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns>catalog table path</returns>
        private string GetTablePath(string tableName)
        {
            // Creating the folder here means every table read, write or existence check also
            // creates the catalog folder as a side effect.
            var catalogFolderPath = Path.Combine(_folder, CATALOG_FOLDER);
            if (!Directory.Exists(catalogFolderPath)) Directory.CreateDirectory(catalogFolderPath);
            // The table name becomes the file name as given: "wells" maps to catalog/wells.json,
            // and the metadata uses TABLES_NAME, giving catalog/tables.json.
            return Path.Combine(catalogFolderPath, $"{tableName}.json");
        }

        /// <summary>
        /// Gets catalog json user settings path
        /// </summary>
        /// <returns>catalog settings</returns>

        private string GetSettingsPath()
        {
            var catalogFolderPath = Path.Combine(_folder, CATALOG_FOLDER);
            if (!Directory.Exists(catalogFolderPath)) Directory.CreateDirectory(catalogFolderPath);
            return Path.Combine(catalogFolderPath, $"settings.json");
        }

        /// <summary>
        /// Gets catalog json user settings 
        /// </summary>
        /// <returns>catalog user settings</returns>
        private CatalogSettings ReadSettings()
        {
            // Any failure, such as an unreadable file or invalid JSON, yields default settings,
            // and so does a file whose JSON is the literal null.
            try
            {
                var settingsFilePath = GetSettingsPath();
                if (File.Exists(settingsFilePath))
                {
                    var settingsJson = File.ReadAllText(settingsFilePath);
                    var settings = JsonConvert.DeserializeObject<CatalogSettings>(settingsJson);
                    if (settings != null) return settings;
                }
                return new CatalogSettings();
            }
            catch
            {
                return new CatalogSettings();
            }
        }

        /// <summary>
        /// Save catalog json user settings 
        /// </summary>
        /// <returns>catalog user settings</returns>
        public void SaveSettings()
        {
            try
            {
                var settingsFilePath = GetSettingsPath();
                // Any exception is swallowed, so a failed save leaves the previous file in place
                // and gives the caller no sign of it.
                var settingsJson = JsonConvert.SerializeObject(Settings, jsonSettings); //NOSONAR
                File.WriteAllText(settingsFilePath, settingsJson);
            }
            catch { }
        }

        /// <summary>
        /// Get catalog files folder
        /// </summary>
        /// <returns>folder path</returns>
        public string GetFilesFolder()
        {
            var catalogFolderPath = Path.Combine(_folder, CATALOG_FOLDER);
            if (!Directory.Exists(catalogFolderPath)) Directory.CreateDirectory(catalogFolderPath);
            var catalogFilesFolderPath = Path.Combine(catalogFolderPath, FILES_FOLDER);
            // Both folder levels are created on demand, so callers can rely on the returned path
            // existing.
            if (!Directory.Exists(catalogFilesFolderPath)) Directory.CreateDirectory(catalogFilesFolderPath);
            return catalogFilesFolderPath;
        }

        /// <summary>
        /// Determines if catalog table exists by id/name
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns>true or false</returns>
        public bool TableExists(string tableName)
        {
            var filePath = GetTablePath(tableName);
            // Checks only that the file exists; an empty or corrupt table file still counts as
            // present.
            return File.Exists(filePath);
        }

        /// <summary>
        /// Reads catalog tables dictionary 
        /// </summary>
        /// <returns>Catalog dictionary</returns>
        public async Task<TablesMetadata> ReadTablesMetadataAsync()
        {
            // A missing file yields an empty TablesMetadata, while a read or parse failure yields
            // null. Callers therefore see empty and failed as different results.
            await _lock.WaitAsync();
            try
            {
                var filePath = GetTablePath(TABLES_NAME);
                if (File.Exists(filePath))
                {
                    var json = File.ReadAllText(filePath);
                    var tm = JsonConvert.DeserializeObject<TablesMetadata>(json);
                    if (tm != null) return tm;
                }
                return new TablesMetadata();
            }
            catch
            {
                return null;
            }
            finally
            {
                // Released in finally so an exception or early return cannot leave the semaphore
                // held and block every later table call.
                _lock.Release();
            }
        }

        /// <summary>
        /// Saves catalog dictionary
        /// </summary>
        /// <param name="tablesMetadata">TablesMetadata to save</param>
        public async Task SaveTablesMetadataAsync(TablesMetadata tablesMetadata)
        {
            // Exceptions from serialization or writing propagate to the caller after the lock is
            // released; WriteAllText replaces the whole file.
            await _lock.WaitAsync();
            try
            {
                var filePath = GetTablePath(TABLES_NAME);
                var jsonData = JsonConvert.SerializeObject(tablesMetadata, jsonSettings);
                File.WriteAllText(filePath, jsonData);
            }
            finally
            {
                _lock.Release();
            }
        }

        /// <summary>
        /// Reads catalog table 
        /// </summary>
        /// <returns>Catalog dictionary</returns>
        public async Task<Table> ReadTableAsync(string tableName)
        {
            // Same contract as the metadata read: a missing file gives an empty Table, and a
            // failure gives null.
            await _lock.WaitAsync();
            try
            {
                var filePath = GetTablePath(tableName);
                if (File.Exists(filePath))
                {
                    var json = File.ReadAllText(filePath);
                    var t = JsonConvert.DeserializeObject<Table>(json);
                    if (t != null) return t;
                }
                return new Table();
            }
            catch
            {
                return null;
            }
            finally
            {
                _lock.Release();
            }
        }

        /// <summary>
        /// Saves catalog table
        /// </summary>
        /// <param name="tableName">Catalog name</param>
        /// <param name="tableToSave">Catalog data</param>
        public async Task SaveTableAsync(string tableName, Table tableToSave)
        {
            // Overwrites the whole table file with tableToSave, so any item missing from it is
            // dropped from disk.
            await _lock.WaitAsync();
            try
            {
                var filePath = GetTablePath(tableName);
                var jsonData = JsonConvert.SerializeObject(tableToSave, jsonSettings);
                File.WriteAllText(filePath, jsonData);
            }
            finally
            {
                _lock.Release();
            }
        }
        /// <summary>
        /// Updates catalog by name using provided Table data
        /// </summary>
        /// <param name="tableName">Catalog name</param>
        /// <param name="newData">Catalog data</param>
        public async Task UpdateTableAsync(string tableName, Table newData)
        {
            // Read and save each take the lock on their own, so the merge between them runs
            // unlocked. A save by another caller in that gap is overwritten by this one.
            var tableToUpdate = await ReadTableAsync(tableName);//NOSONAR
            // An empty newData saves nothing, so no file is created for a table that did not exist
            // yet.
            if (newData.Items.Count > 0)
            {
                //update items (this is equivalent to update with Upsert rules)
                foreach (var item in newData.Items)
                {
                    // Upserts by Id. Given existing ids A and B and new items B' and C, the result
                    // is A, B', C; items absent from newData are kept. If newData holds the same
                    // Id twice, the later one replaces the earlier.
                    int index = tableToUpdate.Items.FindIndex(x => x.Id == item.Id);
                    if (index != -1)
                        tableToUpdate.Items[index] = item;
                    else
                        tableToUpdate.Items.Add(item);
                }
                await SaveTableAsync(tableName, tableToUpdate);
            }
        }

        /// <summary>
        /// Gets files list for all items in catalogs
        /// </summary>
        /// <param name="itemUpdatedAfter">Start date for items change</param>
        /// <returns>Files for items</returns>
        public async Task<List<FileItem>> GetCatalogFileList(DateTime? itemUpdatedAfter)
        {
            // Walks every table listed in the metadata. A null itemUpdatedAfter takes all items,
            // and the comparison is inclusive, so an item updated exactly at the cutoff is
            // included. Deleted items are skipped by GetItemsAsync, and duplicate files across
            // details or tables are kept.
            var catalogFiles = new List<FileItem>();
            var tablesMetadata = await ReadTablesMetadataAsync();
            foreach (var tablesMetadataItem in tablesMetadata.Items)
            {
                var tableItems = await GetItemsAsync(tablesMetadataItem.Name);
                foreach (var tableItem in tableItems)
                {
                    if (itemUpdatedAfter == null || tableItem.UpdatedAt >= itemUpdatedAfter)
                    {
                        foreach (var detail in tableItem.Details)
                        {
                            var files = detail.GetFiles();
                            catalogFiles.AddRange(files);
                        }
                    }
                }
            }

            return catalogFiles;
        }

        /// <summary>
        /// Get local catalog folder file list
        /// </summary>
        /// <returns>File list</returns>
        public List<string> GetLocalFileList()
        {
            var localFiles = new List<string>();
            var folderPath = GetFilesFolder();
            // Only top-level files are listed; subfolders are ignored, and only bare file names
            // are returned.
            string[] files = Directory.GetFiles(folderPath);
            foreach (var file in files)
            {
                localFiles.Add(Path.GetFileName(file));
            }
            return localFiles;
        }

        /// <summary>
        /// Delete local file
        /// </summary>
        /// <param name="name">File name</param>
        public void DeleteFile(string name) {
            
            // File.Delete does not throw when the file is missing, and GetFilesFolder has already
            // created the folder, so deleting an absent name is a no-op.
            var fullPath = Path.Combine(GetFilesFolder(), name);
            File.Delete(fullPath);
        }


        /// <summary>
        /// Get Local Path using provided file item
        /// </summary>
        /// <param name="fileItem">File item</param>
        /// <param name="filePath">File local path</param>
        /// <returns>True if the local file exists</returns>
        public bool GetFilelLocalPath(FileItem fileItem, out string filePath)
        {
            // The out value is set before the null check, so callers always get a string, which is
            // empty when fileItem is null.
            filePath = "";
            if (fileItem == null) return false;
            // The local name is the last segment of the URL, for example a Url ending in
            // "/docs/plan.zip" maps to files/plan.zip. Two URLs with the same last segment map to
            // the same local file.
            var name = Path.GetFileName(fileItem.Url);
            filePath = Path.Combine(GetFilesFolder(), name);
            return File.Exists(filePath);
        }

        /// <summary>
        /// The extension test ignores case through ToLower. An invalid or missing archive makes
        /// ZipFile.OpenRead throw, and that exception is not caught here.
        /// </summary>
        public static bool IsZipWithXmlFiles(string zipFilePath)
        {
            if (string.IsNullOrWhiteSpace(zipFilePath)) return false;
            if (Path.GetExtension(zipFilePath).ToLower() != ".zip") return false;
            using (var archive = ZipFile.OpenRead(zipFilePath))
            {
                // Check if any entry is a file (not a directory) ending with .xml (case-insensitive)
                return archive.Entries.Any(entry =>
                    !string.IsNullOrEmpty(entry.Name) &&
                    entry.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Gets catalog table items
        /// </summary>
        /// <param name="tableName">Catalog Table name or id</param>
        /// <returns>Item List</returns>
        public async Task<List<TableItem>> GetItemsAsync(string tableName)
        {
            // A null table from a failed read becomes an empty list, so callers of this method
            // never get null.
            var table = await ReadTableAsync(tableName);
            if (table != null) return table.Items.Where(x=>x.IsDeleted==false).ToList();
            return new List<TableItem>();
        }

        /// <summary>
        /// Gets catalog table item by id
        /// </summary>
        /// <param name="tableName">Catalog Table name or id</param>
        /// <param name="id">Item id</param>
        /// <returns>Item</returns>
        public async Task<TableItem> GetItemByIdAsync(string tableName, string id)
        {
            // Reads and filters the whole table on every lookup. It returns the first exact Id
            // match among non-deleted items, or null.
            var items = await GetItemsAsync(tableName);//NOSONAR
            if (items != null && items.Any())
                return items.FirstOrDefault(x => x.Id == id);
            return null;
        }
        /// <summary>
        /// Gets catalog table short items
        /// </summary>
        /// <param name="tableName">Catalog Table name or id</param>
        /// <returns>Item List</returns>
        public async Task<List<string>> GetItemsShortAsync(string tableName)
        {
            var items = await GetItemsAsync(tableName);//NOSONAR
            if (items != null && items.Any())
            {
                // Returns names in stored order, duplicates included.
                return items.Select(x => x.Name).ToList();
            }
            return new List<string>();
        }


        /// <summary>
        /// Gets catalog job planner item by id
        /// </summary>
        /// <param name="id">Job Planner id</param>
        /// <returns>Job Planner Item</returns>
        public async Task<JobPlannerItem> GetJobPlannerListById(string id)
        {
            // Builds the full list with no filter, so the retention cut does not apply and a job
            // of any age can be found.
            var jobs = await GetJobPlannerList();
            if (jobs.Any())
            {
                var index = jobs.FindIndex(x => x.Id == id);
                if (index != -1)
                    return jobs[index];
            }
            return null;
        }
        /// <summary>
        /// Gets job planner list
        /// </summary>
        /// <returns>Item List</returns>
        public async Task<List<JobPlannerItem>> GetJobPlannerList(JobFilter filter = null)
        {
            var jobs = new List<JobPlannerItem>();
            //Read jobsplanner
            var items = await GetItemsAsync("jobsplanner");
            // With a null filter, or RetentionPeriod not true, every item passes. Only when it is
            // true are items kept whose UpdatedAt is after Settings.Retention. The result is
            // ordered oldest first.
            var jobsSorted = items.Where(x=> filter?.RetentionPeriod != true || x.UpdatedAt > Settings.Retention).OrderBy(x=>x.UpdatedAt).ToList();
            foreach (var item in jobsSorted)
            {
                // An exception while building one job skips only that job; the loop goes on with
                // the rest.
                try
                {
                    //Client
                    var clientName = item.GetDetailByName("client")?.GetValue<RefValue>()?.Name ?? "";
                    // Each name filter is an exact, case-sensitive match. A null or empty filter
                    // value disables its check, and a job missing the detail has name "", so it
                    // fails any non-empty filter.
                    if (!string.IsNullOrEmpty(filter?.ClientName) && clientName != filter.ClientName)
                    {
                        continue;
                    }
                    //Fleet
                    var fleetName = item.GetDetailByName("fleet")?.GetValue<RefValue>()?.Name ?? "";
                    if (!string.IsNullOrEmpty(filter?.FleetName) && fleetName != filter.FleetName)
                    {
                        continue;
                    }
                    //Pad
                    var padName = item.GetDetailByName("pad")?.GetValue<RefValue>()?.Name ?? "";
                    if (!string.IsNullOrEmpty(filter?.PadName) && padName != filter.PadName)
                    {
                        continue;
                    }
                    //Well
                    var wellName = item.GetDetailByName("well")?.GetValue<RefValue>()?.Name ?? "";
                    if (!string.IsNullOrEmpty(filter?.WellName) && wellName != filter.WellName)
                    {
                        continue;
                    }
                    // The well detail's Type names the table that holds the referenced well, and
                    // RefId is its item Id. Both must be present before the lookup, which re-reads
                    // that table for each job.
                    var wellType = item.GetDetailByName("well")?.Type ?? "";
                    var wellRefId = item.GetDetailByName("well")?.GetValue<RefValue>()?.RefId ?? "";
                    var wellApiNumber = "";
                    int stages = 0;
                    if (!string.IsNullOrEmpty(wellRefId) && !string.IsNullOrEmpty(wellType))
                    {
                        var well = await GetItemByIdAsync(wellType, wellRefId);
                        if (well != null)
                        {
                            wellApiNumber = well.GetDetailByName("apiNumber")?.GetValue<string>() ?? "";
                            // A missing well, or missing apiNumber or stages details, leaves the
                            // defaults "" and 0.
                            stages = well.GetDetailByName("stages")?.GetValue<int>() ?? 0;
                        }
                    }

                    // Get Area name from pad ref
                    var padType = item.GetDetailByName("pad")?.Type ?? "";
                    // The area is one reference away: the pad detail points to a pad item, whose
                    // own "area" detail carries the area name.
                    var padRefId = item.GetDetailByName("pad")?.GetValue<RefValue>()?.RefId ?? "";
                    var area = "";
                    if (!string.IsNullOrEmpty(padRefId) && !string.IsNullOrEmpty(padType))
                    {
                        var pad = await GetItemByIdAsync(padType, padRefId);
                        if (pad != null)
                            area = pad.GetDetailByName("area")?.GetValue<RefValue>()?.Name ?? "";
                    }

                    // FILES_FOLDER doubles as the detail name here, and Files is null when the job
                    // has no such detail.
                    var files = item.GetDetailByName(FILES_FOLDER)?.GetFiles();
                    jobs.Add(new JobPlannerItem
                    {
                        Id = item.Id,
                        Name = item.Name,
                        Date = item.UpdatedAt,
                        AreaName = area,
                        ClientName = clientName,
                        FleetName = fleetName,
                        PadName = padName,
                        WellName = wellName,
                        WellApiNumber = wellApiNumber,
                        Stages = stages,
                        Files = files
                    });
                }
                catch
                {
                }
            }
            return jobs;
        }

        /// <summary>
        /// Updates user settings preferences
        /// </summary>
        /// 
        /// <param name="item">Itemoption</param>
        /// <param name="showAll">Defines if all the items should be shown</param>
        /// <param name="lastSelected">Defines last selected item</param>
        /// <param name="preferredItems">Preferred items list</param>
        public void UpdatePreferences(string item, bool? showAll = null, string lastSelected = null, List<string> preferredItems = null)
        {
            // For an existing entry, only non-null arguments overwrite its fields. A new entry
            // gets the defaults ShowAll true, an empty LastSelected and an empty list, so
            // UpdatePreferences("wells", lastSelected: "W1") on a new key stores true, "W1" and an
            // empty list. Nothing is persisted until SaveSettings.
            if (Settings.ItemsPreferences.ContainsKey(item))
            {
                if (showAll != null) Settings.ItemsPreferences[item].ShowAll = (bool)showAll;
                if (lastSelected != null) Settings.ItemsPreferences[item].LastSelected = lastSelected;
                if (preferredItems != null) Settings.ItemsPreferences[item].PreferredItems = preferredItems;
            }
            else
            {
                Settings.ItemsPreferences.Add(item, new ItemPreferences
                {
                    ShowAll = showAll ?? true,
                    LastSelected = lastSelected ?? "",
                    PreferredItems = preferredItems ?? new List<string>(),
                });
            }
        }
    }
}
