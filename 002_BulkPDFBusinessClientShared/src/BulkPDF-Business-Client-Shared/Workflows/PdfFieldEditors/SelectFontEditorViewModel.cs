/*
 * Edits a PDF field's font and font colour through delegates. The current font is read with
 * getFont, and each change is written back with setFont or setFontColor and then flagged with
 * MarkChanged. A mode (default, included, Windows or custom file) decides which source supplies
 * the font. Choosing a mode through the Is...Selected setters clears the other sources and commits
 * that mode's font. The included and Windows font lists come from the support service, filtered by
 * the compatibility texts. Loading runs inside Initialize, and every change handler does nothing
 * while IsInitializing is true, so filling the form from the current font writes nothing back.
 */
using BulkPDF_Business_Client_Shared.Services;
using BulkPDF_Business_Core.DocumentClasses;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;

namespace BulkPDF_Business_Client_Shared.Workflows.PdfFieldEditors;

public sealed partial class SelectFontEditorViewModel : PdfFieldEditorViewModelBase
{
    /// <summary>
    /// The edited font is not held here; every use reads it fresh through getFont, so size edits
    /// and reloads see the caller's current value.
    /// </summary>
    private readonly Func<CustomFont?> getFont;
    private readonly IPdfFieldEditorSupportService supportService;
    private readonly Action<BulkPdfColor?> setFontColor;
    private readonly Action<CustomFont?> setFont;

    [ObservableProperty]
    private CustomFont? selectedIncludedFont;

    [ObservableProperty]
    private SelectFontMode selectedMode;

    [ObservableProperty]
    private CustomFont? selectedWindowsFont;

    public ObservableCollection<CustomFont> IncludedFonts { get; } = [];
    public ObservableCollection<CustomFont> WindowsFonts { get; } = [];

    [ObservableProperty]
    private string customFontPath = string.Empty;

    [ObservableProperty]
    private string fontColorText = string.Empty;

    [ObservableProperty]
    private string fontSizeText = "8";

    [ObservableProperty]
    private string includedFontsCompatibleText = string.Empty;

    [ObservableProperty]
    private string windowsFontsCompatibleText = string.Empty;

    public SelectFontEditorViewModel(
        string title,
        Func<CustomFont?> getFont,
        Action<CustomFont?> setFont,
        BulkPdfColor? initialFontColor,
        Action<BulkPdfColor?> setFontColor,
        IPdfFieldEditorSupportService supportService) : base(title)
    {
        this.getFont = getFont ?? throw new ArgumentNullException(nameof(getFont));
        this.setFont = setFont ?? throw new ArgumentNullException(nameof(setFont));
        this.setFontColor = setFontColor ?? throw new ArgumentNullException(nameof(setFontColor));
        this.supportService = supportService ?? throw new ArgumentNullException(nameof(supportService));

        // The font lists are filled before LoadFont because LoadFont selects the current font by
        // finding a matching entry in them; with empty lists the selection would stay null.
        Initialize(() =>
        {
            FontColorText = initialFontColor?.ToString() ?? string.Empty;
            RefreshIncludedFonts();
            RefreshWindowsFonts();
            LoadFont(getFont());
        });
    }

    /// <summary>
    /// Selections and mode are reset first so nothing from the previous font survives:
    /// RefreshIncludedFonts then has no selection to restore, and LoadFont sets the mode that fits
    /// the new font. The compatibility filter texts are kept.
    /// </summary>
    public void RefreshFromSource(BulkPdfColor? fontColor)
    {
        Initialize(() =>
        {
            FontColorText = fontColor?.ToString() ?? string.Empty;
            CustomFontPath = string.Empty;
            SelectedIncludedFont = null;
            SelectedWindowsFont = null;
            SelectedMode = SelectFontMode.Default;
            RefreshIncludedFonts();
            RefreshWindowsFonts();
            LoadFont(getFont());
        });
    }

    public bool IsCustomFontEnabled => SelectedMode == SelectFontMode.CustomFont;

    /// <summary>
    /// These setters work like radio buttons: setting false is ignored, so only the newly checked
    /// option changes the mode.
    /// </summary>
    public bool IsCustomFontSelected
    {
        get => SelectedMode == SelectFontMode.CustomFont;
        set
        {
            if (value)
            {
                SelectMode(SelectFontMode.CustomFont);
            }
        }
    }

    public bool IsDefaultSelected
    {
        get => SelectedMode == SelectFontMode.Default;
        set
        {
            if (value)
            {
                SelectMode(SelectFontMode.Default);
            }
        }
    }

    public bool IsIncludedFontEnabled => SelectedMode == SelectFontMode.IncludedFont;

