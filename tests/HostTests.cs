using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace Bridatec.Tests;

public class HostTests : IClassFixture<WebApplicationFactory<Program>>
{
    private readonly WebApplicationFactory<Program> _factory;

    public HostTests(WebApplicationFactory<Program> factory)
    {
        _factory = factory;
    }

    [Fact]
    public async Task RootServesTheHostPageWithTheBlazorScript()
    {
        var client = _factory.CreateClient();

        var html = await client.GetStringAsync("/");

        Assert.Contains("_framework/blazor.server.js", html);
        Assert.Contains("<!--Blazor:", html);
    }
}
