/*
 * Severity levels written as each log entry's level attribute.
 */
namespace BulkPDF_Business_Core.Enums;

public enum LogLevel
{
    Step,
    Debug,
    Info,
    Warning,
    Error
}
