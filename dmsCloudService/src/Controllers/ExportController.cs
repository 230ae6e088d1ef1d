/*
 * Drives the lifecycle of a data export over HTTP, keeping all shared state on the injected
 * ExportMonitor: jobs, channels, errors, export id and access token. Starting checks the license
 * and company activation first. It then either merges new or completed jobs into a running export,
 * or resets the monitor for a fresh one. Next it gathers the exportable channels, hands them to
 * the data export service, and finally calls StartExport on the monitor. Cancel, per-job stop and
 * pause delegate to the monitor. Both status reads map the monitor's job dictionary to short
 * responses, but only Get also calls UpdateExportJobs.
 */
using AutoMapper;
using dmsCloudService.Services.Encapsulation;
using dmsCloudService.Services.Enums;
using dmsCloudService.Services.Helpers;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using dmsCloudService.Services.Requests;
using dmsCloudService.Services.Responses;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace dmsCloudService.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ExportController : Controller
    {
        private readonly IDataExportService dataExportService;
        private readonly IChannelService channelService;
        private readonly ILicenseService licenseService;
        private readonly IAuthService authService;
        private readonly IJobService jobService;
        private readonly ExportMonitor exportMonitor;
        private readonly IMapper mapper;
        private readonly ILogger<ExportController> log;

        public ExportController(IDataExportService dataExportService,
            IChannelService channelService,
            ILicenseService licenseService,
            IAuthService authService,
            IJobService jobService,
            ExportMonitor exportMonitor,
            IMapper mapper,
            ILogger<ExportController> log)
        {
            this.dataExportService = dataExportService;
            this.channelService = channelService;
            this.licenseService = licenseService;
            this.authService = authService;
            this.jobService = jobService;
            this.exportMonitor = exportMonitor;
            this.mapper = mapper;
            this.log = log;
        }

        [HttpPost("start")]
        [ProducesResponseType(typeof(ExportResponse), 200)]
        public async Task<IActionResult> StartExport([FromBody] ExportJobDataRequest request)
        {
            #region Get Jobs Information if we can start new export


            // Check license against Export Service
            if (this.exportMonitor.LicenseResponse.IsSuccessful == false)
            {
                // The license failure is recorded on the monitor so the errors endpoint can report
                // it, and the same error object is returned to the caller.
                this.exportMonitor.AddErrorResponse("SystemError", this.exportMonitor.LicenseResponse.Error);
                return BadRequest(this.exportMonitor.LicenseResponse.Error);
            }

            //Do not allow export if init call wasn't find any corresponding company
            if (this.exportMonitor.IsCompanyNotActivated)
            {
                // The error is built here because no error object comes from elsewhere for this
                // case; it is recorded under the "SystemError" key like the license failure.
                var error = new ErrorResponse
                {
                    Type = ErrorResponseType.SystemError,
                    Header = "Export can not be started",
                    Messages = new List<string> { "The company is not activated" }
                };
                this.exportMonitor.AddErrorResponse("SystemError", error);
                return BadRequest(error);
            }

            // Get jobs information
            var jobs = await this.jobService.GetJobsByIdentifiers(request.JobIdentifiers);

            // Validate machines in jobs
            var isValidState = await this.dataExportService.ValidateExportRequest(request);

            // Item1 is the validity flag and Item2 holds the messages. This branch returns without
            // recording anything on the monitor, so the errors endpoint will not list these
            // messages.
            if (isValidState.Item1 == false)
            {
                return BadRequest(new ErrorResponse { Type = ErrorResponseType.ValidationError, Header = "Export can not be started", Messages = isValidState.Item2 });
            }


            // This list holds only the jobs that this request actually starts, so jobs still
            // running in the current export are left out.
            List<string> jobIdentifiersForExport;

            if (exportMonitor.IsExportStarted())
            {
                // Example: a running export has job A in progress and job B completed. A request
                // for [A, B, C] skips A, resets B and adds C, which leaves this list as [B, C].
                jobIdentifiersForExport = new List<string>();

                // Add jobs to the existing export
                foreach (string jobIdentifier in request.JobIdentifiers)
                {
                    // Add the job if it doesn't exist
                    if (!exportMonitor.Jobs.ContainsKey(jobIdentifier))
                    {
                        // A job unknown to the monitor gets a fresh entry, with both constructor
                        // flags false.
                        exportMonitor.Jobs.TryAdd(jobIdentifier, new ExportJobResponse(false, false));
                        jobIdentifiersForExport.Add(jobIdentifier);
                    }
                    // Start the job again if it exists and completed
                    else if (exportMonitor.Jobs[jobIdentifier].IsCompleted)
                    {
                        // Removing and re-adding the completed entry replaces it with a fresh one,
                        // so later requests see it as not completed.
                        exportMonitor.Jobs.TryRemove(jobIdentifier, out ExportJobResponse _);
                        exportMonitor.Jobs.TryAdd(jobIdentifier, new ExportJobResponse(false, false));
                        jobIdentifiersForExport.Add(jobIdentifier);
                    }
                }
            }
            else
            {
                // Remove errors from previous export
                this.exportMonitor.Errors.Clear();

                // Update export
                this.exportMonitor.ExportId = Guid.NewGuid();
                // With no export running, every requested identifier is exported.
                jobIdentifiersForExport = request.JobIdentifiers.ToList();
                // The job dictionary is replaced wholesale, which drops the entries from the
                // previous export. ToDictionary throws if the request repeats an identifier.
                this.exportMonitor.Jobs = new ConcurrentDictionary<string, ExportJobResponse>(request.JobIdentifiers.ToDictionary(y => y, _ => new ExportJobResponse(false, false)));
            }

            // The list is empty when the request carried no identifiers, or when every requested
            // job is still running in the current export.
            if(jobIdentifiersForExport.Count == 0)
            {
                var error = new ErrorResponse
                {
                    Type = ErrorResponseType.SystemError,
                    Header = "Export can not be started",
                    Messages = new List<string> { "There are no identifiers in request or jobs are already exporting" }
                };
                // The requested identifiers are logged as JSON, followed by the reason on a new
                // line.
                this.log.LogError(JsonConvert.SerializeObject(request.JobIdentifiers) + "\n" + "There are no identifiers in request or jobs are already exporting");
                this.exportMonitor.AddErrorResponse("SystemError", error);
                return BadRequest(error);
            }

            var channelsToExport = await this.channelService.GetExportChannelsByJobIdentifiers(jobIdentifiersForExport);
            // None of the selected jobs yielded a channel that can be exported, so there is
            // nothing to hand to the export service.
            if (channelsToExport.Count == 0)
            {
                var error = new ErrorResponse
                {
                    Type = ErrorResponseType.ValidationError,
                    Header = "Export can not be started",
                    Messages = new List<string> { "There are no channels which can be exported for selected jobs" }
                };
                this.log.LogError(JsonConvert.SerializeObject(request.JobIdentifiers) + "\n" + "There are no channels which can be exported for selected jobs");
                this.exportMonitor.AddErrorResponse("SystemError", error);
                return BadRequest(error);
            }

            // Add channels to export
            foreach (ExportChannel channelToExport in channelsToExport)
            {
                // A channel counts as already tracked when its job identifier, unit connection and
                // channel name all match. Only untracked channels are added to the monitor, but
                // the full channelsToExport list is still passed to the export call below.
                if (!this.exportMonitor.ExportChannels.Any(y => y.JobIdentifier == channelToExport.JobIdentifier
                    && y.UnitConnection == channelToExport.UnitConnection && y.Channel.Name == channelToExport.Channel.Name))
                {
                    this.exportMonitor.ExportChannels.Add(channelToExport);
                }
            }
            #endregion

            #region Export Data Blocks of jobs

            if (channelsToExport.Count > 0)
            {
                // Export jobs
                this.exportMonitor.AccessToken = await this.authService.GetAccessToken();
                // The token is stored on the monitor before the export call, together with the
                // monitor's license and company ids.
                await this.dataExportService.ExportJobChannelData(channelsToExport, this.exportMonitor.LicenseId, this.exportMonitor.CompanyId);
            }

            #endregion

            #region Return information about jobs
            // The response lists every job held by the monitor, not only those started by this
            // request, mapped to the short form through AutoMapper.
            var response = new ExportResponse
            {
                ExportId = this.exportMonitor.ExportId,
                Jobs = mapper.Map<IDictionary<string, ExportJobResponseShort>>(this.exportMonitor.Jobs)
            };

            // First export status, start timer
            this.exportMonitor.StartExport(response);
            return Ok(response);
            #endregion
        }

        [HttpPost("cancel")]
        [ProducesResponseType(typeof(ExportResponse), 200)]
        [ProducesResponseType(400)]
        public async Task<IActionResult> CancelExport(Guid? exportId = null)
        {
            // The export is completed before the jobs are mapped, so the response reflects the
            // state after cancellation. A null ExportId in the response matches what the status
            // endpoints return when no export is running.
            this.exportMonitor.CompleteExport(true);
            var response = new ExportResponse
            {
                ExportId = null,
                Jobs = mapper.Map<IDictionary<string, ExportJobResponseShort>>(this.exportMonitor.Jobs)
            };

            // Last export status, stop timer
            this.exportMonitor.UpdateExportStatus(response);
            return Ok(response);
        }

        [HttpPost("cancel/by-job-identifier/{jobIdentifier}")]
        [ProducesResponseType(typeof(ExportResponse), 200)]
        [ProducesResponseType(400)]
        public async Task<IActionResult> StopExportForIdentifier(string jobIdentifier)
        {
            // The stop is delegated to the monitor, and an empty 200 is returned in every case.
            this.exportMonitor.StopExport(jobIdentifier);

            return Ok();
        }

        [HttpPost("pause/{exportId}")]
        [ProducesResponseType(typeof(ExportResponse), 200)]
        [ProducesResponseType(400)]
        public IActionResult PauseExport(Guid exportId)
        {
            // Guid.Empty on the monitor means no export id has been assigned yet, which leads to a
            // 400.
            if (this.exportMonitor.ExportId != Guid.Empty)
            {
                var response = new ExportResponse
                {
                    ExportId = this.exportMonitor.ExportId,
                    Jobs = mapper.Map<IDictionary<string, ExportJobResponseShort>>(this.exportMonitor.Jobs),
                    IsPaused = true
                };

                // IsPaused is set to true on the response before it is handed to the monitor.
                this.exportMonitor.PauseExport(response);
                return Ok(response);
            }

            return BadRequest();
        }

        [HttpGet]
        [ProducesResponseType(typeof(ExportResponse), 200)]
        [ProducesResponseType(204)]
        public async Task<IActionResult> Get()
        {
            // Unlike the status endpoint, this one calls UpdateExportJobs, and it does so after
            // the response is built, so the returned snapshot predates that update.
            if (this.exportMonitor.IsExportStarted())
            {
                var response = new ExportResponse
                {
                    ExportId = this.exportMonitor.ExportId,
                    Jobs = mapper.Map<IDictionary<string, ExportJobResponseShort>>(this.exportMonitor.Jobs),
                    IsPaused = this.exportMonitor.AllChannelsPaused()
                };

                this.exportMonitor.UpdateExportJobs();

                return Ok(response);
            }
            // With no export running, a 200 with a null ExportId is returned rather than a 204.
            return Ok(new ExportResponse { ExportId = null });
        }

        [HttpGet("status")]
        [ProducesResponseType(typeof(ExportResponse), 200)]
        [ProducesResponseType(204)]
        public async Task<IActionResult> GetExportStatus()
        {
            if (this.exportMonitor.IsExportStarted())
            {
                var response = new ExportResponse
                {
                    ExportId = this.exportMonitor.ExportId,
                    Jobs = mapper.Map<IDictionary<string, ExportJobResponseShort>>(this.exportMonitor.Jobs),
                    IsPaused = this.exportMonitor.AllChannelsPaused()
                };

                return Ok(response);
            }

            return Ok(new ExportResponse { ExportId = null });
        }

        [HttpGet("errors")]
        [ProducesResponseType(typeof(IEnumerable<ErrorResponse>), 200)]
        [ProducesResponseType(404)]
        public IActionResult GetErrors()
        {
            // An empty error collection yields 404 instead of an empty list.
            if (this.exportMonitor.Errors.Count == 0)
            {
                return NotFound();
            }

            // The monitor's error collection is returned directly and serialized as it stands.
            return Ok(this.exportMonitor.Errors);
        }

        /// <summary>
        /// The leading ~ discards the controller's route prefix, so this action answers at
        /// /api/system/database.
        /// </summary>
        [HttpGet("~/api/system/database")]
        [ProducesResponseType(typeof(ExportResponse), 200)]
        [ProducesResponseType(204)]
        public async Task<IActionResult> GetDatabaseInfo()
        {
            var data = await this.dataExportService.GetDatabaseInfo();
            if (data != null)
            {
                return Ok(data);
            }
            else
            {
                // A null result from the export service becomes 204 No Content.
                return NoContent();
            }
        }
    }
}
