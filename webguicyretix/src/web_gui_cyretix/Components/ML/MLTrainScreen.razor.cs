/*
 * Builds a training-setup screen. A chosen recording is reported to the parent, which sends back
 * that recording's column groups; a set of sensor checkboxes is shown for each group present. A
 * two-stage modal first picks a use case and then a model type from card lists. Once both are
 * picked, a configuration card collects a contamination value and a model name. The train button
 * validates them and raises a callback whose payload carries every sensor flag, and
 * OnParametersSet clears the flags of groups missing from the parent's column list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Blazorise;
using Blazorise.Animate;
using Blazorise.Icons.FontAwesome;
using Common.MLClasses;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace web_gui_cyretix.Components.ML
{
    /// <summary>
    /// Holds all selection state in private fields. Every event handler changes these fields, and
    /// the next render reads them back to choose which panels, cards and fields appear.
    /// </summary>
    public class MLTrainScreen : ComponentBase
    {
        /// <summary>
        /// Each entry becomes one option in the dataset select. The options follow a leading blank
        /// option, so an empty list still renders a select with only the blank entry.
        /// </summary>
        [Parameter]
        public List<string> availableRecordings { get; set; } = new List<string>();
        /// <summary>
        /// Only the entries "gyro", "acc", "mag" and "ori" are checked, with Contains; any other
        /// entry is ignored. OnParametersSet compares this list with _prevColumns to decide when to
        /// clear sensor flags.
        /// </summary>
        [Parameter]
        public List<string> selectedRecordingColumns { get; set; } = new List<string>();

        /// <summary>
        /// Raised only from startTraining, after the model name passes ValidateAll, the
        /// contamination text is non-empty and the last contamination check did not fail.
        /// </summary>
        [Parameter]
        public EventCallback<TrainData> OnTrainingStarted { get; set; }
        /// <summary>
        /// Receives the recording name exactly as the select reports it, including an empty string
        /// when the blank option is chosen.
        /// </summary>
        [Parameter]
        public EventCallback<string> DatasetSelected { get; set; }

        /// <summary>
        /// Shown in a read-only text box under the train button, but only once trainButtonPressed
        /// is true.
        /// </summary>
        [Parameter]
        public string value_status { get; set; }
        /// <summary>
        /// While true, the train button is disabled. startTraining sets it to false locally, but
        /// the next parameter set from the parent replaces that value.
        /// </summary>
        [Parameter] 
        public bool training_finished { get; set; }

        /// <summary>
        /// Filled by the component reference capture while the parameters panel renders, so it is
        /// set only after a model type has been chosen. It wraps only the model-name field, so
        /// ValidateAll checks that field alone; the contamination field is checked separately
        /// through digidValError.
        /// </summary>
        private Validations train_validations;

        /// <summary>
        /// While null or empty, the column checkboxes are hidden, the plus button is disabled and
        /// grey, and the right column shows the dotted placeholder.
        /// </summary>
        private string selectedRecording;
        /// <summary>
        /// Text shown after the dumbbell icon on the train button.
        /// </summary>
        private string valueTrainButton = "Start Training";

        /// <summary>
        /// Each sensor group has a header flag plus one flag per axis. Every checkbox binds only
        /// its own field, so clearing the header does not clear the axes. All flags start true and
        /// are sent unchanged in the training payload.
        /// </summary>
        private bool gyro = true;
        private bool gyro_x = true;
        private bool gyro_y = true;
        private bool gyro_z = true;

        /// <summary>
        /// Accelerometer flags follow the same rules as the gyroscope flags: they start true and
        /// are cleared together when "acc" is missing from the column list.
        /// </summary>
        private bool acc = true;
        private bool acc_x = true;
        private bool acc_y = true;
        private bool acc_z = true;

        /// <summary>
        /// Magnetometer flags, cleared together by OnParametersSet when "mag" is missing from the
        /// column list.
        /// </summary>
        private bool mag = true;
        private bool mag_x = true;
        private bool mag_y = true;
        private bool mag_z = true;

        /// <summary>
        /// Orientation is the only group with a fourth component, so it has five flags where the
        /// other groups have four.
        /// </summary>
        private bool ori = true;
        private bool ori_x = true;
        private bool ori_y = true;
        private bool ori_z = true;
        private bool ori_w = true;

        /// <summary>
        /// selectedModel holds the title of the first-stage card (the use case). selectedModelType
        /// holds the second-stage title; it is reset to empty whenever a new use case is picked.
        /// </summary>
        private string selectedModel = "";
        private string selectedModelType = "";

        /// <summary>
        /// Raw text from the contamination box. It is converted to a number only in startTraining,
        /// with double.Parse.
        /// </summary>
        private string contanimationValue;
        /// <summary>
        /// Set on the first accepted training start; the shown code never resets it. Once set, the
        /// status box stays visible.
        /// </summary>
        private bool trainButtonPressed = false;

        /// <summary>
        /// When false, the modal body lists SecondaryCards and its header names the chosen use
        /// case.
        /// </summary>
        private bool showInitialCards = true; // Control for initial vs. secondary view
        /// <summary>
        /// Starts empty, so the first non-empty column list always counts as a change and triggers
        /// the flag reset in OnParametersSet.
        /// </summary>
        private IReadOnlyList<string> _prevColumns = Array.Empty<string>();

        private Modal modalRef;

        // Animation settings for modal switching
        private IAnimation FadeBodyAnimation = Animations.FadeIn;
        private IAnimation FadeHeaderAnimation = Animations.FadeIn;



        /// <summary>
        /// Each title must match a key of SecondaryCardMap exactly; a title with no match leads to
        /// the single fallback card in HandleCardClick.
        /// </summary>
        private List<CardModel> InitialCards = new()
        {
            new CardModel("Anomaly Detection", "Anomaly detection is the process of identifying data points or patterns that deviate significantly from the norm within a dataset." +
                                    "There are two differnt approaches how to detect anomaly:" +
                                    "With normal data and with anomaly data"),
            new CardModel("Pattern Detection", "Pattern detection is the process of identifying data points or patterns that deviate significantly from the norm within a dataset.")
        };

        /// <summary>
        /// Keyed by first-stage title. HandleCardClick assigns the found list itself to
        /// SecondaryCards rather than a copy.
        /// </summary>
        private Dictionary<string, List<CardModel>> SecondaryCardMap = new()
        {
            ["Anomaly Detection"] = new()
            {
                new CardModel("PCA", "PCA reduces dimensionality by projecting data onto eigenvectors with the highest variance." +
                                                    "Outliers are more visible along low-variance directions. Their anomaly score is based on distance to the low-variance hyperplane."),
                new CardModel("IForest", "Isolation Forest detects anomalies by randomly splitting features to isolate points in a tree." +
                                                    "Anomalies are isolated with shorter paths. Averaged path lengths across trees reveal outliers.")
            },
            ["Pattern Detection"] = new()
            {
                new CardModel("Classifier", "Classifier..."),
                new CardModel("Lorem ", "Lorem")
            }
        };

        /// <summary>
        /// Empty until a first-stage card has been clicked. EditSecondary can reach the second
        /// stage only after selectedModel is set, and HandleCardClick fills this list in the same
        /// step that sets it.
        /// </summary>
        private List<CardModel> SecondaryCards = new();


        /// <summary>
        /// Emits the whole screen: a title row, a row with the dataset card and the training
        /// column, and the selection modal. The integer passed to each builder call is a fixed
        /// sequence number that the renderer uses to match frames between renders, so each call
        /// site must keep its own constant number, also inside branches and loops.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Row>(0);
            __builder.AddAttribute(1, "Class", "justify-content-center align-items-center");
            __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<Column>(3);
                __builder2.AddAttribute(4, "Class", "text-center");
                __builder2.AddAttribute(5, "ColumnSize", ColumnSize.Is12);
                __builder2.AddAttribute(6, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.AddMarkupContent(7, "<h1 class=\" mt-4 fw-bold\"> Train </h1>");
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(8, " \n\n");

            // The main row splits into two half-width columns: dataset selection on the left and,
            // on the right, either the placeholder or the configuration card.
            __builder.OpenComponent<Row>(9);
            __builder.AddAttribute(10, "Class", "justify-content-center align-items-center");
            __builder.AddAttribute(11, "Style", "height: 90%;");
            __builder.AddAttribute(12, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<Column>(13);
                __builder2.AddAttribute(14, "ColumnSize", ColumnSize.Is6);
                __builder2.AddAttribute(15, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<Card>(16);
                    __builder3.AddAttribute(17, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenComponent<CardHeader>(18);
                        __builder4.AddAttribute(19, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                            __builder5.AddMarkupContent(20, "\n                Dataset\n            ");
                        }));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(21, "\n            ");
                        __builder4.OpenComponent<CardBody>(22);
                        __builder4.AddAttribute(23, "Class", "mx-auto text-center");
                        __builder4.AddAttribute(24, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                            __builder5.OpenComponent<Row>(25);
                            __builder5.AddAttribute(26, "ChildContent", (RenderFragment)(__builder6 =>
                            {
                                __builder6.AddMarkupContent(27, "<h5 class=\"fw-bold mb-4\">Select Dataset</h5>\n                    ");
                                __builder6.OpenComponent<Tooltip>(28);
                                __builder6.AddAttribute(29, "Text", "Available recordings");
                                __builder6.AddAttribute(30, "ChildContent", (RenderFragment)(__builder7 =>
                                {
                                    __builder7.OpenComponent<Select<string>>(31);
                                    // A change of the selected value runs OnRecordingChanged,
                                    // which stores the name and notifies the parent.
                                    __builder7.AddAttribute(32, "SelectedValueChanged", EventCallback.Factory.Create<string>(this, OnRecordingChanged));
                                    __builder7.AddAttribute(33, "Style", "width:100%");
                                    __builder7.AddAttribute(34, "ChildContent", (RenderFragment)(__builder8 =>
                                    {
                                        // A blank option with value "" is listed first, so no
                                        // recording counts as selected until the user picks one.
                                        __builder8.OpenComponent<SelectItem<string>>(35);
                                        __builder8.AddAttribute(36, "Value", "");
                                        __builder8.CloseComponent();
                                        // The same sequence numbers are reused on each pass and
                                        // there is no key, so option frames are matched by
                                        // position when the list changes.
                                        foreach (string msg in availableRecordings)
                                        {
                                            __builder8.OpenComponent<SelectItem<string>>(37);
                                            __builder8.AddAttribute(38, "Value", msg);
                                            __builder8.AddAttribute(39, "ChildContent", (RenderFragment)(__builder9 =>
                                            {
                                                __builder9.AddContent(40, msg);
                                            }));
                                            __builder8.CloseComponent();
                                        }
                                    }));
                                    __builder7.CloseComponent();
                                }));
                                __builder6.CloseComponent();
                            }));
                            __builder5.CloseComponent();

                            // The column prompt and checkboxes appear only after a recording has
                            // been chosen, and then only for the groups the parent reported.
                            if (!string.IsNullOrEmpty(selectedRecording))
                            {
                                __builder5.OpenComponent<Row>(41);
                                __builder5.AddAttribute(42, "ChildContent", (RenderFragment)(__builder6 =>
                                {
                                    __builder6.AddMarkupContent(43, "<p class=\"fw-bold mb-4 mt-4\">Which columns of your data do you want to use </p>\n                        ");
                                    __builder6.OpenComponent<Div>(44);
                                    __builder6.AddAttribute(45, "Class", "d-flex justify-content-center gap-4");
                                    __builder6.AddAttribute(46, "ChildContent", (RenderFragment)(__builder7 =>
                                    {
                                        // Example: if the parent sends ["gyro", "acc"], only the
                                        // gyroscope and accelerometer groups appear, and
                                        // OnParametersSet has already set the mag and ori flags to
                                        // false.
                                        if (selectedRecordingColumns.Contains("gyro"))
                                        {
                                            // Each group uses its own sequence number (47, 77,
                                            // 107, 137), so showing or hiding one group does not
                                            // shift how the others are matched.
                                            __builder7.AddContent(47, SensorGroup(
                                                SensorCheck(gyro, __value => gyro = __value, () => gyro, "Gyroscope"),
                                                SensorCheck(gyro_x, __value => gyro_x = __value, () => gyro_x, "X"),
                                                SensorCheck(gyro_y, __value => gyro_y = __value, () => gyro_y, "Y"),
                                                SensorCheck(gyro_z, __value => gyro_z = __value, () => gyro_z, "Z")));
                                        }
                                        if (selectedRecordingColumns.Contains("acc"))
                                        {
                                            __builder7.AddContent(77, SensorGroup(
                                                SensorCheck(acc, __value => acc = __value, () => acc, "Accelerometer"),
                                                SensorCheck(acc_x, __value => acc_x = __value, () => acc_x, "X"),
                                                SensorCheck(acc_y, __value => acc_y = __value, () => acc_y, "Y"),
                                                SensorCheck(acc_z, __value => acc_z = __value, () => acc_z, "Z")));
                                        }

                                        if (selectedRecordingColumns.Contains("mag"))
                                        {
                                            __builder7.AddContent(107, SensorGroup(
                                                SensorCheck(mag, __value => mag = __value, () => mag, "Magnetometer"),
                                                SensorCheck(mag_x, __value => mag_x = __value, () => mag_x, "X"),
                                                SensorCheck(mag_y, __value => mag_y = __value, () => mag_y, "Y"),
                                                SensorCheck(mag_z, __value => mag_z = __value, () => mag_z, "Z")));
                                        }

                                        if (selectedRecordingColumns.Contains("ori"))
                                        {
                                            __builder7.AddContent(137, SensorGroup(
                                                SensorCheck(ori, __value => ori = __value, () => ori, "Orientation"),
                                                SensorCheck(ori_x, __value => ori_x = __value, () => ori_x, "X"),
                                                SensorCheck(ori_y, __value => ori_y = __value, () => ori_y, "Y"),
                                                SensorCheck(ori_z, __value => ori_z = __value, () => ori_z, "Z"),
                                                SensorCheck(ori_w, __value => ori_w = __value, () => ori_w, "W")));
                                        }
                                    }));
                                    __builder6.CloseComponent();
                                }));
                                __builder5.CloseComponent();
                            }
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();

                // The placeholder shows when no recording is chosen, or when neither a use case
                // nor a type is chosen. Example: recording set, selectedModel "PCA"-stage not yet
                // reached but "Anomaly Detection" picked, type empty gives false here, so the card
                // shows with only the "1. Model" row.
                if (string.IsNullOrEmpty(selectedRecording) || (string.IsNullOrEmpty(selectedModel) && string.IsNullOrEmpty(selectedModelType)))
                {
                    __builder2.OpenComponent<Column>(174);
                    __builder2.AddAttribute(175, "ColumnSize", ColumnSize.Is6);
                    __builder2.AddAttribute(176, "style", columnStyle);
                    __builder2.AddAttribute(177, "Rounded", "Rounded.Circle");
                    __builder2.AddAttribute(178, "Background", background);
                    __builder2.AddAttribute(179, "TextAlignment", TextAlignment.Center);
                    __builder2.AddAttribute(180, "Class", "d-flex flex-column align-items-center");
                    __builder2.AddAttribute(181, "ChildContent", (RenderFragment)(__builder3 =>
                    {
                        __builder3.OpenComponent<Button>(182);
                        // The plus button is disabled until a recording exists, so the modal can
                        // be opened from here only after a dataset is chosen.
                        __builder3.AddAttribute(183, "Disabled", string.IsNullOrEmpty(selectedRecording));
                        // Opens the modal at whichever stage showInitialCards currently holds,
                        // which is the first stage until a card click changes it.
                        __builder3.AddAttribute(184, "Clicked", EventCallback.Factory.Create(this, ShowModal));
                        __builder3.AddAttribute(185, "ChildContent", (RenderFragment)(__builder4 =>
                        {
                            __builder4.OpenComponent<Icon>(186);
                            __builder4.AddAttribute(187, "Name", IconName.Plus);
                            __builder4.AddAttribute(188, "Style", iconStyle);
                            __builder4.CloseComponent();
                        }));
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(189, "\n\n        ");
                        __builder3.AddMarkupContent(190, "<p class=\"mt-3\">\n            Start Training Configuration\n        </p>");
                    }));
                    __builder2.CloseComponent();
                }
                else
                {
                    __builder2.OpenComponent<Column>(191);
                    __builder2.AddAttribute(192, "ColumnSize", ColumnSize.Is6);
                    __builder2.AddAttribute(193, "ChildContent", (RenderFragment)(__builder3 =>
                    {
                        __builder3.OpenComponent<Card>(194);
                        __builder3.AddAttribute(195, "ChildContent", (RenderFragment)(__builder4 =>
                        {
                            __builder4.OpenComponent<CardHeader>(196);
                            __builder4.AddAttribute(197, "ChildContent", (RenderFragment)(__builder5 =>
                            {
                                __builder5.AddMarkupContent(198, "\n                Training Configuration\n            ");
                            }));
                            __builder4.CloseComponent();
                            __builder4.AddMarkupContent(199, "\n            ");
                            __builder4.OpenComponent<CardBody>(200);
                            __builder4.AddAttribute(201, "Class", "text-center mr-4");
                            __builder4.AddAttribute(202, "ChildContent", (RenderFragment)(__builder5 =>
                            {
                                // Clicking this row runs EditPrimary, which reopens the modal at
                                // the first stage.
                                if (!string.IsNullOrEmpty(selectedModel))
                                {
                                    __builder5.OpenComponent<Div>(203);
                                    __builder5.AddAttribute(204, "Class", "border rounded p-3 mb-3");
                                    __builder5.AddAttribute(205, "Style", "cursor:pointer;");
                                    __builder5.AddAttribute(206, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditPrimary));
                                    __builder5.AddAttribute(207, "ChildContent", SelectionRow("\n                            1. Model\n                        ", selectedModel ?? "Click to select a model"));
                                    __builder5.CloseComponent();
                                }

                                // The parameters, the model-name field and the train button appear
                                // only after a model type is chosen.
                                if (!string.IsNullOrEmpty(selectedModelType))
                                {
                                    __builder5.OpenComponent<Div>(219);
                                    __builder5.AddAttribute(220, "Class", "border rounded p-3");
                                    __builder5.AddAttribute(221, "Style", "cursor:pointer;");
                                    // Clicking this row runs EditSecondary, which reopens the
                                    // modal at the second stage.
                                    __builder5.AddAttribute(222, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditSecondary));
                                    __builder5.AddAttribute(223, "ChildContent", SelectionRow("\n                            2. Model Type\n                        ", selectedModelType ?? "Click to select a model type"));
                                    __builder5.CloseComponent();

                                    __builder5.OpenComponent<Divider>(235);
                                    __builder5.AddAttribute(236, "DividerType", DividerType.TextContent);
                                    __builder5.AddAttribute(237, "Text", "Parameters");
                                    __builder5.CloseComponent();

                                    // This Validation sits outside the Validations group built
                                    // below, so ValidateAll in startTraining does not run it. Its
                                    // outcome reaches startTraining only through digidValError.
                                    __builder5.OpenComponent<Validation>(238);
                                    // ValidateDigitAsync decides success or error for the
                                    // contamination text.
                                    __builder5.AddAttribute(239, "AsyncValidator", new Func<ValidatorEventArgs, CancellationToken, Task>(ValidateDigitAsync));
                                    __builder5.AddAttribute(240, "ChildContent", (RenderFragment)(__builder6 =>
                                    {
                                        __builder6.OpenComponent<Field>(241);
                                        __builder6.AddAttribute(242, "Horizontal", true);
                                        __builder6.AddAttribute(243, "ChildContent", (RenderFragment)(__builder7 =>
                                        {
                                            __builder7.OpenComponent<FieldLabel>(244);
                                            __builder7.AddAttribute(245, "ColumnSize", ColumnSize.Is6);
                                            __builder7.AddAttribute(246, "Class", " align-items-center gap-2");
                                            __builder7.AddAttribute(247, "ChildContent", (RenderFragment)(__builder8 =>
                                            {
                                                __builder8.AddMarkupContent(248, "\n                           Contamination Value:\n\n                           ");
                                                __builder8.OpenComponent<Tooltip>(249);
                                                __builder8.AddAttribute(250, "Text", "How much Anomaly Data is in the Dataset (between 0 - 1 )");
                                                __builder8.AddAttribute(251, "Placement", TooltipPlacement.Left);
                                                __builder8.AddAttribute(252, "ChildContent", (RenderFragment)(__builder9 =>
                                                {
                                                    __builder9.OpenComponent<Button>(253);
                                                    __builder9.AddAttribute(254, "Rounded", "true");
                                                    __builder9.AddAttribute(255, "Outline", true);
                                                    __builder9.AddAttribute(256, "Style", "color: #ffffff  padding: 0; border: none; background: transparent; box-shadow: none;");
                                                    __builder9.AddAttribute(257, "ChildContent", (RenderFragment)(__builder10 =>
                                                    {
                                                        __builder10.OpenComponent<Icon>(258);
                                                        __builder10.AddAttribute(259, "Name", IconName.InfoCircle);
                                                        __builder10.AddAttribute(260, "style", "color: #cbcbcb;");
                                                        __builder10.CloseComponent();
                                                    }));
                                                    __builder9.CloseComponent();
                                                }));
                                                __builder8.CloseComponent();
                                            }));
                                            __builder7.CloseComponent();
                                            __builder7.AddMarkupContent(261, "\n\n                       ");
                                            __builder7.OpenComponent<FieldBody>(262);
                                            __builder7.AddAttribute(263, "ColumnSize", ColumnSize.Is6);
                                            __builder7.AddAttribute(264, "ChildContent", (RenderFragment)(__builder8 =>
                                            {
                                                __builder8.OpenComponent<TextEdit>(265);
                                                __builder8.AddAttribute(266, "Placeholder", "0.001");
                                                __builder8.AddAttribute(267, "Style", "width: 100%;");
                                                __builder8.AddAttribute(268, "Name", "Address1");
                                                __builder8.AddAttribute(269, "Text", contanimationValue);
                                                // Each edit writes the raw text back into
                                                // contanimationValue, so startTraining reads what
                                                // the user last typed.
                                                __builder8.AddAttribute(270, "TextChanged", EventCallback.Factory.Create<string>(this, __value => contanimationValue = __value));
                                                __builder8.AddAttribute(271, "TextExpression", (Expression<Func<string>>)(() => contanimationValue));
                                                // Shown when ValidateDigitAsync marks the field as
                                                // an error, which happens for anything that is not a
                                                // number from 0 to 0.5 inclusive.
                                                __builder8.AddAttribute(272, "Feedback", ErrorFeedback("Enter a value between 0 and 0.5 "));
                                                __builder8.CloseComponent();
                                            }));
                                            __builder7.CloseComponent();
                                        }));
                                        __builder6.CloseComponent();
                                    }));
                                    __builder5.CloseComponent();

                                    __builder5.OpenComponent<Divider>(276);
                                    __builder5.AddAttribute(277, "DividerType", DividerType.TextContent);
                                    __builder5.AddAttribute(278, "Text", "General");
                                    __builder5.CloseComponent();

                                    // In manual mode the model-name rule runs when ValidateAll is
                                    // called, not as the user types.
                                    __builder5.OpenComponent<Validations>(279);
                                    __builder5.AddAttribute(280, "Mode", ValidationMode.Manual);
                                    __builder5.AddAttribute(281, "ChildContent", (RenderFragment)(__builder6 =>
                                    {
                                        __builder6.OpenComponent<Validation>(282);
                                        // Rejects an empty model name; that case makes ValidateAll
                                        // return false in startTraining.
                                        __builder6.AddAttribute(283, "Validator", new Action<ValidatorEventArgs>(ValidationRule.IsNotEmpty));
                                        __builder6.AddAttribute(284, "ChildContent", (RenderFragment)(__builder7 =>
                                        {
                                            __builder7.OpenComponent<Field>(285);
                                            __builder7.AddAttribute(286, "Horizontal", true);
                                            __builder7.AddAttribute(287, "ChildContent", (RenderFragment)(__builder8 =>
                                            {
                                                __builder8.OpenComponent<FieldLabel>(288);
                                                __builder8.AddAttribute(289, "ColumnSize", ColumnSize.Is6);
                                                __builder8.AddAttribute(290, "ChildContent", (RenderFragment)(__builder9 =>
                                                {
                                                    __builder9.AddContent(291, "Model Name:");
                                                }));
                                                __builder8.CloseComponent();
                                                __builder8.AddMarkupContent(292, "\n                        ");
                                                __builder8.OpenComponent<FieldBody>(293);
                                                __builder8.AddAttribute(294, "ColumnSize", ColumnSize.Is6);
                                                __builder8.AddAttribute(295, "ChildContent", (RenderFragment)(__builder9 =>
                                                {
                                                    __builder9.OpenComponent<TextEdit>(296);
                                                    __builder9.AddAttribute(297, "style", "width: 100%;");
                                                    __builder9.AddAttribute(298, "Name", "Address1");
                                                    __builder9.AddAttribute(299, "Text", valueModelName);
                                                    __builder9.AddAttribute(300, "TextChanged", EventCallback.Factory.Create<string>(this, __value => valueModelName = __value));
                                                    __builder9.AddAttribute(301, "TextExpression", (Expression<Func<string>>)(() => valueModelName));
                                                    __builder9.AddAttribute(302, "Feedback", ErrorFeedback("Please add a Model Name"));
                                                    __builder9.CloseComponent();
                                                }));
                                                __builder8.CloseComponent();
                                            }));
                                            __builder7.CloseComponent();
                                        }));
                                        __builder6.CloseComponent();
                                    }));
                                    // The captured reference is assigned on each render of this
                                    // branch and is what startTraining calls ValidateAll on.
                                    __builder5.AddComponentReferenceCapture(306, __value => train_validations = (Validations)__value);
                                    __builder5.CloseComponent();

                                    __builder5.OpenComponent<Divider>(307);
                                    __builder5.CloseComponent();

                                    __builder5.OpenComponent<Button>(308);
                                    __builder5.AddAttribute(309, "class", "button-olive");
                                    __builder5.AddAttribute(310, "Clicked", EventCallback.Factory.Create(this, startTraining));
                                    // Bound to the parent's training_finished parameter.
                                    __builder5.AddAttribute(311, "Disabled", training_finished);
                                    __builder5.AddAttribute(312, "ChildContent", (RenderFragment)(__builder6 =>
                                    {
                                        __builder6.OpenComponent<Icon>(313);
                                        __builder6.AddAttribute(314, "Name", FontAwesomeIcons.Dumbbell);
                                        __builder6.CloseComponent();
                                        __builder6.AddMarkupContent(315, "\n                ");
                                        __builder6.AddContent(316, valueTrainButton);
                                    }));
                                    __builder5.CloseComponent();

                                    // The status box appears only after the first accepted click.
                                    // From then on it shows whatever value_status the parent
                                    // passes in.
                                    if (trainButtonPressed == true)
                                    {
                                        __builder5.OpenComponent<TextEdit>(317);
                                        __builder5.AddAttribute(318, "style", "width: 100%;");
                                        __builder5.AddAttribute(319, "class", "mt-4");
                                        __builder5.AddAttribute(320, "ReadOnly", true);
                                        __builder5.AddAttribute(321, "Text", value_status);
                                        __builder5.AddAttribute(322, "TextChanged", EventCallback.Factory.Create<string>(this, __value => value_status = __value));
                                        __builder5.AddAttribute(323, "TextExpression", (Expression<Func<string>>)(() => value_status));
                                        __builder5.CloseComponent();
                                    }
                                }
                            }));
                            __builder4.CloseComponent();
                        }));
                        __builder3.CloseComponent();
                    }));
                    __builder2.CloseComponent();
                }
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(324, "\n\n");

            // Visibility is bound both ways to isModalVisible: the close button and the backdrop
            // report false through VisibleChanged, and the handlers open or close the modal by
            // setting the field.
            __builder.OpenComponent<Modal>(325);
            __builder.AddAttribute(326, "Size", "ModalSize.ExtraLarge");
            __builder.AddAttribute(327, "Backdrop", "Backdrop.True");
            __builder.AddAttribute(328, "Visible", isModalVisible);
            __builder.AddAttribute(329, "VisibleChanged", EventCallback.Factory.Create<bool>(this, __value => isModalVisible = __value));
            __builder.AddAttribute(330, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<ModalContent>(331);
                __builder2.AddAttribute(332, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<ModalHeader>(333);
                    __builder3.AddAttribute(334, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenComponent<ModalTitle>(335);
                        __builder4.AddAttribute(336, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                            __builder5.OpenComponent<Blazorise.Animate.Animate>(337);
                            __builder5.AddAttribute(338, "Animation", FadeHeaderAnimation);
                            __builder5.AddAttribute(339, "ChildContent", (RenderFragment)(__builder6 =>
                            {
                                // At the second stage the header names the chosen use case, for
                                // example "[Anomaly Detection] Which Model Type do you want to
                                // use?".
                                __builder6.AddContent(340, showInitialCards ? "What do you want to Train?" : "[" + selectedModel + "] Which Model Type do you want to use?");
                            }));
                            __builder5.CloseComponent();
                        }));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(341, "\n            ");
                        __builder4.OpenComponent<CloseButton>(342);
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(343, "\n\n        ");
                    __builder3.OpenComponent<ModalBody>(344);
                    __builder3.AddAttribute(345, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenComponent<Blazorise.Animate.Animate>(346);
                        __builder4.AddAttribute(347, "Animation", FadeBodyAnimation);
                        __builder4.AddAttribute(348, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                            // The same loop renders both stages. showInitialCards alone decides
                            // whether the first-stage list or the list loaded for the chosen use
                            // case is shown.
                            foreach (CardModel card in showInitialCards ? InitialCards : SecondaryCards)
                            {
                                __builder5.OpenComponent<Card>(349);
                                __builder5.AddAttribute(350, "Class", "mb-4 ml_card");
                                // The handler captures the current card; in C# each foreach pass
                                // gets its own variable, so each card passes its own title.
                                __builder5.AddAttribute(351, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleCardClick(card.Title)));
                                __builder5.AddAttribute(352, "ChildContent", (RenderFragment)(__builder6 =>
                                {
                                    __builder6.OpenComponent<CardHeader>(353);
                                    __builder6.AddAttribute(354, "ChildContent", (RenderFragment)(__builder7 =>
                                    {
                                        __builder7.OpenComponent<CardTitle>(355);
                                        __builder7.AddAttribute(356, "ChildContent", (RenderFragment)(__builder8 =>
                                        {
                                            __builder8.AddContent(357, card.Title);
                                        }));
                                        __builder7.CloseComponent();
                                    }));
                                    __builder6.CloseComponent();
                                    __builder6.AddMarkupContent(358, "\n                                ");
                                    __builder6.OpenComponent<CardBody>(359);
                                    __builder6.AddAttribute(360, "style", "font-size: small;");
                                    __builder6.AddAttribute(361, "ChildContent", (RenderFragment)(__builder7 =>
                                    {
                                        __builder7.OpenComponent<CardText>(362);
                                        __builder7.AddAttribute(363, "ChildContent", (RenderFragment)(__builder8 =>
                                        {
                                            __builder8.AddContent(364, card.Description);
                                        }));
                                        __builder7.CloseComponent();
                                    }));
                                    __builder6.CloseComponent();
                                }));
                                __builder5.CloseComponent();
                            }
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Wraps one bound checkbox. The value sets its state, setValue is wrapped as an
        /// EventCallback so this component re-renders after a toggle, and the expression is passed
        /// on for validation binding. Sequence numbers here are local to the fragment, so repeated
        /// use does not collide.
        /// </summary>
        private RenderFragment SensorCheck(bool value, Action<bool> setValue, Expression<Func<bool>> expression, string label) => builder =>
        {
            builder.OpenComponent<Check<bool>>(0);
            builder.AddAttribute(1, "Checked", value);
            builder.AddAttribute(2, "CheckedChanged", EventCallback.Factory.Create<bool>(this, setValue));
            builder.AddAttribute(3, "CheckedExpression", expression);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(labelBuilder =>
            {
                labelBuilder.AddContent(5, label);
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// Stacks the given checkboxes in one column. Callers pass the group header check first,
        /// then the axis checks.
        /// </summary>
        private RenderFragment SensorGroup(params RenderFragment[] checks) => builder =>
        {
            builder.OpenComponent<Div>(0);
            builder.AddAttribute(1, "Class", "d-flex flex-column align-items-center");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(groupBuilder =>
            {
                for (int i = 0; i < checks.Length; i++)
                {
                    // Whitespace goes only between items: four checks give three separators and a
                    // single check gives none.
                    if (i > 0)
                        groupBuilder.AddMarkupContent(3, "\n                                    ");
                    groupBuilder.AddContent(4, checks[i]);
                }
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// The caption is inserted as raw markup, while the text is added as escaped content.
        /// </summary>
        private RenderFragment SelectionRow(string caption, string text) => builder =>
        {
            builder.OpenComponent<Row>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<Column>(2);
                rowBuilder.AddAttribute(3, "md", "3");
                rowBuilder.AddAttribute(4, "Class", "fw-bold");
                rowBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(captionBuilder =>
                {
                    captionBuilder.AddMarkupContent(6, caption);
                }));
                rowBuilder.CloseComponent();
                rowBuilder.AddMarkupContent(7, "\n                        ");
                rowBuilder.OpenComponent<Column>(8);
                rowBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(textBuilder =>
                {
                    textBuilder.AddContent(10, text);
                }));
                rowBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// The message appears only when the enclosing Validation reports an error status.
        /// </summary>
        private RenderFragment ErrorFeedback(string message) => builder =>
        {
            builder.OpenComponent<ValidationError>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(errorBuilder =>
            {
                errorBuilder.AddContent(2, message);
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// Grey while no recording is chosen, green once one is, matching the disabled state of the
        /// plus button.
        /// </summary>
        private string iconStyle => "font-size: 3rem; color:" + (string.IsNullOrEmpty(selectedRecording) ? "#6c757d" : "#76b900") + ";";

        /// <summary>
        /// A dotted border marks the empty placeholder; a solid border appears once a recording
        /// exists.
        /// </summary>
        private string columnStyle => !string.IsNullOrEmpty(selectedRecording) ? "border: 1px solid #ccc;" : "border: 2px dotted #ccc;";

        private Background background => !string.IsNullOrEmpty(selectedRecording) ? Background.White : Background.Light;

        /// <summary>
        /// Clears the flags of any sensor group the parent's column list no longer contains, but
        /// only when the list differs from the last one seen. Nothing here sets flags back to true,
        /// so a group cleared earlier stays unchecked when a later list includes it again.
        /// </summary>
        protected override void OnParametersSet()
        {
            // SequenceEqual is order-sensitive: ["acc", "gyro"] after ["gyro", "acc"] counts as a
            // change and runs the reset again, which only clears groups that are absent.
            if (!_prevColumns.SequenceEqual(selectedRecordingColumns))
            {
                if (!selectedRecordingColumns.Contains("ori"))
                {
                    ori = ori_x = ori_y = ori_z = ori_w = false;
                }

                if (!selectedRecordingColumns.Contains("gyro"))
                {
                    gyro = gyro_x = gyro_y = gyro_z = false;
                }

                if (!selectedRecordingColumns.Contains("mag"))
                {
                    mag = mag_x = mag_y = mag_z = false;
                }

                if (!selectedRecordingColumns.Contains("acc"))
                {
                    acc = acc_x = acc_y = acc_z = false;
                }

                // A copy is stored, so a parent that changes the same list in place and passes it
                // again still produces a detected difference.
                _prevColumns = selectedRecordingColumns.ToList();
            }
        }

        void ShowModal()
        {
            // Opens the modal at whatever stage showInitialCards currently holds.
            isModalVisible = true;
        }
        void HideModal()
        {
            isModalVisible = false;
        }
        /// <summary>
        /// Reopens at the first stage. Picking a use case clears selectedModelType until a type card
        /// of that use case is clicked.
        /// </summary>
        void EditPrimary()
        {
            // selectedModel and SecondaryCards are left as they are, so closing the modal without
            // clicking a card keeps the earlier choices.
            showInitialCards = true;
            isModalVisible = true;
        }
        void EditSecondary()
        {
            // Without a use case there is no second-stage list to show, so the click does nothing.
            if (!string.IsNullOrEmpty(selectedModel))
            {
                showInitialCards = false;
                isModalVisible = true;
            }
        }

        void SelectCard(string model)
        {
            selectedModel = model;
        }

        /// <summary>
        /// Advances the two-stage modal. A click at the first stage stores the use case, clears the
        /// type and loads the matching type cards. A click at the second stage stores the type and
        /// closes the modal. Example: "Anomaly Detection" loads the PCA and IForest cards; clicking
        /// "IForest" then sets selectedModelType and hides the modal.
        /// </summary>
        void HandleCardClick(string title)
        {
            if (showInitialCards)
            {
                // User selected a model from first screen
                showInitialCards = false;
                selectedModel = title;
                // Clearing the type sends the right column back to showing only the model row,
                // until a type of the new use case is clicked.
                selectedModelType = "";

                // Load secondary cards for this model
                if (SecondaryCardMap.TryGetValue(title, out var next))
                    SecondaryCards = next;
                else
                    SecondaryCards = new()
                    {
                        new CardModel("Fallback", "No cards for this selection")
                    };
            }
            else
            {
                // User selected a sub-type; close modal
                isModalVisible = false;
                // With both values set, the next render shows the parameters, the model-name field
                // and the train button.
                selectedModelType = title;
            }
        }

        /// <summary>
        /// Stores the choice and notifies the parent. The parent is expected to send back that
        /// recording's columns, which then pass through OnParametersSet.
        /// </summary>
        private async Task OnRecordingChanged(string dataset)
        {
            // Stored before the parent is notified, so the render after this handler already shows
            // the checkbox area for the new recording.
            selectedRecording = dataset;
            await DatasetSelected.InvokeAsync(dataset);
        }
        /// <summary>
        /// Read by the modal's Visible attribute; set by ShowModal, HideModal, EditPrimary,
        /// EditSecondary, HandleCardClick and the modal's own VisibleChanged.
        /// </summary>
        private bool isModalVisible = false;

        /// <summary>
        /// Starts false and holds the result of the last contamination check. Example: typing "0.7"
        /// sets it true and blocks startTraining until a value from 0 to 0.5 is entered.
        /// </summary>
        private bool digidValError = false;
        /// <summary>
        /// Bound to the model-name field and copied into TrainData.ModelName.
        /// </summary>
        private string valueModelName;

        /// <summary>
        /// Converts the field value to text and parses it with the current culture, the same
        /// culture double.Parse uses in startTraining. "0.001" and "0.5" pass; "0.51", "-0.1" and
        /// non-numeric text fail and set digidValError.
        /// </summary>
        private async Task ValidateDigitAsync(ValidatorEventArgs e, CancellationToken cancellationToken)
        {
            // Stops here when a newer validation has replaced this one, leaving status and
            // digidValError unchanged.
            cancellationToken.ThrowIfCancellationRequested();

            await Task.Delay(new Random().Next(1));

            if (double.TryParse(Convert.ToString(e.Value), out var value) && value >= 0 && value <= 0.5)
            {
                digidValError = false;
                e.Status = ValidationStatus.Success;
            }
            else
            {
                digidValError = true;
                e.Status = ValidationStatus.Error;
            }
        }


        /// <summary>
        /// Builds and sends the training request. ValidateAll runs first, so the model-name error
        /// shows even when the contamination text is missing. The empty check and digidValError
        /// then cover the contamination field, which that group does not include.
        /// </summary>
        private async Task startTraining()
        {
            if (await train_validations.ValidateAll() && !string.IsNullOrEmpty(contanimationValue) && !digidValError)
            {
                // Setting this reveals the status box, which then shows the parent's value_status.
                trainButtonPressed = true;
                training_finished = false;

                // Keys are the group names and the group name plus axis suffix. All seventeen
                // flags are sent, including those of groups that were never shown, which
                // OnParametersSet has set to false.
                Dictionary<string, bool> boolColumns = new()
                {
                    ["gyro"] = gyro,
                    ["gyro_x"] = gyro_x,
                    ["gyro_y"] = gyro_y,
                    ["gyro_z"] = gyro_z,

                    ["acc"] = acc,
                    ["acc_x"] = acc_x,
                    ["acc_y"] = acc_y,
                    ["acc_z"] = acc_z,

                    ["mag"] = mag,
                    ["mag_x"] = mag_x,
                    ["mag_y"] = mag_y,
                    ["mag_z"] = mag_z,

                    ["ori"] = ori,
                    ["ori_x"] = ori_x,
                    ["ori_y"] = ori_y,
                    ["ori_z"] = ori_z,
                    ["ori_w"] = ori_w
                };

                // double.Parse reads the same current-culture text that the validator last
                // accepted.
                TrainData trainData = new ()
                {
                    ModelName = valueModelName,
                    UseCase = selectedModel,
                    ModelType = selectedModelType,
                    ContanimationValue = double.Parse(contanimationValue),
                    DatasetName = selectedRecording,
                    DataSelection = boolColumns
                };

                // Status text reaches the screen later through value_status.
                await OnTrainingStarted.InvokeAsync(trainData);
            }
        }

    }
}
