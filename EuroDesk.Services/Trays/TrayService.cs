/*
 * Manages trays and the placement of collection coins in them, backed by UserDbContext. The link
 * is stored on the coin as TrayId and TrayPosition, so assigning, unassigning and deleting a tray
 * all edit coins. Methods that change data load a tracked entity, edit it and save once, and they
 * return quietly when the id is unknown. Reads use no-tracking queries and hand the coins to the
 * resolver before returning them.
 */
using EuroDesk.Core;
using EuroDesk.Core.Entities;
using EuroDesk.Core.Trays;
using EuroDesk.Data;
using EuroDesk.Services.Catalogue;
using Microsoft.EntityFrameworkCore;

namespace EuroDesk.Services.Trays;

public class TrayService : ITrayService
{
    private readonly UserDbContext _db;
    private readonly CoinTypeResolver _resolver;

    public TrayService(UserDbContext db, CoinTypeResolver resolver)
    {
        _db = db;
        _resolver = resolver;
    }

    public async Task<IReadOnlyList<Tray>> GetAllAsync(CancellationToken ct = default)
    {
        return await _db.Trays.AsNoTracking()
            .Include(t => t.Coins)
            .OrderBy(t => t.Name)
            .ToListAsync(ct);
    }

    public async Task<Guid> CreateAsync(string name, int rows, int columns, string? location, CancellationToken ct = default)
    {
        // A blank name falls back to "Nouveau plateau". Rows and columns are clamped to 1..20, so
        // 0 becomes 1 and 25 becomes 20.
        var tray = new Tray
        {
            Name = string.IsNullOrWhiteSpace(name) ? "Nouveau plateau" : name.Trim(),
            Rows = Math.Clamp(rows, 1, 20),
            Columns = Math.Clamp(columns, 1, 20),
            PhysicalLocation = location,
        };
        _db.Trays.Add(tray);
        await _db.SaveChangesAsync(ct);
        return tray.Id;
    }

    public async Task RenameAsync(Guid id, string name, string? location, CancellationToken ct = default)
    {
        var t = await _db.Trays.FirstOrDefaultAsync(x => x.Id == id, ct);
        if (t == null) return;
        // A blank name keeps the current name, but a blank location clears the stored location to
        // null.
        t.Name = string.IsNullOrWhiteSpace(name) ? t.Name : name.Trim();
        t.PhysicalLocation = string.IsNullOrWhiteSpace(location) ? null : location.Trim();
        await _db.SaveChangesAsync(ct);
    }

    public async Task DeleteAsync(Guid id, CancellationToken ct = default)
    {
        // Coins are included so that their links can be cleared in the same save as the tray
        // removal.
        var t = await _db.Trays.Include(x => x.Coins).FirstOrDefaultAsync(x => x.Id == id, ct);
        if (t == null) return;
        // The coins stay in the collection; they only lose their tray and position.
        foreach (var c in t.Coins)
        {
            c.TrayId = null;
            c.TrayPosition = null;
        }
        _db.Trays.Remove(t);
        await _db.SaveChangesAsync(ct);
    }

    public async Task<IReadOnlyList<CollectionCoin>> GetTrayCoinsAsync(Guid trayId, CancellationToken ct = default)
    {
        var coins = await _db.CollectionCoins.AsNoTracking()
            .Include(c => c.Images)
            .Where(c => c.TrayId == trayId)
            .ToListAsync(ct);
        await _resolver.AttachAsync(coins, ct);
        return coins;
    }

    public async Task<IReadOnlyList<CollectionCoin>> GetUnassignedAsync(CancellationToken ct = default)
    {
        // Only owned coins without a tray are returned, newest first.
        var coins = await _db.CollectionCoins.AsNoTracking()
            .Include(c => c.Images)
            .Where(c => c.Status == CoinStatus.Owned && c.TrayId == null)
            .OrderByDescending(c => c.CreatedAt)
            .ToListAsync(ct);
        await _resolver.AttachAsync(coins, ct);
        return coins;
    }

    public async Task AssignAsync(Guid coinId, Guid trayId, int position, CancellationToken ct = default)
    {
        var c = await _db.CollectionCoins.FirstOrDefaultAsync(x => x.Id == coinId, ct);
        if (c == null) return;
        // This overwrites any earlier tray and position, and the values are stored as given.
        c.TrayId = trayId;
        c.TrayPosition = position;
        await _db.SaveChangesAsync(ct);
    }

    public async Task UnassignAsync(Guid coinId, CancellationToken ct = default)
    {
        var c = await _db.CollectionCoins.FirstOrDefaultAsync(x => x.Id == coinId, ct);
        if (c == null) return;
        // Both fields are cleared together, as in DeleteAsync.
        c.TrayId = null;
        c.TrayPosition = null;
        await _db.SaveChangesAsync(ct);
    }
}