    public bool IsIncludedFontSelected
    {
        get => SelectedMode == SelectFontMode.IncludedFont;
        set
        {
            if (value)
            {
                SelectMode(SelectFontMode.IncludedFont);
            }
        }
    }

    public bool IsWindowsFontEnabled => SupportsWindowsFonts && SelectedMode == SelectFontMode.WindowsFont;

    public bool IsWindowsFontSelected
    {
        get => SelectedMode == SelectFontMode.WindowsFont;
        set
        {
            if (value && SupportsWindowsFonts)
            {
                SelectMode(SelectFontMode.WindowsFont);
            }
        }
    }

    public bool SupportsWindowsFonts => supportService.SupportsWindowsFonts;

    [RelayCommand]
    private void BackToBlack()
    {
        FontColorText = BulkPdfColor.FromRgb(0, 0, 0).ToString();
    }

    [RelayCommand]
    private async Task SelectFileAsync()
    {
        var path = await supportService.PickCustomFontFileAsync();
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        // Switching mode first commits whatever path is already stored; assigning the new path
        // then commits again through OnCustomFontPathChanged. If the new path equals the old one,
        // no change is raised, but the mode switch has already committed it.
        IsCustomFontSelected = true;
        CustomFontPath = path;
    }

    private void ApplyFontSizeToCurrentFont()
    {
        // Sets Size on the object from getFont and hands it back through setFont. With no current
        // font, or text such as "abc", nothing is written. float.TryParse follows the current
        // culture, so whether "10.5" parses depends on it.
        var font = getFont();
        if (font is null || !float.TryParse(FontSizeText, out var fontSize))
        {
            return;
        }

        font.Size = fontSize;
        setFont(font);
        MarkChanged();
    }

    private void ClearIncludedFont()
    {
        SelectedIncludedFont = null;
        IncludedFontsCompatibleText = string.Empty;
    }

    private void ClearWindowsFont()
    {
        SelectedWindowsFont = null;
        WindowsFontsCompatibleText = string.Empty;
    }

    private void CommitCustomFontPath()
    {
        if (!string.IsNullOrWhiteSpace(CustomFontPath))
        {
            // Only the first font read from the file is used; a file that yields none commits
            // null, the same as an empty path.
            var loadedFont = supportService.GetFontsFromFile(CustomFontPath).FirstOrDefault();
            CommitFont(loadedFont);
        }
        else
        {
            CommitFont(null);
        }
    }

    private void CommitFont(CustomFont? font)
    {
        // A size that fails to parse leaves the font's existing Size as it is, but the font is
        // still committed.
        if (font is not null && float.TryParse(FontSizeText, out var fontSize))
        {
            font.Size = fontSize;
        }

        setFont(font);
        MarkChanged();
    }

    private void LoadFont(CustomFont? font)
    {
        if (font is null)
        {
            SelectedMode = SelectFontMode.Default;
            return;
        }

        FontSizeText = font.Size.ToString();

        // Included fonts are matched by Name and Windows fonts by Path. If nothing matches, the
        // selection is null while the mode still shows that source. Any other origin throws.
        switch (font.CustomFontOriginType)
        {
            case CustomFontOriginType.Included:
                SelectedIncludedFont = IncludedFonts.FirstOrDefault(x => x.Name == font.Name);
                SelectedMode = SelectFontMode.IncludedFont;
                break;
            case CustomFontOriginType.Local:
                SelectedWindowsFont = WindowsFonts.FirstOrDefault(x => x.Path == font.Path);
                SelectedMode = SelectFontMode.WindowsFont;
                break;
            case CustomFontOriginType.User:
                CustomFontPath = font.Path;
                SelectedMode = SelectFontMode.CustomFont;
                break;
            default:
                throw new NotImplementedException($"Unsupported font origin type: {font.CustomFontOriginType}");
        }
    }

    private void RefreshIncludedFonts()
    {
        // The selection is saved before Clear and restored by matching Path and Name in the new
        // list. A font that the new filter excludes ends up deselected; outside initialization,
        // that null reaches OnSelectedIncludedFontChanged, which commits it while included mode is
        // active.
        var selectedFont = SelectedIncludedFont;
        IncludedFonts.Clear();

        foreach (var font in supportService.GetIncludedFonts(IncludedFontsCompatibleText))
        {
            IncludedFonts.Add(font);
        }

        if (selectedFont is not null)
        {
            SelectedIncludedFont = IncludedFonts.FirstOrDefault(x => x.Path == selectedFont.Path && x.Name == selectedFont.Name);
        }
    }

