/*
 * Edits the signature file path and password of a signature field, writing each change straight
 * back onto the SignatureField instance. It derives from PdfFieldEditorViewModelBase and has no
 * value-source modes. The constructor sets the backing fields directly, so the change handlers do
 * not run then; later edits, including a path picked through the support service, update the field
 * and call MarkChanged unless IsInitializing is set.
 */
using BulkPDF_Business_Core.DocumentClasses.Fields;
using BulkPDF_Business_Client_Shared.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace BulkPDF_Business_Client_Shared.Workflows.PdfFieldEditors;

public sealed partial class NormalFieldSignatureEditorViewModel : PdfFieldEditorViewModelBase
{
  private readonly SignatureField signatureField;
  private readonly IPdfFieldEditorSupportService supportService;

  public NormalFieldSignatureEditorViewModel(
    SignatureField signatureField,
    IPdfFieldEditorSupportService supportService)
    : base($"Edit {signatureField?.Name}")
  {
    this.signatureField = signatureField ?? throw new ArgumentNullException(nameof(signatureField));
    this.supportService = supportService ?? throw new ArgumentNullException(nameof(supportService));
    FieldName = signatureField.Name;
    FieldType = signatureField.FieldType;
    // Backing fields are assigned instead of the properties so loading does not write back or mark
    // a change.
    signatureFilePath = signatureField.SignaturFilePath ?? string.Empty;
    signaturePassword = signatureField.SignaturPassword ?? string.Empty;
  }

  public string FieldName { get; }
  public string FieldType { get; }

  [ObservableProperty]
  private string signatureFilePath = string.Empty;

  partial void OnSignatureFilePathChanged(string value)
  {
    // Whitespace-only input is stored as null on the field.
    signatureField.SignaturFilePath = string.IsNullOrWhiteSpace(value)
      ? null
      : value;
    if (!IsInitializing)
    {
      MarkChanged();
    }
  }

  [ObservableProperty]
  private string signaturePassword = string.Empty;

  partial void OnSignaturePasswordChanged(string value)
  {
    // Same rule as the path: blank input stores null.
    signatureField.SignaturPassword = string.IsNullOrWhiteSpace(value)
      ? null
      : value;
    if (!IsInitializing)
    {
      MarkChanged();
    }
  }

  [RelayCommand]
  private async Task BrowseSignatureFileAsync()
  {
    var selectedPath = await supportService.PickSignatureFileAsync();
    // A null or blank pick result leaves the current path unchanged.
    if (!string.IsNullOrWhiteSpace(selectedPath))
    {
      SignatureFilePath = selectedPath;
    }
  }
}
