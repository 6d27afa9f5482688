/*
 * Describes a selectable font by its display name, file path, internal name, size, and origin as
 * an included, local or user font. Only Size can change after construction, and ToString returns
 * Name so lists display it.
 */
namespace BulkPDF_Business_Core.DocumentClasses;

public enum CustomFontOriginType
{
    Included,
    Local,
    User
}

public sealed class CustomFont
{
    public CustomFont(string name, string path, string internalName, float size, CustomFontOriginType customFontOriginType)
    {
        Name = name;
        Path = path;
        InternalName = internalName;
        Size = size;
        CustomFontOriginType = customFontOriginType;
    }

    public string Name { get; }

    public string Path { get; }

    public string InternalName { get; }

    public float Size { get; set; }

    public CustomFontOriginType CustomFontOriginType { get; }

    public override string ToString() => Name;
}
