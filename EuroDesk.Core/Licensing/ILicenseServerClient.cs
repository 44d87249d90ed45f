/*
 * Remote licence calls. Activation sends an email, a key and the device fingerprint, while
 * validation and deactivation identify the licence by its raw token string.
 */
namespace EuroDesk.Core.Licensing;

public interface ILicenseServerClient
{
    Task<ServerActivation> ActivateAsync(string email, string key, string deviceFingerprint, CancellationToken ct = default);
    Task<ServerValidation> ValidateAsync(string rawToken, CancellationToken ct = default);
    Task DeactivateAsync(string rawToken, CancellationToken ct = default);
    Task RequestTrialAsync(string email, CancellationToken ct = default);
}
