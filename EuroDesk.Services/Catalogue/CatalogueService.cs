/*
 * Serves the coin catalogue from the EF Core context: paged and counted listings, distinct values
 * for filter lists and search suggestions, related types, variants and the detail view, plus
 * edits, image choices and deletes. The listing and its count share the Apply filter, so both see
 * the same rows. Each method that returns CoinType entities loads them untracked and then passes
 * them to the editorial override service before handing them back. Field edits go straight to a
 * tracked entity, while image choices are saved through the override service instead.
 */
using System.Linq.Expressions;
using EuroDesk.Core;
using EuroDesk.Core.Catalogue;
using EuroDesk.Core.Entities;
using EuroDesk.Data;
using Microsoft.EntityFrameworkCore;

namespace EuroDesk.Services.Catalogue;

/// <summary>
/// EF Core implementation of <see cref="ICatalogueService"/>.
/// </summary>
public class CatalogueService : ICatalogueService
{
    /// <summary>
    /// Reads use AsNoTracking, so entities handed out here are detached and edits to them are not
    /// saved by this context.
    /// </summary>
    private readonly CatalogDbContext _db;
    private readonly IEditorialOverrideService _overrides;

    public CatalogueService(CatalogDbContext db, IEditorialOverrideService overrides)
    {
        _db = db;
        _overrides = overrides;
    }

    /// <summary>
    /// Uses the same Apply filter as GetPageAsync, so the count is the total the pager works
    /// against; images are not included because counting needs none.
    /// </summary>
    public Task<int> CountAsync(CatalogueFilter? filter = null, CancellationToken ct = default) =>
        Apply(_db.CoinTypes.AsNoTracking(), filter).CountAsync(ct);

    /// <summary>
    /// Filters, orders by issuer, denomination value and start date, then pages; for example skip
    /// 40 and take 20 returns rows 41 to 60 of the ordered, filtered set.
    /// </summary>
    public async Task<IReadOnlyList<CoinType>> GetPageAsync(int skip, int take, CatalogueFilter? filter = null, CancellationToken ct = default)
    {
        var page = await Apply(_db.CoinTypes.AsNoTracking().Include(t => t.Images), filter)
            .OrderBy(t => t.Authority)          // group by issuer – country / imperial house
            .ThenBy(t => t.DenominationCents)   // then stable denomination order within it
            .ThenBy(t => t.DateFrom)
            .Skip(skip)
            .Take(take)
            .ToListAsync(ct);
        // Overrides are applied after paging, so filtering and ordering use the stored values
        // rather than the overridden text.
        await _overrides.ApplyAsync(page, ct);
        return page;
    }

    /// <summary>Filter-option helpers (distinct authority / denomination / metal values in use).</summary>
    public async Task<IReadOnlyList<string>> GetMaterialsAsync(CancellationToken ct = default) =>
        await _db.CoinTypes.AsNoTracking()
            .Where(t => t.Material != null && t.Material != "")
            .Select(t => t.Material!)
            .Distinct()
            .OrderBy(m => m)
            .ToListAsync(ct);

    /// <summary>Distinct denomination labels in use, ordered by shared display order.</summary>
    public async Task<IReadOnlyList<string>> GetDenominationsAsync(CancellationToken ct = default)
    {
        // Distinct is taken over label and value pairs, so one label can come back several times
        // with different cent values.
        var rows = await _db.CoinTypes.AsNoTracking()
            .Where(t => t.Denomination != null && t.Denomination != "")
            .Select(t => new { t.Denomination, t.DenominationCents })
            .Distinct()
            .ToListAsync(ct);
        // Groups in memory by label and keeps the smallest cent value, with null treated as
        // int.MaxValue; a label seen with 200 and null sorts at 200, and one seen only with null
        // sorts after every numeric one.
        return rows
            .GroupBy(r => r.Denomination!)
            .Select(g => new { Label = g.Key, Cents = g.Min(r => r.DenominationCents ?? int.MaxValue) })
            .OrderBy(x => x.Cents)
            .ThenBy(x => x.Label)   // unmapped language labels (eg "Standarduri") sort alphabetically amongst the unknown, after the numeric ones
            .Select(x => x.Label)
            .ToList();
    }

