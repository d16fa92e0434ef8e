// Stands in for the Blazorise library: content that plays an animation as it appears
// (keyframes in wwwroot/blazorise.css).
using Microsoft.AspNetCore.Components;

namespace Blazorise.Animate;

public interface IAnimation
{
    /// <summary>The keyframes' name in blazorise.css.</summary>
    string Name { get; }
}

public static class Animations
{
    public static IAnimation FadeIn { get; } = new Animation("blazorise-fade-in");

    sealed record Animation(string Name) : IAnimation;
}

public class Animate : BaseComponent
{
    [Parameter] public IAnimation Animation { get; set; }
    protected override string OwnStyle => Animation == null ? null : $"animation: {Animation.Name} 0.5s ease both;";
}
