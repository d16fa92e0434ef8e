/*
 * Drives a live GNSS readout at /gnss. After the first render, it shuts down the existing
 * websocket connections, subscribes onDataUpdate to ClientStatics.OnDataUpdatedGNX and connects
 * for the GNX device type. On every second event, onDataUpdate copies the shared
 * ref_net.current_device_gnx_status strings into private fields, rebuilds map_src when
 * isAutoUpdate is set, and queues a re-render. A 30 ms timer runs from OnInitializedAsync until
 * Dispose stops it.
 */
using System;
using Microsoft.AspNetCore.Components;
using System.Timers;
using System.Threading.Tasks;
using Timer = System.Timers.Timer;
using web_gui_cyretix.Components;
using Common;
using System.Net.Http.Json;
using Blazorise;
using Microsoft.JSInterop;
using static Common.ClientStatics;

namespace web_gui_cyretix.Pages.GUI
{
    [Route("/gnss")]
    public partial class GNSS : ComponentBase, IDisposable
    {
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject] private INotificationService NotificationService { get; set; }
        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        private string map_src = "https://www.openstreetmap.org/export/embed.html?bbox=11.31%2C48.05%2C11.41%2C48.15&amp;layer=mapnik";

        /// <summary>
        /// Given a 30 ms interval and started in OnInitializedAsync; Dispose disables, closes and
        /// nulls it.
        /// </summary>
        Timer main_timer = new Timer();

        string value_time = "";
        string value_speed = "";
        string value_latitude = "";
        string value_longitude = "";
        string value_sat_count = "";
        string value_altitude = "";
        string value_ortho_height = "";
        string value_geoid_height = "";
        string value_status = "";
        private bool isAutoUpdate = true;

        /// <summary>
        /// Counts data events since the last copy; it goes 0, 1, 2 and is reset on reaching 2.
        /// </summary>
        int render_counter = 0;

        /// <summary>
        /// A render is queued on every event, but the status is copied only when render_counter
        /// reaches 2, so the fields change on every second event.
        /// </summary>
        private void onDataUpdate()
        {
            InvokeAsync(StateHasChanged);

            render_counter = render_counter + 1;
            if (render_counter == 2)
            {
                render_counter = 0;

                value_altitude = ClientStatics.ref_net.current_device_gnx_status.altitude;
                value_time = ClientStatics.ref_net.current_device_gnx_status.time;
                value_longitude = ClientStatics.ref_net.current_device_gnx_status.longitude;
                value_latitude = ClientStatics.ref_net.current_device_gnx_status.latitude;
                value_ortho_height = ClientStatics.ref_net.current_device_gnx_status.ortho_height;
                value_geoid_height = ClientStatics.ref_net.current_device_gnx_status.geoid_height;
                value_sat_count = ClientStatics.ref_net.current_device_gnx_status.sats;
                value_speed = ClientStatics.ref_net.current_device_gnx_status.speed;

                // Only the exact string "0" gives "Fixed!"; any other value, null included, gives
                // "Searching...".
                if (ClientStatics.ref_net.current_device_gnx_status.status != "0")
                {
                    value_status = "Searching...";
                }
                else
                {
                    value_status = "Fixed!";

                }
                
                if (isAutoUpdate)
                {
                    // Longitude then latitude fill both bbox corners, with %2C as an encoded
                    // comma; for example, 10.0 and 50.0 give bbox=10.0%2C50.0%2C10.0%2C50.0.
                    map_src = "https://www.openstreetmap.org/export/embed.html?bbox=" + value_longitude + "%2C" + value_latitude + "%2C" + value_longitude + "%2C" + value_latitude + "&amp;layer=mapnik";
                }

                InvokeAsync(StateHasChanged);
            }
        }

        protected override void OnInitialized()
        {



            base.OnInitialized();
        }

        /// <summary>
        /// Runs only on the first render; subscribing before awaiting the GNX connection lets
        /// updates that arrive once connected reach onDataUpdate.
        /// </summary>
        protected override async void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                shutdownWebsocketNetwork();
                shutdownWebsocketManagerNetwork();

                ClientStatics.OnDataUpdatedGNX += onDataUpdate;
                await connectWebsocketNetwork(DeviceType.GNX);
            }
        }
        /// <summary>
        /// Removes the event handler, then stops the timer through Dispose.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            ClientStatics.OnDataUpdatedGNX -= onDataUpdate;
            Dispose();
        }

        protected override async Task OnInitializedAsync()
        {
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

        /// <summary>
        /// Nulling main_timer makes repeat calls skip the block, so Dispose can run more than once.
        /// </summary>
        public void Dispose()
        {
            if (main_timer != null)
            {
                main_timer.Enabled = false;
                main_timer.Close();
                main_timer = null;
            }
        }
    }
}
