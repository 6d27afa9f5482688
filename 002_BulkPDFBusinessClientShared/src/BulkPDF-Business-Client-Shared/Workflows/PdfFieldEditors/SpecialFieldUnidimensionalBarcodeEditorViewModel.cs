/*
 * Edits a one-dimensional barcode field through a value-source sub-editor and three text boxes
 * that write straight into the barcode object, calling MarkChanged after each accepted change.
 * Starting text is produced through the base class's Initialize callback using the invariant
 * culture. Edits are parsed the same way, so "1.5" is accepted and "1,5" is rejected; unparseable
 * text leaves the barcode value unchanged and reports nothing.
 */
using System.Globalization;

using BulkPDF_Business_Client_Shared.Services;

using BulkPDF_Business_Core.DocumentClasses.Fields;

using CommunityToolkit.Mvvm.ComponentModel;

using Syncfusion.Pdf.Barcode;

namespace BulkPDF_Business_Client_Shared.Workflows.PdfFieldEditors;

public sealed partial class SpecialFieldUnidimensionalBarcodeEditorViewModel : SpecialFieldPositionEditorViewModelBase
{
    /// <summary>
    /// The same object given to the base class; setters below mutate it in place rather than a
    /// copy.
    /// </summary>
    private readonly UnidimensionalBarcode barcode;

    [ObservableProperty]
    private string barHeightText;

    [ObservableProperty]
    private string narrowBarWidthText;

    [ObservableProperty]
    private string quietZoneText;

    public SpecialFieldUnidimensionalBarcodeEditorViewModel(UnidimensionalBarcode barcode, IEnumerable<string> dataSourceHeaders)
        : base($"Edit {barcode?.FieldType}", barcode)
    {
        this.barcode = barcode;
        ValueSource = new ValueSourceEditorViewModel(ClientText.Get("BarcodeValue"), dataSourceHeaders);
        // Attached before subscribing, so property changes raised while loading the existing
        // source do not call MarkChanged.
        ValueSource.Attach(barcode.ValueSource);
        ValueSource.PropertyChanged += ValueSource_PropertyChanged;
        Initialize(() =>
        {
            BarHeightText = barcode.BarHeight.ToString(CultureInfo.InvariantCulture);
            NarrowBarWidthText = barcode.NarrowBarWidth.ToString(CultureInfo.InvariantCulture);
            QuietZoneText = barcode.QuietZone.All.ToString(CultureInfo.InvariantCulture);
        });
    }

    public ValueSourceEditorViewModel ValueSource { get; }

    private void ValueSource_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only these four properties count as edits; other notifications from the sub-editor are
        // ignored.
        if (e.PropertyName is nameof(ValueSourceEditorViewModel.Constant)
            or nameof(ValueSourceEditorViewModel.DataSource)
            or nameof(ValueSourceEditorViewModel.DateTimeFormatString)
            or nameof(ValueSourceEditorViewModel.SourceKind))
            MarkChanged();
    }

    partial void OnBarHeightTextChanged(string value)
    {
        // Text that fails to parse, such as an empty box mid-typing, keeps the last valid height.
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
            // One value is applied to every side through All. Example: "2" sets all four quiet
            // zones to 2, replacing any per-side values, and only All is read back for display.
            barcode.QuietZone = new PdfBarcodeQuietZones
            {
                All = parsed
            };
            MarkChanged();
        }
    }
}
