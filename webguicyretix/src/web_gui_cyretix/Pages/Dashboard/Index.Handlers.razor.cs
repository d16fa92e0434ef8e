/*
 * Runs a device dashboard page that reads a manager status, fills the settings form from it, then
 * plots live system data on three line charts. Initialization picks the device address, prepares
 * two chart option sets with animation turned off, starts a 30 ms timer and opens the manager
 * websocket. The timer sends status requests until onUpdateDataManager sees STATUSDONE and sets
 * inited; for a known device type it then subscribes updateViz and opens the system websocket.
 * updateViz stores one status snapshot and raises viz_data_ready, and the next tick hands it to
 * onUpdateData, which appends a point to each chart and clears the flag. ShowWarningNotification
 * turns button messages into validation, confirm prompts and commands, and a reboot starts a
 * countdown that the timer ends by reloading the page at the device's address.
 */
using Blazorise.Snackbar;
using Common;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Blazorise;
using Blazorise.Charts;
using System.Reflection.PortableExecutable;
using System.Numerics;


namespace web_gui_cyretix.Pages.Dashboard
{
    public partial class Index : IDisposable, IAsyncDisposable
    {

        /// <summary>
        /// Clears the chart, applies ops_fixed and sets the labels from data_times with one empty
        /// dataset. onUpdateData later appends to dataset index 0, so that dataset has to exist
        /// before the first point arrives.
        /// </summary>
        public async Task HandleRedrawProcessor()
        {
            await lineChartProcessor.Clear();
            await lineChartProcessor.SetOptions(ops_fixed);
            await lineChartProcessor.AddLabelsDatasetsAndUpdate(data_times.ToArray(), GetLineChartDataCPU(0));
        }

        /// <summary>
        /// Built the same way as the processor chart, with the same fixed 0 to 100 Y axis, because
        /// memory usage is also plotted as a percentage.
        /// </summary>
        public async Task HandleRedrawMemory()
        {
            await lineChartMemory.Clear();
            await lineChartMemory.SetOptions(ops_fixed);
            await lineChartMemory.AddLabelsDatasetsAndUpdate(data_times.ToArray(), GetLineChartDataMemory(0));
        }

        /// <summary>
        /// Uses ops, which has no fixed scale, because rx and tx in kbps are not bounded at 100.
        /// Datasets are added in the order Rx, then Tx, and that order must match indices 0 and 1
        /// in onUpdateData's AddData and ShiftData calls.
        /// </summary>
        public async Task HandleRedrawNetwork()
        {
            await lineChartNetwork.Clear();
            await lineChartNetwork.SetOptions(ops);
            await lineChartNetwork.AddLabelsDatasetsAndUpdate(data_times.ToArray(), GetLineChartDatasetNetwork(0), GetLineChartDatasetNetwork(1));
        }

        /// <summary>
        /// Only index 0 is defined, and any other index returns null. The colors come from
        /// backgroundColors and borderColors, indexed by the DataSetMapping value cast to int.
        /// </summary>
        LineChartDataset<double> GetLineChartDataCPU(int index)
        {
            if (index == 0)
            {
                return new LineChartDataset<double>
                {
                    Label = "olixOS",
                    Data = new List<double>(),
                    BackgroundColor = backgroundColors[(int)DataSetMapping.osprocessor],
                    BorderColor = borderColors[(int)DataSetMapping.osprocessor],
                    Fill = true,
                    PointRadius = 0,
                    Tension = 0.1f,
                    BorderDash = new List<int>(),
                };
            }
            return null;
        }

        /// <summary>
        /// Same shape as the processor dataset. Index 0 is the only valid index, and every other
        /// index returns null.
        /// </summary>
        LineChartDataset<double> GetLineChartDataMemory(int index)
        {
            if (index == 0)
            {
                return new LineChartDataset<double>
                {
                    Label = "Memory",
                    Data = new List<double>(),
                    BackgroundColor = backgroundColors[(int)DataSetMapping.osmemory],
                    BorderColor = borderColors[(int)DataSetMapping.osmemory],
                    Fill = true,
                    PointRadius = 0,
                    Tension = 0.1f,
                    BorderDash = new List<int>(),
                };
            }
            return null;
        }

