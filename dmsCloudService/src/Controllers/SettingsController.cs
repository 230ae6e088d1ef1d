/*
 * Reads and writes the export settings, moves them in and out as files, and lists or sets the
 * language. Writes go through ISettingsService, while both reads of the current setting come from
 * ExportMonitor. After a successful save or import, Notify is awaited before the response is
 * built, and failed attempts never notify.
 */
using dmsCloudService.Services.Enums;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Responses;
using dmsCloudService.Services.Settings;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using dmsCloudService.Services.Monitors;

namespace dmsCloudService.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class SettingsController : Controller
    {
        private readonly ISettingsService settingsService;
        private readonly ISettingNotificationsService settingNotificationsService;
        private readonly ExportMonitor exportMonitor;

        public SettingsController(ISettingsService settingsService, 
                                  ISettingNotificationsService settingNotificationsService,
                                  ExportMonitor exportMonitor)
        {
            // A null dependency fails here at construction instead of on the first request that
            // uses it.
            this.settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
            this.settingNotificationsService = settingNotificationsService ?? throw new ArgumentNullException(nameof(settingNotificationsService));
            this.exportMonitor = exportMonitor ?? throw new ArgumentNullException(nameof(exportMonitor));
        }

        [HttpPost]
        [ProducesResponseType(200)]
        public async Task<IActionResult> SetExportSetting([FromBody] ExportSettings request)
        {
            var response = await settingsService.SetExportSetting(request);
            // A null response is the only failure signal: it yields a bare 400 and skips the
            // notification.
            if (response != null)
            {
                await settingNotificationsService.Notify();
                return Ok(response);
            }
            return BadRequest();
        }

        [HttpGet]
        [ProducesResponseType(200)]
        public IActionResult Get()
        {
            var response = exportMonitor.GetCurrentExportSetting();          
            return Ok(response);
        }

        [HttpPost("import")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        public async Task<IActionResult> Import([FromForm] IFormFile file)
        {
            // A missing form field and an empty upload are both rejected before the settings
            // service sees anything.
            if (file == null || file.Length == 0)
            {
                return BadRequest("File was not selected");
            }

            // ContentType is the value the client declared for the uploaded part, not one inferred
            // from the bytes.
            var fileToImport = new FileDto
            {
                ContentStream = file.OpenReadStream(),
                ContentType = file.ContentType,
            };
            var isImported = await settingsService.Import(fileToImport);
            if (isImported)
            {
                await settingNotificationsService.Notify();
                // The reply is the monitor's current setting, read only after Notify has
                // completed.
                return Ok(exportMonitor.GetCurrentExportSetting());
            }
            return BadRequest("Settings file has incorrect format");
        }

        [HttpGet("export/{fileName}")]
        [ProducesResponseType(200)]
        public async Task<IActionResult> Export(string fileName)
        {
            var fileDto = await settingsService.Export();
            // FileStreamResult disposes the stream after writing it, and the route's fileName
            // becomes the download name, so export/settings.json offers settings.json.
            return File(fileDto.ContentStream, fileDto.ContentType, fileName);
        }

        [HttpGet("languages")]
        [ProducesResponseType(typeof(IEnumerable<Language>), 200)]
        public IActionResult GetLanguages(Language language)
        {
            // Enum.GetValues lists every defined Language member, ordered by underlying value.
            return Ok(Enum.GetValues(typeof(Language)).Cast<Language>());
        }

        [HttpPut("languages/{language}")]
        [ProducesResponseType(200)]
        public async Task<IActionResult> SetLanguage(Language language)
        {
            // The returned setting is not sent back; the client gets an empty 200 whenever the
            // call does not throw.
            var exportSetting = await settingsService.SetLanguage(language);
            return Ok();
        }
    }
}
