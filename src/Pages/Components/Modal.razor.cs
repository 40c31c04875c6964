/*
 * Dialog shell with title, body and footer fragments. Open stores a CSS size class and shows the
 * dialog, and Close hides it. Both request a re-render through InvokeAsync, so they can be called
 * from outside the component's own event handling.
 */
using Microsoft.AspNetCore.Components;
using Bridatec.Data.Enums;

namespace Bridatec.Pages.Components;

public partial class Modal
{
    [Parameter] public string Id { get; set; }
    [Parameter] public ModalLevelEnum ModalLevel { get; set; } = ModalLevelEnum.Lvl0;
    [Parameter] public RenderFragment Title { get; set; }
    [Parameter] public RenderFragment Body { get; set; }
    [Parameter] public RenderFragment Footer { get; set; }

    /// <summary>Whether the dialog shows a close button.</summary>
    protected virtual bool Closable => true;

    private bool _isOpen;
    private string _size = "modal-lg";

    public void Open(string cssSize)
    {
        _size = cssSize;
        _isOpen = true;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Small maps to modal-sm, XLarge to modal-xl, and any other value to modal-lg.
    /// </summary>
    public void Open(ModalSizeEnum size) => Open(size switch
    {
        ModalSizeEnum.Small => "modal-sm",
        ModalSizeEnum.XLarge => "modal-xl",
        _ => "modal-lg"
    });

    public void Close()
    {
        _isOpen = false;
        InvokeAsync(StateHasChanged);
    }
}
