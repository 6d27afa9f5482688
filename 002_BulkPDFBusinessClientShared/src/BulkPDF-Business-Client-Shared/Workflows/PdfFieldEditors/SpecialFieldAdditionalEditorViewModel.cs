/*
 * Wraps the normal-field editor that PdfFieldEditorFactory builds for the field's
 * NormalFieldImposter and exposes it as NestedEditor. Whenever the nested editor reports
 * HasChanges as true, this editor marks itself changed as well.
 */
using BulkPDF_Business_Client_Shared.Services;
using BulkPDF_Business_Core.DocumentClasses.Fields.AdditionalNormalFields;

namespace BulkPDF_Business_Client_Shared.Workflows.PdfFieldEditors;

public sealed class SpecialFieldAdditionalEditorViewModel : SpecialFieldPositionEditorViewModelBase
{
    public SpecialFieldAdditionalEditorViewModel(
        AdditionalNormalField field,
        IEnumerable<string>? dataSourceHeaders,
        bool isPdfXfa,
        IPdfFieldEditorSupportService supportService)
        : base($"Edit {field?.FieldType}", field)
    {
        NestedEditor = PdfFieldEditorFactory.CreateNormalFieldEditor(
            field.NormalFieldImposter,
            dataSourceHeaders,
            isPdfXfa,
            supportService);
        NestedEditor.PropertyChanged += (_, args) =>
        {
            // Only a true HasChanges is forwarded; a reset to false on the nested editor leaves
            // this editor's state alone.
            if (args.PropertyName == nameof(HasChanges) && NestedEditor.HasChanges)
            {
                MarkChanged();
            }
        };
    }

    public PdfFieldEditorViewModelBase NestedEditor { get; }
}
