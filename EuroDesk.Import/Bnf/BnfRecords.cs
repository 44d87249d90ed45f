/*
 * Two positional records hold a coin's catalogue fields and the links to its obverse and reverse
 * images.
 */
namespace EuroDesk.Import.Bnf;

public record BnfCoinRecord(string ArkCb, string Title, string? Denomination, string? Metal, string? TribeFr,
    string TypeName, int? DateFrom, int? DateTo, decimal? DiameterMm);

public record BnfFaces(string GallicaArk, string? ObverseUrl, string? ReverseUrl);
