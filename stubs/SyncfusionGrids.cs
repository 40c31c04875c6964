// Stand-in for Syncfusion's Blazor grid (Syncfusion.Blazor.Grids; a paid licence, not used here):
// only the members DynamicGridClientSide calls. SfGrid renders its DataSource as an HTML table
// of the declared columns, pages by GridPageSettings.PageSize, sorts by a header click and raises
// OnToolbarClick for its toolbar items. Its Excel and PDF exports write the declared columns and
// all rows, in the grid's order, with EPPlus and PdfSharpCore, and hand the file to the browser's
// downloadFile. Filter menus and grouping do nothing visible.
using System.Dynamic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using OfficeOpenXml;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using Syncfusion.Blazor.Navigations;

namespace Syncfusion.Blazor.Grids;

public enum ColumnType { None, String, Number, Boolean, Date }
public enum FilterType { Menu, Excel, CheckBox }
public enum AggregateType { Sum, Average, Count, Min, Max }
public enum Action { None, Paging, Sorting, Filtering, Grouping, UnGrouping, Refresh }
public enum GroupAction { Add, Remove }
public enum Operator { None, Equal, NotEqual, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual, StartsWith, EndsWith, Contains }

public class FilterObject
{
    public string Field { get; set; }
    public string Predicate { get; set; }
    public object Value { get; set; }
    public object ActualValue { get; set; }
    public Operator Operator { get; set; }
}

public class ActionEventArgs<T>
{
    public Action RequestType { get; set; }
    public FilterObject CurrentFilterObject { get; set; }
}

public class GroupedEventArgs
{
    public GroupAction Action { get; set; }
    public string ColumnName { get; set; }
}

public class AggregateTemplateContext
{
    public object Sum { get; set; }
}

/// <summary>What the grid's child components register with it.</summary>
internal interface IGridParent
{
    void SetColumns(GridColumns columns);
    void SetPageSize(int pageSize);
    void SetEvents(object events);
    void ColumnsChanged();
}

