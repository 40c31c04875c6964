/*
 * Writes the request-culture cookie and sends the user back to the page they came from;
 * CultureSelector navigates here with both query values.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using System.Security.Claims;
using System.Text.Json;
using Bridatec.Common;
using Bridatec.Utils;
using System.Text.Json.Serialization;
using Hangfire;

namespace LicensePortal.Controllers;

[Authorize]
[ApiExplorerSettings(IgnoreApi = true)]
[Microsoft.AspNetCore.Mvc.Route("[controller]/[action]")]
public class CultureController : Controller
{

    [HttpGet]
    public IActionResult SetCulture(string culture, string redirectUrl)
    {
        // A null culture leaves the cookie unchanged but still redirects; one culture name sets
        // both the formatting culture and the UI culture.
        if (culture != null)
            HttpContext.Response.Cookies.Append(
                CookieRequestCultureProvider.DefaultCookieName,
                CookieRequestCultureProvider.MakeCookieValue(new RequestCulture(culture, culture)));

        // LocalRedirect throws for absolute or off-site URLs, so only in-app paths are followed.
        return LocalRedirect(redirectUrl);
    }
}
