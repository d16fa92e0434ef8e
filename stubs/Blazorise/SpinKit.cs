// Stands in for the Blazorise library: a loading spinner made of Bootstrap spinners.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise.SpinKit;

public enum SpinKitType { Wave }

/// <summary>Five dots of Color growing one after another, in a row Size (a CSS length) wide.</summary>
public class SpinKit : BaseComponent
{
    [Parameter] public SpinKitType Type { get; set; }
    [Parameter] public string Color { get; set; }
    [Parameter] public string Size { get; set; } = "1.5rem";
    protected override string OwnClass => "d-inline-flex align-items-center gap-1";
    protected override string OwnStyle => $"color: {Color};";

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenElement(b, "div");
        b.AddAttribute(5, "role", "status");
        for (var i = 0; i < 5; i++)
        {
            b.OpenElement(6, "span");
            b.AddAttribute(7, "class", "spinner-grow");
            b.AddAttribute(8, "style", $"width: calc({Size} / 5); height: calc({Size} / 5); animation-delay: {i * 150}ms;");
            b.CloseElement();
        }
        b.CloseElement();
    }
}
