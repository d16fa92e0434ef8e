/*
 * Renders a two-card Blazorise page by building the render tree by hand: a map area on the left,
 * and on the right read-only position fields plus a checkbox for map auto-update. After the first
 * render it shuts down the other websocket connections, subscribes onDataUpdate to
 * ClientStatics.OnDataUpdatedGNX, connects with DeviceType.GNX and initializes the map script.
 * Each notification rerenders the page. Every second notification copies the status strings from
 * ClientStatics into the fields and, while auto-update is on, sends latitude and longitude to the
 * map script. Disposal unsubscribes from the static event and stops the timer started at
 * initialization.
 */
using System.Linq.Expressions;
using Blazorise;
using Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace web_gui_cyretix.Pages.GUI;

[Route("/debug_gnx")]
public class DebugGNX : ComponentBase, IDisposable, IAsyncDisposable
{
    [Inject] private NavigationManager NavigationManager { get; set; }

    [Inject] private INotificationService NotificationService { get; set; }

    [Inject] private IJSRuntime JSRuntime { get; set; }

    private string map_src =
        "https://www.openstreetmap.org/export/embed.html?bbox=11.31%2C48.05%2C11.41%2C48.15&amp;layer=mapnik";



    /// <summary>
    /// Started with a 30 ms interval in OnInitializedAsync; Dispose sets it to null, so later
    /// Dispose calls skip it.
    /// </summary>
    private System.Timers.Timer main_timer = new();

    /// <summary>
    /// Field values are the raw strings copied from the shared status; they stay empty until the
    /// first copy, which happens on the second notification.
    /// </summary>
    private string value_time = "";
    private string value_speed = "";

    private string value_latitude = "";
    private string value_longitude = "";

    private string value_sat_count = "";

    private string value_altitude = "";
    private string value_ortho_height = "";
    private string value_geoid_height = "";

    private string value_status = "";

    private bool isAutoUpdate = true;

    /// <summary>
    /// Counts data notifications; values are copied only when it reaches 2, then it resets to 0.
    /// </summary>
    private int render_counter = 0;

    /// <summary>
    /// Each ChildContent lambda is rendered by its child component with its own builder, so the
    /// sequence numbers inside the lambdas can restart without clashing with the ones here.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Olive GUI")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "container-fluid");
        builder.AddAttribute(5, "style", "position: relative");
        builder.OpenComponent<Row>(6);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<Column>(8);
            row.AddAttribute(9, "ColumnSize", ColumnSize.Is6);
            row.AddAttribute(10, "ChildContent", (RenderFragment)(column =>
                BuildCard(column, "Device Location", "background-color:whitesmoke", BuildMapBody)));
            row.CloseComponent();

