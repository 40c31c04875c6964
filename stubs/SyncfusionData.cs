// Stand-in for Syncfusion.Blazor.Data (a paid licence, not used here): the group of rows the
// grid reports while grouping is on.
namespace Syncfusion.Blazor.Data;

public class Group<T>
{
    public string Field { get; set; }
    public object Key { get; set; }
    public object Aggregates { get; set; } = new Dictionary<string, object>();
    public List<T> Items { get; set; } = new();
}
