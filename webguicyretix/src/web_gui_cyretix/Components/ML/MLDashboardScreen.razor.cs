/*
 * Renders a centered welcome panel with three large buttons, and each click raises
 * OnActionSelected with a fixed action key: "data", "train" or "deploy". BuildRenderTree nests a
 * Row, then a Column, then an inner Row, and calls AddActionButton once per option. Each button is
 * emitted inside its own render region, so its internal sequence numbers can restart at 0 without
 * clashing with the caller's numbers. The component holds no state, and the parent that binds the
 * callback decides what each key does.
 */
using Blazorise;
using Blazorise.Icons.FontAwesome;
using Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;


namespace web_gui_cyretix.Components.ML
{
    public class MLDashboardScreen : ComponentBase
    {
           /// <summary>
           /// Receives the action key of the clicked button. If no parent binds it, the click
           /// completes without effect.
           /// </summary>
           [Parameter]
        public EventCallback<string> OnActionSelected { get; set; }

        /// <summary>
        /// Sequence numbers are hard-coded literals because Blazor diffs renders by them, so each
        /// must stay unique within its builder and unchanged between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Row>(0);
            builder.AddAttribute(1, "Class", "justify-content-center align-items-center");
            builder.AddAttribute(2, "Style", "height: 100%;");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<Column>(4);
                row.AddAttribute(5, "ColumnSize", ColumnSize.Is8);
                row.AddAttribute(6, "Class", "text-center");
                row.AddAttribute(7, "ChildContent", (RenderFragment)(column =>
                {
                    column.AddMarkupContent(8, "<h1 class=\"fw-bold mb-4\">Welcome to LansanixAI</h1>");
                    column.AddMarkupContent(9, "<h5 class=\"mb-5\">Please choose one of the three options</h5>");
                    column.OpenComponent<Row>(10);
                    column.AddAttribute(11, "Class", "justify-content-center g-4");
                    column.AddAttribute(12, "ChildContent", (RenderFragment)(options =>
                    {
                        // The three calls share one builder, so each passes its own sequence (13,
                        // 14 or 15) to open a distinct region.
                        AddActionButton(options, 13, "data", FontAwesomeIcons.Database, "Data Acquisition");
                        AddActionButton(options, 14, "train", FontAwesomeIcons.Dumbbell, "Train");
                        AddActionButton(options, 15, "deploy", FontAwesomeIcons.Rocket, "Deploy");
                    }));
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// OpenRegion scopes the inner sequence numbers 0 to 15 to this button, and the click
        /// lambda captures action, so each button reports its own key.
        /// </summary>
        private void AddActionButton(RenderTreeBuilder builder, int sequence, string action, object iconName, string caption)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<Column>(0);
            builder.AddAttribute(1, "ColumnSize", ColumnSize.IsAuto);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<Button>(3);
                column.AddAttribute(4, "Class", "d-flex flex-column align-items-center border border-dark p-4");
                column.AddAttribute(5, "Style", "min-width: 150px;");
                // Passing this as receiver makes the runtime re-render this component after the
                // handler's task completes.
                column.AddAttribute(6, "Clicked", EventCallback.Factory.Create(this, () => OnActionSelected.InvokeAsync(action)));
                column.AddAttribute(7, "ChildContent", (RenderFragment)(button =>
                {
                    button.OpenComponent<Icon>(8);
                    button.AddAttribute(9, "Name", iconName);
                    button.AddAttribute(10, "IconSize", IconSize.Large);
                    button.AddAttribute(11, "Class", "mb-3");
                    button.AddAttribute(12, "Style", "color: #76b900");
                    button.CloseComponent();
                    button.OpenElement(13, "span");
                    button.AddAttribute(14, "style", "color: #76b900");
                    button.AddContent(15, caption);
                    button.CloseElement();
                }));
                column.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
