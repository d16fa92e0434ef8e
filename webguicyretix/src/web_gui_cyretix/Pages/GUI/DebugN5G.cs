/*
 * Renders a page holding only a heading and, on first render, closes both websocket networks
 * without opening a new connection. A 30 ms timer started during asynchronous initialization
 * raises an empty handler until Dispose disables, closes and clears it. DisposeAsync and the
 * explicit IDisposable.Dispose both run that same public Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using System.Timers;
using Common;
using ProtoBuf;
using Blazorise;
using Blazorise.Snackbar;
using Microsoft.JSInterop;

namespace web_gui_cyretix.Pages.GUI;

[Route("/debug_n5g")]
public partial class DebugN5G : ComponentBase, IDisposable, IAsyncDisposable
{
    [Inject]
    private NavigationManager NavigationManager { get; set; }

    [Inject]
    private INotificationService NotificationService { get; set; }

    [Inject]
    IJSRuntime JSRuntime { get; set; }

    /// <summary>
    /// Created along with the component; Dispose sets it to null, and the null check there makes a
    /// second disposal do nothing.
    /// </summary>
    private System.Timers.Timer main_timer = new System.Timers.Timer();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)((title) => {
            title.AddContent(2, "Olive GUI");
        }
        ));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "container-fluid");
        builder.AddAttribute(6, "style", "position: relative");
        builder.OpenComponent<Row>(7);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)((row) => {
            row.OpenComponent<Row>(9);
            row.AddAttribute(10, "ChildContent", (RenderFragment)((inner_row) => {
                inner_row.AddMarkupContent(11, "<h1>N5G GUI</h1>");
            }
            ));
            row.CloseComponent();
        }
        ));
        builder.CloseComponent();
        builder.CloseElement();
    }
    protected override void OnInitialized()
    {
        base.OnInitialized();
    }

    private void onDataUpdate()
    {

    }

    protected override async void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            ClientStatics.shutdownWebsocketNetwork();
            ClientStatics.shutdownWebsocketManagerNetwork();
        }
    }

    public async ValueTask DisposeAsync()
    {
        Dispose();
    }


    protected override async Task OnInitializedAsync()
    {
        // The interval is in milliseconds, so 30 fires roughly 33 times a second. Elapsed runs on
        // a thread-pool thread, not on the renderer's thread.
        main_timer.Interval = 30;
        main_timer.Elapsed += OnTimedEvent;
        main_timer.Start();

        StateHasChanged();
    }

    private void OnTimedEvent(Object source, ElapsedEventArgs e)
    {

    }

    void IDisposable.Dispose()
    {
        Dispose();
    }

    public void Dispose()
    {
        if (main_timer != null)
        {
            // Disabling before Close stops further Elapsed events, and the null assignment lets
            // both disposal paths reach this method without touching a closed timer.
            main_timer.Enabled = false;
            main_timer.Close();
            main_timer = null;
        }
    }
}