    private void RefreshWindowsFonts()
    {
        var selectedFont = SelectedWindowsFont;
        WindowsFonts.Clear();

        // Without Windows font support, the list stays empty and the previous selection is not
        // restored.
        if (!supportService.SupportsWindowsFonts)
        {
            return;
        }

        foreach (var font in supportService.GetWindowsFonts(WindowsFontsCompatibleText))
        {
            WindowsFonts.Add(font);
        }

        if (selectedFont is not null)
        {
            SelectedWindowsFont = WindowsFonts.FirstOrDefault(x => x.Path == selectedFont.Path && x.Name == selectedFont.Name);
        }
    }

    private void SelectMode(SelectFontMode mode)
    {
        // The mode is set before the clearing steps. Clearing SelectedIncludedFont or
        // SelectedWindowsFont and emptying CustomFontPath then reach change handlers that commit
        // only for the active mode, so they do not write null over the font committed here. For
        // example, going from included to Windows, the null included selection is ignored and only
        // SelectedWindowsFont is committed.
        SelectedMode = mode;

        switch (mode)
        {
            case SelectFontMode.Default:
                ClearIncludedFont();
                ClearWindowsFont();
                CustomFontPath = string.Empty;
                CommitFont(null);
                break;
            case SelectFontMode.IncludedFont:
                ClearWindowsFont();
                CustomFontPath = string.Empty;
                CommitFont(SelectedIncludedFont);
                break;
            case SelectFontMode.WindowsFont:
                ClearIncludedFont();
                CustomFontPath = string.Empty;
                CommitFont(SelectedWindowsFont);
                break;
            case SelectFontMode.CustomFont:
                ClearIncludedFont();
                ClearWindowsFont();
                CommitCustomFontPath();
                break;
            default:
                throw new NotImplementedException($"Unsupported font mode: {mode}");
        }
    }

    private static BulkPdfColor? TryParseColor(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // "#FF8000" becomes "FF8000" and yields RGB 255, 128, 0. Eight digits go to FromArgb, with
        // the first pair as its first argument. Other lengths give null, and so do non-hex digits,
        // because Convert.ToByte throws and the exception is caught.
        var hexColor = value.Trim().TrimStart('#');
        try
        {
            if (hexColor.Length == 6)
            {
                return BulkPdfColor.FromRgb(
                    Convert.ToByte(hexColor[..2], 16),
                    Convert.ToByte(hexColor.Substring(2, 2), 16),
                    Convert.ToByte(hexColor.Substring(4, 2), 16));
            }

            if (hexColor.Length == 8)
            {
                return BulkPdfColor.FromArgb(
                    Convert.ToByte(hexColor[..2], 16),
                    Convert.ToByte(hexColor.Substring(2, 2), 16),
                    Convert.ToByte(hexColor.Substring(4, 2), 16),
                    Convert.ToByte(hexColor.Substring(6, 2), 16));
            }
        }
        catch
        {
        }

        return null;
    }

    partial void OnCustomFontPathChanged(string value)
    {
        if (!IsInitializing && IsCustomFontSelected)
        {
            CommitCustomFontPath();
        }
    }

    partial void OnFontColorTextChanged(string value)
    {
        if (IsInitializing)
        {
            return;
        }

        // Text that does not parse clears the colour by passing null, for example a half-typed
        // "#FF0".
        setFontColor(TryParseColor(value));
        MarkChanged();
    }

    partial void OnFontSizeTextChanged(string value)
    {
        if (IsInitializing)
        {
            return;
        }

        ApplyFontSizeToCurrentFont();
    }

    partial void OnIncludedFontsCompatibleTextChanged(string value)
    {
        if (!IsInitializing)
        {
            RefreshIncludedFonts();
        }
    }

    partial void OnSelectedIncludedFontChanged(CustomFont? value)
    {
        if (!IsInitializing && IsIncludedFontSelected)
        {
            CommitFont(value);
        }
    }

    /// <summary>
    /// The Is... properties are computed from SelectedMode, so each must be announced here for
    /// bindings to refresh.
    /// </summary>
    partial void OnSelectedModeChanged(SelectFontMode value)
    {
        OnPropertyChanged(nameof(IsDefaultSelected));
        OnPropertyChanged(nameof(IsIncludedFontSelected));
        OnPropertyChanged(nameof(IsIncludedFontEnabled));
        OnPropertyChanged(nameof(IsWindowsFontSelected));
        OnPropertyChanged(nameof(IsWindowsFontEnabled));
        OnPropertyChanged(nameof(IsCustomFontSelected));
        OnPropertyChanged(nameof(IsCustomFontEnabled));
    }

    partial void OnSelectedWindowsFontChanged(CustomFont? value)
    {
        if (!IsInitializing && IsWindowsFontSelected)
        {
            CommitFont(value);
        }
    }

    partial void OnWindowsFontsCompatibleTextChanged(string value)
    {
        if (!IsInitializing)
        {
            RefreshWindowsFonts();
        }
    }

}
