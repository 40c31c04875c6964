/*
 * Issues per-user login tokens and turns them into cookie sign-ins. A caller with the configured
 * API key posts credentials to GetAuthenticationToken, which returns the user's unexpired stored
 * token or, on refresh or when none is valid, has CreateTokenResult write a new GUID token and
 * expiry onto the user row. Login and LoginDirect later look that token up in the database and
 * sign the user in with a persistent cookie, while CheckAuthenticationToken only reports whether
 * it is valid. LoginOutside signs in by integration user id instead, gated by a setting and the
 * API key. The token and its expiry on the user record are the state these calls share.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Bridatec.Common.ServiceResult;
using Bridatec.Data;
using Bridatec.Data.Models;
using Bridatec.Data.Pocos;
using Bridatec.Data.Pocos.Dto;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Bridatec.Api
{
    [Route("api/[controller]")]
    [ApiController]
    public class AuthController : ControllerBase
    {
        private readonly AppSettings _appSettings;
        private readonly UserManager<User> _userManager;
        private readonly SignInManager<User> _signInManager;
        private readonly ApplicationDbContext _dbContext;

        public AuthController(ApplicationDbContext dbContext, IOptions<AppSettings> options, SignInManager<User> signInManager, UserManager<User> userManager)
        {
            _appSettings = options.Value;
            _dbContext = dbContext;
            _userManager = userManager;
            _signInManager = signInManager;
        }

        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpGet("areYouAlive")]
        public ServiceResult AreYouAlive()
        {
            return new ServiceResultBuilder().BuildSuccess("Yes Master!");
        }

        [HttpPost("getAuthenticationToken")]
        public async Task<ServiceResult<TokenResultDto>> GetAuthenticationToken(AuthenticationTokenRequestDto tokenRequestDto)
        {
            // A mismatched ApiKey header yields an error ServiceResult, not an HTTP error status.
            if (Request.Headers["ApiKey"] != _appSettings.ApiKey)
                return new ServiceResultBuilder<TokenResultDto>().BuildError("Forbidden Access");

            var user = await _userManager.FindByNameAsync(tokenRequestDto.Username);
            if (user != null)
                if (await _userManager.CheckPasswordAsync(user, tokenRequestDto.Password))
                {
                    // RefreshToken forces a new token even when the stored one is still valid.
                    if (tokenRequestDto.RefreshToken)
                        return await CreateTokenResult(user);

                    // Reusing the stored token while it is unexpired means repeated calls without
                    // RefreshToken return the same token and expiry.
                    if (user.Token.HasValue() && user.TokenExpireDate != null && user.TokenExpireDate >= DateTime.Now)
                        return new ServiceResultBuilder<TokenResultDto>().BuildSuccess(new TokenResultDto
                        {
                            Token = user.Token,
                            ExpireDate = user.TokenExpireDate.Value
                        });

                    // Reached when no stored token is valid, so a fresh one is issued and saved.
                    if (user != null)
                        return await CreateTokenResult(user);

                    return new ServiceResultBuilder<TokenResultDto>().BuildError("Invalid username or password");
                }

            // Unknown users and wrong passwords get the same message, so the caller cannot tell
            // which failed.
            return new ServiceResultBuilder<TokenResultDto>().BuildError("Invalid username or password");
        }

        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpGet("login")]
        public async Task<IActionResult> Login(string token, string returnUrl)
        {
            // Only active, non-deleted users whose token has not expired match, so an unknown or
            // expired token falls through to the login page.
            var user = await _dbContext.User
                .FirstOrDefaultAsync(x => x.Token == token && x.IsDeleted == false && x.IsActive && x.TokenExpireDate >= DateTime.Now);

            if (user == null)
                return LocalRedirect(Url.Content("~/" + _appSettings.RootFolder + "Identity/Account/Login?returnUrl=" + returnUrl));

            // A non-empty returnUrl becomes app-relative, for example "reports" maps to
            // "~/reports"; otherwise the app root is used.
            returnUrl = returnUrl.HasValue() ? Url.Content("~/" + returnUrl) : Url.Content("~/");

            // The expiry is non-null here because the query required it to be at or after now; for
            // example an expiry of 10:30 checked at 10:00 gives 30 minutes, which passes the check
            // below.
            var result = GetDateDiffMinutes(user.TokenExpireDate.Value, DateTime.Now);
            if (user != null)
                if (user.TokenExpireDate != null && result > 0)
                {
                    // The counters are saved before signing in, so each successful token login is
                    // recorded even if the redirect is never followed.
                    user.IsLoggedInWithToken = true;
                    user.LoginCount++;

                    _dbContext.User.Update(user);
                    await _dbContext.SaveChangesAsync();
                    // The second argument makes the authentication cookie persistent across
                    // browser sessions.
                    await _signInManager.SignInAsync(user, true);

                    return LocalRedirect(Url.Content(returnUrl));
                }
            return LocalRedirect(Url.Content("~/" + _appSettings.RootFolder + "Identity/Account/Login?returnUrl=" + returnUrl));
        }

        [HttpGet("logindirect/{token}")]
        public async Task<IActionResult> LoginDirect(string token)
        {
            var user = await _dbContext.User
                .FirstOrDefaultAsync(x => x.Token == token && x.IsDeleted == false && x.IsActive && x.TokenExpireDate >= DateTime.Now);

            if (user == null)
                return LocalRedirect(Url.Content("~/" + _appSettings.RootFolder + "Identity/Account/Login"));

            // Same expiry check as Login, but this path changes no user counters and always lands
            // on the app root.
            var result = GetDateDiffMinutes(user.TokenExpireDate.Value, DateTime.Now);
            if (user != null)
                if (user.TokenExpireDate != null && result > 0)
                {
                    await _signInManager.SignInAsync(user, true);
                    return LocalRedirect(Url.Content("~/"));
                }

            return LocalRedirect(Url.Content("~/" + _appSettings.RootFolder + "Identity/Account/Login"));
        }

        [HttpGet("checkAuthenticationToken/{token}")]
        public async Task<ServiceResult<TokenStatusResultDto>> CheckAuthenticationToken(string token)
        {
            if (Request.Headers["ApiKey"] != _appSettings.ApiKey)
                return new ServiceResultBuilder<TokenStatusResultDto>().BuildError("Forbidden Access");

            // Unlike Login, this check does not require IsActive, so an inactive user's unexpired
            // token still reports as valid.
            var result = await _dbContext.User.AnyAsync(x => x.Token == token && x.TokenExpireDate >= DateTime.Now && x.IsDeleted == false);

            return new ServiceResultBuilder<TokenStatusResultDto>().BuildSuccess(new TokenStatusResultDto { IsValid = result });
        }

        private async Task<ServiceResult<TokenResultDto>> CreateTokenResult(User user)
        {
            // Replacing the token means any token issued earlier for this user stops matching the
            // login lookups.
            user.Token = Guid.NewGuid().ToString();
            // Example: with AuthTokenExpireMinute set to 60, a token created at 10:00 expires at
            // 11:00 local time.
            user.TokenExpireDate = DateTime.Now.AddMinutes(_appSettings.AuthTokenExpireMinute);

            _dbContext.User.Update(user);
            await _dbContext.SaveChangesAsync();

            return new ServiceResultBuilder<TokenResultDto>().BuildSuccess(new TokenResultDto
            {
                Token = user.Token,
                ExpireDate = user.TokenExpireDate.Value
            });
        }

        private double GetDateDiffMinutes(DateTimeOffset d1, DateTimeOffset d2)
        {
            // Positive while d1 is later than d2; both callers pass the token expiry first and the
            // current time second.
            return (d1 - d2).TotalMinutes;
        }

        [HttpGet("loginoutside/{id}")]
        public async Task<IActionResult> LoginOutside(string id)
        {
            // The integrating system vouches for the user with the integration API's key.
            if (!_appSettings.LoginOutsideWithIntegratedUserIdEnabled || Request.Headers["ApiKey"] != _appSettings.ApiKey)
            {
                // Returns a bare 401 rather than a ServiceResult, because this endpoint serves
                // redirects, not JSON results.
                return Unauthorized();
            }
            // No token or expiry is involved; the integration user id alone identifies the user.
            var user = await _dbContext.User
                .FirstOrDefaultAsync(x => x.IntegrationUserId == id && x.IsDeleted == false);


            if (user != null)
            {
                // Inactive users are sent to the login page rather than signed in.
                if (user.IsActive)
                {
                    await _signInManager.SignInAsync(user, true);

                    return LocalRedirect(Url.Content("~/" + _appSettings.RootFolder));
                }
                return LocalRedirect(Url.Content("~/" + _appSettings.RootFolder + "Identity/Account/Login/"));
            }
            return LocalRedirect(Url.Content("~/" + _appSettings.RootFolder + "Identity/Account/Login/"));
        }

    }
}
