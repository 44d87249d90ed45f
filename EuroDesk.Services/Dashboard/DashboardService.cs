/*
 * Builds the dashboard snapshot from two separate databases. Owned coins are loaded from the user
 * database and linked in memory to catalogue types through the resolver. The catalogue is then
 * read in full, so the global figures (top authorities, kind distribution, featured coin) come
 * from the catalogue, while the "Collection" variants come from owned coins only. GetFeaturedAsync
 * rebuilds the featured card for one chosen type through the same BuildFeatured formatter. Every
 * query uses AsNoTracking.
 */
using EuroDesk.Core;
using EuroDesk.Core.Dashboard;
using EuroDesk.Core.Entities;
using EuroDesk.Data;
using EuroDesk.Services.Catalogue;
using Microsoft.EntityFrameworkCore;

namespace EuroDesk.Services.Dashboard;

/// <summary>Agrège collection et catalogue en un instantané pour le tableau de bord.</summary>
public class DashboardService : IDashboardService
{
    /// <summary>Couleurs des tranches.</summary>
    private static readonly Dictionary<string, string> PeriodColors = new()
    {
        ["Circulation"] = "#2C7FDC",
        ["Commémoratives 2 €"] = "#F16D50",
        ["Inconnu"] = "#C7CDD6",
    };

    private readonly CatalogDbContext _catalog;
    private readonly UserDbContext _user;
    private readonly CoinTypeResolver _resolver;

    public DashboardService(CatalogDbContext catalog, UserDbContext user, CoinTypeResolver resolver)
    {
        _catalog = catalog;
        _user = user;
        _resolver = resolver;
    }

    public async Task<DashboardStats> GetStatsAsync(CancellationToken ct = default)
    {
        // La collection est rattachée aux types du catalogue (AttachAsync) :
        // pas de join SQL entre bases distinctes.
        var collection = await _user.CollectionCoins.AsNoTracking()
            .Where(c => c.Status == CoinStatus.Owned)
            .Include(c => c.Images)
            .ToListAsync(ct);

        // Must run before any read of c.CoinType, because the query above does not include
        // CoinType. Without it, every catalogue fallback would see null and ClassifyPeriod would
        // put every coin in "Inconnu".
        await _resolver.AttachAsync(collection, ct);

        // Serves as the denominator of CataloguePercent. A value of zero is guarded below to avoid
        // dividing by zero.
        var catalogueTypeCount = await _catalog.CoinTypes.AsNoTracking().CountAsync(ct);

        // True only when no coin has status Owned, and exposed as BasedOnCatalogue.
        bool basedOnCatalogue = collection.Count == 0;

        // Loads every catalogue type with its images into memory. This list feeds TopAuthorities,
        // PeriodDistribution and Featured.
        var types = await _catalog.CoinTypes.AsNoTracking()
            .Include(t => t.Images)
            .ToListAsync(ct);

        var collectionCount = collection.Count;

        // Répartition de la collection : la saisie de l'exemplaire prime sur le catalogue.
        var collectionAuthorities = collection.Select(c => Coalesce(c.Authority, c.CoinType?.Authority))
            .Where(a => !string.IsNullOrWhiteSpace(a)).Select(a => a!).ToList();

        // The mint comes only from the catalogue type, with no per-coin override as there is for
        // the authority.
        var mintNames = collection.Select(c => c.CoinType?.Mint)
            .Where(m => !string.IsNullOrWhiteSpace(m)).Select(m => m!).ToList();

        // Période de la collection : issue du catalogue.
        var collectionYears = collection.SelectMany(c =>
            new[] { c.CoinType?.DateFrom, c.CoinType?.DateTo }).Where(y => y.HasValue).Select(y => y!.Value).ToList();

        // CataloguePercent counts distinct owned type ids, so duplicates count once: 12 types out
        // of 300 gives 12*100.0/300 = 4. Math.Round uses its default midpoint rule, to even, so
        // 2.5 becomes 2. A null EstimatedValue adds 0. Commemorative2EuroCount counts coins, not
        // types. Recent acquisitions are the 24 newest by CreatedAt. Their image is the coin's own
        // obverse, then any of its own images, then the type's obverse, then any type image.
        return new DashboardStats
        {
            CollectionCount = collectionCount,
            EstimatedValueTotal = collection.Sum(c => c.EstimatedValue ?? 0m),
            AuthorityCount = collectionAuthorities.Distinct().Count(),
            MintCount = mintNames.Distinct().Count(),
            PeriodFrom = collectionYears.Count > 0 ? collectionYears.Min() : null,
            PeriodTo = collectionYears.Count > 0 ? collectionYears.Max() : null,
            CataloguePercent = catalogueTypeCount > 0
                ? Math.Round(collection.Where(c => c.CoinType is not null).Select(c => c.CoinType!.Id).Distinct().Count() * 100.0 / catalogueTypeCount, 0)
                : 0,
            Commemorative2EuroCount = collection.Count(c => c.CoinType?.Kind == CoinKind.Commemorative2Euro),
            CatalogueTypeCount = catalogueTypeCount,
            TopAuthorities = TopAuthorities(types.Select(t => t.Authority)),
            TopAuthoritiesCollection = TopAuthorities(collectionAuthorities),
            PeriodDistribution = BuildPeriods(types.Select(ClassifyPeriod)),
            PeriodDistributionCollection = BuildPeriods(collection.Select(c => ClassifyPeriod(c.CoinType))),
            RecentAcquisitions = collection.OrderByDescending(c => c.CreatedAt).Take(24).Select(c =>
            {
                // Image propre à l'exemplaire (avers en premier), sinon celle du type partagé
                // (avers en premier).
                var frontPath = c.Images.FirstOrDefault(i => i.Side == ImageSide.Obverse && i.IsUserOwned)?.LocalPath
                    ?? c.Images.FirstOrDefault(i => i.IsUserOwned)?.LocalPath
                    ?? c.CoinType?.Images.FirstOrDefault(i => i.Side == ImageSide.Obverse)?.LocalPath
                    ?? c.CoinType?.Images.FirstOrDefault()?.LocalPath;

                return new RecentAcquisition(
                    c.Id,
                    CatalogTerms.Country(Coalesce(c.Authority, c.CoinType?.Authority)),
                    Coalesce(c.Denomination, c.CoinType?.Denomination),
                    c.CoinType?.Mint,
                    c.CoinType?.DateFrom,
                    c.CoinType?.DateTo,
                    c.CreatedAt,
                    frontPath,
                    c.PurchaseDate);
            }).ToList(),
            BasedOnCatalogue = basedOnCatalogue,
            Featured = BuildFeatured(types),
        };
    }

