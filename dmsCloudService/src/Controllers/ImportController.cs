/*
 * Exposes import endpoints backed by the data import service and the injected ImportMonitor. Start
 * forwards the requested jobs to ImportJobsFromCloudAsync and returns that result. The listing
 * endpoint returns the monitor's current ImportResponse. Cancel signals the cancellation token
 * source of every tracked job, waits two seconds, and then returns the monitor's state.
 */
using dmsCloudService.ApiClient;
using dmsCloudService.Services.Enums;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using dmsCloudService.Services.Requests;
using dmsCloudService.Services.Responses;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace dmsCloudService.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ImportController : Controller
    {
        private readonly ImportMonitor importMonitor;
        private readonly ExportMonitor exportMonitor;
        private readonly IDataImportService dataImportService;
        private readonly ILogger<ImportController> log;

        public ImportController(ImportMonitor importMonitor, ExportMonitor exportMonitor, IDataImportService dataImportService, ILogger<ImportController> log)
        {
            this.importMonitor = importMonitor;
            this.exportMonitor = exportMonitor;
            this.dataImportService = dataImportService;
            this.log = log;
        }

        [HttpPost("start")]
        [ProducesResponseType(typeof(ImportResponse), 200)]
        public async Task<IActionResult> StartImportMultiple([FromBody] ImportRequest request)
        {
            // The service's response is returned directly, so this endpoint's output is whatever
            // that call produces.
            var response = await this.dataImportService.ImportJobsFromCloudAsync(request.Jobs);

            return Ok(response);
        }

        [HttpGet]
        [ProducesResponseType(typeof(ImportResponse), 200)]
        public IActionResult GetImports()
        {
            // The monitor's response object is returned as it stands, reflecting the monitor's
            // current state.
            return Ok(this.importMonitor.ImportResponse);
        }

        [HttpPost("cancel")]
        [ProducesResponseType(typeof(ImportResponse), 200)]
        public async Task<IActionResult> CancelImport()
        {
            // Every job tracked by the monitor is signalled, not only the ones still running.
            foreach (var import in this.importMonitor.ImportResponse.Jobs.Values)
            {
                import.CancellationTokenSource.Cancel();
            }
            // The fixed 2000 ms wait gives imports time to observe cancellation before the
            // snapshot is returned. Jobs that take longer than this may still appear unchanged.
            await Task.Delay(2000);

            return Ok(this.importMonitor.ImportResponse);
        }
    }
}
