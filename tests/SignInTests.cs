/*
 * HTTP-level tests run through the test server's client: the Identity sign-in form, the token API,
 * the integration user API and the culture endpoint. SignIn scrapes the antiforgery token from the
 * login page and posts the form with the same client. It reports success by the presence of the
 * Identity application cookie. Calls to the token and integration APIs send ApiKey as a request
 * header. The tests share one BridatecFactory, so users they create persist across tests. Clients
 * are built with AllowAutoRedirect off wherever a test inspects the redirect Location or
 * Set-Cookie.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Bridatec.Common.ServiceResult;
using Bridatec.Data.Models;
using Bridatec.Data.Pocos.Dto;
using Bridatec.Data.ViewModels;
using Bridatec.Services;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Bridatec.Tests;

public class SignInTests : IClassFixture<BridatecFactory>
{
    /// <summary>
    /// Sent as the ApiKey request header; the tests expect the running app to accept this value.
    /// </summary>
    private const string ApiKey = "change-this-api-key";
    private readonly BridatecFactory _factory;

    public SignInTests(BridatecFactory factory)
    {
        _factory = factory;
        // xUnit creates a new class instance for each test, so this write to the shared fixture's
        // settings happens before every test.
        factory.Settings["AppSettings:LoginOutsideWithIntegratedUserIdEnabled"] = "true";
    }

    /// <summary>Signs in through the stock sign-in page; true when the sign-in cookie is set.</summary>
    private async Task<(bool signedIn, HttpResponseMessage response)> SignIn(HttpClient client, string email, string password, string returnUrl = "/")
    {
        var page = await client.GetStringAsync("/Identity/Account/Login?returnUrl=" + Uri.EscapeDataString(returnUrl));
        // The pattern depends on the hidden input rendering its name, type and value attributes in
        // that order.
        var token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        // The post goes through the same client as the GET, so the antiforgery cookie that came
        // with the page goes along with the token.
        var response = await client.PostAsync("/Identity/Account/Login?returnUrl=" + Uri.EscapeDataString(returnUrl), new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["Input.Email"] = email,
            ["Input.Password"] = password,
            ["__RequestVerificationToken"] = token
        }));
        // Success is judged by the Identity application cookie, not by the status code.
        var signedIn = response.Headers.TryGetValues("Set-Cookie", out var cookies) && cookies.Any(x => x.StartsWith(".AspNetCore.Identity.Application="));
        return (signedIn, response);
    }

    [Fact]
    public async Task TheOwnerSignsInBackToTheDeepLinkAndADeactivatedUserCannot()
    {
        var client = _factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        var (signedIn, response) = await SignIn(client, BridatecFactory.OwnerEmail, "owner123", "/settings/tags");
        Assert.True(signedIn);
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        // The relative Location shows that the return address survived the sign-in.
        Assert.Equal("/settings/tags", response.Headers.Location.OriginalString);

        using (var scope = _factory.SignedInScope())
        {
            var users = scope.ServiceProvider.GetRequiredService<IUserService>();
            // The user is created active and then deactivated by a second save, so the refusal
            // below comes from the deactivation.
            var user = (await users.Save(new UserViewModel { Email = "inactive@example.com", NameSurname = "Gone", Password = "secret1", IsActive = true })).Result;
            user.IsActive = false;
            await users.Save(user);
        }
        // A fresh client holds none of the owner's cookies.
        var other = _factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        Assert.False((await SignIn(other, "inactive@example.com", "secret1")).signedIn);
    }

    [Fact]
    public async Task TheTokenApiChecksTheApiKeyAndTellsValidTokensFromExpiredOnes()
    {
        var client = _factory.CreateClient();
        var request = new AuthenticationTokenRequestDto { Username = BridatecFactory.OwnerEmail, Password = "owner123" };

        // Sent without the ApiKey header; the refusal is read from the result body, not the HTTP
        // status.
        var refused = await (await client.PostAsJsonAsync("/api/auth/getAuthenticationToken", request)).Content.ReadFromJsonAsync<ServiceResult<TokenResultDto>>();
        Assert.Equal(ServiceResultStatusEnum.Error, refused.Status);

        // Headers added to DefaultRequestHeaders go with every later request from this client.
        client.DefaultRequestHeaders.Add("ApiKey", ApiKey);
        var token = await (await client.PostAsJsonAsync("/api/auth/getAuthenticationToken", request)).Content.ReadFromJsonAsync<ServiceResult<TokenResultDto>>();
        Assert.Equal(ServiceResultStatusEnum.Success, token.Status);
        Assert.True(token.Result.ExpireDate > DateTime.Now);

        var valid = await client.GetFromJsonAsync<ServiceResult<TokenStatusResultDto>>("/api/auth/checkAuthenticationToken/" + token.Result.Token);
        Assert.True(valid.Result.IsValid);

        // Both token logins sign the user in, then go on to the return address or home.
        var browser = _factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        // The returnUrl is given without a leading slash, and the redirect is expected at
        // /settings/tags; logindirect has no return address and goes home.
        foreach (var (path, location) in new[] { ("/api/auth/login?token=" + token.Result.Token + "&returnUrl=settings/tags", "/settings/tags"), ("/api/auth/logindirect/" + token.Result.Token, "/") })
        {
            var login = await browser.GetAsync(path);
            Assert.Equal(location, login.Headers.Location.OriginalString);
            Assert.Contains(login.Headers.GetValues("Set-Cookie"), x => x.StartsWith(".AspNetCore.Identity.Application="));
        }

        using (var context = _factory.CreateContext())
        {
            // The expiry is moved one minute into the past directly in the database; Single
            // requires the token to belong to exactly one user.
            context.User.Single(x => x.Token == token.Result.Token).TokenExpireDate = DateTime.Now.AddMinutes(-1);
            context.SaveChanges();
        }
        var expired = await client.GetFromJsonAsync<ServiceResult<TokenStatusResultDto>>("/api/auth/checkAuthenticationToken/" + token.Result.Token);
        Assert.False(expired.Result.IsValid);
    }

    [Fact]
    public async Task TheIntegrationApiSavesReadsAndDeactivatesUsers()
    {
        var client = _factory.CreateClient();
        client.DefaultRequestHeaders.Add("ApiKey", ApiKey);
        Guid parameterId;
        using (var scope = _factory.SignedInScope())
            parameterId = (await scope.ServiceProvider.GetRequiredService<IReportParameterService>().SaveUserParameter(new UserParameterViewModel { Name = "Region" })).Result.Id.Value;

        // ext-42 is the integrating system's own user id, used by every later call and matched
        // against IntegrationUserId at the end.
        var saved = await (await client.PostAsJsonAsync("/api/report/saveuser", new IntegrationUserDto
        {
            Id = "ext-42", Email = "partner@example.com", NameSurname = "Partner User", Password = "secret1", IsActive = true,
            Parameters = { new IntegrationUserParameterUserDto { ParameterId = parameterId, Value = "North" } }
        })).Content.ReadFromJsonAsync<ServiceResult>();
        Assert.Equal(ServiceResultStatusEnum.Success, saved.Status);

        var user = await client.GetFromJsonAsync<ServiceResult<UserResultDto>>("/api/report/getuser/ext-42");
        Assert.Equal("Partner User", user.Result.Dto.NameSurname);
        var parameter = Assert.Single(user.Result.Dto.Parameters);
        // The read-back resolves the parameter Id to its name, Region, alongside the stored value.
        Assert.Equal(("Region", "North"), (parameter.ParameterName, parameter.Value));
        // An unknown parameter name comes back as an Error result.
        Assert.Equal(ServiceResultStatusEnum.Error, (await client.GetFromJsonAsync<ServiceResult<UserParameterResultDto>>("/api/report/getparameter/NoSuchParameter")).Status);

        // The integrating system signs its user in with the API key; a caller without it is refused.
        var browser = _factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        // This client has no ApiKey header yet, so the outside login is refused with 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await browser.GetAsync("/api/auth/loginoutside/ext-42")).StatusCode);
        browser.DefaultRequestHeaders.Add("ApiKey", ApiKey);
        var outside = await browser.GetAsync("/api/auth/loginoutside/ext-42");
        Assert.Contains(outside.Headers.GetValues("Set-Cookie"), x => x.StartsWith(".AspNetCore.Identity.Application="));

        // A password the Identity rules refuse is an error, and the old one still signs in.
        var refused = await (await client.PostAsJsonAsync("/api/report/updatepassword", new IntegrationUserPasswordDto { Id = "ext-42", NewPassword = "abc" })).Content.ReadFromJsonAsync<ServiceResult>();
        Assert.Equal(ServiceResultStatusEnum.Error, refused.Status);
        // A new client signs in with secret1, showing that the refused update left the password
        // unchanged.
        Assert.True((await SignIn(_factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false }), "partner@example.com", "secret1")).signedIn);

        // The response is not checked; the database read below is the proof.
        await client.GetFromJsonAsync<ServiceResult>("/api/report/deleteuser/ext-42");
        using var context = _factory.CreateContext();
        // The user record remains and is only marked inactive, which is why Single still finds it.
        Assert.False(context.User.Single(x => x.IntegrationUserId == "ext-42").IsActive);
    }

    [Fact]
    public async Task SetCultureWritesTheCultureCookieAndRedirects()
    {
        var client = _factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        // The sign-in result is not asserted; it only gives the client a signed-in cookie.
        await SignIn(client, BridatecFactory.OwnerEmail, "owner123");

        var response = await client.GetAsync("/Culture/SetCulture?culture=tr-TR&redirectUrl=%2Fsettings%2Ftags");

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Equal("/settings/tags", response.Headers.Location.OriginalString);
        // The value is the percent-encoded form of c=tr-TR|uic=tr-TR, the format of ASP.NET Core's
        // request-culture cookie.
        Assert.Contains(response.Headers.GetValues("Set-Cookie"), x => x.StartsWith(".AspNetCore.Culture=c%3Dtr-TR%7Cuic%3Dtr-TR"));
    }
}
