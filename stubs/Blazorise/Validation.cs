// Stands in for the Blazorise library: validation of inputs by the validators the page gives.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise;

public enum ValidationStatus { None, Success, Error }

/// <summary>Auto validates as the user types; Manual only when ValidateAll is called.</summary>
public enum ValidationMode { Auto, Manual }

public class ValidatorEventArgs(object value) : EventArgs
{
    public object Value { get; } = value;
    public ValidationStatus Status { get; set; }
}

public static class ValidationRule
{
    public static void IsNotEmpty(ValidatorEventArgs e) =>
        e.Status = string.IsNullOrWhiteSpace(e.Value?.ToString()) ? ValidationStatus.Error : ValidationStatus.Success;
}

/// <summary>A group of <see cref="Validation"/>s that ValidateAll runs together.</summary>
public class Validations : ComponentBase
{
    [Parameter] public ValidationMode Mode { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }
    internal List<Validation> Members { get; } = [];

    /// <summary>Runs every validation of the group; true when none fails.</summary>
    public async Task<bool> ValidateAll()
    {
        var ok = true;
        foreach (var v in Members.ToList())
            ok &= await v.Validate();
        return ok;
    }

    protected override void BuildRenderTree(RenderTreeBuilder b) => Css.Cascade(b, this, ChildContent);
}

/// <summary>
/// Checks the input inside it (which attaches itself through the cascaded value) with Validator
/// and AsyncValidator, and shows its <see cref="ValidationError"/> while the check fails.
/// </summary>
public class Validation : ComponentBase, IDisposable
{
    [Parameter] public Action<ValidatorEventArgs> Validator { get; set; }
    [Parameter] public Func<ValidatorEventArgs, CancellationToken, Task> AsyncValidator { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }
    [CascadingParameter] Validations Group { get; set; }
    Func<object> input;

    internal ValidationStatus Status { get; private set; }

    internal void Attach(Func<object> value) => input = value;

    protected override void OnInitialized() => Group?.Members.Add(this);

    public void Dispose() => Group?.Members.Remove(this);

    internal async Task<bool> Validate()
    {
        var e = new ValidatorEventArgs(input?.Invoke());
        Validator?.Invoke(e);
        if (AsyncValidator != null)
            await AsyncValidator(e, CancellationToken.None);
        Status = e.Status;
        StateHasChanged();
        return Status != ValidationStatus.Error;
    }

    internal Task InputChanged() => Group?.Mode == ValidationMode.Manual ? Task.CompletedTask : Validate();

    protected override void BuildRenderTree(RenderTreeBuilder b) => Css.Cascade(b, this, ChildContent);
}

/// <summary>Its content, shown only while the enclosing validation fails.</summary>
public class ValidationError : BaseComponent
{
    [CascadingParameter] Validation Validation { get; set; }
    protected override string OwnClass => "invalid-feedback d-block";

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (Validation?.Status == ValidationStatus.Error)
            base.BuildRenderTree(b);
    }
}
