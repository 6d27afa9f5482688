using System.Globalization;

using BulkPDF_Business_Core.DocumentClasses.Fields;

using CommunityToolkit.Mvvm.ComponentModel;

using Syncfusion.Pdf.Barcode;

namespace BulkPDF_Business_Client_Shared.Workflows.PdfFieldEditors;

public sealed partial class SpecialFieldUnidimensionalBarcodeEditorViewModel : SpecialFieldPositionEditorViewModelBase
{
    private readonly UnidimensionalBarcode barcode;

    [ObservableProperty]
    private string barHeightText;

    [ObservableProperty]
    private string narrowBarWidthText;

    [ObservableProperty]
    private string quietZoneText;

    public ValueSourceEditorViewModel ValueSource { get; }

    private void ValueSource_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(ValueSourceEditorViewModel.Constant)
            or nameof(ValueSourceEditorViewModel.DataSource)
            or nameof(ValueSourceEditorViewModel.DateTimeFormatString)
            or nameof(ValueSourceEditorViewModel.SourceKind))
            MarkChanged();
    }

    partial void OnBarHeightTextChanged(string value)
    {
        if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed))
        {
            barcode.BarHeight = parsed;
            MarkChanged();
        }
    }

    partial void OnNarrowBarWidthTextChanged(string value)
    {
        if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed))
        {
            barcode.NarrowBarWidth = parsed;
            MarkChanged();
        }
    }

    partial void OnQuietZoneTextChanged(string value)
    {
        if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed))
        {
            barcode.QuietZone = new PdfBarcodeQuietZones
            {
                All = parsed
            };
            MarkChanged();
        }
    }
}
