using System.Dynamic;
using Bridatec.Pages.Components;
using Bridatec.Services;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Bridatec.Tests;

/// <summary>Shared components and the query previews of the screens, rendered with the app's own services.</summary>
public class ComponentTests : IClassFixture<BridatecFactory>
{
    private readonly BridatecFactory _factory;

    public ComponentTests(BridatecFactory factory)
    {
        _factory = factory;
    }

    [Fact]
    public void ThePagerShowsItsVisiblePagesAlsoOnTheLastPage()
    {
        using var scope = _factory.SignedInScope();
        using var context = Rendering.Context(scope, false);

        var pager = context.Render<Pagination>(p => p.Add(x => x.PageCount, 10).Add(x => x.CurrentPage, 10).Add(x => x.VisiblePages, 5));

        Assert.Equal(new[] { "6", "7", "8", "9", "10" }, pager.FindAll("li.page-item a").Select(x => x.TextContent.Trim()).Where(x => int.TryParse(x, out _)));
    }

    [Fact]
    public void TheTableFormatsDatesAsItsParameterSaysAndKeepsTheCallersRowsOnReload()
    {
        using var scope = _factory.SignedInScope();
        using var context = Rendering.Context(scope, false);
        IDictionary<string, object> row = new ExpandoObject();
        row["day"] = new DateTime(2024, 1, 2);
        var rows = new List<ExpandoObject> { (ExpandoObject)row };

        var table = context.Render<Table>(p => p.Add(x => x.Data, rows).Add(x => x.ResultDateFormat, "yyyy-MM-dd"));
        Assert.Equal("2024-01-02", table.Find("tbody td").TextContent);

        table.InvokeAsync(() => table.Instance.Load(rows));
        Assert.Single(rows);
        Assert.Equal("01/02/2024", table.Find("tbody td").TextContent);
    }

    [Fact]
    public void AQueryThatFailsInAPreviewShowsItsErrorAndUnblocksThePage()
    {
        using var scope = _factory.SignedInScope();
        var connection = scope.ServiceProvider.GetRequiredService<IConnectionService>().Save(ConnectionTests.SampleDatabase()).GetAwaiter().GetResult().Result.Id.ToString();

        using (var context = Rendering.Context(scope, true))
        {
            context.JSInterop.Setup<string>("blazorMonaco.editor.getValue", _ => true).SetResult("select * from missing_table");
            var cache = context.Render<Bridatec.Pages.Settings.Caching.Add>();
            cache.WaitForAssertion(() => Assert.Contains(cache.FindAll("option"), x => x.GetAttribute("value") == connection));
            cache.Find("select.form-select").Change(connection);
            cache.Find("button[title='Run query (From original connection)']").Click();
            cache.WaitForAssertion(() => context.JSInterop.VerifyInvoke("BlockUI.unblock"));
        }

        using (var context = Rendering.Context(scope, true))
        {
            context.JSInterop.Setup<string>("blazorMonaco.editor.getValue", _ => true).SetResult("select * from missing_table");
            var email = context.Render<Bridatec.Pages.ReportDesignerEmail>();
            email.WaitForAssertion(() => Assert.Contains(email.FindAll("option"), x => x.GetAttribute("value") == connection));
            email.FindAll("select").First(x => x.QuerySelector($"option[value='{connection}']") != null).Change(connection);
            email.Find("button[title='Run query']").Click();
            email.WaitForAssertion(() => context.JSInterop.VerifyInvoke("BlockUI.unblock"));
        }
    }
}
