namespace EuroDesk.Core.Update;

/// <summary>
/// Manifeste de mise a jour applicative.
/// </summary>
public sealed record UpdateManifest(
    string Version,
    string Url,
    string Sha256,
    string Signature,
    bool Mandatory,
    string ReleaseNotes
);
