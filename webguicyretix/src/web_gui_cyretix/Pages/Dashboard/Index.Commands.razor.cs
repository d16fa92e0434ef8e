/*
 * Keeps the dashboard page's injected services, its form and status fields, its chart styling and
 * the commands it sends to the device. Each command is a DeviceManagerCommand or
 * DeviceSystemCommand with a text verb, handed to ClientStatics, which sends it on the manager or
 * system channel. SendConfig reads the form fields that this partial class shares with the page,
 * trims them into a fresh status object, and reports the result through the snackbar stack.
 */
using System.Collections.Generic;
using Blazorise;
using Blazorise.Charts;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Common;
using Blazorise.Snackbar;
using Microsoft.AspNetCore.Components.Web;

namespace web_gui_cyretix.Pages.Dashboard
{

    public partial class Index
    {
        [Inject] NavigationManager NavigationManager { get; set; }
        [Inject] IMessageService MessageService { get; set; }
        [Inject] INotificationService NotificationService { get; set; }
        [Inject] IJSRuntime JSRuntime { get; set; }

        string wizard_output = "";
        int reset_counter = 999;
        /// <summary>
        /// Starts as "humble", so SendConfig sends that distro unless the field is changed first.
        /// </summary>
        string value_ros2_distro = "humble";
        string value_ros2_distro_list = "";
        string value_old_dds_mode = "";
        string value_old_ros2_distro = "";
        List<string> distros = new();
        string value_name_space = "";
        string value_frame_id = "";
        string value_dds_mode = "";
        /// <summary>
        /// SendConfig does not read this field, because it sends value_new_time_sync_mode as the
        /// time sync mode.
        /// </summary>
        string value_time_sync_mode = "NTP";
        string value_new_time_sync_mode = "";
        string value_old_name_space = "";
        string value_old_frame_id = "";
        string value_serial = "";
        string value_health = "";
        string value_firmware_version = "";
        string value_reset_factory_counter = "";
        string value_dcm_version = "";
        string value_uptime = "";
        string value_time = "";
        string value_storage = "";
        string value_memory = "";
        string value_name = "";
        string value_swu_version = "";

        string value_device_type = "";
        string value_device_type_long_name = "";
        string value_device_interface_type = "";
        string value_ip = "";
        string value_ip_mask = "";
        string value_gateway = "";
        string value_ntp_server = "";
        string value_temperature = "";
        string value_voltage = "";

        string device_name = "";
        string device_ip = "";
        string up_time = "";

        bool smooth = true;

        IEnumerable<int> values = new int[] { 14, 78 };
        int value = 1000;
        int valueWithStep = 30;
        int rate = 10;
        bool first_time_system = true;

        public string[] Labels
            = new string[] { "Red", "Blue", "Yellow", "Green", "Purple", "Orange" };

        /// <summary>
        /// There are five fill colours, four green and one grey, all at 0.2 alpha, in the same
        /// order as the borderColors entries below.
        /// </summary>
        public List<string> backgroundColors = new List<string>()
        {
            ChartColor.FromRgba( 118, 185, 0, 0.2f ),
            ChartColor.FromRgba( 118, 185, 0, 0.2f ),
            ChartColor.FromRgba( 118, 185, 0, 0.2f ),
            ChartColor.FromRgba( 118, 185, 0, 0.2f ),
            ChartColor.FromRgba( 93, 93, 93, 0.2f )
        };

        /// <summary>
        /// Each entry uses the same hue as its fill colour above, but fully opaque.
        /// </summary>
        public List<string> borderColors = new List<string>()
        {
            ChartColor.FromRgba(141, 208, 23, 1 ),
            ChartColor.FromRgba( 141, 208, 23, 1  ),
            ChartColor.FromRgba( 141, 208, 23, 1 ),
            ChartColor.FromRgba( 141, 208, 23, 1 ),
            ChartColor.FromRgba( 93, 93, 93, 1 )
        };

