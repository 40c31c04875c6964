// Stand-in for Syncfusion's Blazor charts (Syncfusion.Blazor.Charts; a paid licence, not used
// here): only the members GridChart calls. No chart renderer is rebuilt: each series draws its
// points as a plain list of labelled bars.
using System.Dynamic;
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Charts;

public enum ValueType { Double, Category, DateTime }
public enum ChartSeriesType { Column, Line, Area, Scatter, Bubble }
public enum LabelPosition { Outer, Top, Bottom, Middle, Auto }
public enum AccumulationLabelPosition { Inside, Outside }
public enum ConnectorType { Line, Curve }

/// <summary>Holds its child content and draws nothing of its own.</summary>
public abstract class ChartPart : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

public class SfChart : ChartPart { }
public class ChartArea : ChartPart { }
public class ChartAreaBorder : ChartPart { [Parameter] public double Width { get; set; } }
public class ChartPrimaryXAxis : ChartPart { [Parameter] public ValueType ValueType { get; set; } }
public class ChartPrimaryYAxis : ChartPart { }
public class ChartAxisMajorGridLines : ChartPart { [Parameter] public double Width { get; set; } }
public class ChartAxisMajorTickLines : ChartPart { [Parameter] public double Width { get; set; } }
public class ChartAxisLineStyle : ChartPart { [Parameter] public double Width { get; set; } }
public class ChartSeriesCollection : ChartPart { }
public class ChartMarker : ChartPart { }
public class ChartDataLabel : ChartPart
{
    /// <summary>
    /// Visible and Position are ignored: each bar's label and value are always written as text,
    /// where Syncfusion draws data labels only when Visible is true.
    /// </summary>
    [Parameter] public bool Visible { get; set; }
    [Parameter] public LabelPosition Position { get; set; }
}
public class ChartDataLabelFont : ChartPart { [Parameter] public string Color { get; set; } }

public class SfAccumulationChart : ChartPart
{
    /// <summary>
    /// These flags are ignored; nothing is animated, highlighted or laid out as smart labels.
    /// </summary>
    [Parameter] public bool EnableAnimation { get; set; }
    [Parameter] public bool EnableBorderOnMouseMove { get; set; }
    [Parameter] public bool EnableSmartLabels { get; set; }
}
public class AccumulationChartTooltipSettings : ChartPart
{
    [Parameter] public bool Enable { get; set; }
    [Parameter] public string Format { get; set; }
}
public class AccumulationChartLegendSettings : ChartPart { [Parameter] public bool Visible { get; set; } }
public class AccumulationChartSeriesCollection : ChartPart { }
public class AccumulationChartSeriesBorder : ChartPart
{
    [Parameter] public string Color { get; set; }
    [Parameter] public double Width { get; set; }
}
public class AccumulationDataLabelSettings : ChartPart
{
    [Parameter] public bool Visible { get; set; }
    [Parameter] public AccumulationLabelPosition Position { get; set; }
}
public class AccumulationChartConnector : ChartPart
{
    [Parameter] public string Length { get; set; }
    [Parameter] public ConnectorType Type { get; set; }
}

/// <summary>A series: one bar a point, its length the point's share of the largest value.</summary>
public abstract class PointList : ChartPart
{
    [Parameter] public IEnumerable<ExpandoObject> DataSource { get; set; }
    [Parameter] public string XName { get; set; }
    [Parameter] public string YName { get; set; }
    [Parameter] public string Name { get; set; }

    protected abstract string Color { get; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var points = (DataSource ?? Enumerable.Empty<ExpandoObject>())
            .Cast<IDictionary<string, object>>()
            .Select(row => (label: row.TryGetValue(XName ?? "", out var x) ? x?.ToString() : null,
                            value: row.TryGetValue(YName ?? "", out var y) && y != null && double.TryParse(Convert.ToString(y, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : 0d))
            .ToList();
        var max = points.Count == 0 ? 0 : points.Max(p => Math.Abs(p.value));

        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "class", "chart-points list-unstyled");
        builder.AddAttribute(2, "aria-label", Name);
        foreach (var (label, value) in points)
        {
            builder.OpenElement(3, "li");
            builder.OpenElement(4, "span");
            builder.AddContent(5, $"{label}: {value.ToString(CultureInfo.CurrentCulture)}");
            builder.CloseElement();
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "style", $"height:.75rem;background:{Color};width:{(max == 0 ? 0 : Math.Abs(value) / max * 100).ToString("0.#", CultureInfo.InvariantCulture)}%");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddContent(8, ChildContent);
    }
}

public class ChartSeries : PointList
{
    [Parameter] public string Fill { get; set; }
    /// <summary>
    /// Type is ignored and every series is drawn as bars, where Syncfusion draws a line, area,
    /// scatter or bubble series for those values. With no Fill, the colour here is a fixed blue,
    /// not Syncfusion's palette.
    /// </summary>
    [Parameter] public ChartSeriesType Type { get; set; }

    protected override string Color => Fill ?? "#0d6efd";
}

public class AccumulationChartSeries : PointList
{
    /// <summary>
    /// Radius and InnerRadius are ignored and the colour is fixed; Syncfusion draws this series as
    /// a pie or doughnut with a palette colour per point.
    /// </summary>
    [Parameter] public string Radius { get; set; }
    [Parameter] public string InnerRadius { get; set; }

    protected override string Color => "#198754";
}
