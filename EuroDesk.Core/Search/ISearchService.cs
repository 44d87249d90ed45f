/*
 * Text search over coin types, paged by limit (default 50) and offset (default 0).
 */
using EuroDesk.Core.Entities;

namespace EuroDesk.Core.Search;

public interface ISearchService
{
    Task<IReadOnlyList<CoinType>> SearchCoinTypesAsync(string query, int limit = 50, int offset = 0, CancellationToken ct = default);
}
