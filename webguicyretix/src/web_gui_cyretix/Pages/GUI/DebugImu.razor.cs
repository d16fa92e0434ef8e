/*
 * A Blazor page at /debug_imu that streams IMU readings from a websocket connection into four
 * rolling line charts and a JavaScript 3D scene. On first render it resets the ClientStatics
 * websocket networks, subscribes updateViz to OnDataUpdatedIMU, connects for DeviceType.IMU and
 * creates the scene. From then on updateViz stores the latest device status in
 * gui_device_imu_status and raises viz_data_ready. A 30 ms timer calls onDataUpdate, which acts
 * only while that flag is set: it appends one point per series, trims each chart to a fixed window
 * and clears the flag. The flag hands data from the network event to the timer, so at most one
 * sample is plotted per tick, and disposal unsubscribes, stops the timer and removes the scene.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Blazorise;
using Blazorise.Charts;
using Config;
using Common;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.IO;
using System.Security.Cryptography;
using Blazorise.Snackbar;
using System.Linq.Expressions;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;


namespace web_gui_cyretix.Pages.GUI
{
    [Route("/debug_imu")]
    public partial class DebugImu : ComponentBase, IDisposable, IAsyncDisposable {
        [Inject] NavigationManager NavigationManager { get; set; }
        [Inject]  private INotificationService NotificationService { get; set; }
        [Inject] private IJSRuntime JSRuntime  { get; set; }

        /// <summary>
        /// Configured and started in OnInitializedAsync; Dispose sets it to null, so code after
        /// disposal must not assume it still exists.
        /// </summary>
        private System.Timers.Timer main_timer = new System.Timers.Timer();
        SnackbarStack snackbarStack;

        private int fusion_alpha = 50, fusion_beta = 60, fusion_sigma_x = 2, fusion_sigma_y = 2, fusion_sigma_z = 2;
        /// <summary>
        /// Holds the last value passed to OnCheckedValueChanged, starting as "ROS2".
        /// </summary>
        private string checkedValue = "ROS2";



        string[] Labels = new string[6] { "Red","Blue","Yellow","Green","Purple","Orange"};

        /// <summary>
        /// The dataset builders use only indices 0 to 2, which are fully opaque; the last three
        /// entries carry 0.2 alpha and are not used by this file's datasets.
        /// </summary>
        List<string> backgroundColors = new List<string>
        {
            ChartColor.FromRgba(0,206,209, 1f), //cyan
            ChartColor.FromRgba(138,43,226, 1f), //purple
            ChartColor.FromRgba(255, 206, 86, 1f),
            ChartColor.FromRgba(75, 192, 192, 0.2f),
            ChartColor.FromRgba(153, 102, 255, 0.2f),
            ChartColor.FromRgba(255, 159, 64, 0.2f)
        };

        List<string> borderColors = new List<string>
        {
            ChartColor.FromRgba(0,206,209, 1f), //cyan
            ChartColor.FromRgba(138,43,226, 1f), //purple
            ChartColor.FromRgba(255, 206, 86, 1f),
            ChartColor.FromRgba(75, 192, 192, 1f),
            ChartColor.FromRgba(153, 102, 255, 1f),
            ChartColor.FromRgba(255, 159, 64, 1f)
        };

        /// <summary>
        /// Stays empty in this file, so each redraw starts its chart with no labels; later time
        /// labels are added straight to the charts and not to this list.
        /// </summary>
        List<string> data_times = new List<string>();



        /// <summary>
        /// Used only after the first render, when HandleRedraw* and onDataUpdate call into them.
        /// </summary>
        LineChart<double> lineChartEuler;
        LineChart<double> lineChartAcc;
        LineChart<double> lineChartGyro;
        LineChart<double> lineChartMag;

        /// <summary>
        /// Filled in OnInitializedAsync before any render, then applied to each chart by its
        /// HandleRedraw* method.
        /// </summary>
        LineChartOptions opsEuler = new LineChartOptions();
        LineChartOptions opsAcc = new LineChartOptions();
        LineChartOptions opsGyro = new LineChartOptions();
        LineChartOptions opsMag = new LineChartOptions();

        List<string> messages = new List<string>();

        bool first_time_imu = true;
        /// <summary>
        /// data_count counts points added until the window is full; dataLength is the bound it is
        /// compared against in onDataUpdate.
        /// </summary>
        int render_counter = 0,data_count = 0,dataLength = 100;

        /// <summary>
        /// Handoff flag: updateViz sets it after storing a snapshot, and onDataUpdate clears it
        /// once that snapshot is plotted.
        /// </summary>
        bool viz_data_ready;
        public static double[] imu_acc = new double[3];
        public static double[] imu_gyro = new double[3];
        public static double[] imu_euler = new double[3];

        /// <summary>
        /// Handler for ClientStatics.OnDataUpdatedIMU; any update that arrives while the previous
        /// snapshot is still unplotted is dropped, so gui_device_imu_status never changes while
        /// onDataUpdate may be reading it.
        /// </summary>
        public void updateViz()
        {
            if( viz_data_ready == false){

                // Replaces the page's snapshot with what DeepCopy returns for the network's
                // current IMU status, rather than keeping a reference to the live object.
                gui_device_imu_status = ClientStatics.ref_net.current_device_imu_status.DeepCopy();
                viz_data_ready = true;
            }
        }

        /// <summary>
        /// The snapshot read by onDataUpdate; its initial value is not read, because plotting waits
        /// until updateViz has set viz_data_ready.
        /// </summary>
        DeviceImuStatus gui_device_imu_status = new DeviceImuStatus();
        private Task OnCheckedValueChanged(string value)
        {
            checkedValue = value;
            return Task.CompletedTask;
        }


        [Inject] IMessageService MessageService { get; set; }
        private Task ShowInfoMessage()
        {
            return MessageService.Info( "This is a simple info message!", "Hello" );
        }

        /// <summary>
        /// The chart references only become usable after the first render, so every chart is reset
        /// and given its options and empty datasets here, once.
        /// </summary>
        protected override async Task OnAfterRenderAsync( bool firstRender )
        {

            if( firstRender )
            {
                // now lineChart has a reference to the chart
                await HandleRedrawEuler();
                await HandleRedrawAcc();
                await HandleRedrawGyro();
                await HandleRedrawMag();
            }
        }

        /// <summary>
        /// Clears the chart, applies opsEuler, then adds the empty label list and three empty
        /// datasets; AddData in onDataUpdate addresses these datasets by position, 0, 1 and 2, in
        /// the order they are passed here.
        /// </summary>
        async Task HandleRedrawEuler()
        {
            await lineChartEuler.Clear();

            await lineChartEuler.SetOptions( opsEuler );
            await lineChartEuler.AddLabelsDatasetsAndUpdate( data_times.ToArray(), GetLineChartDatasetEuler(0), GetLineChartDatasetEuler(1), GetLineChartDatasetEuler(2));


        }
        /// <summary>
        /// Same reset sequence as HandleRedrawEuler, for the acceleration chart with opsAcc.
        /// </summary>
        async Task HandleRedrawAcc()
        {
            await lineChartAcc.Clear();

            await lineChartAcc.SetOptions( opsAcc );
            await lineChartAcc.AddLabelsDatasetsAndUpdate( data_times.ToArray(), GetLineChartDatasetAcc(0), GetLineChartDatasetAcc(1), GetLineChartDatasetAcc(2));


        }
        /// <summary>
        /// Same reset sequence as HandleRedrawEuler, for the angular velocity chart with opsGyro.
        /// </summary>
        async Task HandleRedrawGyro()
        {
            await lineChartGyro.Clear();

            await lineChartGyro.SetOptions( opsGyro );
            await lineChartGyro.AddLabelsDatasetsAndUpdate( data_times.ToArray(), GetLineChartDatasetGyro(0), GetLineChartDatasetGyro(1), GetLineChartDatasetGyro(2));


        }
        /// <summary>
        /// Same reset sequence as HandleRedrawEuler, for the fourth chart with opsMag.
        /// </summary>
        async Task HandleRedrawMag()
        {
            await lineChartMag.Clear();

            await lineChartMag.SetOptions( opsMag );
            await lineChartMag.AddLabelsDatasetsAndUpdate( data_times.ToArray(), GetLineChartDatasetMag(0), GetLineChartDatasetMag(1), GetLineChartDatasetMag(2));


        }

        /// <summary>
        /// Builds an empty, unfilled, point-less dataset for index 0 (Roll), 1 (Pitch) or 2 (Yaw),
        /// each taking the colour at the same index; any other index returns null.
        /// </summary>
        private LineChartDataset<double> GetLineChartDatasetEuler( int index )
        {
            if( index == 0 )
                return new LineChartDataset<double>
                {
                    Label = "Roll",
                    Data = new List<double>(),
                    BackgroundColor = backgroundColors[0],
                    BorderColor = borderColors[0],
                    Fill = false,
                    PointRadius = 0,
                    Tension = 0.1f,
                    BorderDash = new List<int>()
                };
            if( index == 1 )
                return new LineChartDataset<double>
                {
                    Label = "Pitch",
                    Data = new List<double>(),
                    BackgroundColor = backgroundColors[1],
                    BorderColor = borderColors[1],
                    Fill = false,
                    PointRadius = 0,
                    Tension = 0.1f,
                    BorderDash = new List<int>()
                };
            if( index == 2 )
                return new LineChartDataset<double>
                {
                    Label = "Yaw",
                    Data = new List<double>(),
                    BackgroundColor = backgroundColors[2],
                    BorderColor = borderColors[2],
                    Fill = false,
                    PointRadius = 0,
                    Tension = 0.1f,
                    BorderDash = new List<int>()
                };
            return null;
        }
        /// <summary>
        /// Same shape as GetLineChartDatasetEuler, labelled X, Y and Z for indices 0 to 2, and null
        /// for any other index.
        /// </summary>
        private LineChartDataset<double> GetLineChartDatasetAcc( int index )
        {
            if( index == 0 )
                return new LineChartDataset<double>
                {
                    Label = "X",
                    Data = new List<double>(),
                    BackgroundColor = backgroundColors[0],
                    BorderColor = borderColors[0],
                    Fill = false,
                    PointRadius = 0,
                    Tension = 0.1f,
                    BorderDash = new List<int>()
                };
            if( index == 1 )
                return new LineChartDataset<double>
                {
                    Label = "Y",
                    Data = new List<double>(),
                    BackgroundColor = backgroundColors[1],
                    BorderColor = borderColors[1],
                    Fill = false,
                    PointRadius = 0,
                    Tension = 0.1f,
                    BorderDash = new List<int>()
                };
            if( index == 2 )
                return new LineChartDataset<double>
                {
                    Label = "Z",
                    Data = new List<double>(),
                    BackgroundColor = backgroundColors[2],
                    BorderColor = borderColors[2],
                    Fill = false,
                    PointRadius = 0,
                    Tension = 0.1f,
                    BorderDash = new List<int>()
                };
            return null;
        }
        /// <summary>
        /// Same shape as GetLineChartDatasetAcc, producing the X, Y and Z series of the angular
        /// velocity chart.
        /// </summary>
        private LineChartDataset<double> GetLineChartDatasetGyro( int index )
        {
            if( index == 0 )
                return new LineChartDataset<double>
                {
                    Label = "X",
                    Data = new List<double>(),
                    BackgroundColor = backgroundColors[0],
                    BorderColor = borderColors[0],
                    Fill = false,
                    PointRadius = 0,
                    Tension = 0.1f,
                    BorderDash = new List<int>()
                };
            if( index == 1 )
                return new LineChartDataset<double>
                {
                    Label = "Y",
                    Data = new List<double>(),
                    BackgroundColor = backgroundColors[1],
                    BorderColor = borderColors[1],
                    Fill = false,
                    PointRadius = 0,
                    Tension = 0.1f,
                    BorderDash = new List<int>()
                };
            if( index == 2 )
                return new LineChartDataset<double>
                {
                    Label = "Z",
                    Data = new List<double>(),
                    BackgroundColor = backgroundColors[2],
                    BorderColor = borderColors[2],
                    Fill = false,
                    PointRadius = 0,
                    Tension = 0.1f,
                    BorderDash = new List<int>()
                };
            return null;
        }
        /// <summary>
        /// Like the other builders but without Tension, so these three series use the chart
        /// library's default curve setting.
        /// </summary>
        private LineChartDataset<double> GetLineChartDatasetMag( int index )
        {
            if( index == 0 )
                return new LineChartDataset<double>
                {
                    Label = "X",
                    Data = new List<double>(),
                    BackgroundColor = backgroundColors[0],
                    BorderColor = borderColors[0],
                    Fill = false,
                    PointRadius = 0,
                    BorderDash = new List<int>()
                };
            if( index == 1 )
                return new LineChartDataset<double>
                {
                    Label = "Y",
                    Data = new List<double>(),
                    BackgroundColor = backgroundColors[1],
                    BorderColor = borderColors[1],
                    Fill = false,
                    PointRadius = 0,
                    BorderDash = new List<int>()
                };
            if( index == 2 )
                return new LineChartDataset<double>
                {
                    Label = "Z",
                    Data = new List<double>(),
                    BackgroundColor = backgroundColors[2],
                    BorderColor = borderColors[2],
                    Fill = false,
                    PointRadius = 0,
                    BorderDash = new List<int>()
                };
            return null;
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
        }

        /// <summary>
        /// Runs on every timer tick; while viz_data_ready is false it does nothing, which also
        /// keeps it from touching the charts before OnAfterRender has subscribed updateViz.
        /// </summary>
        public void onDataUpdate()
        {
            if( viz_data_ready ){
                
                // The quaternion is passed in x, y, z, w order; the resulting vector's x, y and z
                // become the Roll, Pitch and Yaw series and the values sent to the 3D scene.
                Vector3 gui_device_imu_status_euler_angles = ClientStatics.QuaternionToEuler( 
                    new Config.Quaternion ( gui_device_imu_status.orientation.x,
                        gui_device_imu_status.orientation.y, 
                        gui_device_imu_status.orientation.z, 
                        gui_device_imu_status.orientation.w ) );
                
                // Sends the same three angles to the setEuler function in the scene created by
                // createScene; the returned task is not awaited.
                JSRuntime.InvokeAsync<object>( "setEuler", new object[3] { gui_device_imu_status_euler_angles.x, 
                    gui_device_imu_status_euler_angles.y, gui_device_imu_status_euler_angles.z } );

                // Minute, second and millisecond joined by commas without zero padding, so 5
                // minutes 7.042 seconds past the hour gives "5,7,42"; the same label goes to all
                // four charts so their x axes stay aligned.
                string time_pass = DateTime.Now.Minute.ToString() + "," + DateTime.Now.Second.ToString() + "," + DateTime.Now.Millisecond.ToString();
                lineChartEuler.AddLabels( time_pass );//add label first
                lineChartAcc.AddLabels( time_pass );//add label first
                lineChartGyro.AddLabels( time_pass );//add label first
                lineChartMag.AddLabels( time_pass );//add label first

                // Dataset indices 0, 1 and 2 map to the x, y and z components, matching the order
                // in which HandleRedraw* added the datasets.
                lineChartEuler.AddData( 0, gui_device_imu_status_euler_angles.x );
                lineChartEuler.AddData( 1, gui_device_imu_status_euler_angles.y  );
                lineChartEuler.AddData( 2, gui_device_imu_status_euler_angles.z  );

                lineChartAcc.AddData( 0, gui_device_imu_status.linear_acceleration.x  );
                lineChartAcc.AddData( 1, gui_device_imu_status.linear_acceleration.y  );
                lineChartAcc.AddData( 2, gui_device_imu_status.linear_acceleration.z  );

                lineChartGyro.AddData( 0, gui_device_imu_status.angular_velocity.x  );
                lineChartGyro.AddData( 1, gui_device_imu_status.angular_velocity.y  );
                lineChartGyro.AddData( 2, gui_device_imu_status.angular_velocity.z  );

                // The fourth chart plots the first three entries of orientation_covariance as its
                // X, Y and Z series.
                lineChartMag.AddData( 0, gui_device_imu_status.orientation_covariance[0]  );
                lineChartMag.AddData( 1, gui_device_imu_status.orientation_covariance[1]  );
                lineChartMag.AddData( 2, gui_device_imu_status.orientation_covariance[2]  );

                // Keeps a sliding window of dataLength + 1 points: with dataLength 100, ticks 1 to
                // 101 raise data_count from 0 to 101 without trimming, and from tick 102 on, each
                // new label and point is matched by one removed from the front of every chart.
                if( data_count > dataLength )
                {
                    lineChartEuler.ShiftLabel();
                    lineChartEuler.ShiftData( 0 );
                    lineChartEuler.ShiftData( 1 );
                    lineChartEuler.ShiftData( 2 );

                    lineChartAcc.ShiftLabel();
                    lineChartAcc.ShiftData( 0 );
                    lineChartAcc.ShiftData( 1 );
                    lineChartAcc.ShiftData( 2 );

                    lineChartGyro.ShiftLabel();
                    lineChartGyro.ShiftData( 0 );
                    lineChartGyro.ShiftData( 1 );
                    lineChartGyro.ShiftData( 2 );

                    lineChartMag.ShiftLabel();
                    lineChartMag.ShiftData( 0 );
                    lineChartMag.ShiftData( 1 );
                    lineChartMag.ShiftData( 2 );
                }
                else{
                    data_count++;
                }
                // Pushes the added and shifted labels and points to each rendered chart.
                lineChartEuler.Update();
                lineChartAcc.Update();
                lineChartGyro.Update();
                lineChartMag.Update();

                this.StateHasChanged();
                // Clearing the flag lets updateViz store the next snapshot; at a 30 ms interval
                // this limits plotting to roughly 33 samples per second.
                viz_data_ready = false;
            }
        }

        /// <summary>
        /// Both this method and OnAfterRenderAsync run after the first render; this one sets up the
        /// data feed and the 3D scene.
        /// </summary>
        protected override async void OnAfterRender( bool firstRender )
        {

            if( firstRender )
            {
                // Both websocket networks are shut down before the IMU connection is opened, so
                // this page starts from a fresh connection.
                ClientStatics.shutdownWebsocketNetwork();
                ClientStatics.shutdownWebsocketManagerNetwork();
                // Subscribing before connecting means the first status update after the connection
                // opens already reaches updateViz.
                ClientStatics.OnDataUpdatedIMU += updateViz;
                await ClientStatics.connectWebsocketNetwork(  DeviceType.IMU );
                await Task.Delay( 500 );
                // The DotNetObjectReference lets the scene's JavaScript hold a handle back to this
                // component.
                await JSRuntime.InvokeAsync<object>( "createScene", DotNetObjectReference.Create( this ) );
            }
        }

        /// <summary>
        /// Unsubscribes first so no snapshot is taken after the page goes away, stops the timer, then
        /// removes the 3D scene.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            ClientStatics.OnDataUpdatedIMU -= updateViz;
            Dispose();
            await JSRuntime.InvokeAsync<object>( "removeScene" );
        }


        protected override async Task OnInitializedAsync()
        {

            // Zero animation duration makes each per-tick Update redraw the chart straight away
            // rather than animating the change.
            opsEuler.Animation = new ChartAnimation();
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




            // A 30 ms interval drives onDataUpdate about 33 times per second; the timer starts
            // before the first render, which is harmless because onDataUpdate waits for
            // viz_data_ready.
            main_timer.Interval = 30;
            main_timer.Elapsed += OnTimedEvent;
            main_timer.Start();
            StateHasChanged();
        }

        /// <summary>
        /// Elapsed handler wired in OnInitializedAsync; it forwards each tick to onDataUpdate.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            onDataUpdate();

        }


        /// <summary>
        /// Explicit IDisposable implementation that forwards to the public Dispose, so both entry
        /// points run the same teardown.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(); // Calls the parameterless Dispose()
        }

        /// <summary>
        /// Disables and closes the timer so no further ticks reach onDataUpdate, then sets the
        /// field to null; a second call finds it null and does nothing.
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