        public LineChartOptions ops_fixed = new LineChartOptions();
        public LineChartOptions ops = new LineChartOptions();
        List<string> data_times = new List<string>();
        /// <summary>
        /// X and Y are typed as object, so a point can hold any value, such as a time label or a
        /// number.
        /// </summary>
        public struct LiveDataPoint
        {
            public object X { get; set; }
            public object Y { get; set; }
        }

        int max_history = 200;
        System.Timers.Timer main_timer = new System.Timers.Timer();
        DeviceManagerStatus gui_device_manager_status = new DeviceManagerStatus();
        DeviceSystemStatus gui_device_system_status = new DeviceSystemStatus();

        /// <summary>
        /// The device identity travels inside new_status, because the WIZARD verb itself has no
        /// fields for serial or type.
        /// </summary>
        void SendWizard(string type,string serial)
        {
            var cmd = new DeviceManagerCommand();
            cmd.command = "WIZARD";
            cmd.new_status = new DeviceManagerStatus();
            cmd.new_status.device_serial_number = serial;        
            cmd.new_status.device_type = type;    
            ClientStatics.SendFinalManager(cmd);
        }
       

        /// <summary>
        /// Asks for the manager status only, and the reply is not read here.
        /// </summary>
        void SendManagerStatusRequest()
        {
            var cmd = new DeviceManagerCommand();            
            cmd.command = "STATUS";
            ClientStatics.SendFinalManager(cmd);
        }
        /// <summary>
        /// Same as the manager request but goes on the system channel, so each status type is
        /// fetched by a separate call.
        /// </summary>
        void SendSystemStatusRequest()
        {
            var cmd = new DeviceSystemCommand();            
            cmd.command = "STATUS";
            ClientStatics.SendFinalSystem(cmd);
        }
        /// <summary>
        /// Defaults to saving and rebooting, so callers must pass false explicitly to save without
        /// a reboot.
        /// </summary>
        void SendConfig(bool reboot = true)
        {
            // Nothing is sent and "Failed" is shown while no manager connection is set.
            if (ClientStatics.ref_net_manager != null)
            {
                var cmd = new DeviceManagerCommand();
                cmd.new_status = new DeviceManagerStatus();
                cmd.new_status.network_ip = value_ip.Trim();
                cmd.new_status.network_ip_gateway = value_gateway.Trim();
                cmd.new_status.network_ip_ntp_server = value_ntp_server.Trim();
                cmd.new_status.network_ip_mask = value_ip_mask.Trim();
                cmd.new_status.ros_frame_id = value_frame_id.Trim();
                cmd.new_status.ros_name_space = value_name_space.Trim();
                cmd.new_status.ros2_domain_id = value_domain_id.ToString().Trim();
                cmd.new_status.dds_mode = value_dds_mode.Trim();
                cmd.new_status.ros2_distro = value_ros2_distro.Trim();
                cmd.new_status.time_sync_mode = value_new_time_sync_mode.Trim();
                // These two checks are exact opposites, so exactly one of them sets the verb: true
                // gives SAVECONFIGREBOOT and false gives SAVECONFIG.
                if (reboot)
                {
                    cmd.command = "SAVECONFIGREBOOT";
                }
                if (!reboot)
                {
                    cmd.command = "SAVECONFIG";
                }
                ClientStatics.SendFinalManager(cmd);
                // "Sent" only means the command was handed to ClientStatics, not that the device
                // applied it. The toast closes after 2000 ms.
                snackbarStack.PushAsync((MarkupString)"Sent", SnackbarColor.Success, options =>
                {
                    options.CloseButtonIcon = "Ok";
                    options.IntervalBeforeClose =  2000;
                });
            }
            else
            {
                snackbarStack.PushAsync((MarkupString)"Failed", SnackbarColor.Danger, options =>
                {
                    options.CloseButtonIcon = "Failed";
                    options.IntervalBeforeClose =  2000;
                });
            }
        }
        /// <summary>
        /// Starts as null, so it must be assigned before SendConfig runs, or PushAsync throws.
        /// </summary>
        SnackbarStack snackbarStack;
        /// <summary>
        /// Value is static, so it is shared by every Index instance and keeps its value across page
        /// loads within the same process.
        /// </summary>
        public static class CounterState
        {

            public static int Value { get; set; }

        }
    }
}
