/*
 * Edits a check-box field's constant as a nullable bool, plugging into the base value-source
 * editor through its overrides. A stored constant opens in Constant mode only when it parses as a
 * boolean, otherwise in None mode. Changes to OverwriteValue are committed at once, but only after
 * initialization and while constant mode is selected.
 */
using BulkPDF_Business_Core.DocumentClasses.Fields;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BulkPDF_Business_Client_Shared.Workflows.PdfFieldEditors;

public sealed partial class NormalFieldCheckBoxEditorViewModel : NormalFieldValueSourceEditorViewModelBase
{
  public NormalFieldCheckBoxEditorViewModel(
    CheckBoxField field,
    IEnumerable<string> dataSourceHeaders,
    bool isPdfXfa,
    bool showWriteProtection = true)
    : base($"Edit {field.Name}", field, dataSourceHeaders, isPdfXfa, showWriteProtection)
  {
  }

  protected override void ClearConstantSelection()
  {
    OverwriteValue = null;
    CommitConstant(null);
  }

  protected override void CommitCurrentConstant()
  {
    CommitConstant(OverwriteValue?.ToString());
  }

  protected override NormalFieldValueSourceMode GetInitialModeForConstant(string? constant)
  {
    // bool.TryParse ignores case, so "true" and "False" both count, while null or "yes" falls back
    // to None.
    return bool.TryParse(constant, out _)
      ? NormalFieldValueSourceMode.Constant
      : NormalFieldValueSourceMode.None;
  }

  protected override void LoadConstantFromField(string? constant)
  {
    if (bool.TryParse(constant, out var overwriteValue))
    {
      OverwriteValue = overwriteValue;
    }
  }

  protected override void PrepareConstantSelection()
  {
    // A new constant selection starts unchecked rather than null.
    OverwriteValue = false;
  }

  [ObservableProperty]
  private bool? overwriteValue;

  partial void OnOverwriteValueChanged(bool? value)
  {
    if (!IsInitializing && IsConstantSelected)
    {
      CommitCurrentConstant();
    }
  }
}
