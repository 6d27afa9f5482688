using System.ComponentModel;
using BulkPDF_Business_Core.DocumentClasses;
using BulkPDF_Business_Core.DocumentClasses.Fields;
using BulkPDF_Business_Core.Enums;

namespace BulkPDF_Business_Client_Shared.Workflows.PdfFieldEditors;

public sealed class SpecialFieldHyperlinkEditorViewModel : SpecialFieldPositionEditorViewModelBase
{
	public SelectFontEditorViewModel SelectFont { get; }

	public ValueSourceEditorViewModel TextValueSource { get; }

	public ValueSourceEditorViewModel UrlValueSource { get; }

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
