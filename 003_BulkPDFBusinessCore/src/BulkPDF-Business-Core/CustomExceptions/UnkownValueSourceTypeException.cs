/*
 * Exception with a fixed English message for a value source type that cannot be handled.
 */
namespace BulkPDF_Business_Core.CustomExceptions;

public class UnkownValueSourceTypeException() : Exception("The value source type is unknown.");