public class SfGrid<TValue> : ComponentBase, IGridParent
{
    [Parameter] public IEnumerable<TValue> DataSource { get; set; }
    /// <summary>
    /// AllowFiltering, AllowTextWrap, AllowResizing, ShowColumnChooser, AllowGrouping,
    /// EnableVirtualization and Height are taken but not used. No filter menu, text wrapping,
    /// resizing, column chooser, grouping or virtual scrolling is done, all of which the Syncfusion
    /// grid offers for these settings.
    /// </summary>
    [Parameter] public bool AllowFiltering { get; set; }
    [Parameter] public bool AllowPaging { get; set; }
    /// <summary>
    /// The exports below run whether or not these flags are set, where Syncfusion exports only when
    /// the matching flag is true.
    /// </summary>
    [Parameter] public bool AllowExcelExport { get; set; }
    [Parameter] public bool AllowPdfExport { get; set; }
    [Parameter] public bool AllowTextWrap { get; set; }
    [Parameter] public bool AllowResizing { get; set; }
    [Parameter] public bool AllowSorting { get; set; }
    [Parameter] public bool ShowColumnChooser { get; set; }
    [Parameter] public bool AllowGrouping { get; set; }
    [Parameter] public bool EnableVirtualization { get; set; }
    [Parameter] public List<object> Toolbar { get; set; }
    [Parameter] public string Height { get; set; }
    [Parameter] public string Width { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    private GridColumns _columns;
    private GridEvents<TValue> _events;
    private int _pageSize = 12;
    private int _page = 1;
    private string _sortField;
    private bool _sortDescending;

    void IGridParent.SetColumns(GridColumns columns) => _columns = columns;
    void IGridParent.SetPageSize(int pageSize) => _pageSize = pageSize > 0 ? pageSize : _pageSize;
    void IGridParent.SetEvents(object events) => _events = events as GridEvents<TValue>;

    /// <summary>Re-renders after the column set changes while the grid renders.</summary>
    void IGridParent.ColumnsChanged() => InvokeAsync(StateHasChanged);

    private IEnumerable<TValue> SortedRows()
    {
        var rows = DataSource ?? Enumerable.Empty<TValue>();
        if (_sortField == null)
            return rows;
        Func<TValue, object> key = row => ValueOf(row, _sortField);
        return _sortDescending ? rows.OrderByDescending(key, Comparer<object>.Default) : rows.OrderBy(key, Comparer<object>.Default);
    }

    private int PageCount => AllowPaging ? Math.Max(1, (int)Math.Ceiling(SortedRows().Count() / (double)_pageSize)) : 1;

    private List<TValue> PageRows()
    {
        var rows = SortedRows();
        return (AllowPaging ? rows.Skip((_page - 1) * _pageSize).Take(_pageSize) : rows).ToList();
    }

    private static object ValueOf(TValue row, string field)
    {
        if (row is IDictionary<string, object> dictionary)
            return dictionary.TryGetValue(field, out var value) ? value : null;
        return typeof(TValue).GetProperty(field)?.GetValue(row);
    }

    /// <summary>The rows of the current page.</summary>
    public object CurrentViewData => PageRows();

    public Task Refresh()
    {
        _page = Math.Min(_page, PageCount);
        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Changing page raises no OnActionBegin here, where Syncfusion raises it with RequestType
    /// Paging.
    /// </summary>
    public Task GoToPageAsync(int page)
    {
        _page = Math.Clamp(page, 1, PageCount);
        StateHasChanged();
        return Task.CompletedTask;
    }

    [Inject] private IJSRuntime JSRuntime { get; set; }

    /// <summary>The declared columns and every row's values under them, in the grid's order.</summary>
    private (List<string> Fields, List<object[]> Rows) ExportData()
    {
        var fields = _columns?.Columns.Select(x => x.Field).ToList() ?? new List<string>();
        var rows = SortedRows().Select(row => fields.Select(field => Bridatec.Data.Extensions.AsCell(ValueOf(row, field))).ToArray()).ToList();
        return (fields, rows);
    }

    private Task Download(string fileName, string contentType, byte[] content)
        => JSRuntime.InvokeVoidAsync("downloadFile", fileName, contentType, Convert.ToBase64String(content)).AsTask();

    public Task ExportToPdfAsync()
    {
        var (fields, rows) = ExportData();
        using var document = new PdfDocument();
        var font = new XFont("DejaVu Sans", 8);
        var bold = new XFont("DejaVu Sans", 8, XFontStyle.Bold);
        const double margin = 30, rowHeight = 14;
        XGraphics graphics = null;
        double y = 0, width = 0;
        void Line(IEnumerable<object> values, XFont lineFont)
        {
            if (graphics == null || y + rowHeight > graphics.PageSize.Height - margin)
            {
                graphics?.Dispose();
                var page = document.AddPage();
                page.Orientation = PdfSharpCore.PageOrientation.Landscape;
                graphics = XGraphics.FromPdfPage(page);
                width = (page.Width.Point - 2 * margin) / Math.Max(1, fields.Count);
                y = margin;
            }
            var x = margin;
            foreach (var value in values)
            {
                // A value longer than its column is cut to fit.
                var text = value is DateTime date ? date.ToString("yyyy-MM-dd") : value?.ToString() ?? "";
                while (text.Length > 1 && graphics.MeasureString(text, lineFont).Width > width - 4)
                    text = text[..^1];
                graphics.DrawString(text, lineFont, XBrushes.Black, new XRect(x + 2, y, width - 4, rowHeight), XStringFormats.CenterLeft);
                x += width;
            }
            y += rowHeight;
        }
        Line(fields, bold);
        rows.ForEach(row => Line(row, font));
        graphics.Dispose();
        using var stream = new MemoryStream();
        document.Save(stream);
        return Download("Export.pdf", "application/pdf", stream.ToArray());
    }

    public Task ExportToExcelAsync()
    {
        var (fields, rows) = ExportData();
        using var package = new ExcelPackage();
        var sheet = package.Workbook.Worksheets.Add("Export");
        // A grid with no columns (a run that failed or found nothing) gives an empty sheet.
        if (fields.Count > 0)
            sheet.Cells[1, 1].LoadFromArrays(new[] { fields.ToArray<object>() }.Concat(rows));
        sheet.Row(1).Style.Font.Bold = true;
        for (var column = 0; column < fields.Count; column++)
            if (rows.Any(row => row[column] is DateTime))
                sheet.Column(column + 1).Style.Numberformat.Format = "yyyy-mm-dd";
        return Download("Export.xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", package.GetAsByteArray());
    }

    /// <summary>Every row the grid shows, in its order, across all pages.</summary>
    public Task<object> GetFilteredRecordsAsync() => Task.FromResult<object>(SortedRows().ToList());

    private async Task Sort(string field)
    {
        if (!AllowSorting)
            return;
        // A click on the sorted column flips its direction and a click on another column sorts it
        // ascending. The sort is already in place when OnActionBegin is raised and the arguments
        // carry no Cancel, where Syncfusion raises OnActionBegin before the action and lets the
        // handler cancel it.
        _sortDescending = _sortField == field && !_sortDescending;
        _sortField = field;
        if (_events != null)
            await _events.OnActionBegin.InvokeAsync(new ActionEventArgs<TValue> { RequestType = Action.Sorting });
    }

    private Task ToolbarClick(ItemModel item)
        => _events?.OnToolbarClick.InvokeAsync(new ClickEventArgs { Item = item }) ?? Task.CompletedTask;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<IGridParent>>(0);
        builder.AddComponentParameter(1, "Value", (IGridParent)this);
        builder.AddComponentParameter(2, "IsFixed", true);
        builder.AddComponentParameter(3, "ChildContent", ChildContent);
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "e-grid");
        builder.AddAttribute(6, "style", $"width:{Width}");

        var items = Toolbar?.OfType<ItemModel>().ToList() ?? new List<ItemModel>();
        if (items.Count > 0)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "e-toolbar d-flex gap-1 p-1");
            foreach (var item in items)
            {
                builder.OpenElement(9, "button");
                builder.AddAttribute(10, "type", "button");
                builder.AddAttribute(11, "class", "btn btn-light btn-sm");
                builder.AddAttribute(12, "id", item.Id);
                builder.AddAttribute(13, "title", item.TooltipText);
                builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToolbarClick(item)));
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", item.PrefixIcon);
                builder.CloseElement();
                builder.AddContent(17, item.TooltipText);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        var fields = _columns?.Columns.Select(x => x.Field).ToList() ?? new List<string>();
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "table-responsive");
        builder.OpenElement(20, "table");
        builder.AddAttribute(21, "class", "table table-sm table-striped");
        builder.OpenElement(22, "thead");
        builder.OpenElement(23, "tr");
        foreach (var field in fields)
        {
            builder.OpenElement(24, "th");
            builder.AddAttribute(25, "role", "columnheader");
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Sort(field)));
            builder.AddContent(27, field + (_sortField == field ? (_sortDescending ? " ▼" : " ▲") : ""));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(28, "tbody");
        foreach (var row in PageRows())
        {
            builder.OpenElement(29, "tr");
            foreach (var field in fields)
            {
                builder.OpenElement(30, "td");
                builder.AddContent(31, ValueOf(row, field)?.ToString());
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        if (AllowPaging && PageCount > 1)
        {
            builder.OpenElement(32, "nav");
            builder.AddAttribute(33, "class", "e-pager d-flex align-items-center gap-2");
            builder.OpenElement(34, "button");
            builder.AddAttribute(35, "type", "button");
            builder.AddAttribute(36, "class", "btn btn-light btn-sm");
            builder.AddAttribute(37, "disabled", _page <= 1);
            builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPageAsync(_page - 1)));
            builder.AddContent(39, "‹");
            builder.CloseElement();
            builder.AddContent(40, $"{_page} / {PageCount}");
            builder.OpenElement(41, "button");
            builder.AddAttribute(42, "type", "button");
            builder.AddAttribute(43, "class", "btn btn-light btn-sm");
            builder.AddAttribute(44, "disabled", _page >= PageCount);
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPageAsync(_page + 1)));
            builder.AddContent(46, "›");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}

