/*
 * Renders a client-side Syncfusion grid over rows of ExpandoObject whose columns are inferred from
 * the first row, together with a chart component and an optional totals card. A caller pushes rows
 * through Load. Load swaps in the new list and, on the first non-empty or forced load, rebuilds
 * DynamicQuery.Fields from the first row's keys and value types and builds the toolbar. It then
 * re-renders and refreshes the grid at page 1, which needs the Grid reference captured by an
 * earlier render. BuildRenderTree reads Data, DynamicQuery.Fields, ToolbarItems and TotalColumns
 * to emit columns, per-group sum footers and totals. Toolbar clicks export or open the chart
 * popup, whose load callback pulls the grid's filtered records, flattening groups to one object
 * each.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Bridatec.Data;
using Bridatec.Data.Pocos;
using Bridatec.Data.ViewModels;
using Bridatec.Resources;
using Bridatec.Resources.Pages.Components;
using Bridatec.Services;
using Bridatec.Utils;
using Bridatec.Utils.Components;
using System.Dynamic;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Navigations;
using Microsoft.JSInterop;
using Action = Syncfusion.Blazor.Grids.Action;
using Syncfusion.Blazor.Data;

namespace Bridatec.Pages.Components;

/// <summary>
/// Grid component driven by Load rather than by parameters for its rows; filter and grouping state
/// from grid events is kept in DynamicQuery.InlineFilters and _groupeColumns.
/// </summary>
public class DynamicGridClientSide : ComponentBase, IClientSideGrid
{
    [Parameter] public bool AllowColumnChooser { get; set; }
    [Parameter] public bool AllowPaging { get; set; }
    [Parameter] public bool AllowFiltering { get; set; }
    [Parameter] public bool AllowSorting { get; set; }
    [Parameter] public bool AllowGrouping { get; set; }
    [Parameter] public bool AllowExport { get; set; }
    [Parameter] public bool AllowChart { get; set; }
    /// <summary>
    /// Rows per grid page, passed to GridPageSettings; used only when AllowPaging is set.
    /// </summary>
    [Parameter] public int PageSize { get; set; } = 50;
    /// <summary>
    /// Rows given to the grid as DataSource and summed for the totals card; replaced as a whole by
    /// each Load.
    /// </summary>
    private List<ExpandoObject> Data { get; set; } = new();
    private List<ExpandoObject> FilteredData { get; set; } = new();
    private List<object> ToolbarItems;
    private SfGrid<ExpandoObject> Grid;
    private Modal FieldsModal { get; set; }
    private Modal UserDefinedModal { get; set; }
    private Modal GraphModal { get; set; }
    [Inject] IStringLocalizer<Bridatec.Resources.App> A { get; set; }
    [Inject] IStringLocalizer<Bridatec.Resources.Pages.Components.DynamicGrid> L { get; set; }
    [Inject] IUserDefinedReportService UserDefinedReportService { get; set; }
    [Inject] IToastService ToastService { get; set; }
    [Inject] IJSRuntime JSRuntime { get; set; }
    [Parameter] public EventCallback<DynamicQuery> OnReload { get; set; }
    /// <summary>
    /// Holds the column list built from the first row (also the source of grid columns and
    /// aggregates) and the inline filters collected in OnActionBegin.
    /// </summary>
    private DynamicQuery DynamicQuery { get; set; } = new();
    /// <summary>
    /// Column names taken from Load's comma-separated totalColumns; only names that match a numeric
    /// field produce a total.
    /// </summary>
    private List<string> TotalColumns { get; set; } = new();
    private List<StandartDropdownViewModel> UserDefinedReports { get; set; } = new();
    /// <summary>
    /// Stays true until a Load delivers at least one row, so fields and toolbar are rebuilt on
    /// every load until data first arrives.
    /// </summary>
    private bool _firstRender = true;
    public int ExplodeIndex { get; set; } = 1;
    public string ExplodeRadius = "10%";
    public string Radius { get; set; } = "60%";
    public int StartAngle = 30;
    private GridChart GridChart;
    private Guid? _selectedUserDefinedReportId;
    private UserDefinedReportViewModel _selectedUserDefinedReport = new();
    /// <summary>
    /// Names of the columns the grid is currently grouped by, kept in the order GroupedHandler sees
    /// them.
    /// </summary>
    private List<string> _groupeColumns = new();

    /// <summary>
    /// Sequence numbers are fixed constants per source position so Blazor can diff renders; loops
    /// reuse the same numbers for each item.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<GridChart>(0);
        // GridChart reports its load through LoadChart, and the captured reference is used later
        // for OpenChartPopup and FillChartData.
        builder.AddComponentParameter(1, "OnLoad", EventCallback.Factory.Create<ChartViewField>(this, LoadChart));
        builder.AddComponentReferenceCapture(2, chart => GridChart = (GridChart)chart);
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");
        builder.OpenComponent<SfGrid<ExpandoObject>>(4);
        builder.AddComponentParameter(5, "DataSource", Data);
        builder.AddComponentParameter(6, "AllowFiltering", AllowFiltering);
        builder.AddComponentParameter(7, "AllowPaging", AllowPaging);
        builder.AddComponentParameter(8, "AllowExcelExport", AllowExport);
        builder.AddComponentParameter(9, "AllowTextWrap", true);
        builder.AddComponentParameter(10, "AllowResizing", true);
        builder.AddComponentParameter(11, "AllowPdfExport", AllowExport);
        builder.AddComponentParameter(12, "AllowSorting", AllowSorting);
        builder.AddComponentParameter(13, "ShowColumnChooser", AllowColumnChooser);
        builder.AddComponentParameter(14, "AllowGrouping", AllowGrouping);
        builder.AddComponentParameter(15, "EnableVirtualization", false);
        builder.AddComponentParameter(16, "Toolbar", ToolbarItems);
        builder.AddComponentParameter(17, "Height", "500");
        builder.AddComponentParameter(18, "Width", "100%");
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(gridContent =>
        {
            gridContent.OpenComponent<GridFilterSettings>(20);
            gridContent.AddComponentParameter(21, "Type", FilterType.Menu);
            gridContent.AddComponentParameter(22, "EnableCaseSensitivity", false);
            gridContent.CloseComponent();
            gridContent.AddMarkupContent(23, "\r\n    ");
            gridContent.OpenComponent<GridPageSettings>(24);
            gridContent.AddComponentParameter(25, "PageSize", PageSize);
            gridContent.CloseComponent();
            gridContent.AddMarkupContent(26, "\r\n    ");
            gridContent.OpenComponent<GridEvents<ExpandoObject>>(27);
            gridContent.AddComponentParameter(28, "OnActionBegin", EventCallback.Factory.Create<ActionEventArgs<ExpandoObject>>(this, OnActionBegin));
            gridContent.AddComponentParameter(29, "OnToolbarClick", EventCallback.Factory.Create<ClickEventArgs>(this, ToolbarClickHandler));
            gridContent.AddComponentParameter(30, "Grouped", EventCallback.Factory.Create<GroupedEventArgs>(this, GroupedHandler));
            gridContent.CloseComponent();
            // Group settings and aggregates are emitted only when grouping is allowed; each
            // numeric field gets a Sum aggregate shown in its group footer as the localized
            // "Total" text, a colon and the sum.
            if (AllowGrouping)
            {
                gridContent.OpenComponent<GridGroupSettings>(31);
                gridContent.AddComponentParameter(32, "DisablePageWiseAggregates", true);
                gridContent.AddComponentParameter(33, "EnableLazyLoading", true);
                gridContent.CloseComponent();
                gridContent.AddMarkupContent(34, "\r\n        ");
                gridContent.OpenComponent<GridAggregates>(35);
                gridContent.AddAttribute(36, "ChildContent", (RenderFragment)(aggregatesContent =>
                {
                    aggregatesContent.OpenComponent<GridAggregate>(37);
                    aggregatesContent.AddAttribute(38, "ChildContent", (RenderFragment)(aggregateContent =>
                    {
                        aggregateContent.OpenComponent<GridAggregateColumns>(39);
                        aggregateContent.AddAttribute(40, "ChildContent", (RenderFragment)(columnsContent =>
                        {
                            // Aggregates follow DynamicQuery.Fields, so they exist only after a
                            // non-empty Load has built the field list.
                            foreach (var field in DynamicQuery.Fields)
                            {
                                if (field.DataType.IsNumericType())
                                {
                                    columnsContent.OpenComponent<GridAggregateColumn>(41);
                                    columnsContent.AddComponentParameter(42, "Field", field.Name);
                                    columnsContent.AddComponentParameter(43, "Type", AggregateType.Sum);
                                    columnsContent.AddAttribute(44, "GroupFooterTemplate", (RenderFragment<object>)(context => footer =>
                                    {
                                        var aggregate = context as AggregateTemplateContext;
                                        footer.OpenElement(45, "div");
                                        footer.AddContent(46, A["Total"]);
                                        footer.AddContent(47, ": ");
                                        footer.AddContent(48, aggregate.Sum);
                                        footer.CloseElement();
                                    }));
                                    columnsContent.CloseComponent();
                                }
                            }
                        }));
                        aggregateContent.CloseComponent();
                    }));
                    aggregatesContent.CloseComponent();
                }));
                gridContent.CloseComponent();
            }
            gridContent.OpenComponent<GridColumns>(49);
            gridContent.AddAttribute(50, "ChildContent", (RenderFragment)(columns =>
            {
                // Columns are declared only once rows exist, because the field list comes from the
                // first row; with no rows the grid gets no explicit columns.
                if (Data != null && Data.Any())
                {
                    foreach (var field in DynamicQuery.Fields)
                    {
                        columns.OpenComponent<GridColumn>(51);
                        columns.AddComponentParameter(52, "Field", field.Name);
                        columns.AddComponentParameter(53, "Type", GetColumnType(field.DataType));
                        // Width depends on the total field count and whether the field is numeric,
                        // then is held between 150 and 300 by the min and max widths.
                        columns.AddComponentParameter(54, "Width", GridColumnWidthCalculator.Calculate(DynamicQuery.Fields.Count, field.DataType.IsNumericType()));
                        columns.AddComponentParameter(55, "MinWidth", "150");
                        columns.AddComponentParameter(56, "MaxWidth", "300");
                        columns.CloseComponent();
                    }
                }
            }));
            gridContent.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(57, grid => Grid = (SfGrid<ExpandoObject>)grid);
        builder.CloseComponent();
        // For each name in TotalColumns that matches a numeric field, writes "name: sum" over
        // every row of Data via Convert.ToDecimal. For example, TotalColumns ["Qty"] with rows Qty
        // 2 and 3 gives "Qty: 5". Names with no matching field are skipped.
        if (TotalColumns.Count > 0)
        {
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "card");
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "card-body text-end fw-bold");
            foreach (var item in TotalColumns)
            {
                if (DynamicQuery.Fields.Any(x => x.Name == item))
                {
                    var field = DynamicQuery.Fields.FirstOrDefault(x => x.Name == item);
                    if (field.DataType.IsNumericType())
                    {
                        // Sums Data, the full loaded list, so grid filtering and paging do not
                        // change these totals.
                        builder.AddContent(62, (MarkupString)$"{item}: {Data.Sum(col => Convert.ToDecimal(((IDictionary<string, object>)col)[item]))}");
                    }
                }
            }
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// With forceReload the grid is first refreshed with no data, then the new rows are set and
    /// fields, totals and toolbar are rebuilt. Without it, only the rows change once a non-empty
    /// load has happened.
    /// </summary>
    public async Task Load(List<ExpandoObject> data, string? totalColumns = null, bool forceReload = false)
    {
        if (forceReload)
        {
            Data = null;
            await Grid.Refresh();
        }

        Data = data;
        // Example: a first call with an empty list builds no fields or toolbar and leaves
        // _firstRender true, so the next call with rows does the full build.
        if (_firstRender || forceReload)
        {
            if (totalColumns != null)
                TotalColumns = totalColumns.Split(",").Select(x => x.Trim()).ToList();
            // Fields are added after this call, one per key of the first row.
            DynamicQuery.New();
            if (Data.Count > 0)
            {
                IDictionary<string, object> firstRecord = (IDictionary<string, object>)Data.First();

                if (firstRecord != null)
                {
                    foreach (var key in firstRecord.Keys)
                    {
                        // The type comes from the first row only; a null there gives
                        // typeof(object) for that column regardless of later rows.
                        var type = firstRecord[key] != null ? firstRecord[key].GetType() : typeof(object);
                        DynamicQuery.Fields.Add(new DynamicQueryField()
                        {
                            Name = key,
                            DataType = type,
                            IsSelected = true
                        });
                    }
                }
                // Toolbar is built only when data is non-empty; after an empty first load the
                // next plain load builds it.
                ToolbarItems = new List<object>();
                if (AllowColumnChooser)
                {
                    ToolbarItems.Add("ColumnChooser");
                }
                if (AllowExport)
                {
                    ToolbarItems.Add(new ItemModel { TooltipText = "Pdf export", PrefixIcon = "e-export-pdf", Id = "export-pdf" });
                    ToolbarItems.Add(new ItemModel { TooltipText = "Excel export", PrefixIcon = "e-export-excel", Id = "export-excel" });
                }
                if (AllowChart)
                {
                    ToolbarItems.Add(new ItemModel { TooltipText = "Show chart", PrefixIcon = "e-chart", Id = "show-chart" });
                }
            }
            // Only a load that delivered rows ends the rebuild phase; an empty forced load
            // re-opens it.
            _firstRender = Data.Count == 0;
        }

        // Refreshing and going back to page 1 keeps the view from sitting on a page that no longer
        // exists in smaller data. The grid is handed the new rows by this component's own render.
        StateHasChanged();
        await Grid.Refresh();
        await Grid.GoToPageAsync(1);
    }

    /// <summary>
    /// For a filtering request, drops the earlier "filtering" entry for the same column, then adds
    /// the new one only when it has a value. Clearing a column's filter therefore just removes its
    /// entry. Other request types are ignored.
    /// </summary>
    private async Task OnActionBegin(ActionEventArgs<ExpandoObject> args)
    {
        if (args.RequestType == Action.Filtering)
        {
            DynamicQuery.InlineFilters.RemoveAll(x => x.Type == "filtering" && x.ColumnName == args.CurrentFilterObject?.Field);
            if (args.CurrentFilterObject != null && args.CurrentFilterObject.ActualValue != null)
            {
                DynamicQuery.InlineFilters.Add(new DynamicQueryFilter()
                {
                    ColumnName = args.CurrentFilterObject.Field,
                    Predicate = args.CurrentFilterObject.Predicate,
                    Value = args.CurrentFilterObject.Value,
                    Operator = args.CurrentFilterObject.Operator.ToString(),
                    Type = "filtering"
                });
            }
            await Task.CompletedTask;
        }
    }

    /// <summary>
    /// Sets IsSelected on every field to the same value and re-renders.
    /// </summary>
    private void SelectAll(bool args)
    {
        DynamicQuery.Fields.ForEach(x =>
        {
            x.IsSelected = args;
        });
        StateHasChanged();
    }

    /// <summary>
    /// Numeric types are checked first and map to Number; the rest map by TypeCode, so bool gives
    /// Boolean, DateTime gives Date, string gives String and anything else gives None.
    /// </summary>
    private ColumnType GetColumnType(Type t)
    {
        if (t.IsNumericType())
        {
            return ColumnType.Number;
        }
        switch (Type.GetTypeCode(t))
        {
            case TypeCode.Boolean:
                return ColumnType.Boolean;
            case TypeCode.DateTime:
                return ColumnType.Date;
            case TypeCode.String:
                return ColumnType.String;
            default:
                return ColumnType.None;
        }
    }

    /// <summary>
    /// Ids match the ItemModel entries built in Load; the built-in ColumnChooser item has no branch
    /// here.
    /// </summary>
    public async Task ToolbarClickHandler(ClickEventArgs args)
    {
        if (args.Item.Id == "export-pdf")
            await Grid.ExportToPdfAsync();
        if (args.Item.Id == "export-excel")
            await Grid.ExportToExcelAsync();
        if (args.Item.Id == "show-chart")
        {
            var fields = DynamicQuery.Fields;
            // When the grid is grouped, its current view is a list of groups. The chart then gets
            // the first group's field plus one field per aggregate key instead of all query
            // fields.
            if (Grid.CurrentViewData as IEnumerable<object> is List<Group<ExpandoObject>>)
            {
                var firstGroup = (Grid.CurrentViewData as IEnumerable<object> as List<Group<ExpandoObject>>).FirstOrDefault();
                fields = new();
                fields.Add(new DynamicQueryField()
                {
                    Name = firstGroup.Field,
                    DataType = firstGroup.Key?.GetType() ?? typeof(object)
                });
                var Aggregates = firstGroup.Aggregates as Dictionary<string, object>;
                foreach (var agg in Aggregates)
                {
                    fields.Add(new DynamicQueryField()
                    {
                        Name = agg.Key,
                        DataType = agg.Value.GetType()
                    });
                }
            }

            // Opening the popup leads GridChart to raise OnLoad, which runs LoadChart with the
            // chosen fields.
            GridChart.OpenChartPopup(fields);
        }
    }
    /// <summary>
    /// Reads the grid's filtered records; if they are grouped, each group becomes one ExpandoObject
    /// holding the group field with its key plus every aggregate entry. For example, a group on
    /// Region with key "North" yields an object with Region = "North" and one property per
    /// aggregate.
    /// </summary>
    private async Task LoadChart(ChartViewField fields)
    {
        var data = await Grid.GetFilteredRecordsAsync();
        // dynamic lets the same variable hold either the raw records or the flattened group list
        // handed to FillChartData.
        dynamic datasource = data;
        if(datasource as IEnumerable<object> is List < Group<ExpandoObject>>)
        {
            var groups = datasource as IEnumerable<object> as List<Group<ExpandoObject>>;
            datasource = groups.Select(x =>
            {
                ExpandoObject expObj = new ExpandoObject();
                expObj.AddProperty(x.Field, x.Key);
                var Aggregates = x.Aggregates as Dictionary<string, object>;
                foreach (var agg in Aggregates)
                {
                    expObj.AddProperty(agg.Key, agg.Value);
                }
                return expObj;
            })
            .ToList();
        }
        GridChart.FillChartData(datasource);
    }

    /// <summary>
    /// Compares the grouping action's text with "Add" and "Remove". Add appends even if the name is
    /// already listed, and Remove deletes only the first match.
    /// </summary>
    public void GroupedHandler(GroupedEventArgs args)
    {
        if (args.Action.ToString() == "Remove")
        {
            _groupeColumns.Remove(args.ColumnName);
        }

        if (args.Action.ToString() == "Add")
        {
            _groupeColumns.Add(args.ColumnName);
        }
    }

}
