/*
 * Contract exposing the current LicenseMode and LicenseState, with initialization, refresh,
 * activation, trial request, validation and device deactivation. The operations that return a
 * LicenseResult are asynchronous, while Refresh is synchronous. StateChanged notifies listeners
 * when the state changes.
 */
namespace EuroDesk.Core.Licensing;

public interface ILicenseEngine
{
    LicenseMode Mode { get; }

    LicenseState State { get; }

    Task InitializeAsync(CancellationToken ct = default);

    void Refresh();

    Task<LicenseResult> ActivateAsync(string email, string key, CancellationToken ct = default);

    Task<LicenseResult> RequestTrialAsync(string email, CancellationToken ct = default);

    Task<LicenseResult> ValidateAsync(CancellationToken ct = default);

    Task<LicenseResult> DeactivateDeviceAsync(CancellationToken ct = default);

    event EventHandler? StateChanged;
}