public class GridEvents<TValue> : ComponentBase
{
    [CascadingParameter] internal IGridParent Grid { get; set; }
    [Parameter] public EventCallback<ActionEventArgs<TValue>> OnActionBegin { get; set; }
    [Parameter] public EventCallback<ClickEventArgs> OnToolbarClick { get; set; }
    /// <summary>
    /// Grouped is never raised, as this grid does not group.
    /// </summary>
    [Parameter] public EventCallback<GroupedEventArgs> Grouped { get; set; }

    protected override void OnParametersSet() => Grid?.SetEvents(this);
}

public class GridPageSettings : ComponentBase
{
    [CascadingParameter] internal IGridParent Grid { get; set; }
    [Parameter] public int PageSize { get; set; }

    protected override void OnParametersSet() => Grid?.SetPageSize(PageSize);
}

public class GridFilterSettings : ComponentBase
{
    /// <summary>
    /// Ignored, as this grid does not filter.
    /// </summary>
    [Parameter] public FilterType Type { get; set; }
    [Parameter] public bool EnableCaseSensitivity { get; set; }
}

public class GridGroupSettings : ComponentBase
{
    /// <summary>
    /// Ignored, as this grid does not group.
    /// </summary>
    [Parameter] public bool DisablePageWiseAggregates { get; set; }
    [Parameter] public bool EnableLazyLoading { get; set; }
}

