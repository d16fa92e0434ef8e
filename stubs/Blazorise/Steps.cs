// Stands in for the Blazorise library: a wizard showing the panel of the selected step.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise;

/// <summary>
/// Step headers (Items) above the panel (Content) whose Name is SelectedStep. The page moves between
/// steps itself by setting SelectedStep, so the headers only show where it is and raise nothing.
/// </summary>
public class Steps : BaseComponent
{
    [Parameter] public string SelectedStep { get; set; }
    [Parameter] public EventCallback<string> SelectedStepChanged { get; set; }
    [Parameter] public RenderFragment Items { get; set; }
    [Parameter] public RenderFragment Content { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenElement(b, "div");
        Css.Cascade(b, this, c =>
        {
            c.OpenElement(0, "ul");
            c.AddAttribute(1, "class", "nav nav-pills justify-content-center gap-2 mb-3");
            c.AddContent(2, Items);
            c.CloseElement();
            c.AddContent(3, Content);
        });
        b.CloseElement();
    }
}

public class Step : BaseComponent
{
    [Parameter] public string Name { get; set; }
    [CascadingParameter] Steps Steps { get; set; }
    protected override string Tag => "li";
    protected override string OwnClass => "nav-item";

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenElement(b, Tag);
        b.OpenElement(5, "span");
        b.AddAttribute(6, "class", Steps?.SelectedStep == Name ? "nav-link rounded-pill active" : "nav-link rounded-pill");
        if (ChildContent == null) b.AddContent(7, Name);
        else b.AddContent(8, ChildContent);
        b.CloseElement();
        b.CloseElement();
    }
}

public class StepPanel : BaseComponent
{
    [Parameter] public string Name { get; set; }
    [CascadingParameter] Steps Steps { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (Steps?.SelectedStep == Name)
            base.BuildRenderTree(b);
    }
}
