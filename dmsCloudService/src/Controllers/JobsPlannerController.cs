/*
 * Forwards job-planner requests to the cloud API client, fetching an access token from
 * IAuthService on each call and passing it with ExportMonitor's headers. Both listing actions
 * return the client's JSON text unchanged, so this layer never parses the payload. The upload
 * action reads a file from a path on the machine running this service and maps each outcome, from
 * bad input through read errors to a cloud rejection, to its own HTTP status.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using dmsCloudService.ApiClient;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using Microsoft.AspNetCore.Mvc;

namespace dmsCloudService.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class JobsPlannerController : Controller
    {
        private readonly IDmsCloudApiClient dmsCloudApiClient;
        private readonly IAuthService authService;
        private readonly ExportMonitor exportMonitor;

        public JobsPlannerController(IDmsCloudApiClient dmsCloudApiClient, IAuthService authService, ExportMonitor exportMonitor)
        {
            this.dmsCloudApiClient = dmsCloudApiClient;
            this.authService = authService;
            this.exportMonitor = exportMonitor;
        }

        /// <summary>
        /// With no query string the cloud is asked for page 1 of 20 items, sorted by updatedAt
        /// descending.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(200)]
        public async Task<IActionResult> GetPaged(
            [FromQuery] int pageNumber = 1, 
            [FromQuery] int pageSize = 20,
            [FromQuery] string searchTerm = null,
            [FromQuery] string sortBy = "updatedAt",
            [FromQuery] string sortOrder = "desc")
        {
            var accessToken = await authService.GetAccessToken();
            var responseJson = await dmsCloudApiClient.GetJobsPlannerPaged(
                pageNumber, 
                pageSize, 
                searchTerm, 
                sortBy, 
                sortOrder, 
                accessToken, 
                exportMonitor.Headers);
            
            // Content writes the string as is with a JSON content type, so the answer is 200
            // whatever the cloud's JSON says.
            return Content(responseJson, "application/json");
        }

        /// <summary>
        /// This listing uses offsets rather than pages: skip 40 with take 20 asks for the third
        /// block of twenty, and a missing jobPlannerId is forwarded as null.
        /// </summary>
        [HttpGet("jobs")]
        [ProducesResponseType(200)]
        public async Task<IActionResult> GetJobsShortPaged(
            [FromQuery] int skip = 0,
            [FromQuery] int take = 20,
            [FromQuery] string searchTerm = null,
            [FromQuery] string jobPlannerId = null)
        {
            var accessToken = await authService.GetAccessToken();
            var responseJson = await dmsCloudApiClient.GetJobsShortPagedWithPlanner(
                skip,
                take,
                searchTerm,
                jobPlannerId,
                accessToken,
                exportMonitor.Headers);

            return Content(responseJson, "application/json");
        }

        /// <summary>
        /// The guid constraint means a non-GUID id segment never reaches this action, and routing
        /// answers 404.
        /// </summary>
        [HttpPost("{id:guid}/upload")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(403)]
        [ProducesResponseType(502)]
        public async Task<IActionResult> UploadFileToJobsPlanner(
            [FromRoute] Guid id,
            [FromQuery] string localFilePath)
        {
            if (string.IsNullOrWhiteSpace(localFilePath))
            {
                return BadRequest("localFilePath is required");
            }
            
            // File.Exists also returns false for malformed paths or ones the service cannot
            // inspect, so those surface as 404 as well.
            if (!System.IO.File.Exists(localFilePath))
            {
                return NotFound($"File not found at '{localFilePath}'");
            }
            
            // The token is requested only after both path checks pass, so bad input never triggers
            // an auth call.
            var accessToken = await authService.GetAccessToken();
            try
            {
                // The using declaration keeps the stream open until the try block ends, after the
                // awaited upload has read it.
                using var stream = System.IO.File.OpenRead(localFilePath);
                var fileName = System.IO.Path.GetFileName(localFilePath);
                var (isSuccess, message) = await dmsCloudApiClient.UploadFileToJobsPlanner(id, stream, fileName, accessToken, exportMonitor.Headers);
                
                if (!isSuccess)
                {
                    // 502 marks a refusal reported by the cloud client, with its message, as
                    // distinct from the local read failures below.
                    return StatusCode(502, $"The cloud rejected the upload. Details: {message}");
                }
                
                return Ok(new { Message = "File uploaded successfully", JobsPlannerId = id, FileName = fileName });
            }
            catch (UnauthorizedAccessException ex)
            {
                return StatusCode(403, $"Access denied reading '{localFilePath}'. The service does not have permission to read this file. Choose a readable file or run the service with sufficient privileges. Details: {ex.Message}");
            }
            catch (IOException ex)
            {
                // FileNotFoundException derives from IOException, so a file removed between the
                // Exists check and OpenRead ends here as 500 rather than 404.
                return StatusCode(500, $"Failed to read file '{localFilePath}'. Details: {ex.Message}");
            }
        }
    }
}
