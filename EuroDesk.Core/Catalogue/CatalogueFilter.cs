/*
 * Optional catalogue criteria. Every member defaults to null, so new CatalogueFilter() sets none
 * of them.
 */
namespace EuroDesk.Core.Catalogue;

public record CatalogueFilter(
    string? Country = null,
    string? Denomination = null,
    CoinKind? Kind = null);
