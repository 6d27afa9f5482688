/*
 * Binds a ValueSource to the UI with three exclusive modes, None, data source column and constant,
 * plus an optional date-time format. The mode is held in selectedType and exposed as radio-style
 * booleans whose setters act only on true; it also switches implicitly when non-blank text is
 * typed into the constant or data-source box. Attach copies a source into the properties under
 * isLoading so the change handlers do not write back, then takes the mode from the source.
 * Afterwards each edit is written straight into the attached ValueSource, and a mode switch clears
 * the inactive mode's value in both places.
 */
using System.Collections.ObjectModel;
using BulkPDF_Business_Core;
using BulkPDF_Business_Core.DocumentClasses.Fields;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace BulkPDF_Business_Client_Shared.Workflows;

public sealed partial class ValueSourceEditorViewModel : ObservableObject
{
  /// <summary>
  /// True only while Attach copies values in; change handlers and SelectMode's clearing skip their
  /// work while it is set.
  /// </summary>
  private bool isLoading;
  private readonly bool showDateTimeFormat;
  private ValueSourceType selectedType;
  /// <summary>
  /// After Attach this is the caller's instance, so edits mutate it directly.
  /// </summary>
  private ValueSource valueSource = new();

  public ValueSourceEditorViewModel(
    string title,
    IEnumerable<string>? dataSourceHeaders = null,
    bool showDateTimeFormat = false,
    Func<Task>? showDateTimeFormatInfoAsync = null)
  {
    Title = title;
    this.showDateTimeFormat = showDateTimeFormat;
    SetDataSourceHeaders(dataSourceHeaders);
    if (showDateTimeFormat)
    {
      foreach (var format in StaticHelperCore.SelectableDefaultDateformats)
      {
        DateTimeFormatOptions.Add(format);
      }
    }

    // A missing callback becomes a no-op, so the command always exists.
    ShowDateTimeFormatInfoCommand = new AsyncRelayCommand(showDateTimeFormatInfoAsync ?? (() => Task.CompletedTask));
    Attach(valueSource);
  }

  public ObservableCollection<string> DataSourceHeaders { get; } = new();
  public ObservableCollection<string> DateTimeFormatOptions { get; } = new();

  public bool IsConstantEnabled => selectedType == ValueSourceType.Constant;
  public bool IsConstantSelected
  {
    get => selectedType == ValueSourceType.Constant;
    // Setting false is ignored; a radio group deselects the old option by selecting another, which
    // calls SelectMode.
    set
    {
      if (value)
      {
        SelectMode(ValueSourceType.Constant);
      }
    }
  }

  public bool IsDataSourceEnabled => selectedType == ValueSourceType.DataSource;
  /// <summary>
  /// The format section shows in DataSource or Constant mode, or in None mode while a format is in
  /// use.
  /// </summary>
  public bool IsDateTimeFormatDataSourceEnabled => showDateTimeFormat && (IsDataSourceSelected || IsConstantSelected || UseDateTimeFormat);
  public bool IsDateTimeFormatEnabled => showDateTimeFormat && UseDateTimeFormat;
  public bool IsDataSourceSelected
  {
    get => selectedType == ValueSourceType.DataSource;
    set
    {
      if (value)
      {
        SelectMode(ValueSourceType.DataSource);
      }
    }
  }
  public bool IsNoneSelected
  {
    get => selectedType == ValueSourceType.None;
    set
    {
      if (value)
      {
        SelectMode(ValueSourceType.None);
      }
    }
  }
  public string Title { get; }
  public bool ShowDateTimeFormat => showDateTimeFormat;
  public IAsyncRelayCommand ShowDateTimeFormatInfoCommand { get; }
  public string SourceKind => valueSource.GetFieldValueSourceType().ToString();

  public void Attach(ValueSource source)
  {
    // A null source is replaced by a new empty ValueSource, so valueSource is never null.
    valueSource = source ?? new ValueSource();
    isLoading = true;
    try
    {
      DataSource = valueSource.DataSource ?? string.Empty;
      Constant = valueSource.Constant ?? string.Empty;
      DateTimeFormatString = valueSource.DateTimeFormatString ?? string.Empty;
      // A stored format switches UseDateTimeFormat on only when this editor shows formats.
      UseDateTimeFormat = showDateTimeFormat && !string.IsNullOrWhiteSpace(DateTimeFormatString);
      // Keeps a stored column selectable even when the current headers lack it.
      AddDataSourceHeaderIfMissing(DataSource);
      selectedType = valueSource.GetFieldValueSourceType();
    }
    finally
    {
      isLoading = false;
    }

    // Raised after loading ends so bindings re-read every mode flag at once.
    RaiseModePropertiesChanged();
  }

