namespace web_gui_cyretix.Pages.GUI;

/// <summary>
/// Servo2 streams on the servo socket with DeviceServoStatus's tags 1 to 31, so it is
/// DebugServo without fault_code.
/// </summary>
public class DebugServo2 : DebugServo
{
    protected override string Device => "Servo2";
    protected override bool ShowFaultCode => false;
}