        /// <summary>
        /// Index 0 is Rx and index 1 is Tx. Any other index returns null, which would add a null
        /// dataset if passed to AddLabelsDatasetsAndUpdate.
        /// </summary>
        LineChartDataset<double> GetLineChartDatasetNetwork(int index)
        {
            if (index == 0)
            {
                return new LineChartDataset<double>
                {
                    Label = "Rx",
                    Data = new List<double>(),
                    BackgroundColor = backgroundColors[(int)DataSetMapping.osnetwork_rx],
                    BorderColor = borderColors[(int)DataSetMapping.osnetwork_rx],
                    Fill = true,
                    PointRadius = 0,
                    Tension = 0.1f,
                    BorderDash = new List<int>(),
                };
            }

            if (index == 1)
            {
                return new LineChartDataset<double>
                {
                    Label = "Tx",
                    Data = new List<double>(),
                    BackgroundColor = backgroundColors[(int)DataSetMapping.osnetwork_tx],
                    BorderColor = borderColors[(int)DataSetMapping.osnetwork_tx],
                    Fill = true,
                    PointRadius = 0,
                    Tension = 0.1f,
                    BorderDash = new List<int>(),
                };
            }
            return null;
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
        }

        protected override async Task OnInitializedAsync()
        {
            // Read first, so that outside debug mode the device address is derived from the URI
            // the page was served from.
            var base_ip = NavigationManager.BaseUri;

            // In debug mode a fixed debug address is used. Otherwise
            // Config.Helper.RemoveLocalhostFromUrl is applied to the base URI.
            if (ClientStatics.debug_mode)
                ClientStatics.device_ip = ClientStatics.device_debug_ip;
            else
                ClientStatics.device_ip = Config.Helper.RemoveLocalhostFromUrl(base_ip);

            // A duration of 0 turns chart animation off, so each per-tick Update redraws at once
            // instead of starting a new animation every 30 ms.
            ops.Animation = new ChartAnimation();
            ops.Animation.Duration = 0;

            ops_fixed.Animation = new ChartAnimation();
            ops_fixed.Animation.Duration = 0;
            // ops_fixed pins the Y axis to 0 through 100, which suits the processor and memory
            // percentages. ops keeps automatic scaling for the network chart.
            ops_fixed.Scales = new ChartScales();
            ops_fixed.Scales.Y = new ChartAxis();
            ops_fixed.Scales.Y.Ticks = new();
            ops_fixed.Scales.Y.Max = 100;
            ops_fixed.Scales.Y.BeginAtZero = true;
            

            // The System.Timers.Timer interval is in milliseconds, so OnTimedEvent runs about 33
            // times a second and its Elapsed event is raised on a pool thread.
            main_timer.Interval = 30;
            main_timer.Elapsed += OnTimedEvent;
            main_timer.Start();

            // Both websockets are shut down before subscribing, so the page starts from a single
            // new manager connection. The system websocket is opened only later, after a
            // STATUSDONE reply with a known device type.
            ClientStatics.shutdownWebsocketNetwork();
            ClientStatics.shutdownWebsocketManagerNetwork();
            ClientStatics.OnDataManagerUpdated += onUpdateDataManager;
            ClientStatics.connectWebsocketManagerNetwork();
        }

        /// <summary>
        /// Only value_new_time_sync_mode changes here. value_time_sync_mode keeps the mode from the
        /// last STATUSDONE until the next status reply overwrites it.
        /// </summary>
        private void OnTimeSyncModeChanged(string newValue)
        {
            value_new_time_sync_mode = newValue;
            StateHasChanged();
        }

        private void OnDdsModeChanged(string newValue)
        {
            value_dds_mode = newValue;
            StateHasChanged();
        }

        private void OnRos2DistroChanged(string newValue)
        {
            value_ros2_distro = newValue;
            StateHasChanged();
        }

