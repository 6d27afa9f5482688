/*
 * Text alignment values; the container wraps one so that its ToString gives the bare name, such as
 * Center.
 */
namespace BulkPDF_Business_Core.DocumentClasses;

public enum TextAlignment
{
    Left,
    Center,
    Right
}

public sealed class TextAlignmentNamedContainer
{
    public TextAlignmentNamedContainer(TextAlignment embeddedEnum)
    {
        EmbeddedEnum = embeddedEnum;
    }

    public TextAlignment EmbeddedEnum { get; }

    public override string ToString() => EmbeddedEnum.ToString();
}
