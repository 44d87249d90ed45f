namespace EuroDesk.Core.Vision;

/// <summary>
/// Resultat lisible renvoye par le service de vision.
/// </summary>
public record VisionResult(
    bool Success,
    string? Authority,
    string? Denomination,
    string? Mint,
    string? Material,
    string? DateText,
    string? ObverseLegend,
    string? ReverseLegend,
    string? Description,
    string? Confidence,
    string? Error
);
