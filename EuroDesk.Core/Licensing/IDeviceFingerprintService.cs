/*
 * Supplies the single fingerprint string for this device, in the form
 * ILicenseServerClient.ActivateAsync takes.
 */
namespace EuroDesk.Core.Licensing;

public interface IDeviceFingerprintService
{
    string Fingerprint();
}
