/*
 * Shows the device manager's log at /log, colouring each line by the tag it contains.
 * OnInitializedAsync sets ClientStatics.device_ip, starts a one-second timer, drops both websocket
 * networks, subscribes onUpdateDataManager to the shared OnDataManagerUpdated event and reconnects
 * the manager network. Until the first update arrives, each timer tick sends a "LOG" command and
 * the page shows a spinner. The first update sets inited, which ends the polling and switches the
 * view to the list. After that the list changes only when ClientStatics raises another update.
 * DisposeAsync detaches from the static event and shuts the timer down.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using Blazorise;
using Blazorise.SpinKit;
using Common;
using Config;
namespace web_gui_cyretix.Pages.Dashboard
{
    [Route("/log")]
    public class LogMonitor : ComponentBase, IAsyncDisposable
    {
        [Inject]
        NavigationManager NavigationManager { get; set; }

        public List<Log> logs = new List<Log>();
        /// <summary>
        /// Flattened display lines, rebuilt from scratch on every update.
        /// </summary>
        private List<string> messages = new List<string>();
        /// <summary>
        /// Set by the first manager update, even one without a log. It stops the timer's requests
        /// and replaces the spinner with the list.
        /// </summary>
        public bool inited = false;
        private System.Timers.Timer main_timer = new System.Timers.Timer();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Nimbo Logs")));
            builder.CloseComponent();
            if (inited)
            {
                builder.OpenComponent<ListGroup>(3);
                builder.AddAttribute(4, "ChildContent", (RenderFragment)(list =>
                {
                    // A line matching several tags is added once per matching tag. A line with
                    // none of the five tags, such as a "---- log:" header whose name holds no tag,
                    // is not shown.
                    foreach (string item in messages)
                    {
                        if (item.Contains("[info]")) AddLogItem(list, 5, Color.Success, item);
                        if (item.Contains("[warn]")) AddLogItem(list, 6, Color.Warning, item);
                        if (item.Contains("[debug]")) AddLogItem(list, 7, Color.Primary, item);
                        if (item.Contains("[error]")) AddLogItem(list, 8, Color.Danger, item);
                        if (item.Contains("[-]")) AddLogItem(list, 9, Color.Light, item);
                    }
                }));
                builder.CloseComponent();
                return;
            }
            // Shown until the first update, as a full-height box centering a wave spinner.
            builder.OpenElement(10, "dev");
            builder.AddAttribute(11, "Style", "display: flex;justify-content: center;align-items: center;height: 100vh;");
            builder.OpenComponent<SpinKit>(12);
            builder.AddAttribute(13, "Type", SpinKitType.Wave);
            builder.AddAttribute(14, "Size", "100px");
            builder.AddAttribute(15, "Color", "#79b600");
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// The region keeps the item's inner sequence numbers 0 to 3 apart from the caller's.
        /// </summary>
        private static void AddLogItem(RenderTreeBuilder builder, int sequence, Color color, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<ListGroupItem>(0);
            builder.AddAttribute(1, "Color", color);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(3, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Each device_log entry is a comma-separated record whose first field names the log and
        /// whose remaining fields are its lines. For example, "sys,[info] up,[warn] hot" becomes
        /// "---- log: sys---", "[info] up" and "[warn] hot".
        /// </summary>
        private void onUpdateDataManager()
        {
            // Set before parsing, so even an update that fails to parse stops the polling and the
            // spinner.
            inited = true;
            try
            {
                if (ClientStatics.ref_net_manager.current_device_manager_status.device_log != null)
                {
                    // Each update carries the whole log, so it replaces the previous copy.
                    messages.Clear();
                    foreach (string s in ClientStatics.ref_net_manager.current_device_manager_status.device_log)
                    {
                        string[] log_data = s.Split(',');
                        messages.Add("---- log: " + log_data[0] + "---");
                        for (int i = 1; i < log_data.Length; i++)
                        {
                            messages.Add(log_data[i]);
                        }
                    }
                }
            }
            catch
            {

            }
            StateHasChanged();
        }
        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            main_timer.Interval = 1000;
            // Polls only until the first update has been received.
            if (!inited) SendStatusRequest();
        }
        protected override async Task OnInitializedAsync()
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
            main_timer.Interval = 1000;
            main_timer.Elapsed += OnTimedEvent;
            main_timer.Start();
            // Drops any connection left open by another page before the manager network is
            // reopened.
            ClientStatics.shutdownWebsocketNetwork();
            ClientStatics.shutdownWebsocketManagerNetwork();
            // Subscribing before connecting lets an update raised as soon as the connection opens
            // reach this page.
            ClientStatics.OnDataManagerUpdated += onUpdateDataManager;
            ClientStatics.connectWebsocketManagerNetwork();
        }

        private void SendStatusRequest()
        {
            DeviceManagerCommand command = new DeviceManagerCommand();
            command.command = "LOG";

            ClientStatics.SendFinalManager(command);
        }
        /// <summary>
        /// Unsubscribing from the static event stops it from keeping this component alive and
        /// calling it after the page is gone.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            ClientStatics.OnDataManagerUpdated -= onUpdateDataManager;
            Dispose();
        }

        public void Dispose()
        {
            // The null check makes a second call do nothing, because the first call clears the
            // field.
            if (main_timer != null)
            {
                main_timer.Enabled = false;
                main_timer.Close();
                main_timer = null;
            }

        }
    }
}
