/*
 * Saves uploaded images under the web root's upload folder and returns their app-relative URL, and
 * exposes a download action that reads a session value and returns an empty 200.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Bridatec.Common.ServiceResult;
using Bridatec.Services;

namespace Bridatec.Api
{
    [ApiExplorerSettings(IgnoreApi = true)]
    public class FileController : ControllerBase
    {
        private readonly IWebHostEnvironment _environment;
        private readonly IDashboardService _dashboardService;
        public FileController(IWebHostEnvironment environment, IDashboardService dashboardService)
        {
            _environment = environment;
            _dashboardService = dashboardService;
        }


        [HttpPost("upload/image")]
        public IActionResult UploadFile(IFormFile file)
        {
            try
            {
                // Path.GetFileName drops any directory part of the client name; for example
                // "photo.png" becomes "photo.png_{guid}.png", and the GUID keeps names unique.
                var newFileName = $"{Path.GetFileName(file.FileName)}_{Guid.NewGuid()}{Path.GetExtension(file.FileName)}";
                // FileMode.Create overwrites an existing file; if the upload folder is missing,
                // the exception is caught below.
                using (FileStream fileStream = new FileStream(Path.Combine(_environment.WebRootPath, "upload", newFileName), FileMode.Create))
                {
                    file.CopyTo(fileStream);

                    var url = Url.Content("~/upload/" + newFileName);

                    return Ok(new ServiceResult<string>(url));
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a null file, returns 500 with the exception message as
                // the body.
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }
        }

        public IActionResult DownloadExcel()
        {
            string ReportName = HttpContext.Session.GetString("test");
            return Ok();
        }
    }
}
