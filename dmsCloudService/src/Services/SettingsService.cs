/*
 * Persists the export settings as indented JSON in a file under the application base directory and
 * mirrors each saved value into the export monitor. The constructor loads the file when it exists.
 * SetExportSetting, Import and SetLanguage all go through Save, which writes the file and updates
 * the monitor under one lock. Export serialises whatever the monitor currently holds.
 */
using dmsCloudService.Services.Enums;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using dmsCloudService.Services.Responses;
using dmsCloudService.Services.Settings;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace dmsCloudService.Services
{
    /// <summary>
    /// Keeps the export settings (with the language) in a JSON file beside the service
    /// (Settings:File) and hands them to the export monitor.
    /// </summary>
    public class SettingsService : ISettingsService
    {
        private readonly ExportMonitor exportMonitor;
        private readonly string filePath;
        private readonly object sync = new object();

        public SettingsService(ExportMonitor exportMonitor, IConfiguration configuration)
        {
            this.exportMonitor = exportMonitor;
            // The name comes from Settings:File, defaulting to exportSettings.json; an absolute
            // configured path replaces the base directory, as Path.Combine does.
            filePath = Path.Combine(AppContext.BaseDirectory, configuration["Settings:File"] ?? "exportSettings.json");
            if (File.Exists(filePath))
            {
                // A file that exists but does not parse sets the current settings to null rather
                // than throwing.
                exportMonitor.SetCurrentExportSetting(Parse(File.ReadAllText(filePath)));
            }
        }

        public Task<ExportSettings> SetExportSetting(ExportSettings settings)
        {
            // Null settings or a null Units list are refused with a null result, and nothing is
            // written.
            if (settings == null || settings.Units == null)
            {
                return Task.FromResult<ExportSettings>(null);
            }
            Save(settings);
            return Task.FromResult(settings);
        }

        public async Task<bool> Import(FileDto file)
        {
            // Disposing the reader also disposes the uploaded stream.
            using var reader = new StreamReader(file.ContentStream);
            var settings = Parse(await reader.ReadToEndAsync());
            if (settings == null)
            {
                return false;
            }
            Save(settings);
            return true;
        }

        public Task<FileDto> Export()
        {
            // With nothing loaded yet, an empty settings object with no units is exported.
            var json = JsonConvert.SerializeObject(exportMonitor.GetCurrentExportSetting() ?? new ExportSettings(), Formatting.Indented);
            return Task.FromResult(new FileDto { ContentStream = new MemoryStream(Encoding.UTF8.GetBytes(json)), ContentType = "application/json" });
        }

        public Task<ExportSettings?> SetLanguage(Language language)
        {
            // The monitor's object is changed in place, so its language changes before Save writes
            // the file.
            var settings = exportMonitor.GetCurrentExportSetting() ?? new ExportSettings();
            settings.Language = language;
            Save(settings);
            return Task.FromResult(settings);
        }

        private void Save(ExportSettings settings)
        {
            lock (sync)
            {
                // The file write and the monitor update share one lock, so two concurrent saves
                // cannot leave the file and the monitor holding different settings.
                File.WriteAllText(filePath, JsonConvert.SerializeObject(settings, Formatting.Indented));
                exportMonitor.SetCurrentExportSetting(settings);
            }
        }

        // null when the text is no settings file
        private static ExportSettings Parse(string json)
        {
            try
            {
                // MissingMemberHandling.Error makes unknown properties throw, so
                // {"Units":[],"Other":1} is rejected and gives null rather than being read as
                // settings.
                var settings = JsonConvert.DeserializeObject<ExportSettings>(json, new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Error });
                // Units starts as an empty list, so it is null here only when the JSON says
                // "Units": null; the JSON literal null gives a null object and also returns null.
                return settings?.Units == null ? null : settings;
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
