/*
 * Pivots dynamic report rows by a row field, an optional column field and a value field. Load
 * takes the rows and a JSON design, filling a missing Row with the first field name and a missing
 * Value with the last. GetReportDesign serializes the design back. Key reads any field as text,
 * ColumnKeys lists the distinct sorted column values, and Sum totals the value field.
 */
using Bridatec.Utils.Components;
using Microsoft.AspNetCore.Components;
using System.Dynamic;
using System.Text.Json;

namespace Bridatec.Pages.Components;

public partial class PivotGrid
{
    /// <summary>The fields the pivot is drawn over.</summary>
    public class PivotDesign
    {
        public string Row { get; set; }
        public string Column { get; set; }
        public string Value { get; set; }
    }

    private List<ExpandoObject> _rows = new();
    private List<string> _fields = new();
    private PivotDesign _design = new();

    /// <summary>
    /// A missing field, a null value or an empty field name all give an empty string, so such rows
    /// fall under one blank key.
    /// </summary>
    private static string Key(ExpandoObject row, string field)
        => string.IsNullOrEmpty(field) ? "" : ((IDictionary<string, object>)row).TryGetValue(field, out var value) ? value?.ToString() ?? "" : "";

    /// <summary>
    /// With no column field set there are no column keys, so the pivot has only row groups.
    /// </summary>
    private List<string> ColumnKeys() => string.IsNullOrEmpty(_design.Column) ? new() : _rows.Select(x => Key(x, _design.Column)).Distinct().OrderBy(x => x).ToList();

    /// <summary>
    /// Values that do not parse as decimal count as zero. For example, 5, "n/a" and 2.5 sum to 7.5.
    /// </summary>
    private decimal Sum(IEnumerable<ExpandoObject> rows)
        => rows.Sum(x => decimal.TryParse(Key(x, _design.Value), out var value) ? value : 0);

    public Task Load(List<ExpandoObject> data, string reportdesign = null)
    {
        _rows = data ?? new();
        _fields = _rows.Count > 0 ? ((IDictionary<string, object>)_rows[0]).Keys.ToList() : new();
        // A blank design string gives a new design, whose Row and Value are then filled in below.
        _design = !string.IsNullOrWhiteSpace(reportdesign) ? JsonSerializer.Deserialize<PivotDesign>(reportdesign) : new PivotDesign();
        _design.Row ??= _fields.FirstOrDefault();
        _design.Value ??= _fields.LastOrDefault();
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// success is false when no rows were loaded, because no field names are known then.
    /// </summary>
    public Task<(bool success, string designer)> GetReportDesign()
        => Task.FromResult((_fields.Count > 0, JsonSerializer.Serialize(_design)));
}
