/*
 * Answers GET api/units with the units held in UnitsCache, so each request reads cached data
 * without calling a service.
 */
using dmsCloudService.Caches;
using dmsCloudService.Services.Responses;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace dmsCloudService.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class UnitsController : Controller
    {
        private readonly UnitsCache unitsCache;

        public UnitsController(UnitsCache unitsCache)
        {
            // A null cache fails at construction rather than on the first request.
            this.unitsCache = unitsCache ?? throw new ArgumentNullException(nameof(unitsCache));
        }

        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<UnitResponse>), 200)]
        public IActionResult Get()
        {
            var responses = unitsCache.GetUnits();
            return Ok(responses);
        }
    }
}
