using Blazorise;
using Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using static Common.ClientStatics;

namespace web_gui_cyretix.Pages.GUI
{
    [Route("/debug_edgeros")]

    /// <summary>
    /// Debug page for EDGEROS information
    /// </summary>
    public class DebugEDGEROS : ComponentBase, IDisposable, IAsyncDisposable
    {
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private INotificationService NotificationService { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Page layout
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // Sequence numbers 0 to 4 must stay fixed and increasing for render diffing to match
            // frames.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Olive GUI")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n\n");
            // The quotes are part of the markup, so the heading shows them literally.
            builder.AddMarkupContent(4, "<div class=\"container-fluid\" style=\"position: relative\"><h2>\"No debug information\"</h2></div>");
        }

        /// <summary>
        /// Page rerender
        /// </summary>
        /// <returns></returns>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            return;
        }

        /// <summary>
        /// Main timer, ticking every 30 ms
        /// </summary>
        private System.Timers.Timer main_timer = new();

        /// <summary>Page initialization</summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
        }

        /// <summary>
        /// shuts down the websocket networks on the first render
        /// </summary>
        /// <param name="firstRender"></param>
        protected override async void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            { // shutdown websocket[s] on render (only call once)
                // Both shutdowns run only on the first render; later renders of this page never
                // repeat them.
                shutdownWebsocketNetwork();
                shutdownWebsocketManagerNetwork();
            }
        }

        /// <summary>Async page initialization</summary>
        protected async override Task OnInitializedAsync()
        {
            // Interval is in milliseconds, so 30 gives about 33 ticks a second.
            main_timer.Interval = 30;
            main_timer.Elapsed += OnTimedEvent;
            main_timer.Start();
            // Requests a render once the timer is running.
            StateHasChanged();
        }

        /// <summary>
        /// Elapsed runs on a thread-pool thread, so any UI update from here would have to go
        /// through InvokeAsync.
        /// </summary>
        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            // cannot use statehaschanged here because event is diff thread
        }

        void IDisposable.Dispose()
        {
            // Routes through the public Dispose so both interfaces share one shutdown path.
            Dispose();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        { // stops the timer on close
            // The null check makes a second Dispose call do nothing, since the timer is nulled
            // after it is closed.
            if (main_timer != null)
            {
                // Disabling before Close stops further Elapsed events from being raised while the
                // timer is released.
                main_timer.Enabled = false;
                main_timer.Close();
                main_timer = null;
            }
        }

        /// <inheritdoc/>
        public async ValueTask DisposeAsync()
        {
            Dispose();
        }
    }
}