    /// <summary>Distinct country/issuer names (the Authority column), alphabetical.</summary>
    public async Task<IReadOnlyList<string>> GetCountriesAsync(CancellationToken ct = default) =>
        await _db.CoinTypes.AsNoTracking()
            .Where(t => t.Authority != null && t.Authority != "")
            .Select(t => t.Authority!)
            .Distinct()
            .OrderBy(a => a)
            .ToListAsync(ct);

    public async Task<IReadOnlyList<string>> GetSearchSuggestionsAsync(CancellationToken ct = default)
    {
        // Distinct issuers are fetched first and then mapped through CatalogTerms.Country in
        // memory, because that mapping is not part of the database query.
        var countries = (await _db.CoinTypes.AsNoTracking()
                .Where(t => t.Authority != null && t.Authority != "")
                .Select(t => t.Authority!)
                .Distinct()
                .ToListAsync(ct))
            .Select(CatalogTerms.Country)
            .ToList();
        // The flag is read once into a local so the query receives it as a value; when it is true
        // and ThemeEn is non-empty the English theme is used, otherwise Theme.
        var english = CatalogTerms.English;
        var themes = await _db.CoinTypes.AsNoTracking()
            .Where(t => t.Theme != null && t.Theme != "")
            .Select(t => english && t.ThemeEn != null && t.ThemeEn != "" ? t.ThemeEn! : t.Theme!)
            .Distinct()
            .ToListAsync(ct);
        var denominations = await _db.CoinTypes.AsNoTracking()
            .Where(t => t.Denomination != null && t.Denomination != "")
            .Select(t => t.Denomination!)
            .Distinct()
            .ToListAsync(ct);
        // Case-insensitive dedupe keeps the first spelling it meets, so countries win over themes
        // and themes over denominations; the result is then sorted by the current culture.
        return countries.Concat(themes).Concat(denominations)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(s => s, StringComparer.CurrentCulture)
            .ToList();
    }

    public async Task<IReadOnlyList<CoinType>> GetRelatedTypesAsync(Guid excludeId, string country, int limit = 12, CancellationToken ct = default)
    {
        // A blank country returns an empty list without querying.
        if (string.IsNullOrWhiteSpace(country)) return Array.Empty<CoinType>();
        // Only other types from the same issuer that have at least one image qualify, cheapest
        // denomination first, capped at limit.
        var related = await _db.CoinTypes.AsNoTracking()
            .Include(c => c.Images)
            .Where(c => c.Id != excludeId && c.Authority == country && c.Images.Any())
            .OrderBy(c => c.DenominationCents).ThenBy(c => c.DateFrom)
            .Take(limit)
            .ToListAsync(ct);
        await _overrides.ApplyAsync(related, ct);
        return related;
    }

    /// <summary>
    /// Counts every type of the issuer, including ones without images, so it can exceed what
    /// GetRelatedTypesAsync returns.
    /// </summary>
    public async Task<int> CountGroupAsync(string country, CancellationToken ct = default) =>
        string.IsNullOrWhiteSpace(country) ? 0 : await _db.CoinTypes.CountAsync(c => c.Authority == country, ct);

    /// <summary>
    /// Variants come back by year, then mint mark, with no overrides applied.
    /// </summary>
    public async Task<IReadOnlyList<CoinVariant>> GetVariantsAsync(Guid coinTypeId, CancellationToken ct = default) =>
        await _db.Set<CoinVariant>().AsNoTracking()
            .Where(v => v.CoinTypeId == coinTypeId)
            .OrderBy(v => v.Year).ThenBy(v => v.MintMark)
            .ToListAsync(ct);

