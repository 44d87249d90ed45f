/*
 * Licensing levels. Locked is zero, so default(LicenseMode) is Locked.
 */
namespace EuroDesk.Core.Licensing;

public enum LicenseMode
{
    Locked = 0,
    Trial = 1,
    Full = 2
}
