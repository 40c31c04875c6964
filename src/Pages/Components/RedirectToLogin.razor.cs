using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;
using Bridatec.Data.Pocos;

namespace Bridatec.Pages.Components;

/// <summary>
///     RedirectToLogin Component. It checks the user authentication state and, if the user is not
///     authenticated, redirects to the login page
/// </summary>
public class RedirectToLogin : ComponentBase
{
    [Parameter]
    public bool IsWidget { get; set; } = false;

    /// <summary>
    ///     The current Task of Authentication state
    /// </summary>
    [CascadingParameter]
    protected Task<AuthenticationState> AuthStat { get; set; }

    /// <summary>
    ///     The injected application settings options
    /// </summary>
    [Inject]
    private IOptions<AppSettings> options { get; set; }

    /// <summary>
    ///     The injected <see cref="NavigationManager" /> used for redirection
    /// </summary>
    [Inject]
    private NavigationManager nav { get; set; }

    /// <summary>
    ///     The injected <see cref="IJSRuntime" /> for JavaScript interop
    /// </summary>
    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    /// <summary>
    ///     The OnInitializedAsync life-cycle event <see cref="OnInitializedAsync" /> method
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // RootFolder is joined directly before "Identity", so it has to end with "/" or be empty.
        var baseUrl = $"/{options.Value.RootFolder}";
        // authentication function 
        var authState = await AuthStat;
        var user = authState.User;
        // Authenticated users are left on the page and nothing is rendered or changed.
        if (!user.Identity.IsAuthenticated)
        {
            // The current address relative to the app base, sent back rooted as returnUrl after
            // sign-in, which accepts only local paths. It is empty at the app root, so no parameter
            // is added then.
            var returnUrl = nav.ToBaseRelativePath(nav.Uri);
            if (string.IsNullOrWhiteSpace(returnUrl))
            {
                // forceLoad true makes a full browser request, so the server handles the sign-in
                // page rather than the Blazor router.
                nav.NavigateTo($"{baseUrl}Identity/Account/Login", true);
            }
            else
            {
                nav.NavigateTo($"{baseUrl}Identity/Account/Login?returnUrl=" + Uri.EscapeDataString(baseUrl + returnUrl), true);
            }
        }
    }
}
