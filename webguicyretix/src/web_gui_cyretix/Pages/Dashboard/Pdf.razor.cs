/*
 * Embeds a fixed documentation page in an iframe at /pdf. OnInitialized first closes both
 * websocket networks and sets ClientStatics.device_ip the same way the other dashboard pages do.
 * It then sets inited so that the iframe renders.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Common;
using Config;

namespace web_gui_cyretix.Pages.Dashboard
{
    [Route("/pdf")]
    public class Pdf : ComponentBase
    {
        [Inject]
        NavigationManager NavigationManager { get; set; }

        private string url = "https://nimbo.example/docs2/welcome-to-nimbo-docs/";
        private bool inited = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // OnInitialized sets inited before the first render, so the iframe appears on that
            // render.
            if (inited)
            {
                builder.OpenElement(0, "iframe");
                builder.AddAttribute(1, "style", "height:380%;width:103%;position:relative; top: 0px; left: -30px;");
                builder.AddAttribute(2, "src", url);
                builder.AddAttribute(3, "frameborder", "0");
                builder.CloseElement();
            }
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            ClientStatics.shutdownWebsocketNetwork();
            ClientStatics.shutdownWebsocketManagerNetwork();
            String uri = NavigationManager.BaseUri;

            if (ClientStatics.debug_mode)
            {
                ClientStatics.device_ip = ClientStatics.device_debug_ip;

            }
            else
            {
                ClientStatics.device_ip = Config.Helper.RemoveLocalhostFromUrl(uri);

            }
            inited = true;
            StateHasChanged();
        }
    }
}
