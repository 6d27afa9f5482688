/*
 * Shared base for special-field editors, showing a field's page number, position and optional size
 * as text. Initialize fills the backing fields directly, so the change hooks stay silent while
 * values load. After that, each text change is parsed with the invariant culture and, only on
 * success, written to the field and followed by MarkChanged. Fields that do not implement
 * ISizeProperty have no size, so their size texts stay empty and any size edits are ignored.
 */
using System.Drawing;
using System.Globalization;
using BulkPDF_Business_Core.DocumentClasses.Fields;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BulkPDF_Business_Client_Shared.Workflows.PdfFieldEditors;

public abstract partial class SpecialFieldPositionEditorViewModelBase : PdfFieldEditorViewModelBase
{
	private readonly SpecialField specialField;
	private readonly ISizeProperty? sizeProperty;

	[ObservableProperty]
	private string pageNumberText = string.Empty;

	[ObservableProperty]
	private string xPositionText = string.Empty;

	[ObservableProperty]
	private string xSizeText = string.Empty;

	[ObservableProperty]
	private string yPositionText = string.Empty;

	[ObservableProperty]
	private string ySizeText = string.Empty;

	protected SpecialFieldPositionEditorViewModelBase(string title, SpecialField specialField)
		: base(title)
	{
		// This throws before any subclass constructor body runs, so the subclasses' later uses of
		// the field never see null.
		this.specialField = specialField ?? throw new ArgumentNullException(nameof(specialField));
		sizeProperty = specialField as ISizeProperty;
		FieldType = specialField.FieldType;
		Initialize(() =>
		{
			pageNumberText = specialField.PageNumber.ToString(CultureInfo.InvariantCulture);
			xPositionText = specialField.Position.X.ToString(CultureInfo.InvariantCulture);
			yPositionText = specialField.Position.Y.ToString(CultureInfo.InvariantCulture);
			xSizeText = sizeProperty?.Size.Width.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
			ySizeText = sizeProperty?.Size.Height.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
		});
	}

	public string FieldType { get; }

	public bool HasSize => sizeProperty is not null;

	partial void OnPageNumberTextChanged(string value)
	{
		// Only integers are accepted: "3" sets page 3, while "3.0" or "" is rejected. The number
		// is not checked against a page range.
		if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int pageNumber))
		{
			specialField.PageNumber = pageNumber;
			MarkChanged();
		}
	}

	partial void OnXPositionTextChanged(string value)
	{
		if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float xPos))
		{
			// The new point keeps the current Y so that only X changes; the Y hook does the same
			// for Y.
			specialField.Position = new PointF(xPos, specialField.Position.Y);
			MarkChanged();
		}
	}

	partial void OnXSizeTextChanged(string value)
	{
		if (sizeProperty is not null && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float x))
		{
			// Width and height are edited separately, and each keeps the other dimension from the
			// current Size.
			sizeProperty.Size = new SizeF(x, sizeProperty.Size.Height);
			MarkChanged();
		}
	}

	partial void OnYPositionTextChanged(string value)
	{
		if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float yPos))
		{
			specialField.Position = new PointF(specialField.Position.X, yPos);
			MarkChanged();
		}
	}

	partial void OnYSizeTextChanged(string value)
	{
		if (sizeProperty is not null && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
		{
			sizeProperty.Size = new SizeF(sizeProperty.Size.Width, y);
			MarkChanged();
		}
	}
}
