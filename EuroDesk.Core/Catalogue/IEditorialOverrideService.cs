/*
 * Contract for saving editorial changes to a catalogue type and later applying them to loaded
 * types, one at a time or in bulk. It can also reset a type's changes or ask whether any exist.
 */
using EuroDesk.Core.Entities;

namespace EuroDesk.Core.Catalogue;

public interface IEditorialOverrideService
{
    /// <summary>
    /// For each side it takes an optional image path with its SHA-256 hash, plus a flag to clear
    /// that side. These all default to null or false.
    /// </summary>
    Task SaveAsync(
        CoinType edited,
        string? obverseImagePath = null,
        string? obverseSha256 = null,
        string? reverseImagePath = null,
        string? reverseSha256 = null,
        bool clearObverse = false,
        bool clearReverse = false,
        CancellationToken ct = default);

    Task ApplyAsync(IReadOnlyCollection<CoinType> types, CancellationToken ct = default);
    Task ApplyOneAsync(CoinType type, CancellationToken ct = default);
    Task ResetAsync(Guid coinTypeId, CancellationToken ct = default);
    Task<bool> HasOverrideAsync(Guid coinTypeId, CancellationToken ct = default);
}
