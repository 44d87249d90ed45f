/*
 * Contract for managing CollectionCoin records: listing them, fetching one by id, adding one
 * (which returns its new Guid), updating and deleting. It also replaces a coin's image, sets its
 * provenance events and returns filtered lists.
 */
using EuroDesk.Core.Entities;

namespace EuroDesk.Core.Collection;

public interface ICollectionService
{
    Task<IReadOnlyList<CollectionCoin>> GetAllAsync(CancellationToken ct = default);
    Task<CollectionCoin> GetByIdAsync(Guid id, CancellationToken ct = default);
    Task<Guid> AddAsync(CollectionCoin coin, CancellationToken ct = default);
    Task UpdateAsync(CollectionCoin coin, CancellationToken ct = default);
    Task DeleteAsync(Guid id, CancellationToken ct = default);
    Task ReplaceImageAsync(Guid coinId, ImageAsset image, CancellationToken ct = default);
    Task SetProvenanceAsync(Guid coinId, IEnumerable<ProvenanceEvent> events, CancellationToken ct = default);
    /// <summary>
    /// The result is nullable, so a caller must handle getting no suggested number.
    /// </summary>
    Task<string?> SuggestInventoryNumberAsync(CancellationToken ct = default);
    /// <summary>
    /// Filtered listings: coins that carry provenance, and coins marked for sale.
    /// </summary>
    Task<IReadOnlyList<CollectionCoin>> GetWithProvenanceAsync(CancellationToken ct = default);
    Task<IReadOnlyList<CollectionCoin>> GetForSaleAsync(CancellationToken ct = default);
}
