// Stand-in for Blazored.FluentValidation's FluentValidationValidator (the package is not served
// here): only the component the forms use. Inside an EditForm it runs the IValidator<T> that DI
// holds for the form's model, on submit and on each field change, and puts the messages into the
// EditContext. A model with no validator is valid.
using FluentValidation;
using FluentValidation.Internal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace Blazored.FluentValidation;

public class FluentValidationValidator : ComponentBase, IDisposable
{
    [CascadingParameter] private EditContext CurrentEditContext { get; set; }
    [Inject] private IServiceProvider ServiceProvider { get; set; }

    private ValidationMessageStore _messages;
    private EditContext _subscribedContext;

    protected override void OnParametersSet()
    {
        if (CurrentEditContext == null)
            throw new InvalidOperationException($"{nameof(FluentValidationValidator)} must be placed inside an EditForm.");
        if (ReferenceEquals(_subscribedContext, CurrentEditContext))
            return;

        Unsubscribe();
        _subscribedContext = CurrentEditContext;
        _messages = new ValidationMessageStore(CurrentEditContext);
        CurrentEditContext.OnValidationRequested += ValidateModel;
        CurrentEditContext.OnFieldChanged += ValidateField;
    }

    private IValidator GetValidator(object model)
    {
        var validatorType = typeof(IValidator<>).MakeGenericType(model.GetType());
        // Only the service provider is asked. Blazored's component also scans loaded assemblies
        // for a validator unless its assembly scanning is turned off, so a model whose validator
        // is not registered in DI counts as valid here but would be validated there.
        return ServiceProvider.GetService(validatorType) as IValidator;
    }

    private void ValidateModel(object sender, ValidationRequestedEventArgs e)
    {
        var context = (EditContext)sender;
        _messages.Clear();
        var validator = GetValidator(context.Model);
        if (validator != null)
        {
            var result = validator.Validate(new ValidationContext<object>(context.Model));
            foreach (var error in result.Errors)
                _messages.Add(ToFieldIdentifier(context.Model, error.PropertyName), error.ErrorMessage);
        }
        context.NotifyValidationStateChanged();
    }

    private void ValidateField(object sender, FieldChangedEventArgs e)
    {
        var context = (EditContext)sender;
        var field = e.FieldIdentifier;
        _messages.Clear(field);
        var validator = GetValidator(context.Model);
        if (validator != null && ReferenceEquals(field.Model, context.Model))
        {
            var selector = new MemberNameValidatorSelector(new[] { field.FieldName });
            var result = validator.Validate(new ValidationContext<object>(context.Model, new PropertyChain(), selector));
            foreach (var error in result.Errors.Where(x => x.PropertyName == field.FieldName))
                _messages.Add(field, error.ErrorMessage);
        }
        context.NotifyValidationStateChanged();
    }

    /// <summary>Resolves "A.B[0].C" to the object that holds C and the name C.</summary>
    private static FieldIdentifier ToFieldIdentifier(object model, string propertyPath)
    {
        var parts = propertyPath.Split('.');
        var owner = model;
        for (var i = 0; i < parts.Length - 1 && owner != null; i++)
        {
            var name = parts[i];
            var index = -1;
            var bracket = name.IndexOf('[');
            if (bracket > 0)
            {
                index = int.Parse(name[(bracket + 1)..name.IndexOf(']')]);
                name = name[..bracket];
            }
            owner = owner.GetType().GetProperty(name)?.GetValue(owner);
            if (index >= 0 && owner is System.Collections.IEnumerable list)
                owner = list.Cast<object>().ElementAtOrDefault(index);
        }
        return owner == null ? new FieldIdentifier(model, propertyPath) : new FieldIdentifier(owner, parts[^1]);
    }

    private void Unsubscribe()
    {
        if (_subscribedContext == null)
            return;
        _subscribedContext.OnValidationRequested -= ValidateModel;
        _subscribedContext.OnFieldChanged -= ValidateField;
    }

    public void Dispose() => Unsubscribe();
}
