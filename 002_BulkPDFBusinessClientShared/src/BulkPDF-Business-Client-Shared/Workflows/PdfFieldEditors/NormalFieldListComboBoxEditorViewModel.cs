/*
 * Edits a list or combo-box field whose value is either free text or one of the field's predefined
 * entries, plus its font settings. The constructor fills FormValues from the field's given
 * defaults before calling Initialize, because the initial mode is decided by looking the stored
 * constant up in that list. Both choices are stored through CommitConstant; they differ only in
 * which property feeds it. Font edits live in a nested SelectFontEditorViewModel whose HasChanges
 * flag is forwarded to MarkChanged.
 */
using System.Collections.ObjectModel;
using BulkPDF_Business_Core.DocumentClasses;
using BulkPDF_Business_Core.DocumentClasses.Fields;
using BulkPDF_Business_Client_Shared.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BulkPDF_Business_Client_Shared.Workflows.PdfFieldEditors;

public sealed partial class NormalFieldListComboBoxEditorViewModel : NormalFieldValueSourceEditorViewModelBase
{
  public NormalFieldListComboBoxEditorViewModel(
    ListComboBoxField field,
    IEnumerable<string> dataSourceHeaders,
    bool isPdfXfa,
    IPdfFieldEditorSupportService supportService,
    bool showWriteProtection = true)
    : base($"Edit {field.Name}", field, dataSourceHeaders, isPdfXfa, showWriteProtection)
  {
    foreach (var value in field.GivenDefaultValues ?? Enumerable.Empty<string>())
    {
      FormValues.Add(value);
    }
    // Must follow the loop above: with defaults "A" and "B", a stored "A" opens in FormValue mode,
    // while "C" or an empty list opens in Constant mode.
    Initialize(InitializeFromFieldValueSource);

    SelectFont = new SelectFontEditorViewModel(
      "Font",
      () => field.FieldSetableOptions.CustomFont,
      value => field.FieldSetableOptions.CustomFont = value,
      field.FieldSetableOptions.CustomFontColor,
      value => field.FieldSetableOptions.CustomFontColor = value,
      supportService);
    // Only a change of HasChanges to true marks this editor; a later reset to false does not clear
    // the mark.
    SelectFont.PropertyChanged += (_, args) =>
    {
      if (args.PropertyName == nameof(SelectFontEditorViewModel.HasChanges) && SelectFont.HasChanges)
      {
        MarkChanged();
      }
    };
  }

  public SelectFontEditorViewModel SelectFont { get; }
  public ObservableCollection<string> FormValues { get; } = new();

  protected override void ClearConstantSelection()
  {
    OverwriteValue = string.Empty;
    CommitConstant(null);
  }

  protected override void ClearFormValueSelection()
  {
    SelectedFormValue = string.Empty;
  }

  protected override void CommitCurrentConstant()
  {
    // Unlike CommitCurrentFormValue, an empty OverwriteValue is stored as an empty string, not
    // null.
    CommitConstant(OverwriteValue);
  }

  protected override void CommitCurrentFormValue()
  {
    // A blank or whitespace selection clears the stored value to null.
    CommitConstant(string.IsNullOrWhiteSpace(SelectedFormValue) ? null : SelectedFormValue);
  }

  protected override NormalFieldValueSourceMode GetInitialModeForConstant(string? constant)
  {
    // Any constant not in FormValues opens in Constant mode, so unlike the check box this editor
    // never starts in None from here.
    return FormValues.Contains(constant!)
      ? NormalFieldValueSourceMode.FormValue
      : NormalFieldValueSourceMode.Constant;
  }

  protected override void LoadConstantFromField(string? constant)
  {
    OverwriteValue = constant ?? string.Empty;
  }

  protected override void LoadFormValueFromField(string? constant)
  {
    SelectedFormValue = constant ?? string.Empty;
  }

  protected override void PrepareConstantSelection()
  {
    OverwriteValue = string.Empty;
  }

  [ObservableProperty]
  private string overwriteValue = string.Empty;

  [ObservableProperty]
  private string selectedFormValue = string.Empty;

  /// <summary>
  /// Commits on every edit, but only after initialization and while constant mode is selected.
  /// </summary>
  partial void OnOverwriteValueChanged(string value)
  {
    if (!IsInitializing && IsConstantSelected)
    {
      CommitCurrentConstant();
    }
  }

  /// <summary>
  /// Same guard as the free-text handler, but for the predefined-value mode.
  /// </summary>
  partial void OnSelectedFormValueChanged(string value)
  {
    if (!IsInitializing && IsFormValueSelected)
    {
      CommitCurrentFormValue();
    }
  }
}
