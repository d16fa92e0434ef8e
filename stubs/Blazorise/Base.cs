// Stands in for the Blazorise library: the common base of its components and the fluent and enum
// values the GUI names, mapped to Bootstrap 5 classes.
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise;

/// <summary>
/// Renders one element (Tag) with the component's own classes plus Class, Margin, Display,
/// Background and TextAlignment, the Style, and every attribute no parameter takes.
/// </summary>
public abstract class BaseComponent : ComponentBase
{
    [Parameter] public string Class { get; set; }
    [Parameter] public string Style { get; set; }
    [Parameter] public IFluentSpacing Margin { get; set; }
    [Parameter] public Display? Display { get; set; }
    [Parameter] public Background? Background { get; set; }
    [Parameter] public TextAlignment? TextAlignment { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

    protected virtual string Tag => "div";
    protected virtual string OwnClass => null;
    protected virtual string OwnStyle => null;

    protected string ClassNames => Css.Join(OwnClass, Margin?.Class,
        Display is { } d ? "d-" + Css.Kebab(d) : null, Background is { } b ? "bg-" + Css.Kebab(b) : null,
        TextAlignment is { } t ? "text-" + Css.Kebab(t) : null, Class);

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenElement(b, Tag);
        b.AddContent(5, ChildContent);
        b.CloseElement();
    }

    /// <summary>Opens the element with the unmatched attributes, the class string and the style.</summary>
    protected void OpenElement(RenderTreeBuilder b, string tag)
    {
        b.OpenElement(0, tag);
        b.AddMultipleAttributes(1, Attributes);
        b.AddAttribute(2, "class", ClassNames);
        b.AddAttribute(3, "style", OwnStyle == null ? Style : OwnStyle + Style);
    }
}

static class Css
{
    public static string Join(params string[] parts)
    {
        var s = string.Join(" ", parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()));
        return s.Length == 0 ? null : s;
    }

    /// <summary>InlineBlock gives "inline-block", Success gives "success".</summary>
    public static string Kebab(Enum e) => Regex.Replace(e.ToString(), "(?<=[a-z0-9])([A-Z])", "-$1").ToLowerInvariant();

    /// <summary>Renders content with a value cascaded to it (a component to its inner parts).</summary>
    public static void Cascade<T>(RenderTreeBuilder b, T value, RenderFragment content)
    {
        b.OpenComponent<CascadingValue<T>>(10);
        b.AddComponentParameter(11, "Value", value);
        b.AddComponentParameter(12, "ChildContent", content);
        b.CloseComponent();
    }
}

public interface IFluentSpacing { string Class { get; } }

public interface IFluentSpacingFromSide
{
    IFluentSpacing OnX { get; }
    IFluentSpacing OnY { get; }
    IFluentSpacing OnTop { get; }
    IFluentSpacing OnBottom { get; }
    IFluentSpacing FromStart { get; }
    IFluentSpacing FromEnd { get; }
}

/// <summary>A Bootstrap margin class: Margin.Is4 is "m-4", Margin.Is4.OnY is "my-4".</summary>
public sealed class Spacing(string size, string side = "") : IFluentSpacing, IFluentSpacingFromSide
{
    public string Class => $"m{side}-{size}";
    public IFluentSpacing OnX => new Spacing(size, "x");
    public IFluentSpacing OnY => new Spacing(size, "y");
    public IFluentSpacing OnTop => new Spacing(size, "t");
    public IFluentSpacing OnBottom => new Spacing(size, "b");
    public IFluentSpacing FromStart => new Spacing(size, "s");
    public IFluentSpacing FromEnd => new Spacing(size, "e");
}

/// <summary>
/// Only sizes 0 to 5 exist here, while Blazorise's Margin also offers IsAuto.
/// </summary>
public static class Margin
{
    public static Spacing Is0 => new("0");
    public static Spacing Is1 => new("1");
    public static Spacing Is2 => new("2");
    public static Spacing Is3 => new("3");
    public static Spacing Is4 => new("4");
    public static Spacing Is5 => new("5");
}

/// <summary>A column width: ColumnSize.Is6 is "col-6", ColumnSize.Is6.OnDesktop is "col-lg-6".</summary>
public sealed class ColumnSize(string size, string breakpoint = "")
{
    public string Class => $"col{breakpoint}-{size}";
    /// <summary>
    /// Only the tablet, desktop and widescreen breakpoints exist here, while Blazorise's ColumnSize
    /// also has OnMobile.
    /// </summary>
    public ColumnSize OnTablet => new(size, "-md");
    public ColumnSize OnDesktop => new(size, "-lg");
    public ColumnSize OnWidescreen => new(size, "-xl");

    public static ColumnSize Is1 => new("1");
    public static ColumnSize Is2 => new("2");
    public static ColumnSize Is3 => new("3");
    public static ColumnSize Is4 => new("4");
    public static ColumnSize Is5 => new("5");
    public static ColumnSize Is6 => new("6");
    public static ColumnSize Is7 => new("7");
    public static ColumnSize Is8 => new("8");
    public static ColumnSize Is9 => new("9");
    public static ColumnSize Is10 => new("10");
    public static ColumnSize Is11 => new("11");
    public static ColumnSize Is12 => new("12");
    public static ColumnSize IsAuto => new("auto");
}

public enum Color { Default, Primary, Secondary, Success, Danger, Warning, Info, Light, Dark, Link }
public enum Background { Primary, Secondary, Success, Danger, Warning, Info, Light, Dark, White, Transparent }
public enum TextAlignment { Start, Center, End }
public enum Display { None, Inline, InlineBlock, Block, Flex, InlineFlex, Grid }
public enum TooltipPlacement { Top, Bottom, Left, Right }
public enum DividerType { Solid, TextContent }
public enum BarMode { Horizontal, VerticalInline, VerticalPopout, VerticalSmall }
public enum BarCollapseMode { Hide, Small }
public enum Breakpoint { None, Mobile, Tablet, Desktop, Widescreen, FullHD }
public enum ThemeContrast { Light, Dark }
