/*
 * Exposes three read-only GET endpoints that forward catalog queries to the cloud API client. Each
 * action first awaits an access token from the auth service. It then passes that token, together
 * with the export monitor's Headers, to the matching client call, so the token must be fetched
 * before the call is made. Feed and table listings wrap whatever the client returns in a 200. The
 * single-item lookup returns 404 for a null or empty result, and otherwise sends the raw string as
 * JSON.
 */
using dmsCloudService.ApiClient;
using Microsoft.AspNetCore.Mvc;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using System;
using System.Threading.Tasks;

namespace dmsCloudService.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class CatalogController : Controller
    {
        private readonly IDmsCloudApiClient dmsCloudApiClient;
        private readonly IAuthService authService;
        private readonly ExportMonitor exportMonitor;

        public CatalogController(IDmsCloudApiClient dmsCloudApiClient, IAuthService authService, ExportMonitor exportMonitor)
        {
            this.dmsCloudApiClient = dmsCloudApiClient;
            this.authService = authService;
            this.exportMonitor = exportMonitor;
        }

        /// <summary>
        /// The entity comes from the path. Paging defaults to page 1 with 20 items, sorted by
        /// updatedAt in descending order, and a null updatedAfter is forwarded unchanged to the
        /// client.
        /// </summary>
        [HttpGet("{entity}/feed")]
        [ProducesResponseType(200)]
        public async Task<IActionResult> GetFeed(
            [FromRoute] string entity,
            [FromQuery] int pageNumber = 1,
            [FromQuery] int pageSize = 20,
            [FromQuery] DateTime? updatedAfter = null,
            [FromQuery] string sortBy = "updatedAt",
            [FromQuery] string sortOrder = "desc")
        {
            var accessToken = await this.authService.GetAccessToken();
            // The headers held by the export monitor are reused here, so catalog requests carry
            // the same extra headers as export traffic.
            var content = await this.dmsCloudApiClient.GetCatalogFeed(entity, pageNumber, pageSize, updatedAfter, sortBy, sortOrder, accessToken, this.exportMonitor.Headers);
            return Ok(content);
        }

        /// <summary>
        /// The :guid constraint means a non-GUID id never matches this route, so routing answers
        /// 404 before the action runs.
        /// </summary>
        [HttpGet("{entity}/feed/{id:guid}")]
        [ProducesResponseType(200)]
        public async Task<IActionResult> GetFeedById(
            [FromRoute] string entity,
            [FromRoute] Guid id)
        {
            var accessToken = await this.authService.GetAccessToken();
            var content = await this.dmsCloudApiClient.GetCatalogFeedById(entity, id, accessToken, this.exportMonitor.Headers);
            // A null or empty string from the client is treated as a missing item.
            if (string.IsNullOrEmpty(content))
            {
                return NotFound();
            }
            // Content sends the string as-is with a JSON media type, whereas Ok would serialize it
            // again as a quoted JSON string.
            return Content(content, "application/json");
        }

        [HttpGet("tables")]
        [ProducesResponseType(200)]
        public async Task<IActionResult> GetTables(
            [FromQuery] int pageNumber = 1,
            [FromQuery] int pageSize = 20,
            [FromQuery] string searchTerm = null,
            [FromQuery] string sortBy = "updatedAt",
            [FromQuery] string sortOrder = "desc")
        {
            var accessToken = await this.authService.GetAccessToken();
            // A null searchTerm is passed through, so the client receives no search filter value.
            var content = await this.dmsCloudApiClient.GetCatalogTables(pageNumber, pageSize, searchTerm, sortBy, sortOrder, accessToken, this.exportMonitor.Headers);
            return Ok(content);
        }
    }
}
