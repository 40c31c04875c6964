/*
 * Rendering builds bUnit contexts around the application's own service scope, with a signed-in
 * user who may also be an administrator. The ShellTests tests navigate to an address before
 * rendering the App root component. They then check either the markup or the navigation history.
 * Because routing and rendering can finish after Render returns, the tests wait with
 * WaitForAssertion or with the polling helper WaitFor.
 */
using System.Security.Claims;
using Bridatec.Common;
using Bunit;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Bridatec.Data.Pocos;
using Microsoft.Extensions.Options;
using Radzen;
using Xunit;

namespace Bridatec.Tests;

/// <summary>A test renderer with the program's own services, as a signed-in user.</summary>
public static class Rendering
{
    public static BunitContext Context(IServiceScope scope, bool admin)
    {
        var context = new BunitContext();
        // In loose mode, JavaScript interop calls that were not set up return default values
        // instead of throwing.
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        // Radzen's services follow the navigation of the renderer they serve.
        context.Services.AddRadzenComponents();
        // The test renderer has options of its own: the program's settings are handed over.
        context.Services.AddSingleton(scope.ServiceProvider.GetRequiredService<IOptions<AppSettings>>());
        // Any service the test context does not register itself is resolved from the application
        // scope, so pages get the real data services.
        context.Services.AddFallbackServiceProvider(scope.ServiceProvider);
        var authorization = context.AddAuthorization();
        // The user name is the owner's email, so pages act as the tenant owner.
        authorization.SetAuthorized(BridatecFactory.OwnerEmail);
        if (admin)
        {
            // The claim and the AdminOnly policy are granted only for admin contexts, and that
            // difference is what the admin-menu test relies on.
            authorization.SetClaims(new Claim(Constants.IsTenantAdmin, "True"));
            authorization.SetPolicies("AdminOnly");
        }
        return context;
    }
}

/// <summary>The application's root component rendered with the app's own services, as a signed-in user.</summary>
public class ShellTests : IClassFixture<BridatecFactory>
{
    private readonly BridatecFactory _factory;

    public ShellTests(BridatecFactory factory)
    {
        _factory = factory;
    }

    [Fact]
    public void AnUnknownAddressShowsTheNotFoundTextInsideTheShellWithTheAdminMenuForAdminsOnly()
    {
        using var scope = _factory.SignedInScope();
        using (var admin = Rendering.Context(scope, true))
        {
            // The address is set before Render, so the router sees it on the first render.
            admin.Services.GetRequiredService<NavigationManager>().NavigateTo("/no-such-page");
            var shell = admin.Render<App>();
            shell.WaitForAssertion(() => Assert.Contains("Sorry, there is nothing at this address.", shell.Markup));
            Assert.Contains("Administration", shell.Markup);
            Assert.Contains("Users", shell.Markup);
        }

        // The same application scope is reused with a new context that has no admin claim or
        // policy.
        using var user = Rendering.Context(scope, false);
        user.Services.GetRequiredService<NavigationManager>().NavigateTo("/no-such-page");
        var plain = user.Render<App>();
        plain.WaitForAssertion(() => Assert.Contains("Sorry, there is nothing at this address.", plain.Markup));
        Assert.DoesNotContain("Administration", plain.Markup);
    }

    [Theory]
    [InlineData("/dashboard/show/6f1c2a53-9a4e-4c57-b8a3-2f0d6f6b1e02")]
    [InlineData("/askAI")]
    public void LicensedPagesSendTheUserToTheLicencePage(string address)
    {
        using var scope = _factory.SignedInScope();
        using var context = Rendering.Context(scope, true);
        // The cast exposes History, which records every navigation, including the redirect to the
        // licence page.
        var navigation = (BunitNavigationManager)context.Services.GetRequiredService<NavigationManager>();
        navigation.NavigateTo(address);

        context.Render<App>();

        // The licence stand-in refuses, and the shipped settings are self-hosted (Truncate).
        WaitFor(() => navigation.History.Any(x => x.Uri == "/license"), () => string.Join(", ", navigation.History.Select(x => x.Uri)));
    }

    [Fact]
    public void AWidgetWithAValidTokenShowsTheUnauthorizedWidget()
    {
        var token = Guid.NewGuid().ToString();
        // The token is written and saved, and the context is disposed, before rendering, so the
        // page reads the committed value; it expires in one hour and is still valid.
        using (var db = _factory.CreateContext())
        {
            var owner = db.User.Single(x => x.UserName == BridatecFactory.OwnerEmail);
            owner.Token = token;
            owner.TokenExpireDate = DateTime.Now.AddHours(1);
            db.SaveChanges();
        }
        // A plain scope, not a signed-in one: the widget address carries the token instead.
        using var scope = _factory.Services.CreateScope();
        using var context = Rendering.Context(scope, false);
        context.Services.GetRequiredService<NavigationManager>().NavigateTo("/widget/reports/" + token);

        var widget = context.Render<App>();

        // The check waits until at least one warning alert appears before reading its text.
        widget.WaitForAssertion(() => Assert.NotEmpty(widget.FindAll("div.alert-warning")));
        Assert.Contains("You are not authorized to see this page.", widget.Find("div.alert-warning").TextContent);
    }

    private static void WaitFor(Func<bool> condition, Func<string> describe)
    {
        // Checks the condition every 50 ms for up to 10 seconds, then asserts it one last time;
        // the failure message comes from describe, for example the list of visited addresses.
        var until = DateTime.Now.AddSeconds(10);
        while (!condition() && DateTime.Now < until)
            Thread.Sleep(50);
        Assert.True(condition(), describe());
    }
}
