using System.Net.Http.Json;
using Bridatec.Common.ServiceResult;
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

    [Fact]
    public async Task AnUploadedImageIsServedFromTheAddressItAnswers()
    {
        var client = _factory.CreateClient();
        var image = new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
        using var form = new MultipartFormDataContent { { new ByteArrayContent(image), "file", "logo.png" } };

        var answer = await (await client.PostAsync("/upload/image", form)).Content.ReadFromJsonAsync<ServiceResult<string>>();

        Assert.Equal(image, await client.GetByteArrayAsync(answer.Result));
    }
}
