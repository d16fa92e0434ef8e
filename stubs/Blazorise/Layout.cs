// Stands in for the Blazorise library: layout and content components as plain Bootstrap 5 markup.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise;

public class Div : BaseComponent { }
public class Span : BaseComponent { protected override string Tag => "span"; }
public class Row : BaseComponent { protected override string OwnClass => "row"; }

public class Column : BaseComponent
{
    [Parameter] public ColumnSize ColumnSize { get; set; }
    protected override string OwnClass => ColumnSize?.Class ?? "col";
}

public class Card : BaseComponent { protected override string OwnClass => "card"; }
public class CardHeader : BaseComponent { protected override string OwnClass => "card-header"; }
public class CardBody : BaseComponent { protected override string OwnClass => "card-body"; }
public class CardTitle : BaseComponent { protected override string Tag => "h5"; protected override string OwnClass => "card-title mb-0"; }
public class CardText : BaseComponent { protected override string Tag => "p"; protected override string OwnClass => "card-text"; }

/// <summary>A form group; Horizontal lays label and body out as columns of a row.</summary>
public class Field : BaseComponent
{
    [Parameter] public bool Horizontal { get; set; }
    protected override string OwnClass => Horizontal ? "row mb-3" : "mb-3";
}

public class FieldLabel : BaseComponent
{
    [Parameter] public ColumnSize ColumnSize { get; set; }
    protected override string Tag => "label";
    protected override string OwnClass => ColumnSize == null ? "form-label" : "col-form-label " + ColumnSize.Class;
}

public class FieldBody : BaseComponent
{
    [Parameter] public ColumnSize ColumnSize { get; set; }
    protected override string OwnClass => ColumnSize?.Class;
}

public class ListGroup : BaseComponent { protected override string Tag => "ul"; protected override string OwnClass => "list-group"; }

public class ListGroupItem : BaseComponent
{
    [Parameter] public Color Color { get; set; }
    protected override string Tag => "li";
    protected override string OwnClass => "list-group-item" + (Color == Color.Default ? "" : " list-group-item-" + Css.Kebab(Color));
}

/// <summary>A line, or with DividerType.TextContent a line broken by Text.</summary>
public class Divider : BaseComponent
{
    [Parameter] public DividerType? DividerType { get; set; }
    [Parameter] public string Text { get; set; }

    bool WithText => DividerType == Blazorise.DividerType.TextContent;
    protected override string Tag => WithText ? "div" : "hr";
    protected override string OwnClass => WithText ? "d-flex align-items-center gap-2 my-3" : null;

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenElement(b, Tag);
        if (WithText)
        {
            b.AddMarkupContent(5, "<hr class=\"flex-grow-1\">");
            b.OpenElement(6, "span");
            b.AddContent(7, Text);
            b.CloseElement();
            b.AddMarkupContent(8, "<hr class=\"flex-grow-1\">");
        }
        b.CloseElement();
    }
}

public class Image : BaseComponent
{
    [Parameter] public string Source { get; set; }
    [Parameter] public string Text { get; set; }
    protected override string OwnClass => "img-fluid";

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenElement(b, "img");
        b.AddAttribute(5, "src", Source);
        b.AddAttribute(6, "alt", Text);
        b.CloseElement();
    }
}

/// <summary>A progress bar filled to Value percent.</summary>
public class Progress : BaseComponent
{
    [Parameter] public int Value { get; set; }
    [Parameter] public EventCallback<int> ValueChanged { get; set; }
    protected override string OwnClass => "progress";

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenElement(b, "div");
        b.OpenElement(5, "div");
        b.AddAttribute(6, "class", "progress-bar");
        b.AddAttribute(7, "role", "progressbar");
        b.AddAttribute(8, "style", $"width: {Math.Clamp(Value, 0, 100)}%");
        b.AddContent(9, $"{Value}%");
        b.CloseElement();
        b.CloseElement();
    }
}

/// <summary>Shows Text beside the content while the pointer rests on it (styled in blazorise.css).</summary>
public class Tooltip : BaseComponent
{
    [Parameter] public string Text { get; set; }
    [Parameter] public TooltipPlacement Placement { get; set; }
    protected override string Tag => "span";
    protected override string OwnClass => "blazorise-tooltip d-inline-block";

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenElement(b, Tag);
        b.AddAttribute(5, "data-tooltip", Text);
        b.AddAttribute(6, "data-placement", Css.Kebab(Placement));
        b.AddContent(7, ChildContent);
        b.CloseElement();
    }
}

/// <summary>
/// A navigation bar; the vertical modes stack its entries in a column. The bar never collapses, so
/// CollapseMode and the breakpoints are taken and have no effect.
/// </summary>
public class Bar : BaseComponent
{
    [Parameter] public BarMode Mode { get; set; }
    [Parameter] public BarCollapseMode CollapseMode { get; set; }
    [Parameter] public Breakpoint Breakpoint { get; set; }
    [Parameter] public Breakpoint NavigationBreakpoint { get; set; }
    [Parameter] public ThemeContrast ThemeContrast { get; set; }
    protected override string Tag => "nav";
    protected override string OwnClass => "d-flex bg-body-tertiary " + (Mode == BarMode.Horizontal ? "align-items-center" : "flex-column");

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenElement(b, Tag);
        b.AddAttribute(5, "data-bs-theme", Css.Kebab(ThemeContrast));
        b.AddContent(6, ChildContent);
        b.CloseElement();
    }
}

public class BarBrand : BaseComponent { protected override string OwnClass => "navbar-brand"; }
public class BarMenu : BaseComponent { protected override string OwnClass => "flex-grow-1"; }
public class BarStart : BaseComponent { protected override string Tag => "ul"; protected override string OwnClass => "nav nav-pills flex-column"; }
public class BarItem : BaseComponent { protected override string Tag => "li"; protected override string OwnClass => "nav-item"; }
public class BarLink : BaseComponent
{
    protected override string Tag => "a";
    protected override string OwnClass => "nav-link d-flex align-items-center gap-2";

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenElement(b, Tag);
        b.AddAttribute(5, "role", "button");
        b.AddContent(6, ChildContent);
        b.CloseElement();
    }
}

public class BarIcon : BaseComponent
{
    /// <summary>An <see cref="Blazorise.IconName"/> or a Font Awesome class string.</summary>
    [Parameter] public object IconName { get; set; }
    protected override string Tag => "i";
    protected override string OwnClass => Icon.ClassOf(IconName);
}
