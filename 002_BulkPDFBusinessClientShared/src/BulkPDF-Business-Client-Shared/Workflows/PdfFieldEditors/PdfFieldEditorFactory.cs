/*
 * Chooses the editor view model for a field by testing its runtime type in a switch expression.
 * There is one entry point for normal fields and one for special fields. Each arm passes on only
 * the arguments its editor takes, so options such as write protection, the XFA flag or the
 * date-time format callback reach some editors and not others. A field type with no arm throws
 * InvalidOperationException carrying the type's full name, and both entry points reject a null
 * field or support service before matching.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BulkPDF_Business_Client_Shared.Services;
using BulkPDF_Business_Core.DocumentClasses.Fields;
using BulkPDF_Business_Core.DocumentClasses.Fields.AdditionalNormalFields;

namespace BulkPDF_Business_Client_Shared.Workflows.PdfFieldEditors;

public static class PdfFieldEditorFactory
{
    /// <summary>
    /// Only the text box editor receives showDateTimeFormatInfoAsync and textResourceService. The
    /// signature editor receives neither the headers, the XFA flag nor showWriteProtection.
    /// </summary>
    public static PdfFieldEditorViewModelBase CreateNormalFieldEditor(
        NormalField field,
        IEnumerable<string> dataSourceHeaders,
        bool isPdfXfa,
        IPdfFieldEditorSupportService supportService,
        bool showWriteProtection = true,
        Func<Task>? showDateTimeFormatInfoAsync = null,
        ITextResourceService? textResourceService = null)
    {
        ArgumentNullException.ThrowIfNull(field);
        ArgumentNullException.ThrowIfNull(supportService);

        // Arms are tried top to bottom and the first type match wins, so a type deriving from
        // another listed type must sit above its base. List boxes and combo boxes share one editor
        // type.
        return field switch
        {
            CheckBoxField checkBoxField =>
                new NormalFieldCheckBoxEditorViewModel(
                    checkBoxField,
                    dataSourceHeaders,
                    isPdfXfa,
                    showWriteProtection),

            RadioButtonField radioButtonField =>
                new NormalFieldRadioButtonEditorViewModel(
                    radioButtonField,
                    dataSourceHeaders,
                    isPdfXfa,
                    showWriteProtection),

            ListBoxField listBoxField =>
                new NormalFieldListComboBoxEditorViewModel(
                    listBoxField,
                    dataSourceHeaders,
                    isPdfXfa,
                    supportService,
                    showWriteProtection),

            ComboBoxField comboBoxField =>
                new NormalFieldListComboBoxEditorViewModel(
                    comboBoxField,
                    dataSourceHeaders,
                    isPdfXfa,
                    supportService,
                    showWriteProtection),

            SignatureField signatureField =>
                new NormalFieldSignatureEditorViewModel(
                    signatureField,
                    supportService),

            TextBoxField textBoxField =>
                new NormalFieldTextEditorViewModel(
                    textBoxField,
                    dataSourceHeaders,
                    isPdfXfa,
                    supportService,
                    showWriteProtection,
                    showDateTimeFormatInfoAsync,
                    textResourceService),

            _ =>
                throw new InvalidOperationException("Unknown normal field type: " + field.GetType().FullName)
        };
    }

    /// <summary>
    /// Here isPdfXfa reaches only the additional normal field editor, and the two barcode editors
    /// get no support service.
    /// </summary>
    public static PdfFieldEditorViewModelBase CreateSpecialFieldEditor(
        SpecialField field,
        IEnumerable<string> dataSourceHeaders,
        bool isPdfXfa,
        IPdfFieldEditorSupportService supportService)
    {
        ArgumentNullException.ThrowIfNull(field);
        ArgumentNullException.ThrowIfNull(supportService);

        // The image and attachment editors take the support service before the headers, while the
        // hyperlink editor takes the headers first.
        return field switch
        {
            HyperlinkField hyperlinkField =>
                new SpecialFieldHyperlinkEditorViewModel(
                    hyperlinkField,
                    dataSourceHeaders,
                    supportService),

            ImageField imageField =>
                new SpecialFieldImageEditorViewModel(
                    imageField,
                    supportService,
                    dataSourceHeaders),

            AttachmentField attachmentField =>
                new SpecialFieldAttachmentEditorViewModel(
                    attachmentField,
                    supportService,
                    dataSourceHeaders),

            BidimensionalBarcode barcodeField =>
                new SpecialFieldBidimensionalBarcodeEditorViewModel(
                    barcodeField,
                    dataSourceHeaders),

            UnidimensionalBarcode barcodeField =>
                new SpecialFieldUnidimensionalBarcodeEditorViewModel(
                    barcodeField,
                    dataSourceHeaders),

            AdditionalNormalField additionalNormalField =>
                new SpecialFieldAdditionalEditorViewModel(
                    additionalNormalField,
                    dataSourceHeaders,
                    isPdfXfa,
                    supportService),

            _ =>
                throw new InvalidOperationException("Unknown special field type: " + field.GetType().FullName)
        };
    }
}
