/*
 * Loads catalogue coin types with their images and lays the user's editorial overrides over them
 * before handing them out. It either attaches them to a batch of collection coins or returns a
 * single type. Both paths read without tracking, so the overlaid values live only on the returned
 * objects and are never written back to the catalogue.
 */
using EuroDesk.Core.Catalogue;
using EuroDesk.Core.Entities;
using EuroDesk.Data;
using Microsoft.EntityFrameworkCore;

namespace EuroDesk.Services.Catalogue;

/// <summary>Résout les types de monnaie d'une liste de pièces, avec les surcharges éditoriales appliquées.</summary>
public class CoinTypeResolver
{
    private readonly CatalogDbContext _catalog;
    private readonly IEditorialOverrideService _overrides;

    public CoinTypeResolver(CatalogDbContext catalog, IEditorialOverrideService overrides)
    {
        _catalog = catalog;
        _overrides = overrides;
    }

    public async Task AttachAsync(IReadOnlyCollection<CollectionCoin> coins, CancellationToken ct = default)
    {
        // Coins without a type id are skipped and repeated ids collapse, so the catalogue is
        // queried once per batch; an empty list returns before any query.
        var ids = coins.Where(c => c.CoinTypeId is not null).Select(c => c.CoinTypeId!.Value).Distinct().ToList();
        if (ids.Count == 0) return;
        var types = await _catalog.CoinTypes.AsNoTracking()
            .Include(t => t.Images)
            .Where(t => ids.Contains(t.Id))
            .ToListAsync(ct);
        await _overrides.ApplyAsync(types, ct);
        var dict = types.ToDictionary(t => t.Id);
        // Coins whose type id has no catalogue row keep their current CoinType.
        foreach (var c in coins)
            if (c.CoinTypeId is { } id && dict.TryGetValue(id, out var t)) c.CoinType = t;
    }

    public async Task<CoinType?> GetAsync(Guid id, CancellationToken ct = default)
    {
        var t = await _catalog.CoinTypes.AsNoTracking().Include(x => x.Images)
            .FirstOrDefaultAsync(x => x.Id == id, ct);
        await _overrides.ApplyOneAsync(t, ct);
        return t;
    }
}
