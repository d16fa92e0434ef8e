/*
 * Embeds the device's service on port 4200 in a full-size iframe at /terminal and sets the page
 * title to "Terminal". OnInitialized sets ClientStatics.device_ip to the debug address in debug
 * mode, or otherwise to the base URI passed through RemoveLocalhostFromUrl. It then builds
 * page_url from that address, closes both websocket networks and sets inited.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Common;
using Config;

namespace web_gui_cyretix.Pages.Dashboard
{
    [Route("/terminal")]
    public class Terminal : ComponentBase
    {
        [Inject]
        NavigationManager NavigationManager { get; set; }

        private string page_url = "";
        private bool inited = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Terminal")));
            builder.CloseComponent();
            // OnInitialized sets inited before the first render, so the iframe shows as soon as
            // the page renders.
            if (inited)
            {
                builder.OpenElement(3, "iframe");
                builder.AddAttribute(4, "width", "100%");
                builder.AddAttribute(5, "height", "100%");
                builder.AddAttribute(6, "src", page_url);
                builder.AddAttribute(7, "frameborder", "0");
                builder.AddAttribute(8, "allowfullscreen");
                builder.CloseElement();
            }
        }

        protected override void OnInitialized()
        {
            String uri = NavigationManager.BaseUri;
            if (ClientStatics.debug_mode)
            {
                ClientStatics.device_ip = ClientStatics.device_debug_ip;

            }
            else
            {
                ClientStatics.device_ip = Config.Helper.RemoveLocalhostFromUrl(uri);

            }
            page_url = "http://" + ClientStatics.device_ip + ":4200/";
            base.OnInitialized();
            ClientStatics.shutdownWebsocketNetwork();
            ClientStatics.shutdownWebsocketManagerNetwork();
            inited = true;
            StateHasChanged();
        }
    }
}