        /// <summary>
        /// The message string works as a command. send_reply_manager decides between the green
        /// snackbar showing the message itself and the red "Failed, Invalid Input" one, and any
        /// message that matches no branch ends in the red one. PARAM, DCMRESET and REBOOT return
        /// early and leave feedback to their confirm methods.
        /// </summary>
        public async void ShowWarningNotification(string message)
        {
            var send_reply_manager = false;

            // Both save messages must pass all seven checks before anything is sent. One failed
            // check builds the error text and returns without sending.
            if (message == "SAVECONFIG" || message == "SAVECONFIGREBOOT")
            {
                System.Net.IPAddress val_ip;
                System.Net.IPAddress val_ip_mask;
                System.Net.IPAddress val_ip_gateway;
                System.Net.IPAddress val_ip_ntp_server;

                // Each field is trimmed before parsing, so surrounding spaces typed into the form
                // do not make a valid address fail.
                var ip_status = System.Net.IPAddress.TryParse(value_ip.Trim(), out val_ip);
                var ip_mask_status = System.Net.IPAddress.TryParse(value_ip_mask.Trim(), out val_ip_mask);
                var ip_gateway_status = System.Net.IPAddress.TryParse(value_gateway.Trim(), out val_ip_gateway);
                var ip_ntp_server_status = System.Net.IPAddress.TryParse(value_ntp_server.Trim(), out val_ip_ntp_server);


                var isValidNameSpace = Config.Helper.IsValidTopicName(value_name_space);
                var isValidFrameID = Config.Helper.IsValidFrameId(value_frame_id);
                var isValidDomainID = Config.Helper.IsValidDomainID(value_domain_id);

                if (isValidNameSpace && isValidFrameID && isValidDomainID && ip_status && ip_mask_status && ip_gateway_status && ip_ntp_server_status)
                {
                    // A declined reboot prompt sends nothing and reports nothing.
                    if (message == "SAVECONFIGREBOOT")
                    {
                        if (!await ShowConfirmMessage(true))
                            return;
                    }

                    // The non-reboot call sends the config without a prompt. Its return value is
                    // not checked here, so the green snackbar follows.
                    if (message == "SAVECONFIG")
                    {
                        await ShowConfirmMessage(false);
                    }

                    send_reply_manager = true;
                }
                else
                {
                    InvokeAsync(StateHasChanged);

                    // Failed checks append in a fixed order: namespace, frame id, domain id, then
                    // IP, mask, gateway and time server.
                    string message_invalid = "";

                    if (!isValidNameSpace)
                    {
                        message_invalid += " Invalid [name space], please check: docs.example for more information.";
                    }

                    if (!isValidFrameID)
                    {
                        message_invalid += " Invalid [frame id], please check: docs.example for more information.";
                    }

                    if (!isValidDomainID)
                    {
                        message_invalid += " Invalid [domain id], please check: docs.example for more information.";
                    }

                    if (!ip_status)
                    {
                        message_invalid += "Invalid IP address";
                    }

                    if (!ip_mask_status)
                    {
                        message_invalid += "Invalid IP mask";
                    }

                    if (!ip_gateway_status)
                    {
                        message_invalid += "Invalid IP gateway";
                    }

                    if (!ip_ntp_server_status)
                    {
                        message_invalid += "Invalid NTP / PTP server address";
                    }

                    // The text is cast to MarkupString, so it is rendered as HTML, and the
                    // snackbar closes itself after 2000 ms.
                    snackbarStack.PushAsync((MarkupString)($"Failed, " + message_invalid), SnackbarColor.Danger, options =>
                    {
                        options.CloseButtonIcon = "Ok";
                        options.IntervalBeforeClose = 2000;
                    });
                    return;
                }
            }

            // These two messages come from onUpdateDataManager after the device replies, not from
            // a button, and they only produce the green snackbar.
            if (message == "DCMRESETDONE")
            {
                send_reply_manager = true;
            }

            if (message == "DCMPARAMDONE")
            {
                send_reply_manager = true;
            }

            // Fills the form with fixed defaults on the page only. Nothing reaches the device
            // until one of the save messages is sent.
            if (message == "LOAD")
            {
                value_ip = "192.168.7.100";
                value_ip_mask = "255.255.255.0";
                value_gateway = "192.168.7.200";
                value_ntp_server = "192.168.7.200";
                value_frame_id = "base_link";
                value_name_space = "id001";
                value_domain_id = 0;
                value_dds_mode = "rmw_fastrtps_cpp";
                value_ros2_distro = "humble";
                StateHasChanged();
                send_reply_manager = true;
            }

            // The confirm method is not awaited, so this handler returns at once while the dialog
            // is still open.
            if (message == "PARAM")
            {
                ShowConfirmMessageParam();
                return;
            }

            if (message == "DCMRESET")
            {
                ShowConfirmMessageDCM();
                return;
            }

            if (message == "REBOOT")
            {
                ShowConfirmMessageGeneral();
                return;
            }

            // Sends without a prompt and reports success right away, because no RESYNC reply is
            // handled in onUpdateDataManager.
            if (message == "RESYNC")
            {
                SendReSync();
                send_reply_manager = true;
            }

            // Maps selectedValue text "1" through "10" to a lowercase DeviceType name; for example
            // "3" gives "servo". Any other value leaves the type empty and still sends it.
            // updateTime runs first, and ClientStatics.unix_timestamp is passed with the type.
            if (message == "SAVEWIZARD")
            {
                var server_new_device_type = "";
                ClientStatics.updateTime();
                if (selectedValue.ToString() == "1")
                    server_new_device_type = DeviceType.IMU.ToString().ToLower();

                if (selectedValue.ToString() == "2")
                    server_new_device_type = DeviceType.CAMERA.ToString().ToLower();

                if (selectedValue.ToString() == "3")
                    server_new_device_type = DeviceType.SERVO.ToString().ToLower();

                if (selectedValue.ToString() == "4")
                    server_new_device_type = DeviceType.SONAR.ToString().ToLower();

                if (selectedValue.ToString() == "5")
                    server_new_device_type = DeviceType.GNX.ToString().ToLower();

                if (selectedValue.ToString() == "6")
                    server_new_device_type = DeviceType.RADAR.ToString().ToLower();

                if (selectedValue.ToString() == "7")
                    server_new_device_type = DeviceType.N5G.ToString().ToLower();

                if (selectedValue.ToString() == "8")
                    server_new_device_type = DeviceType.EIO.ToString().ToLower();
                if (selectedValue.ToString() == "9")
                    server_new_device_type = DeviceType.G2.ToString().ToLower();
                if (selectedValue.ToString() == "10")
                    server_new_device_type = DeviceType.SERVO2.ToString().ToLower();

                SendWizard(server_new_device_type, ClientStatics.unix_timestamp);
                // The timer asks for the status again, which shows the new type.
                this.inited = false;
                send_reply_manager = true;
            }

            if (send_reply_manager == true)
            {

                snackbarStack.PushAsync((MarkupString)message, SnackbarColor.Success, options =>
                {
                    options.CloseButtonIcon = "Ok";
                    options.IntervalBeforeClose = 2000;
                });
               
            }
            else
            {
                snackbarStack.PushAsync((MarkupString)$"Failed, Invalid Input", SnackbarColor.Danger, options =>
                {
                    options.CloseButtonIcon = "Ok";
                    options.IntervalBeforeClose = 2000;
                });
            }
        }

