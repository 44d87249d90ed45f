namespace EuroDesk.Core.Update;

/// <summary>
/// Informations d'une mise a jour de remplacement de la base de donnees.
/// </summary>
public record BaseUpdateInfo(
    string Version,
    string Url,
    string Checksum,
    long SizeBytes
);
