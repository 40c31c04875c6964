/*
 * Answers who the current user is, with their tenant, name, claims and roles. Most queries first
 * try the widget user. That user exists when widget mode is on and a token is set: its owner is
 * fetched through IWidgetService, kept until either setter runs, and its id, tenant and name win,
 * while its features and roles are asked of IWidgetService. Otherwise answers come from a
 * ClaimsPrincipal: the circuit's authenticated user if there is one, else the HTTP context's user,
 * else an empty principal. The one-argument feature check and IsHaveAnyFeatures skip the widget
 * user.
 */
using System.Security.Claims;
using Bridatec.Services;
using Microsoft.AspNetCore.Components.Authorization;

namespace Bridatec.Utils.Identity;

/// <summary>
/// The signed-in user of the current Blazor circuit or HTTP request. A background job has neither,
/// and gets "no user": Guid.Empty and false. In widget mode the user is the owner of the widget
/// token.
/// </summary>
public class IdentityHandler : IIdentityHandler
{
    /// <summary>
    /// BridatecClaimsPrincipalFactory writes claims under these types and the getters below read
    /// them back, so both sides must use the same strings.
    /// </summary>
    public const string TenantIdClaim = "TenantId";
    public const string NameSurnameClaim = "NameSurname";

    private readonly IServiceProvider _services;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IWidgetService _widgetService;
    /// <summary>
    /// Per-instance widget state; _widgetUser caches the token owner and is set back to null by
    /// either setter, so the next read fetches again.
    /// </summary>
    private bool _isWidget;
    private string _widgetToken;
    private Data.Models.User _widgetUser;

    public IdentityHandler(IServiceProvider services, IHttpContextAccessor httpContextAccessor, IWidgetService widgetService)
    {
        _services = services;
        _httpContextAccessor = httpContextAccessor;
        _widgetService = widgetService;
    }

    private ClaimsPrincipal Principal
    {
        get
        {
            // GetService returns null when no AuthenticationStateProvider is registered in this
            // scope, and the HTTP context's user is used instead.
            var provider = _services.GetService<AuthenticationStateProvider>();
            if (provider != null)
            {
                try
                {
                    // Inside a circuit the state is already known, so the task is complete.
                    var user = provider.GetAuthenticationStateAsync().GetAwaiter().GetResult().User;
                    // An unauthenticated circuit user is not returned, which gives the HTTP
                    // context's user a chance below.
                    if (user?.Identity?.IsAuthenticated == true)
                        return user;
                }
                catch (InvalidOperationException)
                {
                    // Not in a circuit: the provider has no state.
                }
            }
            // With no HTTP context this is an identity with no claims and IsAuthenticated false,
            // so every FindFirstValue below gives null.
            return _httpContextAccessor.HttpContext?.User ?? new ClaimsPrincipal(new ClaimsIdentity());
        }
    }

    /// <summary>
    /// The owner is fetched synchronously on first read and kept; a null result is not kept, so
    /// each later read asks IWidgetService again.
    /// </summary>
    private Data.Models.User WidgetUser => _isWidget && _widgetToken != null
        ? _widgetUser ??= _widgetService.Get(_widgetToken).GetAwaiter().GetResult()
        : null;

    /// <summary>
    /// A missing or malformed value, such as null or "abc", gives Guid.Empty instead of throwing.
    /// </summary>
    private static Guid ParseGuid(string value) => Guid.TryParse(value, out var id) ? id : Guid.Empty;

    public Guid GetCurrentUserId() => WidgetUser?.Id ?? ParseGuid(Principal.FindFirstValue(ClaimTypes.NameIdentifier));

    /// <summary>
    /// A widget user whose TenantId is null gives Guid.Empty and does not fall back to the claim.
    /// </summary>
    public Guid GetCurrentTenantId() => WidgetUser != null ? WidgetUser.TenantId ?? Guid.Empty : ParseGuid(Principal.FindFirstValue(TenantIdClaim));

    /// <summary>
    /// Unlike the tenant, a widget user with a null NameSurname falls through to the principal's
    /// claim, which may also be null.
    /// </summary>
    public string GetCurrentNameSurname() => WidgetUser?.NameSurname ?? Principal.FindFirstValue(NameSurnameClaim);

    public void SetIsWidget(bool isWidget)
    {
        _isWidget = isWidget;
        _widgetUser = null;
    }

    public bool GetIsWidget() => _isWidget;

    public void SetWidgetToken(string token)
    {
        _widgetToken = token;
        _widgetUser = null;
    }

    public string GetWidgetToken() => _widgetToken;

    /// <summary>
    /// Only checks that a claim of this type exists, whatever its value, and never consults the
    /// widget user.
    /// </summary>
    public bool IsHaveAFeature(string claimName) => Principal.HasClaim(x => x.Type == claimName);

    public bool IsHaveAFeature(string claimName, string claimValue)
    {
        var widgetUser = WidgetUser;
        if (widgetUser != null)
            return _widgetService.IsHaveAFeature(widgetUser.Id, claimName, claimValue).GetAwaiter().GetResult();
        return Principal.HasClaim(claimName, claimValue);
    }

    /// <summary>
    /// True when at least one name passes the one-argument check; an empty list gives false.
    /// </summary>
    public bool IsHaveAnyFeatures(params string[] claimNames) => claimNames.Any(IsHaveAFeature);

    public bool IsHaveARole(string roleName)
    {
        var widgetUser = WidgetUser;
        if (widgetUser != null)
            return _widgetService.IsInRole(widgetUser.Id, roleName).GetAwaiter().GetResult();
        return Principal.IsInRole(roleName);
    }

    /// <summary>
    /// A resolved widget owner counts as logged in even when the request carries no authenticated
    /// principal.
    /// </summary>
    public bool IsLoggedIn() => WidgetUser != null || Principal.Identity?.IsAuthenticated == true;
}
