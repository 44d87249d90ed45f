namespace EuroDesk.Core.Update;

/// <summary>
/// Resultat d'une verification de mise a jour applicative.
/// </summary>
public sealed record UpdateCheckResult(
    bool IsUpdateAvailable,
    string CurrentVersion,
    UpdateManifest? Manifest,
    string? Error = null
);
