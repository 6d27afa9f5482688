/*
 * Parameterless exception types for failed license checks, each taking its message from the
 * project's resources, so the text follows the resource culture current when it is thrown.
 */
using BulkPDF_Business_Core.Properties;

namespace BulkPDF_Business_Core.CustomExceptions;

public class LicenseKeyIsUnkownException() : Exception(Resources.LicenseKeyIsUnkown);

public class LicenseKeyIsNotValidByCheck() : Exception(Resources.LicenseKeyIsNotValidByCheck);

public class LicenseKeyIsCurrentlyAlreadyInUseByMultipleDevice() : Exception(Resources.TheLicenseKeyIsCurrentlyAlreadyUsedByTooManyDevices);

public class LicenseKeyAlreadyExpiredException() : Exception(Resources.TheLicenseKeyHasAlreadyExpired);

public class LicenseConfirmationDeviceIdDoesNotMatchWithTheCurrentOneException() : Exception(Resources.TheDeviceIDInTheLicenseConfirmationFileDoesNotMatchTheCurrentDeviceID);