    /// <summary>
    /// Blank names are dropped, and the rest are mapped through CatalogTerms.Country before
    /// grouping, so values mapped to the same label are counted together. Only the 5 largest groups
    /// are kept. On equal counts, the stable sort keeps first-appearance order.
    /// </summary>
    private static List<LabeledCount> TopAuthorities(IEnumerable<string> source) =>
        source.Where(a => !string.IsNullOrWhiteSpace(a)).Select(CatalogTerms.Country).GroupBy(a => a)
              .Select(g => new LabeledCount(g.Key, g.Count()))
              .OrderByDescending(x => x.Count).Take(5).ToList();

    /// <summary>
    /// Returns an empty list for empty input, which avoids dividing by a zero total. Percentages
    /// are rounded to one decimal, so slices may not add up to exactly 100: three equal slices give
    /// 33.3 each, 99.9 in all.
    /// </summary>
    private static List<PeriodSlice> BuildPeriods(IEnumerable<string> labels)
    {
        var raw = labels.GroupBy(l => l).Select(g => (Label: g.Key, Count: g.Count()))
                        .OrderByDescending(x => x.Count).ToList();

        var total = raw.Sum(x => x.Count);
        if (total == 0)
            return [];

        // The colour lookup uses the raw French label, since the localized text would miss the
        // dictionary keys. Labels outside the dictionary get the same grey as "Inconnu".
        return raw.Select(x => new PeriodSlice(LocalizeNature(x.Label), x.Count,
            Math.Round(x.Count * 100.0 / total, 1),
            PeriodColors.TryGetValue(x.Label, out var col) ? col : "#C7CDD6")).ToList();
    }

    /// <summary>Les libellés de nature sont stockés en français ; l'affiché obéit à la langue choisie.</summary>
    private static string LocalizeNature(string frLabel) => frLabel switch
    {
        "Circulation" => DeskSuite.Localization.Localizer.Current["NatureCirculation"],
        "Commémoratives 2 €" => DeskSuite.Localization.Localizer.Current["NatureCommemorative"],
        "Inconnu" => DeskSuite.Localization.Localizer.Current["NatureUnknown"],
        _ => frLabel,
    };

