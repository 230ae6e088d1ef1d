/*
 * Keeps a local copy of the remote catalog in step. Each pass of Start pulls table metadata page
 * by page and refetches only flagged tables that are new, newer remotely or missing locally. It
 * then downloads the files their rows reference and prunes local files no longer listed.
 * lastUpdate, set only when a pass completes, paces the loop at about hourly. Per-table success
 * decides whether saved metadata advances, so failed tables are retried on the next pass.
 */
using catalog.dto;
using dravevo;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace catalog
{
    public class CatalogService
    {
        private readonly Catalog _catalog;
        private readonly CatalogApiClient _catalogApiClient;
        private MainData? _mainData;
        /// <summary>
        /// Starts at MinValue and is written only by UpdateCatalogAsync when it finishes without an
        /// exception.
        /// </summary>
        private DateTime lastUpdate = DateTime.MinValue;
        // The service answers tables and table rows 20 to a page.
        private const int PAGE_SIZE = 20;

        public CatalogService(MainData? mainData, Catalog catalog)
        {
            _mainData = mainData;
            _catalog = catalog;
            _catalogApiClient = new CatalogApiClient();
        }

        /// <summary>
        /// Runs until the token is cancelled; a cancel during the wait surfaces as a
        /// TaskCanceledException from Task.Delay rather than a normal return.
        /// </summary>
        public async Task Start(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                await UpdateCatalogAsync();
                // Pruning runs on every pass, even when the update before it failed.
                await DeleteFilesAsync(_catalog.Retention);

                while (!cancellationToken.IsCancellationRequested)
                {
                    // Polls every 5 seconds and starts a new pass once 60 minutes have passed
                    // since lastUpdate, e.g. an update done at 10:00 UTC leads to the next pass on
                    // the first tick after 11:00; after a failed update lastUpdate stays old, so
                    // the retry comes about 5 seconds later.
                    await Task.Delay(TimeSpan.FromSeconds(5), cancellationToken);

                    if (DateTime.UtcNow > lastUpdate.AddMinutes(60))
                        break;
                }
            }
        }

        /// <summary>
        /// Deletes each local file whose name equals the file name part of no URL returned for the
        /// cutoff, so an empty catalog list removes every local file; an exception is logged and
        /// ends the remaining deletions for this pass.
        /// </summary>
        private async Task DeleteFilesAsync(DateTime olderThen)
        {
            try
            {
                var localFileList = _catalog.GetLocalFileList();
                var catalogFileList = await _catalog.GetCatalogFileList(olderThen);
                foreach (var fileName in localFileList)
                {
                    if (!catalogFileList.Exists(x => Path.GetFileName(x.Url) == fileName))
                    {
                        _catalog.DeleteFile(fileName);
                        MyLog.Write(_mainData, $"File {fileName} removed from catalog;");
                    }
                }
            }
            catch (Exception ex)
            {
                MyLog.Write(_mainData, $"An error has occurred in DeleteFilesAsync. \n Message: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns true when the pass completes even if some tables failed, which only shows in the
        /// log; false only when an exception escapes, and then lastUpdate is not moved.
        /// </summary>
        public async Task<bool> UpdateCatalogAsync()
        {
            MyLog.Write(_mainData, $"Updating catalog...");

            try
            {
                var tablesMetadataFromCatalog = await GetTablesMetadataFromCatalogAsync();

                // An empty remote listing counts as success: lastUpdate advances and local
                // metadata is left untouched.
                if (tablesMetadataFromCatalog == null || !tablesMetadataFromCatalog.Items.Any())
                {
                    lastUpdate = DateTime.UtcNow;
                    return true;
                }

                var localTablesMetadata = await _catalog.ReadTablesMetadataAsync();

                var localTablesMetadataChanged = false;
                var hasErrors = false;

                foreach (var item in tablesMetadataFromCatalog.Items)
                {
                    if (!item.KeepLocalCopy)
                        continue;

                    var metadataLocalIndex = localTablesMetadata.Items.FindIndex(x => x.Name == item.Name);

                    // New table: fetched in full, and its metadata is added only on success, so a
                    // failure is treated as new again next pass.
                    if (metadataLocalIndex == -1)
                    {
                        var tableUpdated = await UpdateTableAsync(item.Name, null);

                        if (tableUpdated)
                        {
                            localTablesMetadata.Items.Add(item);
                            localTablesMetadataChanged = true;
                        }
                        else
                        {
                            hasErrors = true;
                        }
                    }
                    else if (localTablesMetadata.Items[metadataLocalIndex].UpdatedAt < item.UpdatedAt)
                    {
                        // Remote is newer: only rows changed after the local stamp are fetched,
                        // e.g. local 10:00 and remote 11:00 asks for rows after 10:00; the stamp
                        // moves to 11:00 only if the update succeeds.
                        var tableUpdated = await UpdateTableAsync(item.Name, localTablesMetadata.Items[metadataLocalIndex].UpdatedAt);

                        if (tableUpdated)
                        {
                            localTablesMetadata.Items[metadataLocalIndex] = item;
                            localTablesMetadataChanged = true;
                        }
                        else
                        {
                            hasErrors = true;
                        }
                    }
                    else if (!_catalog.TableExists(item.Name))
                    {
                        // Metadata is current but the table data is missing locally, so it is
                        // fetched in full again.
                        var tableUpdated = await UpdateTableAsync(item.Name, null);

                        if (tableUpdated)
                        {
                            localTablesMetadata.Items[metadataLocalIndex] = item;
                            localTablesMetadataChanged = true;
                        }
                        else
                        {
                            hasErrors = true;
                        }
                    }
                }

                if (localTablesMetadataChanged)
                {
                    // Metadata is saved once, after all tables, and only when an entry was added
                    // or replaced; local entries absent remotely are kept.
                    await _catalog.SaveTablesMetadataAsync(localTablesMetadata);
                    if (!hasErrors)
                        MyLog.Write(_mainData, $"Catalog successfully updated");
                    else
                        MyLog.Write(_mainData, $"Catalog updated with errors");
                }
                else
                {
                    MyLog.Write(_mainData, $"Catalog is up to date");
                }

                lastUpdate = DateTime.UtcNow;
                return true;
            }
            catch (Exception ex)
            {
                MyLog.Write(_mainData, $"An error has occurred in CatalogUpdater. \n Message: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Reads the listing page after page until a page comes back short. Null when the first
        /// page fails; a later failed page ends the listing there.
        /// </summary>
        private async Task<TablesMetadata?> GetTablesMetadataFromCatalogAsync()
        {
            var tablesMetadata = new TablesMetadata();
            for (int pageNumber = 1; ; pageNumber++)
            {
                var page = await _catalogApiClient.GetTablesMetadataFromCatalogAsync(pageNumber, PAGE_SIZE);
                if (page == null)
                    return pageNumber == 1 ? null : tablesMetadata;
                tablesMetadata.Items.AddRange(page.Items);
                // Example: 45 tables give pages of 20, 20 and 5 and stop at page 3; exactly 40
                // needs a third, empty page to stop.
                if (page.Items.Count < PAGE_SIZE)
                    return tablesMetadata;
            }
        }

        private async Task<bool> UpdateTableAsync(string tableName, DateTime? updatedAfter)
        {
            try
            {
                // Rows are read page after page until a page comes back short. A failed page
                // (null) throws here, so the table is fetched again on the next pass.
                var newData = new Table();
                for (int pageNumber = 1; ; pageNumber++)
                {
                    var page = await _catalogApiClient.GetTableFromCatalogAsync(tableName, pageNumber, PAGE_SIZE, updatedAfter);
                    newData.Items.AddRange(page.Items);
                    if (page.Items.Count < PAGE_SIZE)
                        break;
                }
                MyLog.Write(_mainData, $"Catalog, updating table '{tableName}', new items: {newData.Items.Count}");

                // Rows reach the catalog before any download, so a download exception returns
                // false after they were passed on; the metadata then stays old and the table is
                // fetched again next pass.
                await _catalog.UpdateTableAsync(tableName, newData);

                var files = new List<string>();
                if (newData.Items.Count > 0)
                {
                    foreach (var item in newData.Items)
                    {
                        // Files of deleted rows are not downloaded.
                        if (item.IsDeleted)
                            continue;

                        foreach (var detail in item.Details)
                        {
                            var detailFiles = detail.GetFiles();
                            foreach (var detailFile in detailFiles)
                            {
                                files.Add(detailFile.Url);
                            }
                        }
                    }
                }

                await DownloadFilesAsync(files);

                return true;
            }
            catch (Exception ex)
            {
                MyLog.Write(_mainData, $"Catalog/UpdateTable error, table: '{tableName}'\n Message: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Downloads each URL whose extension is in Catalog.FILES_FILTER and whose file name is not
        /// already in the files folder, so an existing file of that name is never replaced;
        /// download exceptions propagate to the caller.
        /// </summary>
        public async Task DownloadFilesAsync(List<string> files)
        {
            if (!files.Any())
                return;

            var dstPath = _catalog.GetFilesFolder();

            foreach (var url in files)
            {
                var extension = Path.GetExtension(url);
                if (!Catalog.FILES_FILTER.Contains(extension))
                    continue;

                if (!File.Exists(Path.Combine(dstPath, Path.GetFileName(url))))
                    await _catalogApiClient.DownloadFileAsync(url, dstPath);
            }
        }

        /// <summary>
        /// True for a non-blank path ending in .zip in any letter case, e.g. "data.ZIP"; only the
        /// name is checked, not existence or contents.
        /// </summary>
        public static bool IsZipFile(string zipFilePath)
        {
            if (string.IsNullOrWhiteSpace(zipFilePath)) return false;
            if (Path.GetExtension(zipFilePath).ToLower() != ".zip") return false;

            return true;
        }
    }
}
