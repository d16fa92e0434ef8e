// Stands in for the Blazorise library: a stack of short messages that close by themselves.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Blazorise.Snackbar;

/// <summary>
/// Each pushed message gets its own timer task. A Version counter on the message makes an older
/// timer do nothing once a click has restarted the time or the message has closed, with -1 marking
/// a closed message. Messages stay in push order, keyed by object, so a re-render keeps each
/// message's element.
/// </summary>
public enum SnackbarColor { Default, Primary, Secondary, Success, Danger, Warning, Info, Light, Dark }

public enum SnackbarStackLocation { Default, Start, End }

public class SnackbarOptions
{
    /// <summary>Milliseconds the message stays; the stack's Interval unless set.</summary>
    public double IntervalBeforeClose { get; set; }

    /// <summary>What the close button shows: an <see cref="IconName"/>, or text such as "Ok".</summary>
    public object CloseButtonIcon { get; set; }
}

/// <summary>
/// Shows each pushed message at the bottom of the window (Location: centre, Start or End) until
/// IntervalBeforeClose has passed or its close button is pressed. With DelayCloseOnClick, a click on
/// a message starts its time again.
/// </summary>
public class SnackbarStack : BaseComponent
{
    [Parameter] public SnackbarStackLocation Location { get; set; }
    [Parameter] public double Interval { get; set; } = 5000;
    [Parameter] public bool DelayCloseOnClick { get; set; }

    sealed class Message
    {
        public RenderFragment Content;
        public SnackbarColor Color;
        public SnackbarOptions Options;
        public int Version;
    }

    readonly List<Message> messages = [];

    public Task PushAsync(string message, SnackbarColor color = default, Action<SnackbarOptions> options = null) =>
        Push(b => b.AddContent(0, message), color, options);

    public Task PushAsync(MarkupString message, SnackbarColor color = default, Action<SnackbarOptions> options = null) =>
        Push(b => b.AddContent(0, message), color, options);

    Task Push(RenderFragment content, SnackbarColor color, Action<SnackbarOptions> options)
    {
        var m = new Message { Content = content, Color = color, Options = new() { IntervalBeforeClose = Interval } };
        options?.Invoke(m.Options);
        messages.Add(m);
        _ = CloseLater(m);
        return InvokeAsync(StateHasChanged);
    }

    async Task CloseLater(Message m)
    {
        var version = m.Version;
        await Task.Delay(TimeSpan.FromMilliseconds(m.Options.IntervalBeforeClose));
        if (version == m.Version)
            await Close(m);
    }

    Task Close(Message m)
    {
        m.Version = -1;
        messages.Remove(m);
        return InvokeAsync(StateHasChanged);
    }

    void Clicked(Message m)
    {
        if (DelayCloseOnClick && m.Version >= 0)
        {
            m.Version++;
            _ = CloseLater(m);
        }
    }

    protected override string OwnClass => "toast-container position-fixed bottom-0 p-3 " + Location switch
    {
        SnackbarStackLocation.Start => "start-0",
        SnackbarStackLocation.End => "end-0",
        _ => "start-50 translate-middle-x",
    };

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenElement(b, "div");
        foreach (var m in messages)
        {
            b.OpenElement(5, "div");
            b.SetKey(m);
            b.AddAttribute(6, "class", $"toast show text-bg-{(m.Color == SnackbarColor.Default ? "dark" : Css.Kebab(m.Color))} border-0");
            b.AddAttribute(7, "role", "alert");
            b.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Clicked(m)));
            b.OpenElement(9, "div");
            b.AddAttribute(10, "class", "d-flex align-items-center");
            b.OpenElement(11, "div");
            b.AddAttribute(12, "class", "toast-body");
            b.AddContent(13, m.Content);
            b.CloseElement();
            b.OpenElement(14, "button");
            b.AddAttribute(15, "type", "button");
            b.AddAttribute(16, "class", "btn btn-sm btn-light ms-auto me-2");
            b.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Close(m)));
            b.AddEventStopPropagationAttribute(18, "onclick", true);
            if (m.Options.CloseButtonIcon is IconName icon)
                b.AddMarkupContent(19, $"<i class=\"{Icon.ClassOf(icon)}\"></i>");
            else
                b.AddContent(20, m.Options.CloseButtonIcon?.ToString() ?? "×");
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
    }
}
