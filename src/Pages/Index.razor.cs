/*
 * Renders the root page for signed-in users, showing AdminIndex when the user meets the
 * "AdminOnly" policy and UserIndex otherwise, through an AuthorizeView built by hand.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Bridatec.Resources;
 
namespace Bridatec.Pages;

[Authorize]
[Route("/")]
public class Index : ComponentBase
{
    [Inject]
    IStringLocalizer<App> L { get; set; }

    [Inject]
    IJSRuntime JSRuntime { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        RenderFragment<AuthenticationState> adminContent = context => adminBuilder =>
        {
            adminBuilder.OpenComponent<AdminIndex>(3);
            adminBuilder.CloseComponent();
        };

        RenderFragment<AuthenticationState> userContent = context => userBuilder =>
        {
            userBuilder.OpenComponent<UserIndex>(5);
            userBuilder.CloseComponent();
        };

        // Sequence numbers are fixed per call site so the diff algorithm can match frames between
        // renders. The fragments' numbers 3 and 5 sit between the outer ones.
        builder.OpenComponent<AuthorizeView>(0);
        builder.AddComponentParameter(1, nameof(AuthorizeView.Policy), "AdminOnly");
        builder.AddAttribute(2, nameof(AuthorizeView.Authorized), adminContent);
        // Users who fail the policy fall through to UserIndex.
        builder.AddAttribute(4, nameof(AuthorizeView.NotAuthorized), userContent);
        builder.CloseComponent();
    }
}
