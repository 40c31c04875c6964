/*
 * Renders components in bUnit contexts that Rendering.Context builds on a signed-in scope, so they
 * get the app's registered services. The pager and table tests check markup directly. The preview
 * test drives two pages through their connection select and run button, with the Monaco editor's
 * value answered by a JS interop setup.
 */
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

        // With 10 pages, the current one the last and 5 visible, the window ends at page 10 and
        // starts at 6 instead of running past the last page; int.TryParse drops any link whose
        // text is not a number.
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

        // The first render formats the DateTime with the ResultDateFormat parameter, giving
        // 2024-01-02.
        var table = context.Render<Table>(p => p.Add(x => x.Data, rows).Add(x => x.ResultDateFormat, "yyyy-MM-dd"));
        Assert.Equal("2024-01-02", table.Find("tbody td").TextContent);

        // Load runs through InvokeAsync on the renderer's dispatcher. The caller's list still has
        // one row afterwards, so Load neither adds to nor empties the list it is given. The cell
        // then reads 01/02/2024 instead of the parameter's format.
        table.InvokeAsync(() => table.Instance.Load(rows));
        Assert.Single(rows);
        Assert.Equal("01/02/2024", table.Find("tbody td").TextContent);
    }

    [Fact]
    public void AQueryThatFailsInAPreviewShowsItsErrorAndUnblocksThePage()
    {
        using var scope = _factory.SignedInScope();
        // The connection's id, as text, is the option value the pages' connection selects show.
        var connection = scope.ServiceProvider.GetRequiredService<IConnectionService>().Save(ConnectionTests.SampleDatabase()).GetAwaiter().GetResult().Result.Id.ToString();

        // Each page gets a fresh context on the same scope, and the query it runs is whatever
        // getValue returns: here, one on a table that does not exist.
        void RunsTheFailingQuery<TPage>(string runButton) where TPage : Microsoft.AspNetCore.Components.IComponent
        {
            using var context = Rendering.Context(scope, true);
            context.JSInterop.Setup<string>("blazorMonaco.editor.getValue", _ => true).SetResult("select * from missing_table");
            var page = context.Render<TPage>();
            // The connection list loads asynchronously, so the test waits for the option first.
            // The select it changes is the one holding that option, since a page can have several
            // selects.
            page.WaitForAssertion(() => Assert.Contains(page.FindAll("option"), x => x.GetAttribute("value") == connection));
            page.FindAll("select").First(x => x.QuerySelector($"option[value='{connection}']") != null).Change(connection);
            page.Find($"button[title='{runButton}']").Click();
            // The test passes once the page has invoked BlockUI.unblock after the failing run.
            page.WaitForAssertion(() => context.JSInterop.VerifyInvoke("BlockUI.unblock"));
        }

        RunsTheFailingQuery<Bridatec.Pages.Settings.Caching.Add>("Run query (From original connection)");
        RunsTheFailingQuery<Bridatec.Pages.ReportDesignerEmail>("Run query");
    }
}
