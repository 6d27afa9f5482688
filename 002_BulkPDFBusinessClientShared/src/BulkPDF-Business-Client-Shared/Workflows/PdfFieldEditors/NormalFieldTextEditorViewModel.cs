/*
 * Holds the editor state for a text box field. The constructor copies the field's name, type,
 * font, alignment and write-protection settings into bindable properties and two child editors,
 * and later edits are written straight back to the field's FieldSetableOptions. Value-source and
 * font edits reach this editor through the child editors' PropertyChanged events and mark it
 * changed; alignment and write-protection edits mark it changed directly. For XFA documents, both
 * the alignment and write-protection flags report as disabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using BulkPDF_Business_Client_Shared.Services;
using BulkPDF_Business_Core.DocumentClasses;
using BulkPDF_Business_Core.DocumentClasses.Fields;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace BulkPDF_Business_Client_Shared.Workflows.PdfFieldEditors;

public sealed partial class NormalFieldTextEditorViewModel : PdfFieldEditorViewModelBase
{
    /// <summary>
    /// Kept as NormalField. Every edit below writes into its FieldSetableOptions, so the editor
    /// changes the caller's field object in place.
    /// </summary>
    private readonly NormalField field;

    /// <summary>
    /// Null means no alignment is chosen. It also starts null when the field's stored alignment
    /// matches none of the TextAlignment values.
    /// </summary>
    [ObservableProperty]
    private TextAlignmentNamedContainer? selectedTextAlignment;

    [ObservableProperty]
    private bool writeProtection;

    public NormalFieldTextEditorViewModel(
        TextBoxField field,
        IEnumerable<string> dataSourceHeaders,
        bool isPdfXfa,
        IPdfFieldEditorSupportService supportService,
        bool showWriteProtection = true,
        Func<Task>? showDateTimeFormatInfoAsync = null,
        ITextResourceService? textResourceService = null)
        : base("Edit " + field.Name)
    {
        this.field = field ?? throw new ArgumentNullException(nameof(field));
        // Falls back to a default resource source when none is passed, so the two GetString calls
        // below always have an instance to call.
        textResourceService ??= new DefaultTextResourceService();

        FieldName = field.Name;
        FieldType = field.FieldType;
        ShowWriteProtection = showWriteProtection;
        IsWriteProtectionEnabled = !isPdfXfa;
        IsTextAlignmentEnabled = !isPdfXfa;

        ValueSource = new ValueSourceEditorViewModel(
            textResourceService.GetString("DataSource"),
            dataSourceHeaders,
            showDateTimeFormat: true,
            showDateTimeFormatInfoAsync: showDateTimeFormatInfoAsync);

        // Attach runs before the handler is added on the next line, so notifications raised while
        // the child loads the stored value source do not mark this editor changed.
        ValueSource.Attach(field.FieldSetableOptions.ValueSource);
        ValueSource.PropertyChanged += ValueSource_PropertyChanged;

        SelectFont = new SelectFontEditorViewModel(
            textResourceService.GetString("Font"),
            () => field.FieldSetableOptions.CustomFont,
            value => field.FieldSetableOptions.CustomFont = value,
            field.FieldSetableOptions.CustomFontColor,
            value => field.FieldSetableOptions.CustomFontColor = value,
            supportService);

        SelectFont.PropertyChanged += SelectFont_PropertyChanged;

        // Builds one container per TextAlignment value and keeps the one equal to the stored
        // alignment. Assigning the backing field instead of SelectedTextAlignment skips
        // OnSelectedTextAlignmentChanged, so loading neither rewrites the field nor calls
        // MarkChanged.
        foreach (var textAlignment in Enum.GetValues<TextAlignment>())
        {
            var container = new TextAlignmentNamedContainer(textAlignment);
            TextAlignments.Add(container);

            if (field.FieldSetableOptions.TextAlignment == textAlignment)
            {
                selectedTextAlignment = container;
            }
        }

        // Set through the backing field for the same reason: OnWriteProtectionChanged does not run
        // during construction.
        writeProtection = field.FieldSetableOptions.WriteProtection;
    }

    public ObservableCollection<TextAlignmentNamedContainer> TextAlignments { get; } = new();

    public string FieldName { get; }

    public string FieldType { get; }

    public bool IsTextAlignmentEnabled { get; }

    public bool IsWriteProtectionEnabled { get; }

    public SelectFontEditorViewModel SelectFont { get; }

    public bool ShowWriteProtection { get; }

    public ValueSourceEditorViewModel ValueSource { get; }

    /// <summary>
    /// Generates ResetTextAlignmentCommand. If the selection is already null the generated setter
    /// sees no change, so nothing is recorded.
    /// </summary>
    [RelayCommand]
    private void ResetTextAlignment()
    {
        SelectedTextAlignment = null;
    }

    private void SelectFont_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Reacts only when the font editor raises HasChanges and it is true; other font property
        // notifications do not mark this editor changed.
        if (e.PropertyName == nameof(SelectFontEditorViewModel.HasChanges) &&
            SelectFont.HasChanges)
        {
            MarkChanged();
        }
    }

    private void ValueSource_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only these four value-source properties count as edits; any other notification from the
        // child is ignored.
        if (e.PropertyName is
            nameof(ValueSourceEditorViewModel.Constant) or
            nameof(ValueSourceEditorViewModel.DataSource) or
            nameof(ValueSourceEditorViewModel.DateTimeFormatString) or
            nameof(ValueSourceEditorViewModel.SourceKind))
        {
            MarkChanged();
        }
    }

    partial void OnSelectedTextAlignmentChanged(TextAlignmentNamedContainer? value)
    {
        // A null selection, as set by ResetTextAlignment, clears the stored alignment to null.
        field.FieldSetableOptions.TextAlignment = value?.EmbeddedEnum;
        MarkChanged();
    }

    partial void OnWriteProtectionChanged(bool value)
    {
        field.FieldSetableOptions.WriteProtection = value;

        // The field is updated even while initializing; only the change flag is held back.
        if (!IsInitializing)
        {
            MarkChanged();
        }
    }
}
