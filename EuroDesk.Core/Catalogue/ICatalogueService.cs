/*
 * Contract for reading and editing catalogue coin types. CountAsync and GetPageAsync take the same
 * optional CatalogueFilter, so a caller can pair a total with skip/take pages: with twenty per
 * page, the third page is skip 40, take 20. Other members list material, denomination, country and
 * suggestion strings, fetch variants or one type by id, and update, re-image or delete a type.
 */
using EuroDesk.Core.Entities;

namespace EuroDesk.Core.Catalogue;

public interface ICatalogueService
{
    Task<int> CountAsync(CatalogueFilter? filter = null, CancellationToken ct = default);
    Task<IReadOnlyList<CoinType>> GetPageAsync(int skip, int take, CatalogueFilter? filter = null, CancellationToken ct = default);
    Task<IReadOnlyList<string>> GetMaterialsAsync(CancellationToken ct = default);
    Task<IReadOnlyList<string>> GetDenominationsAsync(CancellationToken ct = default);
    Task<IReadOnlyList<string>> GetCountriesAsync(CancellationToken ct = default);
    Task<IReadOnlyList<string>> GetSearchSuggestionsAsync(CancellationToken ct = default);
    /// <summary>
    /// Related types come from the given country, leaving out the type with id excludeId. The limit
    /// defaults to 12.
    /// </summary>
    Task<IReadOnlyList<CoinType>> GetRelatedTypesAsync(Guid excludeId, string country, int limit = 12, CancellationToken ct = default);
    Task<int> CountGroupAsync(string country, CancellationToken ct = default);
    Task<IReadOnlyList<CoinVariant>> GetVariantsAsync(Guid coinTypeId, CancellationToken ct = default);
    Task<CoinType> GetByIdAsync(Guid id, CancellationToken ct = default);
    Task UpdateTypeAsync(CoinType type, CancellationToken ct = default);
    Task SetTypeImageAsync(Guid typeId, ImageSide side, ImageAsset image, CancellationToken ct = default);
    Task DeleteTypeAsync(Guid id, CancellationToken ct = default);
}
