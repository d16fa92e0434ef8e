/*
 * Lets the user tick stored models, deploy exactly one with a filter threshold from 0 to 1, stop
 * it, or delete the ticked ones, all by raising the parent's callbacks. The models list is rebuilt
 * from availableModels on every parameter pass, and names still present keep their tick. Deploy
 * and stop set local flags. The parent's next parameter pass then shows a snackbar message and
 * resets them. WrapperClass dims the panel and blocks pointer input while modelBackground holds
 * non-blank text.
 */
using Blazorise;
using Blazorise.Icons.FontAwesome;
using Blazorise.SpinKit;
using Blazorise.Snackbar;
using Common.MLClasses;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace web_gui_cyretix.Components.ML
{
    public partial class MLDeployScreen : ComponentBase
    {
        [Parameter] public string? modelBackground { get; set; }

        [Parameter] public List<string> availableModels { get; set; } = new();

        [Parameter] public bool deployingFinished { get; set; }

        [Parameter] public string? value_status { get; set; }

        [Parameter] public EventCallback<(string ModelPath, double FilterThreshold)> OnDeploy { get; set; }

        [Parameter] public EventCallback OnStopModel { get; set; }

        [Parameter] public EventCallback<DeleteItems> OnDelete { get; set; }

        private string filterThreshold = "0.5";

        public string ValueDeployButton = "Deploy";
        public string ValueDeployingButton = "Deploying...";

        public List<ModelItem> models = new();

        private SnackbarStack snackbarStack = null!;

        private bool IsDeploying = false;
        private bool buttonStopPressed = false;
        private bool digidValError = false;

        /// <summary>
        /// Deploying needs exactly one tick, and deleting needs at least one: with two models
        /// ticked, SelectedCount is 2, so deploy is off and delete stays on.
        /// </summary>
        private int SelectedCount => models.Count(m => m.IsSelected);

        private bool CanDeploy => SelectedCount == 1;

        private bool CanDelete => SelectedCount > 0;

        private bool AnySelected => models.Any(m => m.IsSelected);

        private bool IsPanelDisabled =>
            !string.IsNullOrWhiteSpace(modelBackground);

        private string WrapperClass =>
            IsPanelDisabled ? "opacity-50 pointer-events-none" : string.Empty;

        // ---------------- LIFECYCLE ----------------

        protected override void OnParametersSet()
        {
            // Keep UI list in sync with available models; a model still listed keeps its tick
            models = availableModels
                .Select(name => new ModelItem { Name = name, IsSelected = models.Any(m => m.Name == name && m.IsSelected) })
                .ToList();

            // StopModel sets this flag, so the message appears on the following parameter pass.
            // Clearing it makes the message show only once.
            if (buttonStopPressed)
            {
                PushNotification("Stopped Deploying");
                buttonStopPressed = false;
            }

            // The parent reports completion through this parameter. Resetting it here re-enables
            // deploying and keeps the message from repeating until parameters set it true again.
            if (deployingFinished)
            {
                PushNotification(" Model Deployed");
                IsDeploying = false;
                deployingFinished = false;
            }
        }


        // ---------------- SNACKBAR ----------------

        private async Task PushNotification(string message)
        {
            await snackbarStack.PushAsync(message, SnackbarColor.Info, null);
        }

        private async Task HandleDelete()
        {
            var selectedPaths = models
                .Where(m => m.IsSelected)
                .Select(m => m.Name)
                .ToList();

            // The ticked names are sent as the paths to delete under the category "models".
            var deletionItems = new DeleteItems
            {
                Category = "models",
                ToDelete = selectedPaths
            };

            await OnDelete.InvokeAsync(deletionItems);
        }


        private async Task DeployAsync()
        {
            // This blocks a second deploy while one runs, and also blocks a threshold the
            // validator rejected. Passing CanDeploy means exactly one name is ticked, so
            // selectedPaths[0] exists.
            if (IsDeploying || !CanDeploy || digidValError)
                return;

            IsDeploying = true;

            var selectedPaths = models
                .Where(m => m.IsSelected)
                .Select(m => m.Name)
                .ToList();

            // digidValError starts false, so the default "0.5" reaches this parse as 0.5 even if
            // the validator never ran.
            await OnDeploy.InvokeAsync((selectedPaths[0], double.Parse(filterThreshold)));
        }

        private async Task StopModel()
        {
            buttonStopPressed = true;
            // IsDeploying is cleared before the callback, so a new deploy can start straight away.
            IsDeploying = false;
            await OnStopModel.InvokeAsync();
        }

        private async Task ValidateDigitAsync(ValidatorEventArgs e, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await Task.Delay(new Random().Next(1));

            var inputValue = Convert.ToString(e.Value);

            // The range 0 to 1 is inclusive, so "1" passes while "1.2" or text fails. The error
            // flag set here stops DeployAsync.
            if (double.TryParse(inputValue, out double value) && value >= 0 && value <= 1)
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

    }
}