/// <summary>Holds its child content; aggregates are not drawn.</summary>
public abstract class GridContentHolder : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

public class GridAggregates : GridContentHolder { }
public class GridAggregate : GridContentHolder { }
public class GridAggregateColumns : GridContentHolder { }

public class GridAggregateColumn : ComponentBase
{
    [Parameter] public string Field { get; set; }
    [Parameter] public AggregateType Type { get; set; }
    /// <summary>
    /// Never rendered, where Syncfusion draws it in each group's footer.
    /// </summary>
    [Parameter] public RenderFragment<object> GroupFooterTemplate { get; set; }
}

/// <summary>The declared columns, in order.</summary>
public class GridColumns : ComponentBase
{
    [CascadingParameter] internal IGridParent Grid { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    internal List<GridColumn> Columns { get; } = new();

    protected override void OnInitialized() => Grid?.SetColumns(this);

    internal void Changed() => Grid?.ColumnsChanged();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<GridColumns>>(0);
        builder.AddComponentParameter(1, "Value", this);
        builder.AddComponentParameter(2, "IsFixed", true);
        builder.AddComponentParameter(3, "ChildContent", ChildContent);
        builder.CloseComponent();
    }
}

public class GridColumn : ComponentBase, IDisposable
{
    [CascadingParameter] internal GridColumns Parent { get; set; }
    [Parameter] public string Field { get; set; }
    /// <summary>
    /// Type, Width, MinWidth and MaxWidth are ignored: cells show each value's ToString and the
    /// table sizes its own columns, where Syncfusion sizes the column by these widths.
    /// </summary>
    [Parameter] public ColumnType Type { get; set; }
    [Parameter] public string Width { get; set; }
    [Parameter] public string MinWidth { get; set; }
    [Parameter] public string MaxWidth { get; set; }

    private string _registeredField;

    protected override void OnParametersSet()
    {
        if (Parent == null)
            return;
        if (!Parent.Columns.Contains(this))
            Parent.Columns.Add(this);
        else if (_registeredField == Field)
            return;
        _registeredField = Field;
        Parent.Changed();
    }

    public void Dispose()
    {
        if (Parent != null && Parent.Columns.Remove(this))
            Parent.Changed();
    }
}
