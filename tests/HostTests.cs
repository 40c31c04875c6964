using Xunit;

namespace Bridatec.Tests;

public class HostTests : IClassFixture<BridatecFactory>
{
    private readonly BridatecFactory _factory;

    public HostTests(BridatecFactory factory)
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
