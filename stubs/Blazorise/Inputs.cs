// Stands in for the Blazorise library: buttons and inputs that bind both ways and raise their events.
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Blazorise;

public class Button : BaseComponent
{
    [Parameter] public EventCallback Clicked { get; set; }
    [Parameter] public Color Color { get; set; }
    [Parameter] public bool Outline { get; set; }
    [Parameter] public bool Block { get; set; }
    [Parameter] public bool Disabled { get; set; }
    protected override string Tag => "button";
    protected override string OwnClass => Css.Join("btn",
        Outline ? "btn-outline-" + (Color == Color.Default ? "secondary" : Css.Kebab(Color)) : Color == Color.Default ? null : "btn-" + Css.Kebab(Color),
        Block ? "d-block w-100" : null);

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenElement(b, Tag);
        b.AddAttribute(5, "type", "button");
        b.AddAttribute(6, "disabled", Disabled);
        if (Clicked.HasDelegate)
            b.AddAttribute(7, "onclick", Clicked);
        b.AddContent(8, ChildContent);
        b.CloseElement();
    }
}

/// <summary>
/// A text box updated on every keystroke. Inside a <see cref="Validation"/> it is that validation's
/// input: its text is what the validator checks, and it is marked valid or invalid.
/// </summary>
public class TextEdit : BaseComponent
{
    [Parameter] public string Text { get; set; }
    [Parameter] public EventCallback<string> TextChanged { get; set; }
    [Parameter] public Expression<Func<string>> TextExpression { get; set; }
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public RenderFragment Feedback { get; set; }
    [CascadingParameter] Validation Validation { get; set; }

    protected override string OwnClass => Css.Join("form-control", Validation?.Status switch
    {
        ValidationStatus.Error => "is-invalid",
        ValidationStatus.Success => "is-valid",
        _ => null,
    });

    protected override void OnInitialized() => Validation?.Attach(() => Text);

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenElement(b, "input");
        b.AddAttribute(5, "type", "text");
        b.AddAttribute(6, "value", Text);
        b.AddAttribute(7, "readonly", ReadOnly);
        b.AddAttribute(8, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
        b.CloseElement();
        b.AddContent(9, Feedback);
        b.AddContent(10, ChildContent);
    }

    async Task OnInput(ChangeEventArgs e)
    {
        Text = e.Value?.ToString();
        await TextChanged.InvokeAsync(Text);
        if (Validation != null)
            await Validation.InputChanged();
    }
}

public class Check<TValue> : BaseComponent
{
    [Parameter] public TValue Checked { get; set; }
    [Parameter] public EventCallback<TValue> CheckedChanged { get; set; }
    [Parameter] public Expression<Func<TValue>> CheckedExpression { get; set; }
    [Parameter] public bool Disabled { get; set; }
    protected override string OwnClass => "form-check";

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenElement(b, "div");
        Input(b, "checkbox", null, Checked is true, Disabled, EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange), ChildContent);
        b.CloseElement();
    }

    /// <summary>A labelled check or radio input: the label holds the input and the content.</summary>
    internal static void Input(RenderTreeBuilder b, string type, string name, bool isChecked, bool disabled, EventCallback<ChangeEventArgs> onchange, RenderFragment content)
    {
        b.OpenElement(5, "label");
        b.AddAttribute(6, "class", "form-check-label");
        b.OpenElement(7, "input");
        b.AddAttribute(8, "class", "form-check-input");
        b.AddAttribute(9, "type", type);
        b.AddAttribute(10, "name", name);
        b.AddAttribute(11, "checked", isChecked);
        b.AddAttribute(12, "disabled", disabled);
        b.AddAttribute(13, "onchange", onchange);
        b.CloseElement();
        b.AddContent(14, content);
        b.CloseElement();
    }

    Task OnChange(ChangeEventArgs e)
    {
        Checked = (TValue)(object)(e.Value is true);
        return CheckedChanged.InvokeAsync(Checked);
    }
}

/// <summary>Radio buttons of one group: the checked one's Value is CheckedValue.</summary>
public class RadioGroup<TValue> : BaseComponent
{
    [Parameter] public TValue CheckedValue { get; set; }
    [Parameter] public EventCallback<TValue> CheckedValueChanged { get; set; }
    /// <summary>
    /// The group name is always generated here and cannot be set, while Blazorise's RadioGroup
    /// takes it as a Name parameter.
    /// </summary>
    internal string Name { get; } = "radio-" + Guid.NewGuid().ToString("N");

