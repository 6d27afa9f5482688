/*
 * Edits a radio-button field's constant as free text through the base value-source editor's hooks,
 * committing each change immediately once initialization is over and constant mode is selected.
 */
using BulkPDF_Business_Core.DocumentClasses.Fields;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BulkPDF_Business_Client_Shared.Workflows.PdfFieldEditors;

public sealed partial class NormalFieldRadioButtonEditorViewModel : NormalFieldValueSourceEditorViewModelBase
{
  public NormalFieldRadioButtonEditorViewModel(
    RadioButtonField field,
    IEnumerable<string> dataSourceHeaders,
    bool isPdfXfa,
    bool showWriteProtection = true)
    : base($"Edit {field.Name}", field, dataSourceHeaders, isPdfXfa, showWriteProtection)
  {
  }

  protected override void ClearConstantSelection()
  {
    OverwriteValue = string.Empty;
    CommitConstant(null);
  }

  protected override void CommitCurrentConstant()
  {
    // Blank or whitespace-only text is committed as null, so typing only spaces clears the stored
    // constant.
    CommitConstant(string.IsNullOrWhiteSpace(OverwriteValue) ? null : OverwriteValue);
  }

  protected override void LoadConstantFromField(string? constant)
  {
    // A null constant is shown as an empty string.
    OverwriteValue = constant ?? string.Empty;
  }

  protected override void PrepareConstantSelection()
  {
    OverwriteValue = string.Empty;
  }

  [ObservableProperty]
  private string overwriteValue = string.Empty;

  partial void OnOverwriteValueChanged(string value)
  {
    if (!IsInitializing && IsConstantSelected)
    {
      CommitCurrentConstant();
    }
  }
}