        /// <summary>
        /// The cast truncates toward zero, so 42.9 yields "width: 42%".
        /// </summary>
        private string StyleForNumber(double n)
        {
            return $"width: {(int)n}%";
        }

        /// <summary>
        /// Unsubscribes from the manager and system events, then stops the timer through Dispose.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            ClientStatics.OnDataManagerUpdated -= onUpdateDataManager;
            ClientStatics.OnDataUpdatedSystem -= updateViz;
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// Disables the timer before Close so no further Elapsed events start. Setting the field to
        /// null makes a second call do nothing.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (main_timer != null)
            {
                main_timer.Enabled = false;
                main_timer.Close();
                main_timer = null; // release timer.
            }
       
        }


        /// <summary>
        /// Closing goes through only when the reason is UserClosing and cancelClose is false.
        /// ShowModal sets cancelClose, so the reset wait modal stays open during the countdown.
        /// </summary>
        private Task OnModalClosing(ModalClosingEventArgs e)
        {
            e.Cancel = cancelClose || e.CloseReason != CloseReason.UserClosing;
            return Task.CompletedTask;
        }

        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {

            // Three states in priority order: reboot countdown, then status polling until inited,
            // then chart updates.
            if (ClientStatics.wait_to_started)
            {
                // showResetWaitModal sets reset_counter to 999, so the first tick never navigates.
                // Each later tick stores the whole seconds left before wait_to_datetime, and the
                // tick after it drops below 1 reloads the page.
                if (reset_counter < 1)
                {
                    ClientStatics.wait_to_started = false;

                    // forceLoad makes the browser fetch the page again from value_ip instead of
                    // routing inside the running app.
                    NavigationManager.NavigateTo("http://" + value_ip + "/", forceLoad: true);

                    InvokeAsync(StateHasChanged);
                    return;
                }
                    // The cast truncates, so 0.7 seconds left gives 0 and the next tick navigates.
                    // InvokeAsync is used because the timer event runs off the render thread.
                    reset_counter = (int)(ClientStatics.wait_to_datetime - DateTime.Now).TotalSeconds;
                    InvokeAsync(StateHasChanged);
                    return;
                }
                else if (!this.inited)
                {
                    // Sent on every tick while inited is false. STATUSDONE in onUpdateDataManager
                    // ends the polling, and SAVECONFIGDONE and SAVEWIZARD start it again.
                    SendManagerStatusRequest();
                }
                else
                {
                    // onUpdateData does nothing until updateViz has raised viz_data_ready.
                    onUpdateData();
                }
            
        }


        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The check uses first_time and the chart reference rather than firstRender, so the
            // charts are built once, on the first render after the chart component reference
            // exists.
            if (lineChartProcessor != null && !first_time)
            {
                first_time = true;
                await HandleRedrawProcessor();
                await HandleRedrawMemory();
                await HandleRedrawNetwork();
            }
        }

        /// <summary>
        /// Handles each manager reply according to command_reply.
        /// </summary>
        void onUpdateDataManager()
        {
          
            
            if (ClientStatics.ref_net_manager.current_device_manager_status.command_reply == "STATUSDONE")
            {

                this.inited = true;
                value_frame_id = ClientStatics.ref_net_manager.current_device_manager_status.ros_frame_id;
                value_name_space = ClientStatics.ref_net_manager.current_device_manager_status.ros_name_space;
                value_dcm_version = ClientStatics.ref_net_manager.current_device_manager_status.device_dcm_version;

                // The old values keep what the device reported, while the form fields can be
                // edited afterwards.
                value_old_frame_id = value_frame_id;
                value_old_name_space = value_name_space;

                value_ip = ClientStatics.ref_net_manager.current_device_manager_status.network_ip;
                value_ip_mask = ClientStatics.ref_net_manager.current_device_manager_status.network_ip_mask;
                value_gateway = ClientStatics.ref_net_manager.current_device_manager_status.network_ip_gateway;
                value_ntp_server = ClientStatics.ref_net_manager.current_device_manager_status.network_ip_ntp_server;

                value_serial = ClientStatics.ref_net_manager.current_device_manager_status.device_serial_number;
                value_swu_version = ClientStatics.ref_net_manager.current_device_manager_status.device_swu_version;
                value_firmware_version = ClientStatics.ref_net_manager.current_device_manager_status.device_firmware_version;

                value_time_sync_mode = ClientStatics.ref_net_manager.current_device_manager_status.time_sync_mode;
                value_new_time_sync_mode = value_time_sync_mode;

                // These two fields get fixed values; neither is taken from the status reply.
                value_health = "OK";
                value_reset_factory_counter = "0";

                // A domain id that is missing or not an integer falls back to 0 instead of
                // stopping the form from loading.
                try
                {
                    value_domain_id = int.Parse(ClientStatics.ref_net_manager.current_device_manager_status.ros2_domain_id);
                }
                catch
                {
                    value_domain_id = 0;
                }
                value_old_domain_id = value_domain_id;

                value_dds_mode = ClientStatics.ref_net_manager.current_device_manager_status.dds_mode;
                value_ros2_distro = ClientStatics.ref_net_manager.current_device_manager_status.ros2_distro;
                value_ros2_distro_list = ClientStatics.ref_net_manager.current_device_manager_status.ros2_distro_list;
                // The distro list is split on single spaces with empty entries dropped, so "humble
                // " yields one entry.
                this.distros = value_ros2_distro_list.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();

                value_old_domain_id = value_domain_id;
                value_old_dds_mode = value_dds_mode;
                value_old_ros2_distro = value_ros2_distro;

                // Lowercased so the comparisons below match the device's text in any letter case.
                value_device_type = ClientStatics.ref_net_manager.current_device_manager_status.device_type.ToLower();

                // A string that matches none of the ten names below leaves
                // ClientStatics.device_type as it was.
                if (value_device_type == "imu")
                    ClientStatics.device_type = DeviceType.IMU;

                if (value_device_type == "camera")
                    ClientStatics.device_type = DeviceType.CAMERA;

                if (value_device_type == "servo")
                    ClientStatics.device_type = DeviceType.SERVO;

                if (value_device_type == "servo2")
                    ClientStatics.device_type = DeviceType.SERVO2;

                if (value_device_type == "sonar")
                    ClientStatics.device_type = DeviceType.SONAR;

                if (value_device_type == "g2")
                    ClientStatics.device_type = DeviceType.G2;

                if (value_device_type == "gnx")
                    ClientStatics.device_type = DeviceType.GNX;

                if (value_device_type == "radar")
                    ClientStatics.device_type = DeviceType.RADAR;

                if (value_device_type == "n5g")
                    ClientStatics.device_type = DeviceType.N5G;

                if (value_device_type == "eio")
                    ClientStatics.device_type = DeviceType.EIO;

                value_device_interface_type = ClientStatics.ref_net_manager.current_device_manager_status.interface_type;
                // For example, type "imu" and interface "x" give "imu-x".
                value_device_type_long_name = value_device_type + "-" + value_device_interface_type;

                // The check covers exactly the ten types mapped above. A known type hides the
                // wizard and starts live data, and any other type shows the wizard with a
                // "default" namespace.
                if (ClientStatics.device_type == DeviceType.SERVO
                    || ClientStatics.device_type == DeviceType.IMU
                    || ClientStatics.device_type == DeviceType.CAMERA
                    || ClientStatics.device_type == DeviceType.GNX
                    || ClientStatics.device_type == DeviceType.G2
                    || ClientStatics.device_type == DeviceType.SERVO2
                    || ClientStatics.device_type == DeviceType.RADAR
                    || ClientStatics.device_type == DeviceType.N5G
                    || ClientStatics.device_type == DeviceType.SONAR
                    || ClientStatics.device_type == DeviceType.EIO)
                {
                    wizard = false;
                    // STATUSDONE can arrive more than once, because the timer polls again after a
                    // save or a wizard send, so the system websocket is shut down before it is
                    // connected again.
                    ClientStatics.shutdownWebsocketNetwork();
                    // Removed first, so each STATUSDONE leaves one handler.
                    ClientStatics.OnDataUpdatedSystem -= updateViz;
                    ClientStatics.OnDataUpdatedSystem += updateViz;
                    ClientStatics.connectWebsocketNetwork(DeviceType.SYSTEM);

                }
                else
                {
                    value_name_space = "default";
                    value_old_name_space = value_name_space;
                    wizard = true;
                }
             }
            else if (ClientStatics.ref_net_manager.current_device_manager_status.command_reply == "SAVECONFIGREBOOTDONE")
            {

            }
            else
            {

                // SAVECONFIGREBOOTDONE was matched above with an empty body, so it causes only the
                // StateHasChanged below.
                if (ClientStatics.ref_net_manager.current_device_manager_status.command_reply == "SAVECONFIGDONE")
                {
                    // The timer asks again, so the form shows what the device applied.
                    this.inited = false;
                }
                else if (ClientStatics.ref_net_manager.current_device_manager_status.command_reply == "DCMRESETDONE")
                {
                    // Routed through ShowWarningNotification so the success snackbar shows; the
                    // same applies to DCMPARAMDONE.
                    ShowWarningNotification("DCMRESETDONE");
                }
                else if (ClientStatics.ref_net_manager.current_device_manager_status.command_reply == "DCMPARAMDONE")
                {
                    ShowWarningNotification("DCMPARAMDONE");
                }
            }
            // Runs for every reply, including ones that match no branch.
            StateHasChanged();

        }

        /// <summary>
        /// A snapshot is stored only after onUpdateData has consumed the previous one. Updates that
        /// arrive while viz_data_ready is true are dropped.
        /// </summary>
        public void updateViz()
        {
            if (!viz_data_ready)
            {
                gui_device_system_status = ClientStatics.ref_net.current_device_system_status.DeepCopy();
                viz_data_ready = true;
            }
        }

        void onUpdateData()
        {
            if (viz_data_ready)
            {

                try
                {

                    // Byte counts are divided by 10^9 and formatted with two decimals, so
                    // "250000000000" becomes "250.00". These parses use the current culture,
                    // unlike the chart values below. Any failure leaves value_storage unchanged.
                    var space_free_gb = (double.Parse(gui_device_system_status.device_disk_free) / 1000000000).ToString("N2");
                    var space_used_gb = (double.Parse(gui_device_system_status.device_disk_used) / 1000000000).ToString("N2");
                    var space_all_gb = (double.Parse(gui_device_system_status.device_disk_all) / 1000000000).ToString("N2");

                    value_storage = $"Free: {space_free_gb}, Used: {space_used_gb}, All: {space_all_gb}";
                }
                catch
                {

                }

                value_uptime = gui_device_system_status.device_uptime;
                value_time = gui_device_system_status.device_time;

                value_memory = gui_device_system_status.device_memory_usage;
                value_temperature = gui_device_system_status.device_cpu_temp_1;
                value_voltage = gui_device_system_status.device_voltage;

                // Minutes and seconds are not zero-padded, so 5 min 7 s gives the label "5,7".
                var time_label = DateTime.Now.Minute.ToString() + "," + DateTime.Now.Second.ToString();

                // Charts are updated only after STATUSDONE with a known device type, because that
                // is when the chart datasets match the live data.
                if (this.inited && !wizard)
                {
                    // Labels are added before the parse, so they are appended even when the data
                    // below fails to parse.
                    lineChartProcessor.AddLabels(time_label);
                    lineChartMemory.AddLabels(time_label);
                    lineChartNetwork.AddLabels(time_label);

                    // The device sends a dot as decimal separator, whatever the browser's culture.
                    // A value that fails to parse is skipped, so viz_data_ready is still reset below.
                    try
                    {
                        lineChartProcessor.AddData(0, double.Parse(gui_device_system_status.device_cpu_usage_1, CultureInfo.InvariantCulture));
                        lineChartMemory.AddData(0, double.Parse(gui_device_system_status.device_memory_usage, CultureInfo.InvariantCulture));

                        // Divided by 1000, so a raw "2500" is plotted as 2.5.
                        lineChartNetwork.AddData(0, double.Parse(gui_device_system_status.network_rx, CultureInfo.InvariantCulture) / 1000); // kbps
                        lineChartNetwork.AddData(1, double.Parse(gui_device_system_status.network_tx, CultureInfo.InvariantCulture) / 1000); // kbps
                    }
                    catch
                    {

                    }


                    // Once data_count is past max_history, each new point pushes the oldest label
                    // and the oldest point of every dataset out, so the window stays the same
                    // length.
                    if (data_count > max_history)
                    {
                        lineChartProcessor.ShiftLabel();
                        lineChartMemory.ShiftLabel();
                        lineChartNetwork.ShiftLabel();

                        lineChartProcessor.ShiftData(0);
                        lineChartMemory.ShiftData(0);
                        lineChartNetwork.ShiftData(0);
                        lineChartNetwork.ShiftData(1);
                    }
                    else
                    {
                        data_count = data_count + 1;
                    }

                    lineChartProcessor.Update();
                    lineChartMemory.Update();
                    lineChartNetwork.Update();
                }

                StateHasChanged();

                // Cleared only after drawing, which lets updateViz accept the next snapshot.
                viz_data_ready = false;
            }
        }

        public void showResetWaitModal()
        {
            // 999 keeps the first timer tick from navigating before reset_counter holds the real
            // number of seconds left.
            reset_counter = 999;
            // The page reloads about 45 seconds from now. ShowModal's task is not awaited.
            ClientStatics.wait_to_datetime = DateTime.Now.AddSeconds(45);
            ClientStatics.wait_to_started = true;

            ShowModal();
        }



        /// <summary>
        /// The reboot path sends the config only after the user confirms inside ContinueWith. The
        /// non-reboot path sends without asking. False when the user declines or the prompt fails.
        /// </summary>
        public async Task<bool> ShowConfirmMessage(bool reboot)
        {
            try
            {
                // showResetWaitModal starts the countdown that OnTimedEvent later ends with a page
                // reload.
                if (reboot)
                    return await MessageService.Confirm("Your device must be restarted to apply these settings [Configuration]. This will take a minute to reboot the device. Do you want to continue? ", "Confirmation")
                   .ContinueWith(x =>
                   {
                       if (x.Result)
                       {
                            SendConfig(true);
                            showResetWaitModal();
                            
                       }
                       return x.Result;
                   });
                else
                    SendConfig(false);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reboots without sending the config, then runs the same 45-second countdown and reload.
        /// </summary>
        public async Task ShowConfirmMessageGeneral()
        {
            if (await MessageService.Confirm("This will take a minute to reboot the device. Do you want to continue?", "Confirmation"))
            {
                SendReboot();

                showResetWaitModal();

                await snackbarStack.PushAsync((MarkupString)$"Reboot", SnackbarColor.Success, options =>
                {
                    options.CloseButtonIcon = "Ok";
                    options.IntervalBeforeClose = 2000;
                });
            }
        }

        public async Task ShowConfirmMessageParam()
        {
            // Sends only after the user confirms. A decline shows no snackbar.
            if (await MessageService.Confirm("This will reset all ROS 2 parameters to default. Do you want to continue?", "Confirmation"))
            {
                SendDCMParam();
                await snackbarStack.PushAsync((MarkupString)$"Param Reset", SnackbarColor.Success, options =>
                {
                    options.CloseButtonIcon = "Ok";
                    options.IntervalBeforeClose = 2000;
                });
            }
        }

        public async Task ShowConfirmMessageDCM()
        {
            // onUpdateDataManager later handles the DCMRESETDONE reply by showing a second success
            // snackbar.
            if (await MessageService.Confirm("Do you really want to restart the Device Communication Manager?", "Confirmation"))
            {
                SendDCMReset();
                await snackbarStack.PushAsync((MarkupString)$"DCM Restart", SnackbarColor.Success, options =>
                {
                    options.CloseButtonIcon = "Ok";
                    options.IntervalBeforeClose = 2000;
                });
            }
        }


        /// <summary>
        /// Sets cancelClose before showing, so OnModalClosing blocks closes from the start.
        /// </summary>
        private Task ShowModal()
        {
            cancelClose = true;
            return modalRef.Show();
        }


        /// <summary>
        /// Clears cancelClose before Hide, so a user close is no longer blocked.
        /// </summary>
        private Task HideModal()
        {
            cancelClose = false;
            return modalRef.Hide();
        }



        /// <summary>
        /// Each sender builds a DeviceManagerCommand with only its command text set and sends it
        /// through ClientStatics.SendFinalManager.
        /// </summary>
        void SendDCMReset()
        {

            DeviceManagerCommand command = new DeviceManagerCommand();

            command.command = "DCMRESET";
            ClientStatics.SendFinalManager(command);
        }

        void SendReSync()
        {

            DeviceManagerCommand command = new DeviceManagerCommand();

            command.command = "RESYNC";
            ClientStatics.SendFinalManager(command);
        }

        /// <summary>
        /// onUpdateDataManager handles a DCMPARAMDONE reply by showing success.
        /// </summary>
        void SendDCMParam()
        {

            DeviceManagerCommand command = new DeviceManagerCommand();

            command.command = "DCMPARAM";
            ClientStatics.SendFinalManager(command);
        }

        /// <summary>
        /// No reply is handled for REBOOT. The countdown started by the caller ends with the page
        /// reload instead.
        /// </summary>
        void SendReboot()
        {

            DeviceManagerCommand command = new DeviceManagerCommand();

            command.command = "REBOOT";
            ClientStatics.SendFinalManager(command);
        }


    }




}
