/*
 * Serves a small identity endpoint at /home that reports the service name, hosting environment, a
 * fixed "UTC" label and the startup time as day, abbreviated month, year and 24-hour time.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using System;

namespace dmsCloudService.Controllers
{
    public class HomeController : Controller
    {
        private readonly IWebHostEnvironment env;

        public HomeController(IWebHostEnvironment env)
        {
            // A null environment is rejected at construction rather than when Ping first runs.
            this.env = env ?? throw new ArgumentNullException(nameof(env));
        }

        [HttpGet("home")]
        public IActionResult Ping()
        {
            return Ok(new
            {
                service = "dms-cloud-service",
                environment = env.EnvironmentName,
                timeZone = "UTC",
                startupTime = Helpers.StartupHelper.StartupTime.ToString("dd MMM yyyy HH:mm:ss")
            });
        }
    }
}
