/*
 * Binds a two-dimensional barcode field to editable text and list values, and writes each accepted
 * edit straight back onto the barcode object. The constructor builds the value-source editor,
 * fills the choice lists by barcode kind (QRBarcode or Pdf417), then loads the current values
 * through Initialize. Each property change hook parses its text or enum name and, only when that
 * succeeds, updates the barcode and calls MarkChanged. Value-source edits reach MarkChanged
 * through their own handler.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using BulkPDF_Business_Client_Shared.Services;
using BulkPDF_Business_Core.DocumentClasses;
using BulkPDF_Business_Core.DocumentClasses.Fields;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Syncfusion.Pdf.Barcode;

namespace BulkPDF_Business_Client_Shared.Workflows.PdfFieldEditors;

public sealed partial class SpecialFieldBidimensionalBarcodeEditorViewModel : SpecialFieldPositionEditorViewModelBase
{
	private readonly BidimensionalBarcode barcode;

	[ObservableProperty]
	private string quietZoneText = string.Empty;

	[ObservableProperty]
	private string selectedErrorCorrectionLevel = string.Empty;

	[ObservableProperty]
	private string selectedInputMode = string.Empty;

	[ObservableProperty]
	private string xDimensionText = string.Empty;

	public SpecialFieldBidimensionalBarcodeEditorViewModel(BidimensionalBarcode barcode, IEnumerable<string> dataSourceHeaders)
		: base($"Edit {barcode?.FieldType}", barcode)
	{
		this.barcode = barcode;
		ValueSource = new ValueSourceEditorViewModel(ClientText.Get("BarcodeValue"), dataSourceHeaders);
		ValueSource.Attach(barcode.ValueSource);
		ValueSource.PropertyChanged += ValueSource_PropertyChanged;
		// The choice lists hold enum member names, so any entry picked from them will pass
		// Enum.Parse later. Barcode kinds other than QRBarcode and Pdf417 get an empty list, and
		// the level selector is disabled.
		ErrorCorrectionLevels = new ObservableCollection<string>(barcode switch
		{
			QRBarcode => Enum.GetNames<PdfErrorCorrectionLevel>(),
			Pdf417 => Enum.GetNames<Pdf417ErrorCorrectionLevel>(),
			_ => []
		});
		IsErrorCorrectionLevelEnabled = ErrorCorrectionLevels.Count > 0;
		IsInputModeEnabled = barcode is QRBarcode;
		InputModes = new ObservableCollection<string>(IsInputModeEnabled ? Enum.GetNames<InputMode>() : []);
		// This assigns the public properties rather than the backing fields, so each change hook
		// below runs and writes the loaded value back onto the barcode.
		Initialize(() =>
		{
			QuietZoneText = barcode.QuietZone.All.ToString(CultureInfo.InvariantCulture);
			XDimensionText = barcode.XDimension.ToString(CultureInfo.InvariantCulture);
			SelectedErrorCorrectionLevel = barcode switch
			{
				QRBarcode qrBarcode => qrBarcode.ErrorCorrectionLevel.ToString(),
				Pdf417 pdf417 => pdf417.ErrorCorrectionLevel.ToString(),
				_ => string.Empty
			};
			SelectedInputMode = barcode is QRBarcode qrCode ? qrCode.InputMode.ToString() : string.Empty;
		});
	}

	public ObservableCollection<string> ErrorCorrectionLevels { get; }

	public ObservableCollection<string> InputModes { get; }

	public bool IsErrorCorrectionLevelEnabled { get; private set; }

	public bool IsInputModeEnabled { get; private set; }

	public ValueSourceEditorViewModel ValueSource { get; }

	private void ValueSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		switch (e.PropertyName)
		{
			case nameof(ValueSourceEditorViewModel.SourceKind):
			case nameof(ValueSourceEditorViewModel.Constant):
			case nameof(ValueSourceEditorViewModel.DataSource):
			case nameof(ValueSourceEditorViewModel.DateTimeFormatString):
				MarkChanged();
				break;
		}
	}

	partial void OnQuietZoneTextChanged(string value)
	{
		// Parsing uses the invariant culture, so "2.5" gives a quiet zone of 2.5 on all sides.
		// "2,5" or an empty box fails to parse and leaves the barcode unchanged.
		if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float quietZone))
		{
			barcode.QuietZone = new() { All = quietZone };
			MarkChanged();
		}
	}

	partial void OnSelectedErrorCorrectionLevelChanged(string value)
	{
		// A blank name, which other barcode kinds keep, is ignored rather than parsed.
		if (string.IsNullOrWhiteSpace(value))
			return;
		// The barcode type decides which enum the name is parsed against. The names come from the
		// matching list built in the constructor.
		if (barcode is QRBarcode qrBarcode)
		{
			qrBarcode.ErrorCorrectionLevel = Enum.Parse<PdfErrorCorrectionLevel>(value);
			MarkChanged();
			return;
		}
		if (barcode is Pdf417 pdf417)
		{
			pdf417.ErrorCorrectionLevel = Enum.Parse<Pdf417ErrorCorrectionLevel>(value);
			MarkChanged();
		}
	}

	partial void OnSelectedInputModeChanged(string value)
	{
		// Only QRBarcode has an input mode. For other kinds SelectedInputMode stays blank, so the
		// hook returns here.
		if (string.IsNullOrWhiteSpace(value))
			return;
		if (barcode is QRBarcode qrBarcode)
		{
			qrBarcode.InputMode = Enum.Parse<InputMode>(value);
			MarkChanged();
		}
	}

	partial void OnXDimensionTextChanged(string value)
	{
		if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float xDimension))
		{
			barcode.XDimension = xDimension;
			MarkChanged();
		}
	}
}
