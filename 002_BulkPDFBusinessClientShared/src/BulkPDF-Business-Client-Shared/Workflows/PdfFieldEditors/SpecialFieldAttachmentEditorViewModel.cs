/*
 * Edits an attachment field's value source through a ValueSourceEditorViewModel attached to
 * field.ValueSource. Changes to the constant, data source, date format or source kind mark this
 * editor changed. The browse command writes a picked file path into Constant, which then passes
 * through the same handler.
 */
using BulkPDF_Business_Client_Shared.Services;
using BulkPDF_Business_Core.DocumentClasses.Fields;
using CommunityToolkit.Mvvm.Input;
using System.ComponentModel;

namespace BulkPDF_Business_Client_Shared.Workflows.PdfFieldEditors;

public sealed partial class SpecialFieldAttachmentEditorViewModel : PdfFieldEditorViewModelBase
{
    private readonly IPdfFieldEditorSupportService supportService;

    public SpecialFieldAttachmentEditorViewModel(
        AttachmentField field,
        IPdfFieldEditorSupportService supportService,
        IEnumerable<string>? dataSourceHeaders = null)
        : base($"Edit {field?.FieldType}")
    {
        this.supportService = supportService;
        FieldType = field.FieldType;
        ValueSource = new ValueSourceEditorViewModel(
            ClientText.Get("AttachmentPath"),
            dataSourceHeaders,
            false);
        ValueSource.Attach(field.ValueSource);
        ValueSource.PropertyChanged += ValueSource_PropertyChanged;
    }

    public string FieldType { get; }

    public ValueSourceEditorViewModel ValueSource { get; }

    [RelayCommand]
    private async Task BrowseAttachmentFileAsync()
    {
        var path = await supportService.PickAttachmentFileAsync();
        // A cancelled or blank pick leaves the current constant as it is.
        if (!string.IsNullOrWhiteSpace(path))
        {
            ValueSource.Constant = path;
        }
    }

    private void ValueSource_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Any other property notification from the value source editor is ignored and does not
        // mark a change.
        if (e.PropertyName is nameof(ValueSourceEditorViewModel.Constant)
            or nameof(ValueSourceEditorViewModel.DataSource)
            or nameof(ValueSourceEditorViewModel.DateTimeFormatString)
            or nameof(ValueSourceEditorViewModel.SourceKind))
        {
            MarkChanged();
        }
    }
}
