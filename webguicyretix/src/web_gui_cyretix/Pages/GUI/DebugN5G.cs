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

    private System.Timers.Timer main_timer = new System.Timers.Timer();

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)((__builder2) => {
            __builder2.AddContent(2, "Olive GUI");
        }
        ));
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\n\n");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "container-fluid");
        __builder.AddAttribute(6, "style", "position: relative");
        __builder.OpenComponent<Row>(7);
        __builder.AddAttribute(8, "ChildContent", (RenderFragment)((__builder2) => {
            __builder2.OpenComponent<Row>(9);
            __builder2.AddAttribute(10, "ChildContent", (RenderFragment)((__builder3) => {
                __builder3.AddMarkupContent(11, "<h1>N5G GUI</h1>");
            }
            ));
            __builder2.CloseComponent();
        }
        ));
        __builder.CloseComponent();
        __builder.CloseElement();
    }
    protected override void OnInitialized()
    {
        base.OnInitialized();
    }

    private void onDataUpdate()
    {

    }

    /// <summary>
    /// This page only closes the other connections and opens none, so it receives no data updates.
    /// </summary>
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
        // Ticks every 30 ms. Elapsed is raised by System.Timers.Timer outside the render context,
        // so any UI work in the handler would need InvokeAsync.
        main_timer.Interval = 30;
        main_timer.Elapsed += OnTimedEvent;
        main_timer.Start();

        StateHasChanged();
    }

    private void OnTimedEvent(Object source, ElapsedEventArgs e)
    {

    }

    /// <summary>
    /// The explicit interface call forwards to the public Dispose, so both paths stop the timer the
    /// same way.
    /// </summary>
    void IDisposable.Dispose()
    {
        Dispose();
    }

    public void Dispose()
    {
        // Setting the field to null makes later calls do nothing, so disposing more than once is
        // harmless.
        if (main_timer != null)
        {
            // Disabling before Close stops further Elapsed events from being queued while the
            // timer is released.
            main_timer.Enabled = false;
            main_timer.Close();
            main_timer = null;
        }
    }
}
