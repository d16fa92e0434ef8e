/*
 * A Blazor page at /debug_camera that shows live IMU data and sends IMU commands to the device.
 * Snapshots arrive through the ClientStatics.OnDataUpdatedIMU event in updateViz and are handed to
 * onDataUpdate through the viz_data_ready flag. A 30 ms timer runs onDataUpdate, which plots four
 * rolling line charts and passes the orientation quaternion to a JavaScript 3D scene. Calibration
 * and operation-mode commands are confirmed by the user, serialized with protobuf and sent over
 * the IMU websocket channel. After a mode change, a modal that cannot be closed counts down about
 * ten seconds and then reloads the root page. OnInitializedAsync configures the charts and starts
 * the timer, the first render draws the empty charts and opens the websocket, and disposal undoes
 * both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using Blazorise;
using Blazorise.Charts;
using Blazorise.Snackbar;
using System.Security.Cryptography;
using System.Net.WebSockets;
using System.Threading.Tasks;
using System.Threading;
using Common;
using ProtoBuf;

namespace web_gui_cyretix.Pages.GUI
{
    [Route("/debug_camera")]
    public partial class DebugCamera : IDisposable, IAsyncDisposable
    {
		public static double[] imu_acc=new double[3];
		public static double[] imu_gyro=new double[3];
		public static double[] imu_euler=new double[3];
        [Inject]
        private IMessageService MessageService { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Every PushAsync in ShowWarningNotification goes through this stack, so it must be
        /// assigned before that method runs.
        /// </summary>
        SnackbarStack snackbarStack;
        [Inject]
        private INotificationService NotificationService { get; set; }
        [Inject]
        IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// The interval and Elapsed handler are set in OnInitializedAsync. Dispose sets the field
        /// to null, so code that uses it after disposal must allow for null.
        /// </summary>
        System.Timers.Timer main_timer = new System.Timers.Timer();
        /// <summary>
        /// This default is shown until onDataUpdate reads the first snapshot and replaces it with
        /// the device's reported mode. After that, only OnSelectedValueChanged changes it, and
        /// askOperationMode sends its current value.
        /// </summary>
        string value_operation_mode = "NDOF";
        /// <summary>
        /// Whole seconds left in the reset wait. The start value of 999 keeps OnTimedEvent's "&lt;
        /// 1" check from triggering before the first real remaining time has been computed.
        /// </summary>
        int reset_counter = 999;

        int fusion_alpha = 50;
        int fusion_beta = 60;
        int fusion_sigma_x = 2;
        int fusion_sigma_y = 2;
        int fusion_sigma_z = 2;

        string checkedValue = "ROS2";

        string[] Labels = new string[] {
                    "Red",
                    "Blue",
                    "Yellow",
                    "Green",
                    "Purple",
                    "Orange"
        };

        /// <summary>
        /// The dataset builders use only entries 0 to 2, one for each plotted series. The fills use
        /// 0.2 alpha, and the matching borderColors entries are opaque.
        /// </summary>
        public List<string> backgroundColors = new List<string>
        {
            ChartColor.FromRgba(118, 185, 0, 0.2f),
            ChartColor.FromRgba(80, 80, 80, 0.2f),
            ChartColor.FromRgba(0, 206, 209, 0.2f),
            ChartColor.FromRgba(118, 185, 0, 0.2f),
            ChartColor.FromRgba(93, 93, 93, 0.2f)
        };

        public List<string> borderColors = new List<string>
        {
            ChartColor.FromRgba(141, 208, 23, 1f),
            ChartColor.FromRgba(80, 80, 80, 1f),
            ChartColor.FromRgba(0, 206, 209, 1f),
            ChartColor.FromRgba(141, 208, 23, 1f),
            ChartColor.FromRgba(93, 93, 93, 1f)
        };

        /// <summary>
        /// This list is empty here, so each chart is first drawn with no labels. onDataUpdate then
        /// adds one label per sample directly on the charts.
        /// </summary>
        List<string> data_times = new List<string>();
        LineChart<double> lineChartEuler;
        LineChart<double> lineChartAcc;
        LineChart<double> lineChartGyro;
        LineChart<double> lineChartMag;
        /// <summary>
        /// These options are filled in OnInitializedAsync and applied once by the HandleRedraw
        /// methods on the first render.
        /// </summary>
        LineChartOptions opsEuler = new LineChartOptions();
        LineChartOptions opsAcc = new LineChartOptions();
        LineChartOptions opsGyro = new LineChartOptions();
        LineChartOptions opsMag = new LineChartOptions();

        private List<string> messages = new List<string>();
        bool first_time_imu = true;

        protected override void OnInitialized()
        {
            base.OnInitialized();
        }

        /// <summary>
        /// While cancelClose is set, every close attempt is cancelled. Otherwise, only closes whose
        /// reason is UserClosing are allowed, so other reasons such as Escape never close this
        /// modal.
        /// </summary>
        private Task OnModalClosing(ModalClosingEventArgs e)
        {
            e.Cancel = cancelClose || e.CloseReason != CloseReason.UserClosing;
            return Task.CompletedTask;
        }

        private void OnSelectedValueChanged(string newValue)
        {
            value_operation_mode = newValue;
            StateHasChanged();
        }

        /// <summary>
        /// Event handler for IMU updates. It stores a snapshot only when the previous one has been
        /// consumed, so at most one snapshot is ever pending.
        /// </summary>
        public void updateViz()
        {
            // While viz_data_ready is true, onDataUpdate has not yet drawn the last snapshot.
            // Updates that arrive in that time are dropped, so the page shows the newest available
            // data at the timer's rate.
            if (viz_data_ready == false)
            {
                gui_device_imu_status = ClientStatics.ref_net.current_device_imu_status.DeepCopy();
                viz_data_ready = true;
            }
        }

        /// <summary>
        /// Asks for confirmation before sending the bias calibration command. The command is sent
        /// only when Confirm yields true.
        /// </summary>
        public async Task askSetBias()
        {
            try
            {
                // The continuation reads x.Result. If Confirm fails, reading it throws, and that
                // exception comes out of the await and is swallowed by the empty catch, so nothing
                // is sent.
                await MessageService.Confirm("Do you really want to continue? ", "Confirmation").ContinueWith(
                    (x) =>
                    {
                        if (x.Result == true)
                        {
                            this.sendSetBias();
                        }
                    });
            }
            catch
            {
            }
        }

        public async Task askSetQuat()
        {
            try
            {
                await MessageService.Confirm("Do you really want to continue? ", "Confirmation").ContinueWith(
                    (x) =>
                    {
                        if (x.Result == true)
                        {
                            this.sendSetQuat();
                        }
                    });
            }
            catch
            {
            }
        }

        public async Task askSetMag()
        {
            try
            {
                await MessageService.Confirm("Do you really want to continue? ", "Confirmation").ContinueWith(
                    (x) =>
                    {
                        if (x.Result == true)
                        {
                            this.sendSetMag();
                        }
                    });
            }
            catch
            {
            }
        }

        /// <summary>
        /// The command carries a fresh DeviceImuStatus in which only operation_mode is set, next to
        /// the "setMode" command name. It is serialized with protobuf into a memory buffer, and the
        /// buffer's bytes are sent on the IMU channel.
        /// </summary>
        public void sendOperationMode(string new_mode)
        {
            DeviceImuCommand c = new DeviceImuCommand();
            c.command = "setMode";
            c.new_status = new DeviceImuStatus();
            c.new_status.operation_mode = new_mode;

            MemoryStream writer = new MemoryStream();
            Serializer.Serialize<DeviceImuCommand>(writer, c);
            ClientStatics.sendWebsocketNetwork(DeviceNetworkMode.IMU, writer.ToArray());
        }

        /// <summary>
        /// The mode change needs a device restart, so after confirmation the command is sent and
        /// the countdown modal opens.
        /// </summary>
        public async Task askOperationMode()
        {
            try
            {
                await MessageService.Confirm("Your device must be restarted to apply this setting [AI fusion operation mode]. Do you want to continue? ", "Confirmation").ContinueWith(
                    (x) =>
                    {
                        if (x.Result == true)
                        {
                            // The command is sent before the wait starts. From then on,
                            // OnTimedEvent runs the countdown instead of onDataUpdate, so the
                            // charts stop updating until the reload.
                            this.sendOperationMode(this.value_operation_mode);
                            showResetWaitModal();
                        }
                    });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Setting cancelClose before Show makes the modal impossible to close while the device
        /// restarts.
        /// </summary>
        private Task ShowModal()
        {
            cancelClose = true;
            return modalRef.Show();
        }

        /// <summary>
        /// Clears cancelClose so that OnModalClosing no longer blocks closes because of the reset
        /// wait.
        /// </summary>
        private Task HideModal()
        {
            cancelClose = false;
            return modalRef.Hide();
        }

        Modal modalRef;
        bool cancelClose;

        /// <summary>
        /// Starts the restart countdown that OnTimedEvent runs. The counter value, the target time
        /// and the started flag must all be set for the countdown to work.
        /// </summary>
        public void showResetWaitModal()
        {
            this.reset_counter = 999;
            // Subtracting a negative span of ten seconds gives a target time ten seconds from now.
            // For example, 10:00:00 becomes 10:00:10.
            ClientStatics.wait_to_datetime = DateTime.Now - new TimeSpan(0, 0, 0, -10);
            ClientStatics.wait_to_started = true;

            this.ShowModal();
        }

        /// <summary>
        /// Bias, quaternion and magnetic calibration send only the command name, with no status
        /// payload. Each one is serialized with protobuf and sent over the IMU channel.
        /// </summary>
        public void sendSetBias()
        {
            DeviceImuCommand c = new DeviceImuCommand();
            c.command = "setBias";
            MemoryStream writer = new MemoryStream();
            Serializer.Serialize<DeviceImuCommand>(writer, c);
            ClientStatics.sendWebsocketNetwork(DeviceNetworkMode.IMU, writer.ToArray());
        }

        public void sendSetQuat()
        {
            DeviceImuCommand c = new DeviceImuCommand();
            c.command = "setQuat";
            MemoryStream writer = new MemoryStream();
            Serializer.Serialize<DeviceImuCommand>(writer, c);
            ClientStatics.sendWebsocketNetwork(DeviceNetworkMode.IMU, writer.ToArray());
        }

        public void sendSetMag()
        {
            DeviceImuCommand c = new DeviceImuCommand();
            c.command = "setMag";
            MemoryStream writer = new MemoryStream();
            Serializer.Serialize<DeviceImuCommand>(writer, c);
            ClientStatics.sendWebsocketNetwork(DeviceNetworkMode.IMU, writer.ToArray());
        }

        /// <summary>
        /// Maps a command keyword to its confirmation flow. The four accepted keywords are
        /// calib_bias, calib_quaternion, calib_magnetic and mode. Any other text shows a red
        /// "Failed, Invalid Input" snackbar instead.
        /// </summary>
        public void ShowWarningNotification(string message)
        {
			bool enable=false;
			if(message=="calib_bias"){enable=true;
                // The ask methods are not awaited, so the snackbar below appears while the
                // confirmation dialog is still open.
                this.askSetBias();
			}
			else if(message=="calib_quaternion"){enable=true;
					this.askSetQuat();

			}
			else if(message=="calib_magnetic"){enable=true;
					this.askSetMag();

			}
			else if(message=="mode"){enable=true;
                this.askOperationMode();
			}

			if(enable==true){
            // The success snackbar shows the keyword itself as markup and closes after 2000 ms.
            snackbarStack.PushAsync((MarkupString)message, SnackbarColor.Success,
                    options =>
                    {
                        options.CloseButtonIcon = "Ok";
                        options.IntervalBeforeClose = 2000;
                    });
            }else{snackbarStack.PushAsync((MarkupString)"Failed, Invalid Input", SnackbarColor.Danger,
                    options =>
                    {
                        options.CloseButtonIcon = "Ok";
                        options.IntervalBeforeClose = 2000;
                    });

			}
        }

        Task OnCheckedValueChanged(string value)
        {
            checkedValue = value;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Draws the four charts empty on the first render only. onDataUpdate adds points to these
        /// same three datasets per chart later.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {

            if (firstRender)
            {
                await HandleRedrawEuler();
                await HandleRedrawAcc();
                await HandleRedrawGyro();
                await HandleRedrawMag();
            }
        }

        /// <summary>
        /// Clears the chart, applies its options, then adds series 0 (Roll), 1 (Pitch) and 2 (Yaw).
        /// The order here sets the dataset indices that AddData uses in onDataUpdate.
        /// </summary>
        private async Task HandleRedrawEuler()
        {
            await lineChartEuler.Clear();
            await lineChartEuler.SetOptions(opsEuler);
            await lineChartEuler.AddLabelsDatasetsAndUpdate(data_times.ToArray(), GetLineChartDatasetEuler(0), GetLineChartDatasetEuler(1), GetLineChartDatasetEuler(2));
        }

        private async Task HandleRedrawAcc()
        {
            await lineChartAcc.Clear();
            await lineChartAcc.SetOptions(opsAcc);
            await lineChartAcc.AddLabelsDatasetsAndUpdate(data_times.ToArray(), GetLineChartDatasetAcc(0), GetLineChartDatasetAcc(1), GetLineChartDatasetAcc(2));
        }

        private async Task HandleRedrawGyro()
        {
            await lineChartGyro.Clear();
            await lineChartGyro.SetOptions(opsGyro);
            await lineChartGyro.AddLabelsDatasetsAndUpdate(data_times.ToArray(), GetLineChartDatasetGyro(0), GetLineChartDatasetGyro(1), GetLineChartDatasetGyro(2));
        }

        private async Task HandleRedrawMag()
        {
            await lineChartMag.Clear();
            await lineChartMag.SetOptions(opsMag);
            await lineChartMag.AddLabelsDatasetsAndUpdate(data_times.ToArray(), GetLineChartDatasetMag(0), GetLineChartDatasetMag(1), GetLineChartDatasetMag(2));
        }

        /// <summary>
        /// Each index from 0 to 2 gets an empty series with the matching color pair, no points, no
        /// fill and a 1 px line.
        /// </summary>
        private LineChartDataset<double> GetLineChartDatasetEuler(int index)
        {
            if (index == 0)
            {
                return new LineChartDataset<double>
                {
                    Label = "Roll",
                    Data = new(),
                    BackgroundColor = backgroundColors[0],
                    BorderColor = borderColors[0],
                    Fill = false,
                    PointRadius = 0,
                    Tension = 1,
                    BorderWidth = 1,
                    BorderDash = new List<int>()
                };
            }
            else if (index == 1)
            {
                return new LineChartDataset<double>
                {
                    Label = "Pitch",
                    Data = new(),
                    BackgroundColor = backgroundColors[1],
                    BorderColor = borderColors[1],
                    Fill = false,
                    PointRadius = 0,
                    Tension = 1,
                    BorderWidth = 1,
                    BorderDash = new List<int>()
                };
            }
            else if (index == 2)
            {
                return new LineChartDataset<double>
                {
                    Label = "Yaw",
                    Data = new(),
                    BackgroundColor = backgroundColors[2],
                    BorderColor = borderColors[2],
                    Fill = false,
                    PointRadius = 0,
                    Tension = 1,
                    BorderWidth = 1,
                    BorderDash = new List<int>()
                };
            }

            // Any index other than 0, 1 or 2 yields null.
            return null;
        }

        private LineChartDataset<double> GetLineChartDatasetAcc(int index)
        {
            if (index == 0)
            {
                return new LineChartDataset<double>
                {
                    Label = "X",
                    Data = new(),
                    BackgroundColor = backgroundColors[0],
                    BorderColor = borderColors[0],
                    Fill = false,
                    PointRadius = 0,
                    Tension = 1,
                    BorderWidth = 1,
                    BorderDash = new List<int>()
                };
            }
            else if (index == 1)
            {
                return new LineChartDataset<double>
                {
                    Label = "Y",
                    Data = new(),
                    BackgroundColor = backgroundColors[1],
                    BorderColor = borderColors[1],
                    Fill = false,
                    PointRadius = 0,
                    Tension = 1,
                    BorderWidth = 1,
                    BorderDash = new List<int>()
                };
            }
            else if (index == 2)
            {
                return new LineChartDataset<double>
                {
                    Label = "Z",
                    Data = new(),
                    BackgroundColor = backgroundColors[2],
                    BorderColor = borderColors[2],
                    Fill = false,
                    PointRadius = 0,
                    Tension = 1,
                    BorderWidth = 1,
                    BorderDash = new List<int>()
                };
            }

            return null;
        }

        private LineChartDataset<double> GetLineChartDatasetGyro(int index)
        {
            if (index == 0)
            {
                return new LineChartDataset<double>
                {
                    Label = "X",
                    Data = new(),
                    BackgroundColor = backgroundColors[0],
                    BorderColor = borderColors[0],
                    Fill = false,
                    PointRadius = 0,
                    Tension = 1,
                    BorderWidth = 1,
                    BorderDash = new List<int>()
                };
            }
            else if (index == 1)
            {
                return new LineChartDataset<double>
                {
                    Label = "Y",
                    Data = new(),
                    BackgroundColor = backgroundColors[1],
                    BorderColor = borderColors[1],
                    Fill = false,
                    PointRadius = 0,
                    Tension = 1,
                    BorderWidth = 1,
                    BorderDash = new List<int>()
                };
            }
            else if (index == 2)
            {
                return new LineChartDataset<double>
                {
                    Label = "Z",
                    Data = new(),
                    BackgroundColor = backgroundColors[2],
                    BorderColor = borderColors[2],
                    Fill = false,
                    PointRadius = 0,
                    Tension = 1,
                    BorderWidth = 1,
                    BorderDash = new List<int>()
                };
            }

            return null;
        }

        /// <summary>
        /// Same as the accelerometer and gyro builders except that Tension is not set, so these
        /// series use the chart library's default curve tension.
        /// </summary>
        private LineChartDataset<double> GetLineChartDatasetMag(int index)
        {
            if (index == 0)
            {
                return new LineChartDataset<double>
                {
                    Label = "X",
                    Data = new(),
                    BackgroundColor = backgroundColors[0],
                    BorderColor = borderColors[0],
                    Fill = false,
                    PointRadius = 0,
                    BorderWidth = 1,
                    BorderDash = new List<int>()
                };
            }
            else if (index == 1)
            {
                return new LineChartDataset<double>
                {
                    Label = "Y",
                    Data = new(),
                    BackgroundColor = backgroundColors[1],
                    BorderColor = borderColors[1],
                    Fill = false,
                    PointRadius = 0,
                    BorderWidth = 1,
                    BorderDash = new List<int>()
                };
            }
            else if (index == 2)
            {
                return new LineChartDataset<double>
                {
                    Label = "Z",
                    Data = new(),
                    BackgroundColor = backgroundColors[2],
                    BorderColor = borderColors[2],
                    Fill = false,
                    PointRadius = 0,
                    BorderWidth = 1,
                    BorderDash = new List<int>()
                };
            }

            return null;
        }

        /// <summary>
        /// Once data_count passes this value, each new sample pushes out the oldest one.
        /// </summary>
        private int dataLength = 100;

        /// <summary>
        /// Runs on each timer tick but does nothing until updateViz has set viz_data_ready.
        /// updateViz is subscribed only in OnAfterRender, so the chart calls here cannot run before
        /// the first render.
        /// </summary>
        public void onDataUpdate()
        {
			if (viz_data_ready == true)
			{
				// The Euler chart plots the x, y and z components of the angles that
				// ClientStatics.QuaternionToEuler derives from the orientation quaternion.
				Config.Vector3 e=ClientStatics.QuaternionToEuler(
					new Config.Quaternion(gui_device_imu_status.orientation.x,
					gui_device_imu_status.orientation.y,
					gui_device_imu_status.orientation.z,
					gui_device_imu_status.orientation.w));

				// This counter makes setIMUObject run exactly once. Samples 1 to 30 raise it from
				// 0 to 30, sample 31 sets it to 500, sample 32 calls setIMUObject and sets it to
				// 501, and at 501 no branch changes it again.
				if(first_time_render_index==500){first_time_render_index+=1;
					int is_usb=0;
					// setIMUObject receives 1 when interface_type is exactly "e1-pro" and 2 for
					// any other value, including an empty string.
					if(gui_device_imu_status.interface_type=="e1-pro"){is_usb=1;}else{is_usb=2;}
					JSRuntime.InvokeAsync<object>("setIMUObject", is_usb);
				}
				else if(first_time_render_index<30){first_time_render_index+=1;}
				else if(first_time_render_index!=501){first_time_render_index=500;}
					
				// The call is not awaited, so the quaternion is passed to the scene without
				// delaying the chart updates below.
				JSRuntime.InvokeAsync<object>("setQuaternion", 
					gui_device_imu_status.orientation.x,
					gui_device_imu_status.orientation.y,
					gui_device_imu_status.orientation.z,
					gui_device_imu_status.orientation.w);

				// The label is minute, second and millisecond without padding. For example,
				// 12:05:07.042 gives "5,7,42".
				string time=DateTime.Now.Minute.ToString()+
					","+DateTime.Now.Second.ToString()+
					","+DateTime.Now.Millisecond.ToString();

				lineChartEuler.AddLabels(time);
				lineChartAcc.AddLabels(time);
				lineChartGyro.AddLabels(time);
				lineChartMag.AddLabels(time);

                // Indices 0, 1 and 2 refer to the datasets in the order the HandleRedraw methods
                // added them.
                lineChartEuler.AddData(0, e.x);
                lineChartEuler.AddData(1, e.y);
                lineChartEuler.AddData(2, e.z);

                lineChartAcc.AddData(0, gui_device_imu_status.linear_acceleration.x);
                lineChartAcc.AddData(1, gui_device_imu_status.linear_acceleration.y);
                lineChartAcc.AddData(2, gui_device_imu_status.linear_acceleration.z);

                lineChartGyro.AddData(0, gui_device_imu_status.angular_velocity.x);
                lineChartGyro.AddData(1, gui_device_imu_status.angular_velocity.y);
                lineChartGyro.AddData(2, gui_device_imu_status.angular_velocity.z);

                // The fourth chart plots the first three entries of orientation_covariance, so
                // that array must hold at least three values.
                lineChartMag.AddData(0, gui_device_imu_status.orientation_covariance[0]);
                lineChartMag.AddData(1, gui_device_imu_status.orientation_covariance[1]);
                lineChartMag.AddData(2, gui_device_imu_status.orientation_covariance[2]);

                // The window holds 101 points. data_count rises from 0 to 101 over the first 101
                // samples, and from the 102nd sample on, each add is followed by dropping the
                // oldest label and point.
                if (data_count > dataLength)
                {
					lineChartEuler.ShiftLabel();
					lineChartEuler.ShiftData(0);
					lineChartEuler.ShiftData(1);
					lineChartEuler.ShiftData(2);
					lineChartAcc.ShiftLabel();
					lineChartAcc.ShiftData(0);
					lineChartAcc.ShiftData(1);
					lineChartAcc.ShiftData(2);
					lineChartGyro.ShiftLabel();
					lineChartGyro.ShiftData(0);
					lineChartGyro.ShiftData(1);
					lineChartGyro.ShiftData(2);
					lineChartMag.ShiftLabel();
					lineChartMag.ShiftData(0);
					lineChartMag.ShiftData(1);
					lineChartMag.ShiftData(2);
                }
                else
                {
                    data_count += 1;
                }

                // One Update per chart after all the adds and shifts redraws each chart once per
                // sample.
                lineChartEuler.Update();
                lineChartAcc.Update();
                lineChartGyro.Update();
                lineChartMag.Update();

                // The calibration levels and mag_is_active are copied into fields, presumably for
                // the page's markup, and StateHasChanged below refreshes it.
                value_calib_sys = gui_device_imu_status.calib_sys;
                value_calib_gyro = gui_device_imu_status.calib_gyro;
                value_calib_acc = gui_device_imu_status.calib_acc;
                value_calib_mag = gui_device_imu_status.calib_mag;

                mag_is_active = gui_device_imu_status.mag_is_active;

                // Only the first drawn snapshot sets the mode selector from the device. Later
                // snapshots do not overwrite what the user picked.
                if (first_time == true)
                {
                    first_time = false;
                    value_operation_mode = gui_device_imu_status.operation_mode;
                }

                this.StateHasChanged();
                // Clearing the flag last lets updateViz store the next snapshot. An update that
                // arrives while this method runs is dropped.
                viz_data_ready = false;
            }
        }

        /// <summary>
        /// Counts drawn samples up to dataLength + 1 and then stays there.
        /// </summary>
        int data_count = 0;
        /// <summary>
        /// Handoff flag between updateViz, which sets it, and onDataUpdate, which clears it.
        /// </summary>
        bool viz_data_ready = false;
        int value_calib_sys = 0;
        int value_calib_gyro = 0;
        int value_calib_acc = 0;
        int value_calib_mag = 0;
        int mag_is_active = 0;

        bool first_time = true;

        /// <summary>
        /// Replaced by each snapshot in updateViz. Until the first one arrives it is never read,
        /// because onDataUpdate waits for the flag.
        /// </summary>
        DeviceImuStatus gui_device_imu_status = new DeviceImuStatus();

        int render_counter = 0;
        /// <summary>
        /// This method is async void, so exceptions from the connection or JavaScript calls are not
        /// returned to the renderer.
        /// </summary>
        protected override async void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
				// Shuts down both websocket connections before subscribing and opening the IMU
				// connection.
				ClientStatics.shutdownWebsocketNetwork();
				ClientStatics.shutdownWebsocketManagerNetwork();
                ClientStatics.OnDataUpdatedIMU += updateViz;
                await ClientStatics.connectWebsocketNetwork(DeviceType.IMU);
                await Task.Delay(500);
                // Creates the JavaScript scene after the connection and a 500 ms pause. The
                // DotNetObjectReference lets script call back into this page instance.
                await JSRuntime.InvokeAsync<object>("createScene", DotNetObjectReference.Create(this));
            }
        }

        /// <summary>
        /// Unsubscribes from IMU updates and stops the timer before removing the 3D scene, so no
        /// later update reaches this page after disposal.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            ClientStatics.OnDataUpdatedIMU -= updateViz;
            Dispose();
            // The scene is removed after the timer stops, so no further setQuaternion calls are
            // made once removal begins.
            await JSRuntime.InvokeAsync<object>("removeScene");
        }

        int first_time_render_index=0;

        /// <summary>
        /// Sets the same layout on all four charts: no animation, titled axes, and a y title for
        /// each quantity. Then it starts the sampling timer.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            opsEuler.Animation = new ChartAnimation();
            // A duration of 0 turns off animation, so redrawing every 30 ms does not start an
            // animation on every sample.
            opsEuler.Animation.Duration = 0;
            opsEuler.Scales = new ChartScales();
            opsEuler.Scales.Y = new ChartAxis();
            opsEuler.Scales.X = new ChartAxis();
            opsEuler.Scales.Y.Title = new ChartScaleTitle();
            opsEuler.Scales.X.Title = new ChartScaleTitle();
            opsEuler.Scales.Y.Title.Display = true;
            opsEuler.Scales.Y.Title.Text = "Rotation (deg)";
            opsEuler.Scales.X.Title.Display = true;
            opsEuler.Scales.X.Title.Text = "Time (s)";

            opsAcc.Animation = new ChartAnimation();
            opsAcc.Animation.Duration = 0;
            opsAcc.Scales = new ChartScales();
            opsAcc.Scales.Y = new ChartAxis();
            opsAcc.Scales.X = new ChartAxis();
            opsAcc.Scales.Y.Title = new ChartScaleTitle();
            opsAcc.Scales.X.Title = new ChartScaleTitle();
            opsAcc.Scales.Y.Title.Display = true;
            opsAcc.Scales.Y.Title.Text = "Acceleration (m/s2)";
            opsAcc.Scales.X.Title.Display = true;
            opsAcc.Scales.X.Title.Text = "Time (s)";

            opsGyro.Animation = new ChartAnimation();
            opsGyro.Animation.Duration = 0;
            opsGyro.Scales = new ChartScales();
            opsGyro.Scales.Y = new ChartAxis();
            opsGyro.Scales.X = new ChartAxis();
            opsGyro.Scales.Y.Title = new ChartScaleTitle();
            opsGyro.Scales.X.Title = new ChartScaleTitle();
            opsGyro.Scales.Y.Title.Display = true;
            opsGyro.Scales.Y.Title.Text = "Angular velocity (rad/s)";
            opsGyro.Scales.X.Title.Display = true;
            opsGyro.Scales.X.Title.Text = "Time (s)";

            opsMag.Animation = new ChartAnimation();
            opsMag.Animation.Duration = 0;
            opsMag.Scales = new ChartScales();
            opsMag.Scales.Y = new ChartAxis();
            opsMag.Scales.X = new ChartAxis();
            opsMag.Scales.Y.Title = new ChartScaleTitle();
            opsMag.Scales.X.Title = new ChartScaleTitle();
            opsMag.Scales.Y.Title.Display = true;
            opsMag.Scales.Y.Title.Text = "Gauss (G)";
            opsMag.Scales.X.Title.Display = true;
            opsMag.Scales.X.Title.Text = "Time (s)";

            // The tick every 30 ms runs on a timer thread and drives both the data updates and the
            // reset countdown.
            this.main_timer.Interval = 30;
            this.main_timer.Elapsed += this.OnTimedEvent;
            this.main_timer.Start();

            this.StateHasChanged();
        }

        /// <summary>
        /// While a reset wait is active, each tick updates the countdown instead of drawing data.
        /// Otherwise the tick calls onDataUpdate.
        /// </summary>
        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            if (ClientStatics.wait_to_started == true)
            {
                if (this.reset_counter < 1)
                {
                    ClientStatics.wait_to_started = false;
                    // The second argument forces a full page load of the root after the countdown
                    // ends.
                    this.NavigationManager.NavigateTo("/", true);
                    this.InvokeAsync(() => { StateHasChanged(); });
                }
                else
                {
                    // The cast truncates toward zero. For example, 9.7 s left gives 9 and 0.4 s
                    // left gives 0, so the next tick sees a value below 1 and navigates.
                    this.reset_counter = (int)(ClientStatics.wait_to_datetime - DateTime.Now).TotalSeconds;
                    this.InvokeAsync(() => { StateHasChanged(); });
                }
            }
            else
            {
                this.onDataUpdate();
            }
        }

        /// <summary>
        /// Stops and closes the timer, then sets the field to null. Because of the null check, a
        /// second call, such as the one from DisposeAsync, does nothing.
        /// </summary>
        public void Dispose()
        {
            if (this.main_timer != null)
            {
                this.main_timer.Enabled = false;
                this.main_timer.Close();
                this.main_timer = null;
            }
        }
    }
}