  public void SetDataSourceHeaders(IEnumerable<string>? headers)
  {
    // Clearing also drops headers added by AddDataSourceHeaderIfMissing; the DataSource value
    // itself is untouched.
    DataSourceHeaders.Clear();
    foreach (var header in headers ?? Array.Empty<string>())
    {
      // Blank and duplicate headers are skipped; comparison is case-sensitive, so "Name" and
      // "name" both stay.
      if (!string.IsNullOrWhiteSpace(header) && !DataSourceHeaders.Contains(header))
      {
        DataSourceHeaders.Add(header);
      }
    }
  }

  private static string? NullIfWhiteSpace(string? value)
  {
    return string.IsNullOrWhiteSpace(value) ? null : value;
  }

  private void AddDataSourceHeaderIfMissing(string? value)
  {
    if (!string.IsNullOrWhiteSpace(value) && !DataSourceHeaders.Contains(value))
    {
      DataSourceHeaders.Add(value);
    }
  }

  private void RaiseModePropertiesChanged()
  {
    OnPropertyChanged(nameof(IsNoneSelected));
    OnPropertyChanged(nameof(IsDataSourceSelected));
    OnPropertyChanged(nameof(IsConstantSelected));
    OnPropertyChanged(nameof(IsDataSourceEnabled));
    OnPropertyChanged(nameof(IsConstantEnabled));
    OnPropertyChanged(nameof(IsDateTimeFormatDataSourceEnabled));
    OnPropertyChanged(nameof(IsDateTimeFormatEnabled));
    OnPropertyChanged(nameof(SourceKind));
  }

  private void SelectMode(ValueSourceType type, bool clearInactiveValues = true)
  {
    // Notifications fire only on a real change, but the clearing below still runs when the same
    // mode is selected again.
    if (selectedType != type)
    {
      selectedType = type;
      RaiseModePropertiesChanged();
    }

    if (isLoading || !clearInactiveValues)
    {
      return;
    }

    switch (type)
    {
      // None wipes every value, including the format, in both the view model and the source.
      case ValueSourceType.None:
        DataSource = string.Empty;
        Constant = string.Empty;
        DateTimeFormatString = string.Empty;
        UseDateTimeFormat = false;
        valueSource.DataSource = null;
        valueSource.Constant = null;
        valueSource.DateTimeFormatString = null;
        break;
      case ValueSourceType.DataSource:
        // Setting Constant re-enters OnConstantChanged; empty text does not switch mode there, and
        // the source value is then nulled explicitly.
        Constant = string.Empty;
        valueSource.Constant = null;
        valueSource.DataSource = NullIfWhiteSpace(DataSource);
        break;
      case ValueSourceType.Constant:
        DataSource = string.Empty;
        valueSource.DataSource = null;
        // Constant mode keeps an empty string instead of null, unlike a blank data source, which
        // becomes null.
        valueSource.Constant = Constant ?? string.Empty;
        break;
    }

    OnPropertyChanged(nameof(SourceKind));
  }

  [ObservableProperty]
  private string constant = string.Empty;

  [ObservableProperty]
  private string dataSource = string.Empty;

  [ObservableProperty]
  private string dateTimeFormatString = string.Empty;

  [ObservableProperty]
  private bool useDateTimeFormat;

  partial void OnConstantChanged(string value)
  {
    if (isLoading)
    {
      return;
    }

    // Example: in DataSource mode with "Email", typing "x" switches to Constant, empties
    // DataSource and stores Constant "x"; clearing the text later does not switch back.
    if (!string.IsNullOrWhiteSpace(value) && selectedType != ValueSourceType.Constant)
    {
      SelectMode(ValueSourceType.Constant, clearInactiveValues: true);
    }

    // Other modes are reached here only with blank text, which becomes null.
    valueSource.Constant = selectedType == ValueSourceType.Constant ? (value ?? string.Empty) : NullIfWhiteSpace(value);
    OnPropertyChanged(nameof(SourceKind));
  }

  partial void OnDataSourceChanged(string value)
  {
    if (isLoading)
    {
      return;
    }

    if (!string.IsNullOrWhiteSpace(value) && selectedType != ValueSourceType.DataSource)
    {
      SelectMode(ValueSourceType.DataSource, clearInactiveValues: true);
    }

    // A typed column name missing from the headers is added to them.
    AddDataSourceHeaderIfMissing(value);
    valueSource.DataSource = selectedType == ValueSourceType.DataSource ? NullIfWhiteSpace(value) : null;
    OnPropertyChanged(nameof(SourceKind));
  }

  partial void OnDateTimeFormatStringChanged(string value)
  {
    if (isLoading)
    {
      return;
    }

    // The format is stored whatever the mode or UseDateTimeFormat.
    valueSource.DateTimeFormatString = string.IsNullOrWhiteSpace(value)
      ? null
      : value;
  }

  partial void OnUseDateTimeFormatChanged(bool value)
  {
    // No isLoading check here: switching off always empties DateTimeFormatString, which writes
    // null to the source unless loading.
    if (!value)
    {
      DateTimeFormatString = string.Empty;
    }

    OnPropertyChanged(nameof(IsDateTimeFormatDataSourceEnabled));
    OnPropertyChanged(nameof(IsDateTimeFormatEnabled));
  }
}
