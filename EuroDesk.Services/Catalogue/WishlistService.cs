/*
 * Reads and edits the user's wishlist, a set of coin type ids stored in the user database, and
 * resolves wanted ids into catalogue types with their images. The types come straight from the
 * catalogue, so editorial overrides are not applied to them here.
 */
using EuroDesk.Core.Catalogue;
using EuroDesk.Core.Entities;
using EuroDesk.Data;
using Microsoft.EntityFrameworkCore;

namespace EuroDesk.Services.Catalogue;

public class WishlistService : IWishlistService
{
    private readonly UserDbContext _user;
    private readonly CatalogDbContext _catalog;

    public WishlistService(UserDbContext user, CatalogDbContext catalog)
    {
        _user = user;
        _catalog = catalog;
    }

    public async Task<IReadOnlyList<Guid>> GetWantedIdsAsync(CancellationToken ct = default)
        => await _user.Wishlist.AsNoTracking().Select(w => w.CoinTypeId).ToListAsync(ct);

    public async Task<bool> IsWantedAsync(Guid coinTypeId, CancellationToken ct = default)
        => await _user.Wishlist.AsNoTracking().AnyAsync(w => w.CoinTypeId == coinTypeId, ct);

    public async Task<IReadOnlyList<CoinType>> GetWantedAsync(CancellationToken ct = default)
    {
        var ids = await _user.Wishlist.AsNoTracking().Select(w => w.CoinTypeId).ToListAsync(ct);
        // An empty wishlist returns before the catalogue query; ids with no catalogue row are
        // missing from the result, which is sorted by Authority.
        if (ids.Count == 0) return Array.Empty<CoinType>();
        return await _catalog.CoinTypes.AsNoTracking()
            .Include(t => t.Images)
            .Where(t => ids.Contains(t.Id))
            .OrderBy(t => t.Authority)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Adding an id that is already present or removing an absent one changes nothing, and only the
    /// first matching row is removed; SaveChangesAsync runs in every case.
    /// </summary>
    public async Task SetWantedAsync(Guid coinTypeId, bool wanted, CancellationToken ct = default)
    {
        var existing = await _user.Wishlist.FirstOrDefaultAsync(w => w.CoinTypeId == coinTypeId, ct);
        if (wanted)
        {
            if (existing is null)
                _user.Wishlist.Add(new UserWishlist { CoinTypeId = coinTypeId });
        }
        else if (existing is not null)
        {
            _user.Wishlist.Remove(existing);
        }
        await _user.SaveChangesAsync(ct);
    }
}
