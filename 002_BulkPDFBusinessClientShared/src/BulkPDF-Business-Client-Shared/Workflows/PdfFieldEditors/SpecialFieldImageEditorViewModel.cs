/*
 * Edits an image field's position and the source of its image path, which can be a constant or a
 * data-source column. A browse command asks the support service for a file and stores the chosen
 * path as the constant. That edit and every other tracked value-source change is forwarded to
 * MarkChanged.
 */
using System.ComponentModel;
using BulkPDF_Business_Client_Shared.Services;
using BulkPDF_Business_Core.DocumentClasses.Fields;
using CommunityToolkit.Mvvm.Input;

namespace BulkPDF_Business_Client_Shared.Workflows.PdfFieldEditors;

public sealed partial class SpecialFieldImageEditorViewModel : SpecialFieldPositionEditorViewModelBase
{
	private readonly IPdfFieldEditorSupportService supportService;

	/// <summary>
	/// dataSourceHeaders is optional and may be null; it is passed to the value-source editor as it
	/// is.
	/// </summary>
	public SpecialFieldImageEditorViewModel(ImageField field, IPdfFieldEditorSupportService supportService, IEnumerable<string>? dataSourceHeaders = null)
		: base($"Edit {field?.FieldType}", field)
	{
		this.supportService = supportService;
		ValueSource = new ValueSourceEditorViewModel(ClientText.Get("ImagePath"), dataSourceHeaders);
		ValueSource.Attach(field.ValueSource);
		ValueSource.PropertyChanged += ValueSource_PropertyChanged;
	}

	public string InformationText => ClientText.Get("InformationTextImageField");

	public ValueSourceEditorViewModel ValueSource { get; }

	/// <summary>
	/// The toolkit generator exposes this method as BrowseImageFileCommand. A null or blank result,
	/// such as a cancelled dialog, leaves the current path unchanged.
	/// </summary>
	[RelayCommand]
	private async Task BrowseImageFileAsync()
	{
		string? filePath = await supportService.PickImageFileAsync();
		if (!string.IsNullOrWhiteSpace(filePath))
		{
			ValueSource.Constant = filePath;
		}
	}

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
}
