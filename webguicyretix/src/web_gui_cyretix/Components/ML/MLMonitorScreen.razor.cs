/*
 * Shows the anomaly state as a 400-pixel circle whose inline style is red when anomaly_detected is
 * true and green otherwise.
 */
using Microsoft.AspNetCore.Components;

namespace web_gui_cyretix.Components.ML
{
    public partial class MLMonitorScreen : ComponentBase
    {
        [Parameter] public bool anomaly_detected { get; set; }
       private string GetCircleStyle()
        {
            return anomaly_detected
                ? "background-color: #dc3545; width: 400px; height: 400px;" // red
                : "background-color: #76b900; width: 400px; height: 400px;"; // green
        }
    }
}