    /// <summary>
    /// Each non-blank criterion narrows the query further, so criteria combine with AND; a null
    /// filter or blank values leave the query unchanged.
    /// </summary>
    private static IQueryable<CoinType> Apply(IQueryable<CoinType> q, CatalogueFilter? f)
    {
        if (f is null) return q;
        if (!string.IsNullOrWhiteSpace(f.Country)) q = q.Where(t => t.Authority == f.Country);
        if (!string.IsNullOrWhiteSpace(f.Denomination)) q = q.Where(t => t.Denomination == f.Denomination);
        if (f.Kind is { } kind) q = q.Where(t => t.Kind == kind);
        return q;
    }

    public async Task<CoinType?> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        var type = await _db.CoinTypes.AsNoTracking()
            .Include(t => t.References)
            .Include(t => t.ExternalIdentifiers)
            .Include(t => t.Images)
            .Include(t => t.Variants)
            .FirstOrDefaultAsync(t => t.Id == id, ct);
        // The override service is called even when no type matched and type is null.
        await _overrides.ApplyOneAsync(type, ct);   // effective (rewritten) editorial text for the detail page
        return type;
    }

    public async Task UpdateTypeAsync(CoinType type, CancellationToken ct = default)
    {
        // Loaded with tracking so the assignments below are detected by SaveChangesAsync; an
        // unknown id returns without saving.
        var existing = await _db.CoinTypes.FirstOrDefaultAsync(x => x.Id == type.Id, ct);
        if (existing is null) return;

        // Only the listed scalar fields are copied; the id, images, references, variants,
        // identifiers and theme keep their stored values.
        existing.Authority = type.Authority;
        existing.Tribe = type.Tribe;
        existing.Denomination = type.Denomination;
        existing.Material = type.Material;
        existing.Mint = type.Mint;
        existing.Region = type.Region;
        existing.TypeFormat = type.TypeFormat;
        existing.WeightGrams = type.WeightGrams;
        existing.DiameterMm = type.DiameterMm;
        existing.AxisHours = type.AxisHours;
        existing.DateFrom = type.DateFrom;
        existing.DateTo = type.DateTo;
        existing.ObverseLegend = type.ObverseLegend;
        existing.ReverseLegend = type.ReverseLegend;
        existing.ObverseDescription = type.ObverseDescription;
        existing.ReverseDescription = type.ReverseDescription;
        existing.FrenchDisplayDescription = type.FrenchDisplayDescription;
        existing.ReferencePrimary = type.ReferencePrimary;
        existing.RicReference = type.RicReference;
        existing.CrawfordReference = type.CrawfordReference;
        existing.Notes = type.Notes;

        await _db.SaveChangesAsync(ct);
    }

    public async Task SetTypeImageAsync(Guid typeId, ImageSide side, ImageAsset image, CancellationToken ct = default)
    {
        // The type as shown (saved edits applied), so the override service's diff keeps those
        // edits; it is untracked and never attached to the context.
        var shown = await GetByIdAsync(typeId, ct) ?? new CoinType { Id = typeId };
        // Only the chosen side receives the path and hash; for Reverse the obverse arguments are
        // null and the reverse ones carry the image.
        var obvPath = side == ImageSide.Obverse ? image.LocalPath : null;
        var obvSha = side == ImageSide.Obverse ? image.Sha256 : null;
        var revPath = side == ImageSide.Reverse ? image.LocalPath : null;
        var revSha = side == ImageSide.Reverse ? image.Sha256 : null;

        // The image is recorded through the override service rather than in the type's own image
        // rows.
        await _overrides.SaveAsync(shown, obvPath, obvSha, revPath, revSha, false, false, ct);
    }

    public async Task DeleteTypeAsync(Guid id, CancellationToken ct = default)
    {
        // The delete runs as raw SQL and skips the change tracker. No entity is loaded first, and
        // an unknown id affects no rows without raising an error. The interpolated id is sent as a
        // parameter.
        // The migration's catalogue does not cascade images (variants, references and identifiers do).
        await _db.Database.ExecuteSqlInterpolatedAsync($"DELETE FROM ImageAssets WHERE CoinTypeId = {id}", ct);
        // Runs after the image delete, so no ImageAssets row is left referring to the removed
        // type.
        await _db.Database.ExecuteSqlInterpolatedAsync($"DELETE FROM CoinTypes WHERE Id = {id}", ct);
    }
}
