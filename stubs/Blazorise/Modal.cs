// Stands in for the Blazorise library: a Bootstrap modal dialog shown and hidden from C#.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Blazorise;

/// <summary>
/// Renders the Bootstrap modal markup itself. Show and Hide only change Visible and report it
/// through VisibleChanged. Every closing path goes through Close, where a Closing handler may
/// cancel. ModalContent takes its size class from its own Size, or else from the Size parsed off
/// the modal's attributes.
/// </summary>
public enum ModalSize { Default, Small, Large, ExtraLarge, Fullscreen }

public enum CloseReason { None, UserClosing, EscapeClosing, FocusLostClosing }

public class ModalClosingEventArgs(CloseReason closeReason) : EventArgs
{
    public bool Cancel { get; set; }
    public CloseReason CloseReason { get; } = closeReason;
}

/// <summary>
/// Shown while Visible. Hide() and the close button close it as UserClosing, a click beside the
/// dialog as FocusLostClosing and Escape as EscapeClosing; Closing may cancel any of them.
/// </summary>
public class Modal : BaseComponent
{
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
    [Parameter] public EventCallback<ModalClosingEventArgs> Closing { get; set; }

    /// <summary>A dialog size passed to the modal as a string, "ModalSize.ExtraLarge" (MLTrainScreen).</summary>
    internal ModalSize? Size { get; private set; }

    protected override string OwnClass => "modal d-block";

    protected override void OnParametersSet()
    {
        // MLTrainScreen also passes "Backdrop.True": the backdrop is always shown.
        Attributes?.Remove("Backdrop");
        if (Attributes?.Remove("Size", out var size) == true)
            Size = Enum.TryParse(size?.ToString().Split('.')[^1], out ModalSize s) ? s : null;
    }

    public Task Show() => SetVisible(true);

    public Task Hide() => Close(CloseReason.UserClosing);

    internal async Task Close(CloseReason reason)
    {
        var e = new ModalClosingEventArgs(reason);
        await Closing.InvokeAsync(e);
        if (!e.Cancel)
            await SetVisible(false);
    }

    async Task SetVisible(bool visible)
    {
        if (Visible == visible)
            return;
        Visible = visible;
        await VisibleChanged.InvokeAsync(visible);
        await InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // A hidden modal renders nothing, so its inner components are removed and built afresh at
        // each Show, losing their state. Blazorise, by default, keeps the content rendered while
        // the modal is hidden.
        if (!Visible)
            return;
        OpenElement(b, "div");
        b.AddAttribute(5, "tabindex", "-1");
        b.AddAttribute(6, "role", "dialog");
        b.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Close(CloseReason.FocusLostClosing)));
        b.AddAttribute(8, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this,
            e => e.Key == "Escape" ? Close(CloseReason.EscapeClosing) : Task.CompletedTask));
        Css.Cascade(b, this, ChildContent);
        b.CloseElement();
        b.AddMarkupContent(20, "<div class=\"modal-backdrop show\"></div>");
    }
}

/// <summary>The dialog box; clicks inside it do not reach the modal.</summary>
public class ModalContent : BaseComponent
{
    [Parameter] public ModalSize? Size { get; set; }
    [CascadingParameter] Modal Modal { get; set; }

    protected override string OwnClass => "modal-dialog modal-dialog-scrollable" + ((Size ?? Modal?.Size) switch
    {
        ModalSize.Small => " modal-sm",
        ModalSize.Large => " modal-lg",
        ModalSize.ExtraLarge => " modal-xl",
        ModalSize.Fullscreen => " modal-fullscreen",
        _ => "",
    });

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenElement(b, "div");
        b.AddEventStopPropagationAttribute(5, "onclick", true);
        b.OpenElement(6, "div");
        b.AddAttribute(7, "class", "modal-content");
        b.AddContent(8, ChildContent);
        b.CloseElement();
        b.CloseElement();
    }
}

public class ModalHeader : BaseComponent { protected override string OwnClass => "modal-header"; }
public class ModalTitle : BaseComponent { protected override string Tag => "h5"; protected override string OwnClass => "modal-title"; }
public class ModalBody : BaseComponent { protected override string OwnClass => "modal-body"; }

public class CloseButton : BaseComponent
{
    [CascadingParameter] Modal Modal { get; set; }
    protected override string OwnClass => "btn-close";

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenElement(b, "button");
        b.AddAttribute(5, "type", "button");
        b.AddAttribute(6, "aria-label", "Close");
        b.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Modal?.Close(CloseReason.UserClosing) ?? Task.CompletedTask));
        b.CloseElement();
    }
}
