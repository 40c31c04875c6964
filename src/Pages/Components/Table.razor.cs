/*
 * Renders a list of ExpandoObject rows as an HTML table, with the header row taken from the first
 * row's keys. The Data setter recomputes the headers whenever a non-empty list is assigned,
 * whether by a parent parameter or by Load. Clear sets Data to null, so nothing renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Bridatec.Data;
using Bridatec.Resources;
using Bridatec.Resources.Pages.Components;
using Bridatec.Utils;
using System.Dynamic;
using static Bridatec.Common.Constants;
using static Bridatec.Data.Enums.EnumExtensionsExp;

namespace Bridatec.Pages.Components;

public class Table : ComponentBase
{
    #region Params
    [Parameter]
    public bool ShowClearButton { get; set; }

    private List<ExpandoObject> _data;
    /// <summary>
    /// Null or empty lists skip LoadHeaders and keep the old _headers, but BuildRenderTree returns
    /// before using them in both cases.
    /// </summary>
    [Parameter]
    public List<ExpandoObject> Data
    {
        get
        {
            return _data;
        }
        set
        {
            _data = value;
            if(_data is null || !_data.Any())
                return;
            LoadHeaders();
        }
    }

    [Parameter]
    public int MaxHeight { get; set; } = 400;

    /// <summary>
    /// Used only while _resultDateFormat is null; a format passed to Load takes precedence.
    /// </summary>
    [Parameter]
    public string ResultDateFormat { get; set; } = "MM/dd/yyyy";

    /// <summary>
    /// The key collection of the first row, shared by the header row and the clear row's colspan.
    /// </summary>
    ICollection<string> _headers;
    private string _resultDateFormat { get; set; }
    #endregion Params

    #region Render
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Data is null)
            return;

        if (Data.Count == 0)
        {
            builder.AddMarkupContent(0, "<p>No records found</p>");
            return;
        }

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "table-responsive");
        // A MaxHeight of 400 yields "max-height:400px;"; 0 leaves the height uncapped.
        builder.AddAttribute(3, "style", MaxHeight != 0 ? $"max-height:{MaxHeight}px;" : string.Empty);
        builder.OpenElement(4, "table");
        builder.AddAttribute(5, "class", "table");
        builder.OpenElement(6, "thead");
        if (ShowClearButton)
        {
            builder.OpenElement(7, "tr");
            builder.OpenElement(8, "td");
            builder.AddAttribute(9, "class", "text-end");
            // Spans every column so the clear link sits at the right edge of the table.
            builder.AddAttribute(10, "colspan", _headers.Count);
            builder.OpenElement(11, "a");
            builder.AddAttribute(12, "href", "javascript:;");
            builder.AddAttribute(13, "class", "btn btn-link");
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Clear));
            builder.AddMarkupContent(15, "<i class=\"ph ph-file me-1\"></i> clear");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(16, "tr");
        // Every th reuses sequence numbers 17 and 18, because sequence numbers follow code
        // position, not loop iteration.
        foreach (string header in _headers)
        {
            builder.OpenElement(17, "th");
            builder.AddContent(18, header);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(19, "\r\n            ");
        builder.OpenElement(20, "tbody");
        foreach (IDictionary<string, object> row in Data)
        {
            builder.OpenElement(21, "tr");
            // Cells follow each row's own key order, so they line up with the headers only when
            // every row has the first row's keys in the same order.
            foreach (string key in row.Keys)
            {
                var value = row[key];
                builder.OpenElement(22, "td");
                // Only values that are exactly DateTime are formatted. With the default
                // "MM/dd/yyyy", a date of 5 March 2024 renders as "03/05/2024".
                if (value != null && value.GetType() == typeof(DateTime) && !string.IsNullOrWhiteSpace(_resultDateFormat ?? ResultDateFormat))
                    builder.AddContent(23, Convert.ToDateTime(value).ToString(_resultDateFormat ?? ResultDateFormat));
                else if (value != null && value.GetType() == typeof(decimal))
                    builder.AddContent(24, Convert.ToDecimal(value).ToCurrencyString(CultureHandler.GetCulture("")));
                else
                    builder.AddContent(25, value);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
    #endregion Render

    #region Load
    /// <summary>
    /// Assigns through the Data setter so the headers are rebuilt, then stores a date format that
    /// overrides ResultDateFormat.
    /// </summary>
    public void Load(List<ExpandoObject> data, string resultDateFormat = "MM/dd/yyyy")
    {
        // The old list is let go, not emptied: it may be the caller's, or the one passed again.
        Data = null;
        Data = data;
        _resultDateFormat = resultDateFormat;
        StateHasChanged();
    }
    #endregion LoadC

    #region Base Methods
    void LoadHeaders()
    {
        // Called only from the setter with a non-empty list, so the else branch is not reached
        // from there.
        if (Data.Count > 0) _headers = ((IDictionary<string, object>)Data[0]).Keys;
        else _headers = null;
    }

    /// <summary>
    /// Rendering returns early on null Data, so the whole table, including this link, disappears.
    /// </summary>
    void Clear()
    {
        Data = null;
        StateHasChanged();
    }
    #endregion Base Methods

    #region DI
    [Inject]
    private IStringLocalizer<App> A { get; set; }
    [Inject]
    private IStringLocalizer<DynamicGrid> L { get; set; }
    [Inject]
    private ICultureHandler CultureHandler { get; set; }
    [Inject]
    private IToastService ToastService { get; set; }
    [Inject]
    private IJSRuntime JSRuntime { get; set; }
    #endregion DI
}
