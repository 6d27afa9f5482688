/*
 * Groups the recipient, subject and body of a serial letter, each a value source that starts as a
 * new default.
 */
using BulkPDF_Business_Core.DocumentClasses.Fields;

namespace BulkPDF_Business_Core.Configuration;

public sealed class SerialLetter
{
    public ValueSource Recipient { get; set; } = new();

    public ValueSource Subject { get; set; } = new();

    public ValueSource Body { get; set; } = new();
}
