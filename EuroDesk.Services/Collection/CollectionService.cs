using System.Globalization;
using System.Text.RegularExpressions;
using EuroDesk.Core;
using EuroDesk.Core.Collection;
using EuroDesk.Core.Entities;
using EuroDesk.Data;
using EuroDesk.Services.Catalogue;
using Microsoft.EntityFrameworkCore;

namespace EuroDesk.Services.Collection;

/// <summary>
/// The personal collection. Coins are read untracked, with their images and provenance, and get
/// their catalogue type (with the editorial overrides) from the resolver.
/// </summary>
public class CollectionService : ICollectionService
{
    private readonly UserDbContext _db;
    private readonly CoinTypeResolver _resolver;

    public CollectionService(UserDbContext db, CoinTypeResolver resolver)
    {
        _db = db;
        _resolver = resolver;
    }

    public Task<IReadOnlyList<CollectionCoin>> GetAllAsync(CancellationToken ct = default)
        => LoadAsync(_db.CollectionCoins, ct);

    public async Task<CollectionCoin> GetByIdAsync(Guid id, CancellationToken ct = default)
        => (await LoadAsync(_db.CollectionCoins.Where(c => c.Id == id), ct)).Single();

    public Task<IReadOnlyList<CollectionCoin>> GetWithProvenanceAsync(CancellationToken ct = default)
        => LoadAsync(_db.CollectionCoins.Where(c => c.ProvenanceEvents.Any()), ct);

    /// <summary>
    /// The edit screen marks a coin for sale with IsForSale; a ForSale status counts too.
    /// </summary>
    public Task<IReadOnlyList<CollectionCoin>> GetForSaleAsync(CancellationToken ct = default)
        => LoadAsync(_db.CollectionCoins.Where(c => c.IsForSale || c.Status == CoinStatus.ForSale), ct);

    public async Task<Guid> AddAsync(CollectionCoin coin, CancellationToken ct = default)
    {
        _db.CollectionCoins.Add(coin);
        await _db.SaveChangesAsync(ct);
        return coin.Id;
    }

    /// <summary>
    /// Copies the edited fields onto the stored coin; its images and provenance have their own calls.
    /// </summary>
    public async Task UpdateAsync(CollectionCoin coin, CancellationToken ct = default)
    {
        var stored = await _db.CollectionCoins.FirstAsync(c => c.Id == coin.Id, ct);
        // Only the fields the edit screen sets are copied; the others the coin holds stay.
        stored.CoinTypeId = coin.CoinTypeId;
        stored.InventoryNumber = coin.InventoryNumber;
        stored.Status = coin.Status;
        stored.WeightGrams = coin.WeightGrams;
        stored.DiameterMm = coin.DiameterMm;
        stored.AxisHours = coin.AxisHours;
        stored.Grade = coin.Grade;
        stored.PurchasePrice = coin.PurchasePrice;
        stored.PurchaseCurrency = coin.PurchaseCurrency;
        stored.PurchaseDate = coin.PurchaseDate;
        stored.EstimatedValue = coin.EstimatedValue;
        stored.EstimatedCurrency = coin.EstimatedCurrency;
        stored.EstimatedAt = coin.EstimatedAt;
        stored.Seller = coin.Seller;
        stored.Notes = coin.Notes;
        stored.IsFavorite = coin.IsFavorite;
        stored.IsForSale = coin.IsForSale;
        stored.Authority = coin.Authority;
        stored.Denomination = coin.Denomination;
        stored.Material = coin.Material;
        stored.DateText = coin.DateText;
        stored.Description = coin.Description;
        stored.UpdatedAt = DateTime.UtcNow;
        await _db.SaveChangesAsync(ct);
    }

    public async Task DeleteAsync(Guid id, CancellationToken ct = default)
    {
        var coin = await _db.CollectionCoins.Include(c => c.Images).Include(c => c.ProvenanceEvents)
            .Include(c => c.Valuations).FirstOrDefaultAsync(c => c.Id == id, ct);
        if (coin is null) return;
        // The photos' link to the coin is optional, so they are removed with it explicitly.
        _db.ImageAssets.RemoveRange(coin.Images);
        _db.CollectionCoins.Remove(coin);
        await _db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// The given image takes the place of every image the coin had on that side.
    /// </summary>
    public async Task ReplaceImageAsync(Guid coinId, ImageAsset image, CancellationToken ct = default)
    {
        _db.ImageAssets.RemoveRange(await _db.ImageAssets
            .Where(i => i.CollectionCoinId == coinId && i.Side == image.Side).ToListAsync(ct));
        image.CollectionCoinId = coinId;
        _db.ImageAssets.Add(image);
        await _db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Replaces the coin's events with copies of the given ones, in their order; the given events
    /// may be the very instances a read returned, even the ones that are removed here.
    /// </summary>
    public async Task SetProvenanceAsync(Guid coinId, IEnumerable<ProvenanceEvent> events, CancellationToken ct = default)
    {
        var copies = events.Select((e, i) => new ProvenanceEvent
        {
            CollectionCoinId = coinId, Order = i, EventType = e.EventType, Seller = e.Seller,
            AuctionHouse = e.AuctionHouse, Collection = e.Collection, LotNumber = e.LotNumber, Date = e.Date,
            Url = e.Url, Price = e.Price, Currency = e.Currency, DocumentPath = e.DocumentPath, Notes = e.Notes
        }).ToList();
        _db.ProvenanceEvents.RemoveRange(await _db.ProvenanceEvents.Where(e => e.CollectionCoinId == coinId).ToListAsync(ct));
        _db.ProvenanceEvents.AddRange(copies);
        await _db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// The number after the highest "AD-nnnn" in use, so the sequence the edit screen starts at
    /// AD-0001 goes on.
    /// </summary>
    public async Task<string?> SuggestInventoryNumberAsync(CancellationToken ct = default)
    {
        var numbers = await _db.CollectionCoins.AsNoTracking().Select(c => c.InventoryNumber).ToListAsync(ct);
        var max = numbers.Select(n => Regex.Match(n, @"^AD-(\d+)$"))
            .Where(m => m.Success).Select(m => int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture))
            .DefaultIfEmpty(0).Max();
        return $"AD-{max + 1:D4}";
    }

    private async Task<IReadOnlyList<CollectionCoin>> LoadAsync(IQueryable<CollectionCoin> query, CancellationToken ct)
    {
        var coins = await query.AsNoTracking()
            .Include(c => c.Images)
            .Include(c => c.ProvenanceEvents.OrderBy(e => e.Order))
            .OrderBy(c => c.InventoryNumber)
            .ToListAsync(ct);
        await _resolver.AttachAsync(coins, ct);
        return coins;
    }
}
