/*
 * Renders a GNSS debug page in code: one card holds an embedded OpenStreetMap iframe, and another
 * holds read-only status fields and an auto-update checkbox. After the first render, the page
 * shuts down the existing websocket connections, subscribes onDataUpdate to
 * ClientStatics.OnDataUpdatedGNX and connects for the GNX device type. On every second event,
 * onDataUpdate copies the shared ref_net.current_device_gnx_status strings into private fields,
 * rebuilds map_src when auto-update is on, and queues a render so BuildRenderTree reads the new
 * values. DisposeAsync unsubscribes from the event, and Dispose stops the timer started in
 * OnInitializedAsync.
 */
using System;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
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
    [Route("/debug_gnss")]
    public class DebugGNSS : ComponentBase, IDisposable, IAsyncDisposable
    {
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject] private INotificationService NotificationService { get; set; }
        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Map URL bound to the iframe src; onDataUpdate replaces it while isAutoUpdate is true,
        /// and otherwise it keeps its last value.
        /// </summary>
        private string map_src = "https://www.openstreetmap.org/export/embed.html?bbox=11.31%2C48.05%2C11.41%2C48.15&amp;layer=mapnik";

        /// <summary>
        /// Given a 30 ms interval and started in OnInitializedAsync; Dispose disables, closes and
        /// nulls it, and its null check relies on that.
        /// </summary>
        Timer main_timer = new Timer();

        /// <summary>
        /// Display strings copied from the shared GNX status; they start empty, so the fields stay
        /// blank until the second data event.
        /// </summary>
        string value_time = "";
        string value_speed = "";
        string value_latitude = "";
        string value_longitude = "";
        string value_sat_count = "";
        string value_altitude = "";
        string value_ortho_height = "";
        string value_geoid_height = "";
        string value_status = "";
        /// <summary>
        /// Bound two-way to the checkbox; when false, onDataUpdate still refreshes the fields but
        /// leaves map_src unchanged.
        /// </summary>
        private bool isAutoUpdate = true;

        /// <summary>
        /// Counts data events since the last copy; it goes 0, 1, 2 and is reset to 0 on reaching 2.
        /// </summary>
        int render_counter = 0;

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer's diff can match frames between
        /// renders. The tree is the page title, then a fluid container holding one Row with two
        /// cards.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title_builder => title_builder.AddContent(2, "Olive GUI")));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "container-fluid");
            builder.AddAttribute(5, "style", "position: relative");
            builder.OpenComponent<Row>(6);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(row_builder =>
            {
                // Method groups are converted to RenderFragment, so each card body is rebuilt from
                // the current field values on every render.
                AddCard(row_builder, 8, "Device Location", "background-color:whitesmoke", BuildMapContent);
                AddCard(row_builder, 9, "Device Status", null, BuildStatusContent);
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Wraps body_content in a half-width Column holding a Card with a title header and a body.
        /// OpenRegion gives each card its own sequence scope, so the inner numbers starting at 0
        /// can repeat for the cards placed at sequence 8 and 9.
        /// </summary>
        private void AddCard(RenderTreeBuilder builder, int sequence, string title, string body_style, RenderFragment body_content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<Column>(0);
            builder.AddAttribute(1, "ColumnSize", ColumnSize.Is6);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(column_builder =>
            {
                column_builder.OpenComponent<Card>(0);
                column_builder.AddAttribute(1, "Margin", Margin.Is4.OnY);
                column_builder.AddAttribute(2, "ChildContent", (RenderFragment)(card_builder =>
                {
                    card_builder.OpenComponent<CardHeader>(0);
                    card_builder.AddAttribute(1, "ChildContent", (RenderFragment)(header_builder =>
                    {
                        header_builder.OpenComponent<CardTitle>(0);
                        header_builder.AddAttribute(1, "ChildContent", (RenderFragment)(title_builder => title_builder.AddContent(0, title)));
                        header_builder.CloseComponent();
                    }));
                    card_builder.CloseComponent();

                    card_builder.OpenComponent<CardBody>(2);
                    // A null style adds no Style attribute at all, as happens for the status card.
                    if (body_style != null)
                    {
                        card_builder.AddAttribute(3, "Style", body_style);
                    }
                    card_builder.AddAttribute(4, "ChildContent", body_content);
                    card_builder.CloseComponent();
                }));
                column_builder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Map card body: an iframe whose src is map_src, so a changed URL reaches the browser on
        /// the next render.
        /// </summary>
        private void BuildMapContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "olive-card");
            builder.OpenElement(2, "iframe");
            builder.AddAttribute(3, "class", "olive-card-iframe");
            builder.AddAttribute(4, "frameborder", "0");
            builder.AddAttribute(5, "scrolling", "no");
            builder.AddAttribute(6, "marginheight", "0");
            builder.AddAttribute(7, "marginwidth", "0");
            builder.AddAttribute(8, "src", map_src);
            builder.AddAttribute(9, "style", "border: 1px solid black");
            // The name-only overload adds allowfullscreen as a boolean attribute with value true.
            builder.AddAttribute(10, "allowfullscreen");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Nine read-only text fields in a fixed order, each in its own region at sequence 2 to 10,
        /// followed by the auto-update checkbox at 11.
        /// </summary>
        private void BuildStatusContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "olive-card");

            // Only Status and Longitude pass the Name Address1; the other fields pass null and get
            // no Name attribute.
            AddReadOnlyField(builder, 2, "Status:", "Address1", value_status, value => value_status = value, () => value_status);
            AddReadOnlyField(builder, 3, "Latitude:", null, value_latitude, value => value_latitude = value, () => value_latitude);
            AddReadOnlyField(builder, 4, "Longitude:", "Address1", value_longitude, value => value_longitude = value, () => value_longitude);
            AddReadOnlyField(builder, 5, "Date/Time:", null, value_time, value => value_time = value, () => value_time);
            AddReadOnlyField(builder, 6, "Sat Count:", null, value_sat_count, value => value_sat_count = value, () => value_sat_count);
            AddReadOnlyField(builder, 7, "Ortho Height (m):", null, value_ortho_height, value => value_ortho_height = value, () => value_ortho_height);
            AddReadOnlyField(builder, 8, "Geoid Height (m):", null, value_geoid_height, value => value_geoid_height = value, () => value_geoid_height);
            AddReadOnlyField(builder, 9, "Altitude (m):", null, value_altitude, value => value_altitude = value, () => value_altitude);
            AddReadOnlyField(builder, 10, "Speed (m/s):", null, value_speed, value => value_speed = value, () => value_speed);

            // Checked, CheckedChanged and CheckedExpression are the binding set the Check
            // component takes; a click writes isAutoUpdate through the EventCallback, which also
            // triggers a re-render.
            builder.OpenComponent<Check<bool>>(11);
            builder.AddAttribute(12, "Checked", isAutoUpdate);
            builder.AddAttribute(13, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => isAutoUpdate = value));
            builder.AddAttribute(14, "CheckedExpression", (Expression<Func<bool>>)(() => isAutoUpdate));
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(check_builder => check_builder.AddContent(0, "Update location on the map")));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Builds a horizontal Field with a label 5 columns wide and a ReadOnly TextEdit 7 columns
        /// wide. The value is the field's content at render time, and set_value and
        /// value_expression supply TextChanged and TextExpression for the binding.
        /// </summary>
        private void AddReadOnlyField(RenderTreeBuilder builder, int sequence, string label, string name, string value, Action<string> set_value, Expression<Func<string>> value_expression)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<Field>(0);
            builder.AddAttribute(1, "Horizontal", true);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(field_builder =>
            {
                field_builder.OpenComponent<FieldLabel>(0);
                field_builder.AddAttribute(1, "ColumnSize", ColumnSize.Is5);
                field_builder.AddAttribute(2, "ChildContent", (RenderFragment)(label_builder => label_builder.AddContent(0, label)));
                field_builder.CloseComponent();

                field_builder.OpenComponent<FieldBody>(3);
                field_builder.AddAttribute(4, "ColumnSize", ColumnSize.Is7);
                field_builder.AddAttribute(5, "ChildContent", (RenderFragment)(body_builder =>
                {
                    body_builder.OpenComponent<TextEdit>(0);
                    body_builder.AddAttribute(1, "style", "width: 100%;");
                    // name is optional; null leaves the Name attribute off.
                    if (name != null)
                    {
                        body_builder.AddAttribute(2, "Name", name);
                    }
                    body_builder.AddAttribute(3, "ReadOnly", true);
                    body_builder.AddAttribute(4, "Text", value);
                    body_builder.AddAttribute(5, "TextChanged", EventCallback.Factory.Create<string>(this, set_value));
                    body_builder.AddAttribute(6, "TextExpression", value_expression);
                    body_builder.CloseComponent();
                }));
                field_builder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Only calls the base; the setup is done in OnInitializedAsync and OnAfterRender.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
        }

        /// <summary>
        /// Handles ClientStatics.OnDataUpdatedGNX. The event can be raised outside the renderer's
        /// context, so re-rendering goes through InvokeAsync.
        /// </summary>
        private void onDataUpdate()
        {
            // Queued before the counter check, so every event schedules a render even when no
            // field changes.
            InvokeAsync(StateHasChanged);

            render_counter = render_counter + 1;
            // On every second event the counter is reset and all fields are copied from
            // ref_net.current_device_gnx_status.
            if (render_counter == 2)
            {
                render_counter = 0;

                // The status values are stored as the strings they arrive as, without parsing.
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
                    // comma; for example, longitude 10.0 and latitude 50.0 give
                    // bbox=10.0%2C50.0%2C10.0%2C50.0.
                    map_src = "https://www.openstreetmap.org/export/embed.html?bbox=" + value_longitude + "%2C" + value_latitude + "%2C" + value_longitude + "%2C" + value_latitude + "&amp;layer=mapnik";
                }

                // Renders again after the copy so the new values reach the fields and the iframe.
                InvokeAsync(StateHasChanged);
            }
        }



        /// <summary>
        /// Runs only on the first render: it closes both websocket connections managed by
        /// ClientStatics, then subscribes before awaiting the GNX connection, so updates raised
        /// once connected reach onDataUpdate.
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
        /// The static event holds a reference to this component, so without this unsubscription
        /// onDataUpdate would keep being called after the page is gone; Dispose then stops the
        /// timer.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            ClientStatics.OnDataUpdatedGNX-= onDataUpdate;
            Dispose();
        }

        /// <summary>
        /// Sets a 30 ms interval with OnTimedEvent as the Elapsed handler and starts the timer,
        /// then requests a render.
        /// </summary>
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
        /// <summary>
        /// Explicit interface implementation that forwards to the public Dispose, so both paths
        /// share one cleanup.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose();
        }

        /// <summary>
        /// Disables and closes the timer, then nulls the field so that a second call skips the
        /// block.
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
