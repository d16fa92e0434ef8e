/*
 * Shows live readings from a radar device as text fields, a moving position marker and three
 * scrolling line charts. Each network update reaches updateViz, which copies the device status
 * into gui_device_radar_status and sets viz_data_ready. A 30 ms timer calls onDataUpdate, which
 * formats that snapshot, appends samples to the heart, breath and distance charts, and then clears
 * the flag so the next update can be taken. The flag acts as a one-slot handoff: updates that
 * arrive while a snapshot is still pending are dropped, not queued. Charts are prepared on the
 * first render before the radar websocket connects, and disposal unsubscribes the handler and
 * stops the timer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Timers;
using Blazorise;
using Blazorise.Charts;
using Blazorise.Animate;

namespace web_gui_cyretix.Pages.GUI
{
    [Route( "/debug_radar" )]
    public partial class DebugRadar : ComponentBase, IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Readouts shown on the page; when no person is detected, onDataUpdate resets them to "0"
        /// or "Nobody here".
        /// </summary>
        private string value_human_heart_rate = "";
        private string value_human_breath_rate = "";
        private string value_human_move_status = "";

        private string value_human_pose_x = "";
        private string value_human_pose_y = "";
        private string value_human_pose_z = "";
        private string value_human_distance = "";

        private string value_human_body_signs = "";

        private string value_human_heart_rate_status = "";
        private string value_human_breath_rate_status = "";

        /// <summary>
        /// Five samples per snapshot, each plotted as its own point, so one update adds five points
        /// to the heart chart and five to the breath chart.
        /// </summary>
        int[] value_heart_wave = new int[5];
        int[] value_breath_wave = new int[5];
        int render_counter;
        /// <summary>
        /// Integer form of body_signs, parsed on every update, or 0 when nobody is detected.
        /// </summary>
        int value_human_activity;

        /// <summary>
        /// Counts updates until the chart window is full. Trace: it reaches 51 after 51 updates, so
        /// from then on the distance chart holds 51 points and the heart and breath charts hold 255
        /// each.
        /// </summary>
        private int data_count;
        private int dataLength = 50;

        ChartOptions chartOptions = new ChartOptions
        {
            Responsive = true,
            MaintainAspectRatio = false
        };

        List<string> data_times = new List<string>();
        /// <summary>
        /// onDataUpdate writes to these charts directly, so viz_data_ready must not become true
        /// before they exist; updateViz is subscribed only after the first render has redrawn them.
        /// </summary>
        LineChart<double> lineChartHeart, lineChartBreath, lineChartMove;
        RadarChart<double> RadarChart;

        /// <summary>
        /// Options for each line chart, filled in OnInitializedAsync and applied again on every
        /// redraw.
        /// </summary>
        LineChartOptions opsHeart = new LineChartOptions();
        LineChartOptions opsBreath = new LineChartOptions();
        LineChartOptions opsMove = new LineChartOptions();

        /// <summary>
        /// Inline CSS for the position marker, in pixels; onDataUpdate sets Left and Top from the
        /// pose.
        /// </summary>
        private string Style => $"left: {Left}px; top: {Top}px;";

        private int Left { get; set; } = 0;
        private int Top { get; set; } = 0;

        /// <summary>
        /// Snapshot read by the timer; updateViz replaces it only while viz_data_ready is false,
        /// and onDataUpdate clears that flag only after it has finished reading.
        /// </summary>
        Common.DeviceRadarStatus gui_device_radar_status = new Common.DeviceRadarStatus();
        bool viz_data_ready = false;
        bool first_time_radar_chart;

        /// <summary>
        /// Replaced with a fresh, zeroed dataset on the first render.
        /// </summary>
        RadarChartDataset<double> chart_data_set = new RadarChartDataset<double>();

        protected override void OnInitialized()
        {
            base.OnInitialized();
        }

        /// <summary>
        /// Gives all three line charts the same setup: a zero animation duration, so frequent
        /// appends are drawn at once, and titled axes. Only the distance chart's Y title differs.
        /// The 30 ms timer is started last.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            opsHeart.Animation = new ChartAnimation();
            opsHeart.Animation.Duration = 0;
            opsHeart.Scales = new ChartScales();
            opsHeart.Scales.Y = new ChartAxis();
            opsHeart.Scales.X = new ChartAxis();
            opsHeart.Scales.Y.Title = new ChartScaleTitle();
            opsHeart.Scales.X.Title = new ChartScaleTitle();
            opsHeart.Scales.Y.Title.Display = true;
            opsHeart.Scales.Y.Title.Text = "Graph";
            opsHeart.Scales.X.Title.Display = true;
            opsHeart.Scales.X.Title.Text = "Time (s)";

            opsBreath.Animation = new ChartAnimation();
            opsBreath.Animation.Duration = 0;
            opsBreath.Scales = new ChartScales();
            opsBreath.Scales.Y = new ChartAxis();
            opsBreath.Scales.X = new ChartAxis();
            opsBreath.Scales.Y.Title = new ChartScaleTitle();
            opsBreath.Scales.X.Title = new ChartScaleTitle();
            opsBreath.Scales.Y.Title.Display = true;
            opsBreath.Scales.Y.Title.Text = "Graph";
            opsBreath.Scales.X.Title.Display = true;
            opsBreath.Scales.X.Title.Text = "Time (s)";

            opsMove.Animation = new ChartAnimation();
            opsMove.Animation.Duration = 0;
            opsMove.Scales = new ChartScales();
            opsMove.Scales.Y = new ChartAxis();
            opsMove.Scales.X = new ChartAxis();
            opsMove.Scales.Y.Title = new ChartScaleTitle();
            opsMove.Scales.X.Title = new ChartScaleTitle();
            opsMove.Scales.Y.Title.Display = true;
            opsMove.Scales.Y.Title.Text = "Distance (cm)";
            opsMove.Scales.X.Title.Display = true;
            opsMove.Scales.X.Title.Text = "Time (s)";

            // Ticks start before the charts exist, but each tick does nothing until updateViz has
            // set viz_data_ready.
            main_timer.Interval = 30;
            main_timer.Elapsed += OnTimedEvent;
            main_timer.Start();
            StateHasChanged();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not on the renderer's
        /// thread.
        /// </summary>
        private void OnTimedEvent( Object source, ElapsedEventArgs e )
        {
            onDataUpdate();
        }

        //called on each new network data
        public void updateViz()
        {
            // Copies only once the previous snapshot has been drawn; updates that arrive in
            // between are skipped.
            if (!viz_data_ready)
            {
                // The copy is stored before the flag is raised, so the timer starts reading only
                // after the snapshot is in place.
                gui_device_radar_status = Common.ClientStatics.ref_net.current_device_radar_status.DeepCopy();
                viz_data_ready = true;
            }
        }

        /// <summary>
        /// Dispose sets this to null.
        /// </summary>
        private System.Timers.Timer main_timer = new System.Timers.Timer();

        /// <summary>
        /// Empties the chart, reapplies its options and loads the current data_times labels with
        /// one empty dataset; onDataUpdate later appends to that dataset at index 0.
        /// </summary>
        async Task HandleRedrawHeart()
        {
            await lineChartHeart.Clear();
            await lineChartHeart.SetOptions( opsHeart );
            await lineChartHeart.AddLabelsDatasetsAndUpdate( data_times.ToArray(), GetLineChartDatasetHeart( 0 ) );
        }
        async Task HandleRedrawBreath()
        {
            await lineChartBreath.Clear();
            await lineChartBreath.SetOptions( opsBreath );
            await lineChartBreath.AddLabelsDatasetsAndUpdate( data_times.ToArray(), GetLineChartDatasetBreath( 0 ) );
        }
        async Task HandleRedrawMove()
        {
            await lineChartMove.Clear();
            await lineChartMove.SetOptions( opsMove );
            await lineChartMove.AddLabelsDatasetsAndUpdate( data_times.ToArray(), GetLineChartDatasetMove( 0 ) );
        }

        /// <summary>
        /// Only index 0 yields a dataset, and any other index returns null. The colour is always
        /// lineColors[3], whatever the index.
        /// </summary>
        LineChartDataset<double> GetLineChartDatasetHeart( int index )
        {
            if( index == 0 )
            {
                return new LineChartDataset<double>
                {

                    Label = "Heartbeat Rate",
                    Data = new List<double>() { },
                    BackgroundColor = lineColors[ 3 ],
                    BorderColor = lineColors[ 3 ],
                    Fill = false,
                    PointRadius = 0,
                    Tension = 0.1f,
                    BorderDash = new List<int> { },
                };
            }

            return null;
        }
        /// <summary>
        /// The colour follows the index, so the 0 passed by HandleRedrawBreath picks the first
        /// lineColors entry; an index past the last entry throws ArgumentOutOfRangeException.
        /// </summary>
        LineChartDataset<double> GetLineChartDatasetBreath( int index )
        {
            return new LineChartDataset<double>
            {

                Label = "Breath Rate",
                Data = new List<double>() { },
                BackgroundColor = lineColors[ index ],
                BorderColor = lineColors[ index ],
                Fill = false,
                PointRadius = 0,
                Tension = 0.1f,
                BorderDash = new List<int> { },
            };
        }
        /// <summary>
        /// Uses lineColors[index + 1], so index 0 picks the second entry and the distance line
        /// differs in colour from the breath line.
        /// </summary>
        LineChartDataset<double> GetLineChartDatasetMove( int index )
        {
            return new LineChartDataset<double>
            {

                Label = "Distance Rate",
                Data = new List<double>() { },
                BackgroundColor = lineColors[ index + 1 ],
                BorderColor = lineColors[ index + 1 ],
                Fill = false,
                PointRadius = 0,
                Tension = 0.1f,
                BorderDash = new List<int> { },
            };
        }

        //visualization
        ChartData<double> chartData = new ChartData<double>
        {
            Labels = new List<object> { "0", "90", "180", "270" },
            Datasets = new List<ChartDataset< double >>
            {
                new ChartDataset<double>
                {
                    // Four points, one per angle label, each set to 100.
                    Label = "Position",
                    Data = new List<double> { 100, 100, 100, 100 },
                    BackgroundColor = Enumerable.Repeat( "rgba(255, 99, 132, 0.5)" , 8  ).ToList(),
                    BorderColor = Enumerable.Repeat( "rgb(255, 99, 132)" , 8 ).ToList(),
                    BorderWidth = 1
                }
            }
        };

        /// <summary>
        /// Lets the radar chart resize freely instead of keeping a fixed aspect ratio.
        /// </summary>
        RadarChartOptions radarChartOptions = new RadarChartOptions
        {
            Responsive = true,
            MaintainAspectRatio = false
        };

        /// <summary>
        /// Six names, as many as the entries in backgroundColors and borderColors.
        /// </summary>
        string[] Labels = new[]
        {
        "Red", "Blue", "Yellow", "Green", "Purple", "Orange"
    };

        /// <summary>
        /// Fill colours with 0.2 alpha, paired by index with borderColors, which uses the same RGB
        /// values at full opacity.
        /// </summary>
        List<string> backgroundColors = new List<string>
    {
        ChartColor.FromRgba(0, 206, 209, 0.2f),  // Turquoise
        ChartColor.FromRgba(138, 43, 226, 0.2f),  // BlueViolet
        ChartColor.FromRgba(255, 206, 86, 0.2f),  // Yellow
        ChartColor.FromRgba(75,192,192,0.2f),
        ChartColor.FromRgba(153, 102, 255, 0.2f),
        ChartColor.FromRgba(255, 159, 64, 0.2f)
    };

        List<string> borderColors = new List<string>
    {
        ChartColor.FromRgba(0, 206, 209, 1f),  // Turquoise
        ChartColor.FromRgba(138, 43, 226, 1f),  // BlueViolet
        ChartColor.FromRgba(255, 206, 86, 1f),   // Yellow
        ChartColor.FromRgba(75,192,192,1f),
        ChartColor.FromRgba(153, 102, 255, 1f),
        ChartColor.FromRgba(255, 159, 64, 1f)
    };
        /// <summary>
        /// Twenty opaque colours, picked by index in the dataset helpers above.
        /// </summary>
        List<string> lineColors = new List<string>
    {
        ChartColor.FromRgba(0, 206, 209, 1f),  // Turquoise
        ChartColor.FromRgba(138, 43, 226, 1f),  // BlueViolet
        ChartColor.FromRgba(255, 206, 86, 1f),   // Yellow
        ChartColor.FromRgba(75,192,192,1f),
        ChartColor.FromRgba(153, 102, 255, 1f),
        ChartColor.FromRgba(255, 159, 64, 1f),
        ChartColor.FromRgba(255, 99, 132, 1f), // Red
        ChartColor.FromRgba(54, 162, 235, 1f),
        ChartColor.FromRgba(255, 0, 0, 1f), // Red
        ChartColor.FromRgba(0, 255, 0, 1f), // Green
        ChartColor.FromRgba(0, 0, 255, 1f), // Blue
        ChartColor.FromRgba(255, 255, 0, 1f), // Yellow
        ChartColor.FromRgba(128, 0, 128, 1f), // Purple
        ChartColor.FromRgba(0, 128, 128, 1f), // Teal
        ChartColor.FromRgba(255, 165, 0, 1f), // Orange
        ChartColor.FromRgba(240, 128, 128, 1f), // Light Coral
        ChartColor.FromRgba(173, 216, 230, 1f), // Light Blue
        ChartColor.FromRgba(50, 205, 50, 1f), // Lime Green
        ChartColor.FromRgba(255, 105, 180, 1f),
        ChartColor.FromRgba(255, 215, 0, 1f), // Gold
    };

        /// <summary>
        /// A second fill/border pair built the same way: 0.2 alpha here, full opacity in
        /// borderColors2.
        /// </summary>
        List<string> backgroundColors2 = new List<string>
    {
        ChartColor.FromRgba(0, 255, 0, 0.2f), // Green
        ChartColor.FromRgba(0, 128, 128, 0.2f), // Teal
        ChartColor.FromRgba(60, 179, 113, 0.2f), // Medium Sea Green
        ChartColor.FromRgba(75, 0, 130, 0.2f), // Indigo
        ChartColor.FromRgba(106, 90, 205, 0.2f), // Slate Blue
        ChartColor.FromRgba(240, 128, 128, 0.2f), // Light Coral
    };

        List<string> borderColors2 = new List<string>
    {
        ChartColor.FromRgba(0, 255, 0, 1f), // Green
        ChartColor.FromRgba(0, 128, 128, 1f), // Teal
        ChartColor.FromRgba(60, 179, 113, 1f), // Medium Sea Green
        ChartColor.FromRgba(75, 0, 130, 1f), // Indigo
        ChartColor.FromRgba(106, 90, 205, 1f), // Slate Blue
        ChartColor.FromRgba(240, 128, 128, 1f), // Light Coral
    };


        /// <summary>
        /// Does its work on the first render only. The charts get their empty datasets, the other
        /// websocket feeds are shut down, and updateViz is subscribed before the radar connection
        /// opens, so the first radar message already reaches the handler.
        /// </summary>
        protected override async void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                // The redraws come before the subscription, so dataset 0 exists on every chart
                // before onDataUpdate appends to it.
                await HandleRedrawMove();

                await HandleRedrawHeart();
                await HandleRedrawBreath();

                // Initialize the radar chart
                chart_data_set = new RadarChartDataset<double>();
                chart_data_set.Label = "position";
                // Four zeroed points, one for each of the four angle labels in chartData.
                chart_data_set.Data =  new List<double> { 0, 0, 0, 0 } ;
                chart_data_set.BackgroundColor = Enumerable.Repeat( "rgba(255, 99, 132, 0.5)" , 8  ).ToList();
                chart_data_set.BorderColor = Enumerable.Repeat( "rgb(255, 99, 132)" , 8 ).ToList();
                chart_data_set.BorderWidth = 1;

                //switch the data flow to the radar device
                Common.ClientStatics.shutdownWebsocketNetwork();
                Common.ClientStatics.shutdownWebsocketManagerNetwork();
                Common.ClientStatics.OnDataUpdatedRADAR += updateViz;
                await Common.ClientStatics.connectWebsocketNetwork( Common.DeviceType.RADAR );

            }
        }
        /// <summary>
        /// Unsubscribes first so that no further network update calls updateViz, then stops the
        /// timer through Dispose.
        /// </summary>
        public async ValueTask DisposeAsync()
        {

            Common.ClientStatics.OnDataUpdatedRADAR -= updateViz;
            Dispose();
        }

        //update visualization
        private void onDataUpdate()
        {
            // Nothing is drawn until updateViz has delivered a fresh snapshot.
            if (viz_data_ready)
            {
                Double h,w,t;

                // Stays 0 when nobody is detected, so the distance chart plots 0 for that update.
                float dist_temp = 0;

                value_human_move_status = gui_device_radar_status.human_status;
                value_human_body_signs = gui_device_radar_status.body_signs;
                // Int32.Parse throws FormatException when body_signs is not a whole number; that
                // happens before the charts are touched and before viz_data_ready is cleared.
                value_human_activity = Int32.Parse(value_human_body_signs);
                
                value_human_heart_rate = gui_device_radar_status.heart_rate;

                // Any one of three conditions counts as nobody present: either status text, or a
                // heart rate of exactly "0". All readouts are then zeroed and every wave sample is
                // set to 128.
                if (value_human_move_status == "Nobody here" || value_human_move_status == "No human activity messages" || value_human_heart_rate == "0")
                {
                    value_human_move_status = "Nobody here";
                    value_human_heart_rate = "0";
                    value_human_breath_rate = "0";
                    value_human_pose_x = "0";
                    value_human_pose_y = "0";
                    value_human_pose_z = "0";
                    value_human_body_signs = "0";
                    value_human_activity = 0;

                    value_heart_wave[ 0 ] = 128;
                    value_heart_wave[ 1 ] = 128;
                    value_heart_wave[ 2 ] = 128;
                    value_heart_wave[ 3 ] = 128;
                    value_heart_wave[ 4 ] = 128;

                    value_breath_wave[ 0 ] = 128;
                    value_breath_wave[ 1 ] = 128;
                    value_breath_wave[ 2 ] = 128;
                    value_breath_wave[ 3 ] = 128;
                    value_breath_wave[ 4 ] = 128;

                    value_human_distance = "0";
                }
                else
                {
                    value_human_heart_rate = gui_device_radar_status.heart_rate;
                    value_human_breath_rate = gui_device_radar_status.breath_rate;

                    // Scales the pose by 100 to match the " cm" suffix; for example, 0.5 becomes
                    // 50.
                    w = (gui_device_radar_status.pose_x * 100);
                    h = (gui_device_radar_status.pose_y * 100);
                    t = (gui_device_radar_status.pose_z * 100);

                    // "N0" rounds to a whole number with the current culture's group separators;
                    // for example, 1234.6 shows as "1,235" under en-US.
                    value_human_pose_x = w.ToString("N0") + " cm";
                    value_human_pose_y = h.ToString("N0") + " cm";
                    value_human_pose_z = t.ToString("N0") + " cm";

                    //radar visualization, position on the radar image
                    InvokeAsync(() =>
                    {
                            // Maps the pose to pixel offsets: x is doubled and shifted by 197, and
                            // y is halved, negated and shifted by 225, so a larger y moves the
                            // marker up. Trace: w = 50 and h = 100 give Left 297 and Top 175. The
                            // int casts truncate toward zero.
                            Left = (int)(w * 2) + 197;
                            Top = (int)(h / 2 * -1) + 225;
                            
                            StateHasChanged();
                    } );

                    //heart wave
                    value_human_body_signs = gui_device_radar_status.body_signs;
                    // Parsed again, with the same throw rule as above; the result equals the value
                    // set earlier in this update.
                    value_human_activity = Int32.Parse(value_human_body_signs);
                    
                    // Samples keep their device order, so the chart plots wave 1 through wave 5
                    // from left to right.
                    value_heart_wave[ 0 ] = gui_device_radar_status.heart_wave_1;
                    value_heart_wave[ 1 ] = gui_device_radar_status.heart_wave_2;
                    value_heart_wave[ 2 ] = gui_device_radar_status.heart_wave_3;
                    value_heart_wave[ 3 ] = gui_device_radar_status.heart_wave_4;
                    value_heart_wave[ 4 ] = gui_device_radar_status.heart_wave_5;

                    value_breath_wave[ 0 ] = gui_device_radar_status.breath_wave_1;
                    value_breath_wave[ 1 ] = gui_device_radar_status.breath_wave_2;
                    value_breath_wave[ 2 ] = gui_device_radar_status.breath_wave_3;
                    value_breath_wave[ 3 ] = gui_device_radar_status.breath_wave_4;
                    value_breath_wave[ 4 ] = gui_device_radar_status.breath_wave_5;

                    // human_distance is in metres, with a dot as decimal separator. It is scaled
                    // to cm for both the readout and the distance chart.
                    dist_temp = float.Parse( gui_device_radar_status.human_distance, System.Globalization.CultureInfo.InvariantCulture );
                    // For example, "1.25" parses to 1.25 and becomes 125, shown as "125 cm".
                    dist_temp *= 100;
                    value_human_distance = dist_temp.ToString( "N0" ) + " cm";
                    
                }

                    // Heartbeat
                    lineChartHeart.AddLabels( getTime() );
                    // Each sample is added together with its own time label, so the label list and
                    // the data list grow by the same count.
                    lineChartHeart.AddData( 0, value_heart_wave[ 0 ] );
                    lineChartHeart.AddLabels( getTime() );
                    lineChartHeart.AddData( 0, value_heart_wave[ 1 ] );
                    lineChartHeart.AddLabels( getTime() );
                    lineChartHeart.AddData( 0, value_heart_wave[ 2 ] );
                    lineChartHeart.AddLabels( getTime() );
                    lineChartHeart.AddData( 0, value_heart_wave[ 3 ] );
                    lineChartHeart.AddLabels( getTime() );
                    lineChartHeart.AddData( 0, value_heart_wave[ 4 ] );

                    // Breath
                    lineChartBreath.AddLabels( getTime() );
                    lineChartBreath.AddData( 0, value_breath_wave[ 0 ] );
                    lineChartBreath.AddLabels( getTime() );
                    lineChartBreath.AddData( 0, value_breath_wave[ 1 ] );
                    lineChartBreath.AddLabels( getTime() );
                    lineChartBreath.AddData( 0, value_breath_wave[ 2 ] );
                    lineChartBreath.AddLabels( getTime() );
                    lineChartBreath.AddData( 0, value_breath_wave[ 3 ] );
                    lineChartBreath.AddLabels( getTime() );
                    lineChartBreath.AddData( 0, value_breath_wave[ 4 ] );

                    // Graph move
                    lineChartMove.AddLabels( getTime() );
                    // One distance point per update, against five for each of the other two
                    // charts.
                    lineChartMove.AddData( 0, dist_temp );

                    // Once the window is full, each update removes five points from the heart and
                    // breath charts and one from the distance chart, matching what was just added,
                    // so the window sizes stay fixed.
                    if( data_count > dataLength)
                    {
                        for( int i = 0; i < 5; i ++ ) {
                            lineChartHeart.ShiftLabel();
                            lineChartHeart.ShiftData( 0 );
                            lineChartBreath.ShiftLabel();
                            lineChartBreath.ShiftData( 0 );
                        }
                        lineChartMove.ShiftLabel();
                        lineChartMove.ShiftData( 0 );

                    }
                    else
                    {
                        data_count ++;
                    }

                    // Sends the appended and shifted points to the browser, one update per chart.
                    lineChartHeart.Update();
                    lineChartBreath.Update();
                    lineChartMove.Update();
                    StateHasChanged();

                // Requests another re-render through the renderer's dispatcher.
                InvokeAsync(StateHasChanged);
                // Cleared last, so updateViz can take the next snapshot only after this one has
                // been charted.
                viz_data_ready = false;
            }

        }

        /// <summary>
        /// A second call skips the body, because the first call sets the timer to null.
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

        /// <summary>
        /// Builds the label from minute, second and millisecond with no padding, for example
        /// "5,7,42"; the five labels for one update are read in quick succession and can repeat.
        /// </summary>
        string getTime()
        {
            return(DateTime.Now.Minute.ToString() + "," + DateTime.Now.Second.ToString() + "," + DateTime.Now.Millisecond.ToString());
        }
    }
}
