/*
 * Shows a loading spinner at /initdebug until the device manager reports which kind of device is
 * connected, then renders the debug component for that device. On initialization it sets the
 * device address, restarts the manager websocket and subscribes to the manager-update event. It
 * also starts a 100 ms timer that sends STATUS commands while the page is not yet initialized. The
 * first update maps the reported type string to the enum, unsubscribes, stops the timer and
 * re-renders.
 */
using Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Blazorise.SpinKit;
using System;
using System.Threading.Tasks;
using System.Timers;

namespace web_gui_cyretix.Pages.GUI
{
    [Route("/initdebug")]
    public class Debug : ComponentBase, IAsyncDisposable
    {
        [Inject] private NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Stays false until the first manager update has been handled; it gates both the render
        /// branch and the timer's polling.
        /// </summary>
        bool inited = false;
        System.Timers.Timer main_timer = new System.Timers.Timer();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Only one device component can render, because device_type holds a single value. If
            // the value matches none of these cases, the page stays empty rather than showing the
            // spinner.
            if (inited)
            {
                if (ClientStatics.device_type == DeviceType.IMU)
                {
                    builder.OpenComponent<DebugImu>(0);
                    builder.CloseComponent();
                }

                if (ClientStatics.device_type == DeviceType.CAMERA)
                {
                    builder.OpenComponent<DebugCamera>(1);
                    builder.CloseComponent();
                }

                if (ClientStatics.device_type == DeviceType.SERVO)
                {
                    builder.OpenComponent<DebugServo>(2);
                    builder.CloseComponent();
                }

                if (ClientStatics.device_type == DeviceType.SERVO2)
                {
                    builder.OpenComponent<DebugServo2>(3);
                    builder.CloseComponent();
                }

                if (ClientStatics.device_type == DeviceType.SONAR)
                {
                    builder.OpenComponent<DebugSonar>(4);
                    builder.CloseComponent();
                }

                if (ClientStatics.device_type == DeviceType.GNX)
                {
                    builder.OpenComponent<DebugGNX>(5);
                    builder.CloseComponent();
                }

                if (ClientStatics.device_type == DeviceType.EIO)
                {
                    builder.OpenComponent<DebugEDGEROS>(6);
                    builder.CloseComponent();
                }

                if (ClientStatics.device_type == DeviceType.N5G)
                {
                    builder.OpenComponent<DebugN5G>(7);
                    builder.CloseComponent();
                }

                if (ClientStatics.device_type == DeviceType.RADAR)
                {
                    builder.OpenComponent<DebugRadar>(8);
                    builder.CloseComponent();
                }
            }
            else
            {
                // Spinner centered within the full viewport height while waiting for the first
                // status.
                builder.OpenElement(9, "dev");
                builder.AddAttribute(10, "Style", "display: flex;justify-content: center;align-items: center;height: 100vh;");
                builder.OpenComponent<SpinKit>(11);
                builder.AddAttribute(12, "Type", SpinKitType.Wave);
                builder.AddAttribute(13, "Size", "100px");
                builder.AddAttribute(14, "Color", "#79b600");
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Raised on a timer thread every 100 ms. The flag check drops any tick that fires after
        /// initialization but before Stop takes effect.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            if (!inited)
            {
                SendStatusRequest();
            }
        }


        /// <summary>
        /// Runs when OnDataManagerUpdated fires. Matching ignores case, so "Servo2" becomes
        /// "servo2" and maps to SERVO2, not SERVO. An unrecognized string leaves device_type
        /// unchanged, yet the page still counts as initialized.
        /// </summary>
        private void onUpdateDataManager()
        {
            string val = ClientStatics.ref_net_manager.current_device_manager_status.device_type.ToLower();
            if (val == "imu")
            {
                ClientStatics.device_type = DeviceType.IMU;
            }

            if (val == "camera")
            {
                ClientStatics.device_type = DeviceType.CAMERA;
            }

            if (val == "servo")
            {
                ClientStatics.device_type = DeviceType.SERVO;
            }

            if (val == "servo2")
            {
                ClientStatics.device_type = DeviceType.SERVO2;
            }

            if (val == "sonar")
            {
                ClientStatics.device_type = DeviceType.SONAR;
            }

            if (val == "gnx")
            {
                ClientStatics.device_type = DeviceType.GNX;
            }

            if (val == "eio")
            {
                ClientStatics.device_type = DeviceType.EIO;
            }

            if (val == "radar")
            {
                ClientStatics.device_type = DeviceType.RADAR;
            }

            if (val == "n5g")
            {
                ClientStatics.device_type = DeviceType.N5G;
            }

            // A fresh delegate for the same instance method removes the earlier subscription, so
            // this handler runs only once per page.
            ClientStatics.OnDataManagerUpdated -= new ClientStatics.EventHandlerDataUpdated(onUpdateDataManager);
            inited = true;
            main_timer.Stop();
            // Re-renders so BuildRenderTree switches from the spinner to the device component.
            StateHasChanged();

        }
        protected override async Task OnInitializedAsync()
        {
            // The page's own base address is the device address unless debug mode forces the
            // configured debug address.
            string actual_ip_addr = NavigationManager.BaseUri;

            if (ClientStatics.debug_mode)
            {
                ClientStatics.device_ip = ClientStatics.device_debug_ip;

            }
            else
            {
                ClientStatics.device_ip = Config.Helper.RemoveLocalhostFromUrl(actual_ip_addr);
            }

            // Polling starts right away, so STATUS requests repeat until a manager update arrives.
            main_timer.Interval = 100;
            main_timer.Elapsed += OnTimedEvent;
            main_timer.Start();


            // Closes both websocket connections so that only a fresh manager connection is open
            // for this page.
            ClientStatics.shutdownWebsocketNetwork();
            ClientStatics.shutdownWebsocketManagerNetwork();

            // Subscribed before connecting, so an update that arrives as soon as the connection
            // opens is still handled.
            ClientStatics.OnDataManagerUpdated += new ClientStatics.EventHandlerDataUpdated(onUpdateDataManager);
            ClientStatics.connectWebsocketManagerNetwork();

        }

        /// <summary>
        /// Repeats the unsubscribe and timer stop for the case where the page is left before any
        /// status arrived.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            ClientStatics.OnDataManagerUpdated -= new ClientStatics.EventHandlerDataUpdated(onUpdateDataManager);
            main_timer.Stop();
        }


        /// <summary>
        /// A new STATUS command is built and sent through the manager channel on each timer tick.
        /// </summary>
        private void SendStatusRequest()
        {

            var command = new DeviceManagerCommand();
            command.command = "STATUS";
            ClientStatics.SendFinalManager(command);
        }
    }
}
