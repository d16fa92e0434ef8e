/*
 * Runs a five-step wizard and a selectable list of recordings, and passes requests to the parent
 * through callbacks. Each parameter update rebuilds the list from availableRecordings. Deletion
 * sends the selected names. Step changes keep selectedStepValue as the string form of
 * selectedStep. Recording requests carry the sensor-topic flags and the recording name.
 */
using Blazorise;
using Blazorise.Icons.FontAwesome;
using Common.MLClasses;
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace web_gui_cyretix.Components.ML
{
    public partial class MLDataScreen : ComponentBase
    {
        /// <summary>
        /// Invoked on every press of the record button, for both starting and stopping, because
        /// startRecording does not branch on the current label.
        /// </summary>
        [Parameter] public EventCallback<RecordingData> OnRecordingStarted { get; set; }

        [Parameter] public EventCallback<string> OnTrainSelected { get; set; }

        [Parameter] public List<string> availableRecordings { get; set; } = new List<string> ();

        [Parameter] public EventCallback<DeleteItems> OnDelete { get; set; }

        [Parameter] public string value_status { get; set; }
        private string selected_action = "overview";
        bool recordButtonPressed = false;
        private string button_value = "Start Recording";
        private string sensorMode = "mpu";
        private string value_recording_name = "";

        private int selectedStep = 1;
        private string selectedStepValue = "1";
        private bool prevButtonDisabled = true;
        private const int lastStep = 5;
        bool ahrs = false;
        bool mpu = false;
        bool gyro = false;
        bool acc = false;
        bool mag = false;
        bool ori = false;
        private bool nextButtonDisabled = false;

        Validations record_validations;

        private bool IsFirstStep => selectedStep == 1;
        private bool IsLastStep => selectedStep == lastStep;

        public List<RecordingItem> recordings = new List<RecordingItem>();
        private int SelectedCount => recordings.Count(m => m.IsSelected);
        private bool CanDelete => SelectedCount > 0;

        private bool AnySelected => recordings.Any(m => m.IsSelected);

        /// <summary>
        /// New items replace the old ones each time the parent supplies parameters, so any earlier
        /// selection state is lost.
        /// </summary>
        protected override void OnParametersSet()
        {
            recordings = availableRecordings
                .Select(name => new RecordingItem { Name = name })
                .ToList();
        }

        private async Task HandleDelete()
        {
            // With nothing selected, ToDelete is an empty list and the callback still fires.
            var selectedItems = recordings
                .Where(m => m.IsSelected)
                .Select(m => m.Name)
                .ToList();

            DeleteItems items = new DeleteItems()
            {
                Category = "recordings",
                ToDelete = selectedItems
            };
            await OnDelete.InvokeAsync(items);
        }

        /// <summary>
        /// Step 3 advances only when every validation passes, and leaving step 4 clears
        /// recordButtonPressed. For example, a valid step 3 moves to step 4 with selectedStepValue
        /// "4". At step 5 the method returns at once.
        /// </summary>
        private async void GoToNext()
        {
            if (IsLastStep)
                return;

            if(selectedStep == 3)
            {
                var isValid = await record_validations.ValidateAll();
                if (!isValid)
                    return;
            } else if(selectedStep == 4)
            {
                recordButtonPressed = false;
            }

            selectedStep++; 
            selectedStepValue = selectedStep.ToString();
            // The validation above may have finished after the click's own render.
            StateHasChanged();
        }

        private void GoToPrevious()
        {
            if (IsFirstStep)
                return;

            // Leaving step 4 backwards clears the record flag, the same as leaving it forwards.
            if (selectedStep == 4)
            {
                recordButtonPressed = false;
            }

            selectedStep--;
            selectedStepValue = selectedStep.ToString();
        }

        private async Task startRecording()
        {
            recordButtonPressed = true;
            // The label alternates on each call: the first call shows "Stop Recording" and the
            // second shows "Start Recording". recordButtonPressed is set true both times.
            button_value = (button_value == "Stop Recording") ? "Start Recording" : "Stop Recording";

            // Any sensorMode other than "mpu" or "ahrs" leaves both flags at their previous
            // values.
            if(sensorMode =="mpu")
            {
                mpu = true;
                ahrs = false;
            } else if(sensorMode == "ahrs")
            {
                mpu = false;
                ahrs = true;
            }

            // The other four flags are sent with whatever values they currently hold.
            Dictionary<string, bool> topicDict = new Dictionary<string, bool>()
            {
                { "ahrs", ahrs },
                { "mpu", mpu },
                { "gyro", gyro },
                { "acc", acc },
                { "mag", mag },
                { "ori", ori }
            };

            RecordingData recordingCommand = new RecordingData()
            {
                Topics = topicDict,
                RecordingName = value_recording_name
            };
            await OnRecordingStarted.InvokeAsync(recordingCommand);
        }
    }
}
