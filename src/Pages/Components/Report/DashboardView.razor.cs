using System;
using Microsoft.AspNetCore.Components;
using Radzen;
using Syncfusion.Blazor.Data;
using Blazored.FluentValidation;
namespace Bridatec.Pages.Components.Report;

public partial class DashboardView
{
    #region Fields

    /// <summary>
    /// Loading and generation flags start false, so the page opens idle with no report shown.
    /// </summary>
    private bool _isLoading = false;
    private bool _isReportGenerated = false;

    /// <summary>
    /// CSS class lists applied to designer cards: one marks the selected card, the other draws a
    /// red border on a card that fails validation.
    /// </summary>
    private const string _selectedCss = "dashboard-designer-card-selected";
    private const string _errorCss = "border border-width-2 border-danger";  

    #region Validators

    private FluentValidationValidator _validatorReport;
    private FluentValidationValidator _validatorSection;
    private FluentValidationValidator _validatorParameter;

    #endregion


    #region Models

    private bool _isEditorLoaded = false;
    private bool _isEditorExpanded = false;
    private BlazorMonaco.Editor.StandaloneCodeEditor _monacoEditor;

    /// <summary>
    /// Null until the user picks a type for a new section element or parameter.
    /// </summary>
    private Guid? _newSectionElementTypeId;
    private Guid? _newParameterTypeId;

    #endregion

    #endregion
}
