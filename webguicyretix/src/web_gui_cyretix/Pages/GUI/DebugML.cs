/*
 * Renders a machine-learning control page that shows a placeholder until the backend first reports
 * a non-empty status. After that it shows a sidebar plus one of five screens chosen by
 * activeScreen. After the first render it closes any open websocket connections, subscribes
 * onDataUpdate to ClientStatics.OnDataUpdatedML, connects as an ML device and requests page infos.
 * Each status update copies the shared device status into fields and asks for a rerender. Child
 * screens raise callbacks that build a DeviceMLCommand and send it through
 * ClientStatics.SendFinalML, so a user action is a one-way command whose outcome can only show up
 * through a later status update.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Common;
using ProtoBuf;
using Blazorise;
using Blazorise.Snackbar;
using Common.MLClasses;
using Blazorise.Icons.FontAwesome;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using web_gui_cyretix.Components.ML;

namespace web_gui_cyretix.Pages.GUI;

[Route("/debug_ml")]
public partial class DebugML : ComponentBase, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Status text from the backend. A non-empty value is what sets backend_alive in onDataUpdate.
    /// Local handlers overwrite it with progress text until the next update replaces it.
    /// </summary>
    string value_status = "";
    string modelBackground = "";
    /// <summary>
    /// Key of the screen drawn in the content area. Any value other than dashboard, data, train,
    /// deploy or monitor leaves the content area empty.
    /// </summary>
    string activeScreen = "dashboard";

    string value_status_record = "";
    string value_status_train = "";
    string value_status_deploy = "";
    string value_error = "";
    string value_recording_name = "";
    string value_model_name = "";
    /// <summary>
    /// These captions double as toggle state: sendRecordingInfos, sendTrainingInfos and
    /// sendDeployInfos compare against these exact strings to choose start or stop, so editing the
    /// caption text changes which command gets sent.
    /// </summary>
    string value_record_button = "Start Recording";
    string value_train_button = "Start Training";
    string value_deploy_button = "Deploy Model";

    List<string> availableRecordings = new List<string>();
    List<string> availableModels = new List<string>();
    List<string> availableAnomalyDataModels = new List<string>();
    List<string> availableCleanDataModels = new List<string>();
    List<string> selectedRecordingColumns = new List<string>();

    /// <summary>
    /// Starts false and is only ever set to true, so once a non-empty status arrives the
    /// placeholder is not shown again for the life of the component.
    /// </summary>
    bool backend_alive = false;
    /// <summary>
    /// Toggle for HandleRecording: false means the next call sends start recording, true means stop
    /// recording. It flips when the command is sent, not when the backend confirms it.
    /// </summary>
    bool running_recording = false;
    bool training_finished = false;
    bool deploying_finished = false;
    bool anomaly_detected = false;

    string mode;
    /// <summary>
    /// Reset to the first entry of the matching list on every status update, so a user's choice is
    /// replaced whenever an update arrives with a non-empty list.
    /// </summary>
    string selectedRecording;
    string selectedTrainModel;
    string selectedDeployModel;

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    /// <summary>
    /// sendTrainingInfos awaits ValidateAll on this group and sends nothing when validation fails;
    /// record_validations plays the same role for sendRecordingInfos.
    /// </summary>
    Validations train_validations;

    Validations record_validations;

    /// <summary>
    /// Filled by the reference capture in BuildRenderTree, so it stays null until the full layout
    /// has been rendered at least once.
    /// </summary>
    SnackbarStack snackbarStack;


    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // <PageTitle>Olive GUI</PageTitle>
        builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)((title) => {
            title.AddContent(2, "Olive GUI");
        }
        ));
        builder.CloseComponent();
        // Early return: until a status arrives, only the placeholder is built, so the sidebar, the
        // screens and the snackbar stack do not exist yet.
        if (!backend_alive)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "container-fluid");
            builder.AddAttribute(5, "style", "position: relative");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "d-flex vh-100 justify-content-center align-items-center flex-column");
            builder.OpenComponent<Row>(8);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)((row) => {
                row.OpenComponent<Column>(10);
                row.AddAttribute(11, "ChildContent", (RenderFragment)((column) => {
                    column.AddMarkupContent(12, "<h1 class=\"display-1 fw-bold text-center\">Coming&nbsp;Soon</h1>");
                }
                ));
                row.CloseComponent();
                row.AddMarkupContent(13, "\n                ");
                row.OpenComponent<Column>(14);
                row.AddAttribute(15, "Style", "color:#76b900");
                row.AddAttribute(16, "ChildContent", (RenderFragment)((column) => {
                    column.OpenComponent<Icon>(17);
                    column.AddAttribute(18, "Name", FontAwesomeIcons.Rocket);
                    column.AddAttribute(19, "IconSize", IconSize.x6);
                    column.CloseComponent();
                }
                ));
                row.CloseComponent();
            }
            ));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "d-flex");
        builder.AddAttribute(22, "style", "height: 100vh; overflow: hidden;");
        // <MLSidebar onScreenChange="SetActiveScreen" />
        builder.OpenComponent<MLSidebar>(23);
        // The sidebar and the dashboard both report a screen key through SetActiveScreen. Because
        // the callback is created with this component as receiver, the component rerenders after
        // the handler finishes, and that rerender is what swaps the screen.
        builder.AddAttribute(24, "onScreenChange", EventCallback.Factory.Create<string>(this, SetActiveScreen));
        builder.CloseComponent();
        // <div class="flex-grow-1 p-4" style="overflow-y: auto;">
        builder.AddMarkupContent(25, "\n\n        ");
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "flex-grow-1 p-4");
        builder.AddAttribute(28, "style", "overflow-y: auto;");
        if (activeScreen == "dashboard")
        {
            // <MLDashboardScreen OnActionSelected="SetActiveScreen" />
            builder.OpenComponent<MLDashboardScreen>(29);
            builder.AddAttribute(30, "OnActionSelected", EventCallback.Factory.Create<string>(this, SetActiveScreen));
            builder.CloseComponent();
        }
        else if (activeScreen == "data")
        {
            // <MLDataScreen OnRecordingStarted="HandleRecording"
            //               OnTrainSelected="SetActiveScreen"
            //               value_status="@value_status"
            //               availableRecordings="@availableRecordings"
            //               OnDelete="HandleDelete" />
            builder.OpenComponent<MLDataScreen>(31);
            // The data screen starts and stops recordings through the same callback, and
            // HandleRecording decides which one from running_recording.
            builder.AddAttribute(32, "OnRecordingStarted", EventCallback.Factory.Create<RecordingData>(this, HandleRecording));
            builder.AddAttribute(33, "OnTrainSelected", EventCallback.Factory.Create<string>(this, SetActiveScreen));
            builder.AddAttribute(34, "value_status", value_status);
            builder.AddAttribute(35, "availableRecordings", availableRecordings);
            builder.AddAttribute(36, "OnDelete", EventCallback.Factory.Create<DeleteItems>(this, HandleDelete));
            builder.CloseComponent();
        }
        else if (activeScreen == "train")
        {
            // <MLTrainScreen availableRecordings="@availableRecordings"
            //                OnTrainingStarted="StartTraining"
            //                value_status="@value_status"
            //                DatasetSelected="HandleDatasetSelected"
            //                selectedRecordingColumns="selectedRecordingColumns"
            //                training_finished="training_finished" />
            builder.OpenComponent<MLTrainScreen>(37);
            builder.AddAttribute(38, "availableRecordings", availableRecordings);
            builder.AddAttribute(39, "OnTrainingStarted", EventCallback.Factory.Create<TrainData>(this, StartTraining));
            builder.AddAttribute(40, "value_status", value_status);
            builder.AddAttribute(41, "DatasetSelected", EventCallback.Factory.Create<string>(this, HandleDatasetSelected));
            builder.AddAttribute(42, "selectedRecordingColumns", selectedRecordingColumns);
            builder.AddAttribute(43, "training_finished", training_finished);
            builder.CloseComponent();
        }
        else if (activeScreen == "deploy")
        {
            // <MLDeployScreen value_status="@value_status"
            //                 modelBackground="@modelBackground"
            //                 availableModels="@availableModels"
            //                 OnDeploy="HandleDeploy"
            //                 OnDelete="HandleDelete"
            //                 OnStopModel="HandleStopModel"
            //                 deployingFinished="deploying_finished" />
            builder.OpenComponent<MLDeployScreen>(44);
            builder.AddAttribute(45, "value_status", value_status);
            builder.AddAttribute(46, "modelBackground", modelBackground);
            builder.AddAttribute(47, "availableModels", availableModels);
            // The deploy callback carries a tuple of model name and filter threshold, which
            // HandleDeploy reads by element name.
            builder.AddAttribute(48, "OnDeploy", EventCallback.Factory.Create<(string, double)>(this, HandleDeploy));
            builder.AddAttribute(49, "OnDelete", EventCallback.Factory.Create<DeleteItems>(this, HandleDelete));
            builder.AddAttribute(50, "OnStopModel", EventCallback.Factory.Create(this, HandleStopModel));
            builder.AddAttribute(51, "deployingFinished", deploying_finished);
            builder.CloseComponent();
        }
        else if (activeScreen == "monitor")
        {
            // <MLMonitorScreen anomaly_detected="@anomaly_detected" />
            builder.OpenComponent<MLMonitorScreen>(52);
            builder.AddAttribute(53, "anomaly_detected", anomaly_detected);
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.AddMarkupContent(54, "\n\n        ");
        // <SnackbarStack @ref="snackbarStack" Location="SnackbarStackLocation.End" />
        builder.OpenComponent<SnackbarStack>(55);
        builder.AddAttribute(56, "Location", SnackbarStackLocation.End);
        // Stores the rendered SnackbarStack instance in snackbarStack on each render of this
        // subtree.
        builder.AddComponentReferenceCapture(57, (component) => {
            snackbarStack = (SnackbarStack)component;
        }
        );
        builder.CloseComponent();
        builder.CloseElement();
    }
    protected override void OnInitialized()
    {
        base.OnInitialized();
    }

    /// <summary>
    /// Runs on each ML data event raised by ClientStatics, possibly outside the renderer's context,
    /// which is why the rerender goes through InvokeAsync. Every list is replaced by a new ToList
    /// copy of the shared status collections rather than being updated in place.
    /// </summary>
    private async void onDataUpdate()
    {
        value_status = ClientStatics.ref_net.current_device_ml_status.status;
        // Example: an empty status keeps the placeholder, and the first update with any text, such
        // as "idle", switches to the full layout permanently.
        if (value_status != "")
        {
            backend_alive = true;
        }
        training_finished = ClientStatics.ref_net.current_device_ml_status.training_finished;
        deploying_finished = ClientStatics.ref_net.current_device_ml_status.deploying_finished;
        value_error = ClientStatics.ref_net.current_device_ml_status.error;
        availableRecordings = ClientStatics.ref_net.current_device_ml_status.available_recordings
            .ToList();
        availableModels = ClientStatics.ref_net.current_device_ml_status.available_models
            .ToList();
        availableAnomalyDataModels = ClientStatics.ref_net.current_device_ml_status.anomaly_data_models
            .ToList();
        availableCleanDataModels = ClientStatics.ref_net.current_device_ml_status.clean_data_models
            .ToList();
        modelBackground = ClientStatics.ref_net.current_device_ml_status.model_background;
        anomaly_detected = ClientStatics.ref_net.current_device_ml_status.anomaly_detected;
        selectedRecordingColumns = ClientStatics.ref_net.current_device_ml_status.used_recording_topics
            .ToList();

        // Select the first available recording and models
        if (availableRecordings.Count > 0)
        {
            selectedRecording = availableRecordings[0];
        }


        if (availableCleanDataModels.Count > 0)
        {
            selectedTrainModel = availableCleanDataModels[0];
        }

        if (availableModels.Count > 0)
        {
            selectedDeployModel = availableModels[0];
        }

        // Any non-empty list has already reset selectedRecording to its first entry. So this
        // clears it only when the list is empty and an earlier selection is still held.
        if (selectedRecording != null && availableRecordings.Contains(selectedRecording) == false)
        {
            selectedRecording = null;
        }


        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// On the first render only, the steps run in a fixed order. Existing connections are shut down
    /// first. The handler is subscribed before connecting so updates raised once connected reach
    /// it. The page_infos request is sent last, after the connection is awaited.
    /// </summary>
    protected override async void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            ClientStatics.shutdownWebsocketNetwork();
            ClientStatics.shutdownWebsocketManagerNetwork();
            ClientStatics.OnDataUpdatedML += onDataUpdate;
            await ClientStatics.connectWebsocketNetwork(DeviceType.ML);
            sendCommand("page_infos");
        }
    }

    /// <summary>
    /// Removes the handler from the static event so the shared event no longer references this
    /// component or calls it after the page is left.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        ClientStatics.OnDataUpdatedML -= onDataUpdate;
    }


    protected override async Task OnInitializedAsync()
    {
        StateHasChanged();
    }

    /// <summary>
    /// Does nothing; the event unsubscription is done only in DisposeAsync.
    /// </summary>
    void IDisposable.Dispose()
    {
    }

    /// <summary>
    /// Stores the key without checking it; BuildRenderTree decides what an unknown key shows.
    /// </summary>
    private Task SetActiveScreen(string screen)
    {
        activeScreen = screen;
        return Task.CompletedTask;
    }




    /// <summary>
    /// Only the start branch carries the recording name and topics. The stop command is sent with
    /// neither, and the status text is set only when starting.
    /// </summary>
    private Task HandleRecording(RecordingData data)
    {
        DeviceMLCommand ml_command = new DeviceMLCommand();
        if (!running_recording)
        {
            value_status = "Starting the recording...";
            ml_command.recording_name = data.RecordingName;
            ml_command.recording_topics = data.Topics;
            ml_command.command = "start recording";
            running_recording = true;
        }
        else
        {
            ml_command.command = "stop recording";
            running_recording = false;
        }
        ClientStatics.SendFinalML(ml_command);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Sends the selected dataset name to the backend and changes no local state. Any result has to
    /// come back through onDataUpdate.
    /// </summary>
    private Task HandleDatasetSelected(string dataset)
    {
        var ml_command = new DeviceMLCommand
        {
            command = "get dataset info",
            dataset_name = dataset
        };
        ClientStatics.SendFinalML(ml_command);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The chosen dataset travels in recording_name. Every other training setting is copied field
    /// by field from TrainData into the command.
    /// </summary>
    private Task StartTraining(TrainData data)
    {
        value_status = "Start Training...";
        var ml_command = new DeviceMLCommand
        {
            command = "start training",
            model_name = data.ModelName,
            model_type = data.ModelType,
            use_case = data.UseCase,
            recording_name = data.DatasetName,
            contanimation_value = data.ContanimationValue,
            train_data_selection = data.DataSelection
        };

        ClientStatics.SendFinalML(ml_command);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Starts deployment of the named model with the given threshold. Unlike sendDeployInfos, it
    /// does not touch value_deploy_button.
    /// </summary>
    private Task HandleDeploy((string selectedDeployModel, double filteringThreshold) args)
    {
        var ml_command = new DeviceMLCommand
        {
            command = "start deploy",
            deploy_model = args.selectedDeployModel,
            filter_threshold = args.filteringThreshold
        };
        ClientStatics.SendFinalML(ml_command);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The category string selects the command. For a category other than models or recordings,
    /// neither branch runs and a command with no command text and no items is sent.
    /// </summary>
    private Task HandleDelete(DeleteItems deleteItems)
    {
        // Handle deletion of models or recordings
        var ml_command = new DeviceMLCommand();
        if (deleteItems.Category == "models")
        {
            ml_command.command = "delete models";
            ml_command.to_delete = deleteItems.ToDelete;
        }
        else if (deleteItems.Category == "recordings")
        {
            ml_command.command = "delete recordings";
            ml_command.to_delete = deleteItems.ToDelete;
        }
        ClientStatics.SendFinalML(ml_command);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Stopping goes through sendCommand, so the command carries only its command text and no model
    /// name.
    /// </summary>
    private Task HandleStopModel()
    {
        sendCommand("stop deploy");
        return Task.CompletedTask;
    }


    /// <summary>
    /// Wraps a bare command word in a DeviceMLCommand with no other fields set, as used for
    /// page_infos and stop deploy.
    /// </summary>
    public void sendCommand(string message)
    {

        var ml_command = new DeviceMLCommand
        {
            command = message
        };

        ClientStatics.SendFinalML(ml_command);

    }

    /// <summary>
    /// The recording name is taken from value_recording_name. The caption is flipped only when
    /// validation passes and the command is sent, so a failed validation leaves the toggle state
    /// unchanged.
    /// </summary>
    public async void sendRecordingInfos()
    {
        mode = "record";
        DeviceMLCommand ml_command = new DeviceMLCommand();
        ml_command.recording_name = value_recording_name;
        if (await record_validations.ValidateAll())
        {

            if (value_record_button == "Start Recording")
            {
                ml_command.command = "start recording";
                value_record_button = "Stop Recording";
            }
            else
            {
                ml_command.command = "stop recording";
                value_record_button = "Start Recording";
            }

            ClientStatics.SendFinalML(ml_command);
        }
    }

    /// <summary>
    /// model_type takes selectedTrainModel, which onDataUpdate sets to the first clean-data model,
    /// and data takes selectedRecording, which may be null when no recordings exist.
    /// </summary>
    public async void sendTrainingInfos()
    {
        mode = "train";
        DeviceMLCommand ml_command = new DeviceMLCommand();
        ml_command.model_name = value_model_name;
        ml_command.model_type = selectedTrainModel;
        ml_command.data = selectedRecording;
        if (await train_validations.ValidateAll())
        {

            if (value_train_button == "Start Training")
            {
                ml_command.command = "start training";
                value_train_button = "Stop Training";
            }
            else
            {
                ml_command.command = "stop training";
                value_train_button = "Start Training";
            }

            ClientStatics.SendFinalML(ml_command);
        }
    }

    /// <summary>
    /// Unlike the record and train variants, this runs no validation. It toggles purely on the
    /// caption, sending selectedDeployModel on both start and stop.
    /// </summary>
    public void sendDeployInfos()
    {
        mode = "deploy";
        DeviceMLCommand ml_command = new DeviceMLCommand();
        ml_command.deploy_model = selectedDeployModel;

        if (value_deploy_button == "Deploy Model")
        {
            ml_command.command = "start deploy";
            value_deploy_button = "Stop Deploying Model";
        }
        else
        {
            ml_command.command = "stop deploy";
            value_deploy_button = "Deploy Model";
        }

        ClientStatics.SendFinalML(ml_command);

    }
}
