/*
 * Serves read-only job listings over HTTP GET under api/jobs. Each action passes straight through
 * to IJobService and returns what it yields as a 200 response, logging the call and usually the
 * result size or name at warning level. The actions differ only in which service method they
 * reach: plain jobs, jobs with statuses, one job by identifier, or import jobs, optionally paged
 * and filtered by job type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using dmsCloudService.Common.Enums;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Responses;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace dmsCloudService.Controllers
{
    /// <summary>
    /// The [controller] token takes the class name without the Controller suffix, so every route
    /// here starts at api/jobs.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class JobsController : Controller
    {
        private readonly IJobService jobService;
        private readonly ILicenseService licenseService;
        private readonly IAuthService authService;
        private readonly dmsCloudService.Services.Monitors.ExportMonitor exportMonitor;
        private readonly ILogger<JobsController> log;

        public JobsController(IJobService jobService, 
            ILicenseService licenseService, 
            IAuthService authService,
            dmsCloudService.Services.Monitors.ExportMonitor exportMonitor,
            ILogger<JobsController> log)
        {
            this.jobService = jobService;
            this.licenseService = licenseService;
            this.authService = authService;
            this.exportMonitor = exportMonitor;
            this.log = log;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<JobResponse>), 200)]
        public async Task<IActionResult> Get()
        {
            log.LogWarning("GET /api/jobs called");
            var result = await jobService.GetJobs();
            // Count() walks the returned sequence to get the logged number before Ok hands the
            // same sequence to the serializer.
            log.LogWarning("GET /api/jobs returning {Count} jobs", result.Count());
            return Ok(result);
        }

        [HttpGet("with-statuses")]
        [ProducesResponseType(typeof(IEnumerable<JobResponse>), 200)]
        public async Task<IActionResult> GetWithStatuses()
        {
            log.LogWarning("GET /api/jobs/with-statuses called");
            var result = jobService.GetJobsWithStatuses();
            return Ok(result);
        }

        [HttpGet("{identifier}/with-statuses")]
        [ProducesResponseType(typeof(JobResponse), 200)]
        public async Task<IActionResult> GetByIdentifierWithStatuses(string identifier)
        {
            log.LogWarning("GET /api/jobs/{Identifier}/with-statuses called", identifier);
            var job = await jobService.GetByIdentifierWithStatuses(identifier);
            // The null-conditional keeps logging from throwing when no job matches; Ok then
            // receives null, which the default ASP.NET Core formatters answer with 204 No Content.
            log.LogWarning("GET /api/jobs/{Identifier}/with-statuses returning job: {JobName}", identifier, job?.Name);
            return Ok(job);
        }

        [HttpGet("import")]
        [ProducesResponseType(typeof(IEnumerable<ImportJobResponse>), 200)]
        public async Task<IActionResult> GetImportJobs()
        {
            log.LogWarning("GET /api/jobs/import called");
            var result = await jobService.GetCloudJobWithStatuses();
            log.LogWarning("GET /api/jobs/import returning {Count} import jobs", result.Count());
            return Ok(result);
        }

        [HttpGet("import/paged")]
        [ProducesResponseType(typeof(IEnumerable<ImportJobResponse>), 200)]
        public async Task<IActionResult> GetImportJobsPaged([FromQuery] int skip = 0, [FromQuery] int take = 20, [FromQuery] IEnumerable<JobType> jobTypes = null)
        {
            // Those two entries log as "A,B" and an absent filter logs the text null; skip and
            // take reach the service with no range check in this method.
            log.LogWarning("GET /api/jobs/import/paged called with skip={Skip}, take={Take}, jobTypes={JobTypes}", skip, take, jobTypes != null ? string.Join(",", jobTypes) : "null");
            var result = await jobService.GetCloudJobWithStatusesPaged(skip, take, jobTypes);
            log.LogWarning("GET /api/jobs/import/paged returning {Count} import jobs", result.Count());
            return Ok(result);
        }
    }
}
