namespace EuroDesk.Core.Images;

/// <summary>
/// A picked image once copied into the data root: where it is stored and its SHA-256.
/// </summary>
public record StoredImage(string LocalPath, string Sha256);
