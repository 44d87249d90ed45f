/*
 * Turns a raw token string into a LicenseToken, through either Verify or Peek.
 */
namespace EuroDesk.Core.Licensing;

public interface ILicenseTokenVerifier
{
    LicenseToken Verify(string rawToken);
    LicenseToken Peek(string rawToken);
}
