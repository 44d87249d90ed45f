/*
 * Contract for marking catalogue coin types as wanted, reading the wanted set as full types or as
 * ids, and testing a single id.
 */
using EuroDesk.Core.Entities;

namespace EuroDesk.Core.Catalogue;

public interface IWishlistService
{
    Task<IReadOnlyList<CoinType>> GetWantedAsync(CancellationToken ct = default);
    Task<IReadOnlyList<Guid>> GetWantedIdsAsync(CancellationToken ct = default);
    Task<bool> IsWantedAsync(Guid coinTypeId, CancellationToken ct = default);
    Task SetWantedAsync(Guid coinTypeId, bool wanted, CancellationToken ct = default);
}