    /// <summary>
    /// Returns null when no catalogue type has this id.
    /// </summary>
    public async Task<FeaturedCoin?> GetFeaturedAsync(Guid coinTypeId, CancellationToken ct = default)
    {
        // La fiche épinglée : le type choisi dans le catalogue.
        var catalogueType = await _catalog.CoinTypes.AsNoTracking()
            .Include(x => x.Images)
            .FirstOrDefaultAsync(x => x.Id == coinTypeId, ct);

        return catalogueType is null ? null : BuildFeatured(catalogueType);
    }

    /// <summary>
    /// Picks the first type with an obverse image, else the first with any image, else null. With
    /// no ordering in the query, which type wins depends on the order the database returns.
    /// </summary>
    private static FeaturedCoin? BuildFeatured(List<CoinType> catalogueTypes) =>
        (catalogueTypes.FirstOrDefault(x => x.Images.Any(i => i.Side == ImageSide.Obverse))
            ?? catalogueTypes.FirstOrDefault(x => x.Images.Any()))
            is { } t ? BuildFeatured(t) : null;

    private static FeaturedCoin BuildFeatured(CoinType t)
    {
        // Avers en premier, sinon la première image disponible.
        var front = t.Images.FirstOrDefault(i => i.Side == ImageSide.Obverse)
                 ?? t.Images.FirstOrDefault();
        // Stays null when the type has no reverse image; unlike the front, it has no fallback.
        var back = t.Images.FirstOrDefault(i => i.Side == ImageSide.Reverse);

        // Blank parts are skipped, so no doubled separator appears. For example, denomination "2
        // €", no mint and 2004–2004 give "2 € — 2004".
        var line2 = string.Join(" — ", new[]
        {
            t.Denomination,
            t.Mint,
            FormatRange(t.DateFrom, t.DateTo),
        }.Where(s => !string.IsNullOrWhiteSpace(s)));

        // Poids et diamètre au format français.
        var fr = System.Globalization.CultureInfo.GetCultureInfo("fr-FR");
        // The title falls back to the localized generic label when Authority is blank. In fr-FR, a
        // weight of 7.5 renders as "7,5 g". RicReference is used only when ReferencePrimary is
        // null, not when it is empty.
        return new FeaturedCoin(
            t.Id,
            string.IsNullOrWhiteSpace(t.Authority) ? DeskSuite.Localization.Localizer.Current["PdfCoinType"] : t.IssuingCountryLocalized,
            line2,
            t.IssuingCountryLocalized,
            t.Mint,
            FormatRange(t.DateFrom, t.DateTo),
            t.CompositionLocalized,
            t.ReferencePrimary ?? t.RicReference,
            t.ObverseLegend,
            t.ReverseLegend,
            t.ObverseDescriptionLocalized,
            front?.LocalPath,
            back?.LocalPath,
            t.TypeFormat,
            t.WeightGrams is { } weight ? weight.ToString(fr) + " g" : null,
            t.DiameterMm is { } diameter ? diameter.ToString(fr) + " mm" : null,
            null,
            t.EdgeInscriptionLocalized);
    }

    /// <summary>
    /// A whitespace-only first value counts as missing. The second is then returned even if it is
    /// blank too.
    /// </summary>
    private static string? Coalesce(string? a, string? b) => string.IsNullOrWhiteSpace(a) ? b : a;

    /// <summary>
    /// Gives "" when both are null, "2004" when both are 2004, "2002 – 2010" when they differ, and
    /// the lone value when only one side is set.
    /// </summary>
    private static string FormatRange(int? from, int? to)
    {
        if (from is null && to is null) return "";
        if (from is not null && to is not null)
            return from == to ? from.Value.ToString() : $"{from} – {to}";
        return (from ?? to)!.Value.ToString();
    }

    /// <summary>Trois tranches : circulation, commémoratives 2 €, et « Inconnu » pour les autres
    /// pièces ou celles sans type.</summary>
    private static string ClassifyPeriod(CoinType? type)
    {
        // A coin whose type was not resolved is counted in "Inconnu".
        if (type is null) return "Inconnu";
        return type.Kind switch
        {
            CoinKind.Circulation => "Circulation",
            CoinKind.Commemorative2Euro => "Commémoratives 2 €",
            _ => "Inconnu",
        };
    }
}
