/*
 * Edits a hyperlink field's position, display text, URL and font by composing two value-source
 * editors and a font editor around the same field. Change notifications from each child editor are
 * forwarded to MarkChanged, so any edit inside them flags this editor as changed.
 */
using System.ComponentModel;
using BulkPDF_Business_Client_Shared.Services;
using BulkPDF_Business_Core.DocumentClasses;
using BulkPDF_Business_Core.DocumentClasses.Fields;
using BulkPDF_Business_Core.Enums;

namespace BulkPDF_Business_Client_Shared.Workflows.PdfFieldEditors;

public sealed class SpecialFieldHyperlinkEditorViewModel : SpecialFieldPositionEditorViewModelBase
{
	public SpecialFieldHyperlinkEditorViewModel(HyperlinkField field, IEnumerable<string> dataSourceHeaders, IPdfFieldEditorSupportService supportService)
		: base($"Edit {field?.FieldType}", field)
	{
		TextValueSource = new ValueSourceEditorViewModel(ClientText.Get("HyperlinkText"), dataSourceHeaders);
		TextValueSource.Attach(field.TextValueSource);
		TextValueSource.PropertyChanged += ValueSource_PropertyChanged;
		UrlValueSource = new ValueSourceEditorViewModel(ClientText.Get("HyperlinkUrl"), dataSourceHeaders);
		UrlValueSource.Attach(field.UrlValueSource);
		UrlValueSource.PropertyChanged += ValueSource_PropertyChanged;
		// The font editor reads and writes CustomFont through the getter and setter lambdas, so it
		// edits the field's options object directly. The color is passed as its current value plus
		// a setter.
		SelectFont = new SelectFontEditorViewModel(
			ClientText.Get("Font"),
			() => field.FieldSetableOptions.CustomFont,
			value => field.FieldSetableOptions.CustomFont = value,
			field.FieldSetableOptions.CustomFontColor,
			value => field.FieldSetableOptions.CustomFontColor = value,
			supportService);
		SelectFont.PropertyChanged += (_, args) =>
		{
			// This reacts only when HasChanges turns true; no action is taken when it flips back
			// to false.
			if (args.PropertyName == nameof(SelectFontEditorViewModel.HasChanges) && SelectFont.HasChanges)
			{
				MarkChanged();
			}
		};
	}

	public SelectFontEditorViewModel SelectFont { get; }

	public ValueSourceEditorViewModel TextValueSource { get; }

	public ValueSourceEditorViewModel UrlValueSource { get; }

	private void ValueSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// The text and URL editors share this handler, so an edit to either one counts the same.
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
