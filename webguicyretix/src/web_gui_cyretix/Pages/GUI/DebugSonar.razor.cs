/*
 * Shows the live sonar status: on first render it closes any open device and manager sockets,
 * subscribes to the static sonar event before connecting for SONAR so no status is missed, and
 * each update stores the latest status and re-renders through InvokeAsync; disposing unsubscribes.
 */
using System;
using System.Threading.Tasks;
using Common;

namespace web_gui_cyretix.Pages.GUI;

/// <summary>
/// Opened by /initdebug for sonar devices: the live DeviceSonarStatus of the sonar socket.
/// </summary>
public partial class DebugSonar : IAsyncDisposable
{
    private DeviceSonarStatus status = new();

    protected override async void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            ClientStatics.shutdownWebsocketNetwork();
            ClientStatics.shutdownWebsocketManagerNetwork();
            ClientStatics.OnDataUpdatedSonar += onDataUpdate;
            await ClientStatics.connectWebsocketNetwork(DeviceType.SONAR);
        }
    }

    private void onDataUpdate()
    {
        status = ClientStatics.ref_net.current_device_sonar_status;
        InvokeAsync(StateHasChanged);
    }

    public ValueTask DisposeAsync()
    {
        ClientStatics.OnDataUpdatedSonar -= onDataUpdate;
        return ValueTask.CompletedTask;
    }
}
