/*
 * Snapshot of catalogue and collection figures, with per-country progress, latest-year
 * commemorative counts and the lowest-mintage fact. LatestCommemorativeYear is the only member
 * declared nullable.
 */
using EuroDesk.Core.Entities;

namespace EuroDesk.Core.Dashboard;

public record TickerInsights(
    int CatalogueTypes,
    int OwnedTypes,
    IReadOnlyList<CountryProgress> Countries,
    int? LatestCommemorativeYear,
    int LatestYearCommemoratives,
    int LatestYearOwned,
    CoinType LatestCommemorative,
    MintageFact LowestMintage);
