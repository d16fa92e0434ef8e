using System;
using System.Threading.Tasks;
using Common;

namespace web_gui_cyretix.Pages.GUI;

/// <summary>
/// Opened by /initdebug for servo devices: the live DeviceServoStatus of the servo socket.
/// </summary>
public partial class DebugServo : IAsyncDisposable
{
    protected virtual string Device => "Servo";

    /// <summary>
    /// DebugServo2 turns this off: its status has no fault_code.
    /// </summary>
    protected virtual bool ShowFaultCode => true;

    private DeviceServoStatus status = new();

    protected override async void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            ClientStatics.shutdownWebsocketNetwork();
            ClientStatics.shutdownWebsocketManagerNetwork();
            ClientStatics.OnDataUpdatedServo += onDataUpdate;
            await ClientStatics.connectWebsocketNetwork(DeviceType.SERVO);
        }
    }

    private void onDataUpdate()
    {
        status = ClientStatics.ref_net.current_device_servo_status.DeepCopy();
        InvokeAsync(StateHasChanged);
    }

    public ValueTask DisposeAsync()
    {
        ClientStatics.OnDataUpdatedServo -= onDataUpdate;
        return ValueTask.CompletedTask;
    }
}
