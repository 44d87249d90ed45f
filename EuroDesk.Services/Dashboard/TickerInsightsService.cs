/*
 * Builds the dashboard ticker summary from the catalogue database and the user's collection
 * database. GetAsync first loads a light projection of every coin type and the set of owned type
 * ids. From these it derives per-authority coverage, the latest commemorative year with one random
 * coin from that year, and the lowest plausible mintage. Full coin type rows are loaded only for
 * the picked coin and the lowest-mintage coin.
 */
using EuroDesk.Core;
using EuroDesk.Core.Dashboard;
using EuroDesk.Core.Entities;
using EuroDesk.Data;
using Microsoft.EntityFrameworkCore;

namespace EuroDesk.Services.Dashboard;

/// <summary>Computes the ticker's facts over the two databases, no UI involved.</summary>
public class TickerInsightsService : ITickerInsightsService
{
    /// <summary>
    /// Below this, a mintage figure is implausible and almost certainly a data-entry
    /// error (e.g. a per-mille value typed as 8), so we don't display it.
    /// </summary>
    private const long MinPlausibleMintage = 1000;

    private readonly CatalogDbContext _catalog;
    private readonly UserDbContext _user;

    public TickerInsightsService(CatalogDbContext catalog, UserDbContext user)
    {
        _catalog = catalog;
        _user = user;
    }

    public async Task<TickerInsights> GetAsync(CancellationToken ct = default)
    {
        // Bulk reads first, closed before the one-row lookups below.
        var types = await _catalog.CoinTypes.AsNoTracking()
            .Select(t => new { t.Id, t.Authority, t.Kind, t.DateFrom }).ToListAsync(ct);

        // Collection coins without a linked type are skipped, and the ids go into a hash set so
        // the membership checks below are cheap.
        var ownedIds = (await _user.CollectionCoins.AsNoTracking()
            .Where(c => c.CoinTypeId != null).Select(c => c.CoinTypeId!.Value)
            .Distinct().ToListAsync(ct)).ToHashSet();

        // Authorities with blank names and those with nothing owned are dropped. Ties on owned
        // count go to the higher share, so 3 of 5 (0.6) ranks above 3 of 10 (0.3). A group is
        // never empty, so the division never sees zero.
        var coverage = types.Where(t => !string.IsNullOrWhiteSpace(t.Authority))
            .GroupBy(t => t.Authority!)
            .Select(g => new CountryProgress(g.Key,
                g.Count(t => ownedIds.Contains(t.Id)),
                g.Count()))
            .Where(p => p.OwnedTypes > 0)
            .OrderByDescending(p => p.OwnedTypes)
            .ThenByDescending(p => (double)p.OwnedTypes / p.CatalogueTypes)
            .ToList();

        // Commemoratives that carry a date (the year) feed the latest-year line.
        var commemoratives = types
            .Where(t => t.Kind == CoinKind.Commemorative2Euro && t.DateFrom.HasValue).ToList();
        int? latestYear = commemoratives.Count > 0 ? commemoratives.Max(t => t.DateFrom) : null;

        var latestIn = commemoratives.Where(t => t.DateFrom == latestYear).ToList();
        // The pick is random, so repeated calls can show different coins from the same year.
        Guid? pickedId = latestIn.Count > 0
            ? latestIn[Random.Shared.Next(latestIn.Count)].Id : null;

        CoinType? pickedType = pickedId is null ? null
            : await _catalog.CoinTypes.AsNoTracking().FirstOrDefaultAsync(t => t.Id == pickedId, ct);

        // The filter ensures that Year and Mintage are non-null, which the forced reads of those
        // values below rely on.
        var lowest = await _catalog.CoinVariants.AsNoTracking()
            .Where(v => v.Mintage != null && v.Mintage >= MinPlausibleMintage && v.Year != null)
            .OrderBy(v => v.Mintage)
            .Select(v => new { v.CoinTypeId, v.Year, v.Mintage })
            .FirstOrDefaultAsync(ct);

        MintageFact? mintageFact = null;
        if (lowest is not null)
        {
            var type = await _catalog.CoinTypes.AsNoTracking()
                .FirstOrDefaultAsync(t => t.Id == lowest.CoinTypeId, ct);
            // If the variant's type row is missing, no mintage fact is shown.
            if (type is not null)
                mintageFact = new MintageFact(type, lowest.Year!.Value, lowest.Mintage!.Value);
        }

        // The owned count includes only owned ids that also exist in the catalogue.
        return new TickerInsights(
            types.Count,
            types.Count(t => ownedIds.Contains(t.Id)),
            coverage,
            latestYear,
            latestIn.Count,
            latestIn.Count(t => ownedIds.Contains(t.Id)),
            pickedType,
            mintageFact);
    }
}
