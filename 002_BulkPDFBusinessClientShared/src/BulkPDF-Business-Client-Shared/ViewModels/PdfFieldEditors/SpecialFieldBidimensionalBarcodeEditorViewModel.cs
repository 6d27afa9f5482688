using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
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
		if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float quietZone))
		{
			barcode.QuietZone = new() { All = quietZone };
			MarkChanged();
		}
	}

	partial void OnSelectedErrorCorrectionLevelChanged(string value)
	{
		if (string.IsNullOrWhiteSpace(value))
			return;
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