    internal async Task Select(TValue value)
    {
        CheckedValue = value;
        await CheckedValueChanged.InvokeAsync(value);
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenElement(b, "div");
        b.AddAttribute(5, "role", "radiogroup");
        Css.Cascade(b, this, ChildContent);
        b.CloseElement();
    }
}

public class Radio<TValue> : BaseComponent
{
    [Parameter] public TValue Value { get; set; }
    [CascadingParameter] RadioGroup<TValue> Group { get; set; }
    protected override string OwnClass => "form-check";

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenElement(b, "div");
        Check<TValue>.Input(b, "radio", Group?.Name, Group != null && EqualityComparer<TValue>.Default.Equals(Group.CheckedValue, Value), false,
            EventCallback.Factory.Create<ChangeEventArgs>(this, () => Group.Select(Value)), ChildContent);
        b.CloseElement();
    }
}

public class Select<TValue> : BaseComponent
{
    [Parameter] public TValue SelectedValue { get; set; }
    [Parameter] public EventCallback<TValue> SelectedValueChanged { get; set; }
    protected override string Tag => "select";
    protected override string OwnClass => "form-select";

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenElement(b, Tag);
        b.AddAttribute(5, "value", SelectedValue?.ToString());
        b.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
        b.AddContent(7, ChildContent);
        b.CloseElement();
    }

    Task OnChange(ChangeEventArgs e)
    {
        SelectedValue = (TValue)Convert.ChangeType(e.Value, typeof(TValue));
        return SelectedValueChanged.InvokeAsync(SelectedValue);
    }
}

public class SelectItem<TValue> : BaseComponent
{
    [Parameter] public TValue Value { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenElement(b, "option");
        b.AddAttribute(5, "value", Value?.ToString());
        b.AddContent(6, ChildContent);
        b.CloseElement();
    }
}

/// <summary>A menu that its toggle opens and closes; choosing an item closes it.</summary>
public class Dropdown : BaseComponent
{
    [Parameter] public bool Disabled { get; set; }

    /// <summary>Taken for the callers that pass it; the items report a choice through their own Clicked.</summary>
    [Parameter] public EventCallback<string> SelectedValueChanged { get; set; }

    internal bool Open { get; private set; }
    protected override string OwnClass => "dropdown";

    internal void Show(bool open)
    {
        Open = open && !Disabled;
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenElement(b, "div");
        Css.Cascade(b, this, ChildContent);
        b.CloseElement();
    }
}

/// <summary>
/// In this stub only the toggle and the items close the menu, while Blazorise also closes it on a
/// click outside.
/// </summary>
public class DropdownToggle : BaseComponent
{
    [CascadingParameter] Dropdown Dropdown { get; set; }
    protected override string OwnClass => "btn dropdown-toggle";

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenElement(b, "button");
        b.AddAttribute(5, "type", "button");
        b.AddAttribute(6, "disabled", Dropdown?.Disabled == true);
        b.AddAttribute(7, "aria-expanded", Dropdown?.Open == true ? "true" : "false");
        b.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Dropdown?.Show(!Dropdown.Open)));
        b.AddContent(9, ChildContent);
        b.CloseElement();
    }
}

public class DropdownMenu : BaseComponent
{
    [CascadingParameter] Dropdown Dropdown { get; set; }
    protected override string OwnClass => Dropdown?.Open == true ? "dropdown-menu show" : "dropdown-menu";
}

public class DropdownItem : BaseComponent
{
    [Parameter] public EventCallback Clicked { get; set; }
    [CascadingParameter] Dropdown Dropdown { get; set; }
    protected override string OwnClass => "dropdown-item";

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenElement(b, "button");
        b.AddAttribute(5, "type", "button");
        b.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        b.AddContent(7, ChildContent);
        b.CloseElement();
    }

    async Task OnClick()
    {
        await Clicked.InvokeAsync();
        Dropdown?.Show(false);
    }
}

public class DropdownDivider : BaseComponent
{
    protected override string Tag => "hr";
    protected override string OwnClass => "dropdown-divider";
}
