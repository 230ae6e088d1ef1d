/*
 * Downloads a file from the cloud API and saves it on the machine that runs this service, through
 * a single HTTP GET endpoint. The action first checks its query parameters, then gets an access
 * token from the auth service. It passes that token and the export monitor's headers to the cloud
 * client, which returns the file's stream and name. The file is written under that name into the
 * folder given by localPath, and write failures are mapped to HTTP status codes.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using dmsCloudService.ApiClient;
using dmsCloudService.ApiClient.Responses;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using dmsCloudService.Services.Requests;
using dmsCloudService.Services.Responses;
using Microsoft.AspNetCore.Mvc;

namespace dmsCloudService.Controllers
{
    [Route("api/file")]
    [ApiController]
    public class FileController : Controller
    {
        private readonly IDmsCloudApiClient dmsCloudApiClient;
        private readonly IAuthService authService;
        private readonly ExportMonitor exportMonitor;

        public FileController(IDmsCloudApiClient dmsCloudApiClient, IAuthService authService, ExportMonitor exportMonitor)
        {
            this.dmsCloudApiClient = dmsCloudApiClient;
            this.authService = authService;
            this.exportMonitor = exportMonitor;
        }

        [HttpGet("download")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(403)]
        [ProducesResponseType(404)]
        public async Task<IActionResult> Download([FromQuery] string fileUrl, [FromQuery] string localPath)
        {
            // Both parameters are checked before any token or cloud call, so a malformed request
            // never reaches the network.
            if (string.IsNullOrWhiteSpace(fileUrl))
            {
                return BadRequest("fileUrl is required");
            }
            if (string.IsNullOrWhiteSpace(localPath))
            {
                return BadRequest("localPath is required");
            }

            // Download from cloud
            var accessToken = await this.authService.GetAccessToken();
            // The tuple's middle element is ignored, and a null stream is the only sign that the
            // cloud has no such file.
            var (stream, _, fileName) = await this.dmsCloudApiClient.DownloadFile(fileUrl, accessToken, this.exportMonitor.Headers);
            if (stream == null)
            {
                return NotFound("File not found on the cloud");
            }

            // Determine target path on local service machine: the file goes into the folder that
            // localPath names, under its own name, so no other file can be named and overwritten
            var targetPath = localPath;
            // The path must be fully qualified, and then it counts as a folder if it ends in a
            // separator, already exists as a directory, or has no file-name part. For example,
            // "C:\data\" passes, while "data\" or a non-existent "C:\data\report.pdf" is rejected
            // below.
            var localPathDirectory = Path.IsPathFullyQualified(localPath) && (localPath.EndsWith(Path.DirectorySeparatorChar.ToString())
                || localPath.EndsWith(Path.AltDirectorySeparatorChar.ToString())
                || Directory.Exists(localPath) || string.IsNullOrEmpty(Path.GetFileName(localPath)));

            if (localPathDirectory)
            {
                // GetFileName strips any directory parts from the cloud-supplied name, so
                // "a/b/x.txt" becomes "x.txt" and the file always lands directly in the chosen
                // folder.
                var targetFileName = string.IsNullOrWhiteSpace(fileName) ? null : Path.GetFileName(fileName.Trim());
                // "." and ".." would resolve to the folder itself or its parent instead of a file,
                // so they are refused.
                if (string.IsNullOrWhiteSpace(targetFileName) || targetFileName == "." || targetFileName == "..")
                {
                    return BadRequest("localPath is a directory but the file name could not be determined");
                }
                targetPath = Path.Combine(localPath, targetFileName);
            }
            else
            {
                stream.Dispose();
                return BadRequest("localPath must be the full path of a folder");
            }

            // Write to local disk
            try
            {
                var directory = Path.GetDirectoryName(targetPath);
                // A folder given with a trailing separator may not exist yet; CreateDirectory also
                // builds any missing parent folders.
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                // FileMode.Create replaces an existing file of the same name in that folder.
                using (var fs = new FileStream(targetPath, FileMode.Create, FileAccess.Write))
                {
                    await stream.CopyToAsync(fs);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // Provide a clear message when write access is denied (e.g., C:\\ root without privileges)
                return StatusCode(403, $"Access denied writing to '{targetPath}'. The service does not have permission to write here. Choose a writable folder or run the service with sufficient privileges. Details: {ex.Message}");
            }
            catch (DirectoryNotFoundException ex)
            {
                // This handler must precede the IOException one because DirectoryNotFoundException
                // derives from IOException; in the other order a missing drive would be reported
                // as 500.
                return StatusCode(400, $"The path '{targetPath}' could not be resolved (drive missing or invalid). Details: {ex.Message}");
            }
            catch (IOException ex)
            {
                return StatusCode(500, $"Failed to write file to '{targetPath}'. Details: {ex.Message}");
            }
            finally
            {
                // Runs after a successful copy and after each handled exception, so the cloud
                // stream is released before any of these responses is returned.
                stream.Dispose();
            }

            // Build response with message and local path
            return Ok(new
            {
                message = "File downloaded successfully",
                path = targetPath,
            });
        }
    }
}
