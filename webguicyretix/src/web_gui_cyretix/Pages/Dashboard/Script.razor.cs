/*
 * Embeds the device's service on port 8888 in an iframe at /script, with a loading spinner over it
 * for roughly the first four seconds. OnInitialized resolves device_ip, builds the URL from it,
 * closes both websocket networks and starts a one-second timer. Each tick increments counter and
 * re-renders. At four ticks the timer stops and the spinner is no longer drawn.
 */
using System;
using System.Threading;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Common;
using Config;
using System.Timers;

namespace web_gui_cyretix.Pages.Dashboard
{
    [Route("/script")]
    public class Script : ComponentBase
    {
        /// <summary>
        /// Counts timer ticks, roughly seconds since the page initialized. The spinner is drawn
        /// while it is below 4.
        /// </summary>
        private int counter = 0;
        private System.Timers.Timer main_timer = new System.Timers.Timer();
        [Inject]
        NavigationManager NavigationManager { get; set; }

        private string url = "";
        private bool inited = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (inited)
            {
                // The spinner is drawn next to the iframe rather than in its place, so the iframe
                // loads while it shows.
                if (counter < 4)
                {
                    builder.AddMarkupContent(0, "<div style=\"margin-top: 500px;margin-left: 800px\"><div class=\"spinner-grow\" role=\"status\"><span class=\"visually-hidden\">Loading...</span></div></div>");
                }
                builder.OpenElement(1, "iframe");
                builder.AddAttribute(2, "style", "height:100%;width:102%;position:relative; top: 0px; left: -24px;");
                builder.AddAttribute(3, "src", url);
                builder.AddAttribute(4, "frameborder", "0");
                builder.AddAttribute(5, "allow-same-origin");
                builder.CloseElement();
            }
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            String uri = NavigationManager.BaseUri;

            if (ClientStatics.debug_mode)
            {
                ClientStatics.device_ip = ClientStatics.device_debug_ip;

            }
            else
            {
                ClientStatics.device_ip = Config.Helper.RemoveLocalhostFromUrl(uri);

            }

            url = "http://" + ClientStatics.device_ip + ":8888/lab?token=NOTEBOOK_TOKEN_PLACEHOLDER";

            ClientStatics.shutdownWebsocketNetwork();
            ClientStatics.shutdownWebsocketManagerNetwork();

            // Replaces the timer from the field initializer, so the handler is attached to a fresh
            // instance.
            main_timer = new System.Timers.Timer();

            main_timer.Interval = 1000;
            main_timer.Elapsed += OnTimedEvent;
            main_timer.Start();

            main_timer.Enabled = true;

            inited = true;
            StateHasChanged();
        }

        /// <summary>
        /// Runs on each one-second tick. It stops the timer once the count reaches 4, the value at
        /// which BuildRenderTree stops drawing the spinner.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            counter++;
            StateHasChanged();
            if (counter == 4)
            {
                main_timer.Enabled = false;
                main_timer.Stop();
            }
        }
    }
}