            row.OpenComponent<Column>(11);
            row.AddAttribute(12, "ColumnSize", ColumnSize.Is6);
            row.AddAttribute(13, "ChildContent", (RenderFragment)(column =>
                BuildCard(column, "Device Status", null, BuildStatusBody)));
            row.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// The Style attribute is added only when bodyStyle is non-null, and it keeps the fixed
    /// sequence 9 either way so diffing stays stable. The map card passes a background colour; the
    /// status card passes null and gets no Style.
    /// </summary>
    private void BuildCard(RenderTreeBuilder builder, string title, string bodyStyle, RenderFragment body)
    {
        builder.OpenComponent<Card>(0);
        builder.AddAttribute(1, "Margin", Margin.Is4.OnY);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<CardHeader>(3);
            card.AddAttribute(4, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<CardTitle>(5);
                header.AddAttribute(6, "ChildContent", (RenderFragment)(text => text.AddContent(7, title)));
                header.CloseComponent();
            }));
            card.CloseComponent();

            card.OpenComponent<CardBody>(8);
            if (bodyStyle != null)
            {
                card.AddAttribute(9, "Style", bodyStyle);
            }
            card.AddAttribute(10, "ChildContent", body);
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildMapBody(RenderTreeBuilder builder)
    {
        // The fixed 500px height gives the empty div a visible area for the map script to draw
        // into.
        builder.AddMarkupContent(0, "<div class=\"olive-card\"><div id=\"map\" style=\"height: 500px;\"></div></div>");
    }

    private void BuildStatusBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "olive-card");

        // AddReadOnlyField wraps each field in its own region, so these numbers only order the
        // regions and the numbers inside restart at 0. Only Status and Longitude get the name
        // "Address1"; the others pass null and get no Name attribute.
        AddReadOnlyField(builder, 2, "Status:", "Address1", value_status, v => value_status = v, () => value_status);
        AddReadOnlyField(builder, 3, "Latitude:", null, value_latitude, v => value_latitude = v, () => value_latitude);
        AddReadOnlyField(builder, 4, "Longitude:", "Address1", value_longitude, v => value_longitude = v, () => value_longitude);
        AddReadOnlyField(builder, 5, "Date/Time:", null, value_time, v => value_time = v, () => value_time);
        AddReadOnlyField(builder, 6, "Sat Count:", null, value_sat_count, v => value_sat_count = v, () => value_sat_count);
        AddReadOnlyField(builder, 7, "Ortho Height (m):", null, value_ortho_height, v => value_ortho_height = v, () => value_ortho_height);
        AddReadOnlyField(builder, 8, "Geoid Height (m):", null, value_geoid_height, v => value_geoid_height = v, () => value_geoid_height);
        AddReadOnlyField(builder, 9, "Altitude (m):", null, value_altitude, v => value_altitude = v, () => value_altitude);
        AddReadOnlyField(builder, 10, "Speed (m/s):", null, value_speed, v => value_speed = v, () => value_speed);

        builder.OpenComponent<Check<bool>>(11);
        builder.AddAttribute(12, "Checked", isAutoUpdate);
        // Writing the new value back lets unchecking stop the updateMap calls in onDataUpdate
        // while the fields keep refreshing.
        builder.AddAttribute(13, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => isAutoUpdate = v));
        builder.AddAttribute(14, "CheckedExpression", (Expression<Func<bool>>)(() => isAutoUpdate));
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, "Update location on the map")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// The value is captured when the tree is built, so a new value appears only after a rerender.
    /// The TextChanged and TextExpression pair give the field the usual bound shape even though it
    /// is read-only.
    /// </summary>
    private void AddReadOnlyField(RenderTreeBuilder builder, int sequence, string label, string name, string value,
        Action<string> setValue, Expression<Func<string>> valueExpression)
    {
        // The region gives this field's frames their own sequence space, so the same numbers can
        // repeat for every field.
        builder.OpenRegion(sequence);
        builder.OpenComponent<Field>(0);
        builder.AddAttribute(1, "Horizontal", true);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(field =>
        {
            field.OpenComponent<FieldLabel>(3);
            field.AddAttribute(4, "ColumnSize", ColumnSize.Is5);
            field.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(6, label)));
            field.CloseComponent();

            field.OpenComponent<FieldBody>(7);
            field.AddAttribute(8, "ColumnSize", ColumnSize.Is7);
            field.AddAttribute(9, "ChildContent", (RenderFragment)(body =>
            {
                body.OpenComponent<TextEdit>(10);
                body.AddAttribute(11, "style", "width: 100%;");
                if (name != null)
                {
                    body.AddAttribute(12, "Name", name);
                }
                body.AddAttribute(13, "ReadOnly", true);
                body.AddAttribute(14, "Text", value);
                body.AddAttribute(15, "TextChanged", EventCallback.Factory.Create(this, setValue));
                body.AddAttribute(16, "TextExpression", valueExpression);
                body.CloseComponent();
            }));
            field.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();
    }

    /// <summary>
    /// Handler for the shared data event, which can fire off the render thread, so rerenders go
    /// through InvokeAsync. Trace: first call sets the counter to 1 and copies nothing; second call
    /// sets it to 2, resets it to 0 and copies every value.
    /// </summary>
    private void onDataUpdate()
    {
        // The rerender is requested on every notification, even ones that copy nothing.
        InvokeAsync(StateHasChanged);
        this.render_counter++;

        if (this.render_counter == 2)
        {
            this.render_counter = 0;

            value_altitude = ClientStatics.ref_net.current_device_gnx_status.altitude;
            value_time = ClientStatics.ref_net.current_device_gnx_status.time;
            value_longitude = ClientStatics.ref_net.current_device_gnx_status.longitude;
            value_latitude = ClientStatics.ref_net.current_device_gnx_status.latitude;
            value_ortho_height = ClientStatics.ref_net.current_device_gnx_status.ortho_height;
            value_geoid_height = ClientStatics.ref_net.current_device_gnx_status.geoid_height;
            value_sat_count = ClientStatics.ref_net.current_device_gnx_status.sats;
            value_speed = ClientStatics.ref_net.current_device_gnx_status.speed;

            // A status of "0" shows "Fixed!"; any other string, including an empty one, shows
            // "Searching...".
            if (ClientStatics.ref_net.current_device_gnx_status.status != "0")
            {
                value_status = "Searching...";
            }
            else
            {
                value_status = "Fixed!";
            }

            // Update map location

            if (isAutoUpdate)
            {
                // The call is not awaited, so copying and the rerender below go ahead without
                // waiting for the script.
                JSRuntime.InvokeVoidAsync("updateMap", value_latitude, value_longitude);
            }

            // A second rerender is needed so the values copied above are shown.
            InvokeAsync(StateHasChanged);
        }
    }


    /// <summary>
    /// Setup waits for the first render so the "map" div already exists when the map script runs.
    /// Because the method is async void, nothing observes its exceptions, so the awaited calls
    /// are caught here: one left unobserved would end the app.
    /// </summary>
    protected override async void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            ClientStatics.shutdownWebsocketNetwork();
            ClientStatics.shutdownWebsocketManagerNetwork();

            // The handler is attached before the awaited connect, so updates that come in once the
            // connection opens already reach onDataUpdate.
            ClientStatics.OnDataUpdatedGNX += onDataUpdate;

            try
            {
                // Both calls share one try, so if the connect throws, initializeMap is skipped
                // too.
                await ClientStatics.connectWebsocketNetwork(DeviceType.GNX);

                // Initialize map
                await JSRuntime.InvokeVoidAsync("initializeMap", 0, 0);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Removing the handler from the static event stops the event from keeping this component alive
    /// and from calling onDataUpdate after the page is gone; Dispose then stops the timer.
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

        // Requests a render as soon as the timer is set up.
        StateHasChanged();
    }

    private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
    {
    }


    /// <summary>
    /// The explicit IDisposable implementation forwards to the public Dispose, so both interfaces
    /// share one cleanup path.
    /// </summary>
    void IDisposable.Dispose()
    {
        Dispose();
    }

    public void Dispose()
    {
        if (main_timer != null)
        {
            // Disabling first stops further Elapsed events before Close releases the timer.
            main_timer.Enabled = false;
            main_timer.Close();
            main_timer = null;
        }
    }
}
