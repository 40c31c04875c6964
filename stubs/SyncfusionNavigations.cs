// Stand-in for Syncfusion's Blazor toolbar (Syncfusion.Blazor.Navigations; a paid licence, not
// used here): only the members the pages call. The toolbar renders its items as buttons whose
// clicks raise OnClick.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Navigations;

public enum ItemAlign
{
    Left,
    Right
}

/// <summary>A toolbar item, as the click event reports it.</summary>
public class ItemModel
{
    public string Id { get; set; }
    public string Text { get; set; }
    public string TooltipText { get; set; }
    public string PrefixIcon { get; set; }
}

public class ClickEventArgs
{
    public ItemModel Item { get; set; }
}

public class SfToolbar : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Renders a plain flex row with Bootstrap classes and no overflow handling, unlike
        // Syncfusion's toolbar, which moves items that don't fit into a scrollable or popup
        // overflow area.
        builder.AddAttribute(1, "class", "e-toolbar d-flex align-items-center gap-1 border-bottom p-1");
        builder.AddAttribute(2, "role", "toolbar");
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}

public class ToolbarItems : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

public class ToolbarItem : ComponentBase
{
    [Parameter] public string Id { get; set; }
    [Parameter] public string Text { get; set; }
    [Parameter] public ItemAlign Align { get; set; }
    [Parameter] public string PrefixIcon { get; set; }
    [Parameter] public string TooltipText { get; set; }
    [Parameter] public RenderFragment Template { get; set; }
    [Parameter] public EventCallback<ClickEventArgs> OnClick { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", Align == ItemAlign.Right ? "e-toolbar-item ms-auto" : "e-toolbar-item");
        if (Template != null)
        {
            builder.AddContent(2, Template);
        }
        else
        {
            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "type", "button");
            builder.AddAttribute(5, "class", "btn btn-light btn-sm");
            builder.AddAttribute(6, "title", TooltipText);
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick.InvokeAsync(new ClickEventArgs
            {
                Item = new ItemModel { Id = Id, Text = Text, TooltipText = TooltipText, PrefixIcon = PrefixIcon }
            })));
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", PrefixIcon);
            builder.CloseElement();
            builder.AddContent(10, Text);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
