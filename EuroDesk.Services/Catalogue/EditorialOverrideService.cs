/*
 * Keeps user edits to catalogue coin types in a separate override table in the user database and
 * lays them over types read from the catalogue, which it only reads. Saving compares the edited
 * type with the catalogue row and stores only the fields that differ, plus image additions or
 * removals. Applying copies every non-null override field onto loaded types and rewrites their
 * image lists, and resetting deletes the row. Override rows are found by CoinTypeId.
 */
using EuroDesk.Core;
using EuroDesk.Core.Catalogue;
using EuroDesk.Core.Entities;
using EuroDesk.Data;
using Microsoft.EntityFrameworkCore;

namespace EuroDesk.Services.Catalogue;

/// <summary>
/// Surcouche éditoriale utilisateur (table <see cref="CatalogTypeOverride"/>) :
/// on NE MODIFIE JAMAIS la table seed (règle d'or). La sauvegarde stocke le diff champ par champ ;
/// l'application superpose ces surcharges aux types chargés ; la réinitialisation supprime l'enregistrement.
/// </summary>
public class EditorialOverrideService : IEditorialOverrideService
{
    private readonly UserDbContext _user;
    private readonly CatalogDbContext _catalog;

    public EditorialOverrideService(UserDbContext user, CatalogDbContext catalog)
    {
        _user = user;
        _catalog = catalog;
    }

    public async Task SaveAsync(CoinType edited,
        string? obverseImagePath = null, string? obverseSha256 = null,
        string? reverseImagePath = null, string? reverseSha256 = null,
        bool clearObverse = false, bool clearReverse = false,
        CancellationToken ct = default)
    {
        // The original is read untracked; if no catalogue row exists, every orig?.X is null and
        // any non-null edited value becomes an override.
        var orig = await _catalog.CoinTypes.AsNoTracking().FirstOrDefaultAsync(x => x.Id == edited.Id, ct);
        // Tracked, so changes to an existing override are picked up by SaveChangesAsync without an
        // explicit Update.
        var ov = await _user.CatalogTypeOverrides.FirstOrDefaultAsync(x => x.CoinTypeId == edited.Id, ct);
        var isNew = ov is null;
        ov ??= new CatalogTypeOverride { CoinTypeId = edited.Id };

        // Champs métier : on ne conserve que les écarts par rapport à l'original.
        ov.Authority = Diff(edited.Authority, orig?.Authority);
        ov.Tribe = Diff(edited.Tribe, orig?.Tribe);
        ov.Denomination = Diff(edited.Denomination, orig?.Denomination);
        ov.Material = Diff(edited.Material, orig?.Material);
        ov.Mint = Diff(edited.Mint, orig?.Mint);
        ov.Region = Diff(edited.Region, orig?.Region);
        ov.TypeFormat = Diff(edited.TypeFormat, orig?.TypeFormat);
        // Numeric fields follow the same rule as Diff: an edited weight of 3.4 against an original
        // 3.4 stores null, while 3.5 stores 3.5.
        ov.WeightGrams = edited.WeightGrams != orig?.WeightGrams ? edited.WeightGrams : null;
        ov.DiameterMm = edited.DiameterMm != orig?.DiameterMm ? edited.DiameterMm : null;
        ov.AxisHours = edited.AxisHours != orig?.AxisHours ? edited.AxisHours : null;
        ov.DateFrom = edited.DateFrom != orig?.DateFrom ? edited.DateFrom : null;
        ov.DateTo = edited.DateTo != orig?.DateTo ? edited.DateTo : null;
        ov.ObverseLegend = Diff(edited.ObverseLegend, orig?.ObverseLegend);
        ov.ObverseDescription = Diff(edited.ObverseDescription, orig?.ObverseDescription);
        ov.ReverseLegend = Diff(edited.ReverseLegend, orig?.ReverseLegend);
        ov.ReverseDescription = Diff(edited.ReverseDescription, orig?.ReverseDescription);
        ov.FrenchDisplayDescription = Diff(edited.FrenchDisplayDescription, orig?.FrenchDisplayDescription);
        ov.ReferencePrimary = Diff(edited.ReferencePrimary, orig?.ReferencePrimary);
        ov.RicReference = Diff(edited.RicReference, orig?.RicReference);
        ov.CrawfordReference = Diff(edited.CrawfordReference, orig?.CrawfordReference);
        ov.Notes = Diff(edited.Notes, orig?.Notes);

        // Images : ajout (nouveau chemin) ou retrait explicite (flag). Jamais d'écrasement.
        if (!string.IsNullOrWhiteSpace(obverseImagePath)) { ov.ObverseImagePath = obverseImagePath; ov.ObverseImageSha256 = obverseSha256; ov.ObverseImageCleared = false; }
        else if (clearObverse) { ov.ObverseImagePath = null; ov.ObverseImageSha256 = null; ov.ObverseImageCleared = true; }
        // A new path wins over the clear flag, and when neither is given that side keeps its
        // previous override state, so saving text edits alone leaves earlier image choices in
        // place.
        if (!string.IsNullOrWhiteSpace(reverseImagePath)) { ov.ReverseImagePath = reverseImagePath; ov.ReverseImageSha256 = reverseSha256; ov.ReverseImageCleared = false; }
        else if (clearReverse) { ov.ReverseImagePath = null; ov.ReverseImageSha256 = null; ov.ReverseImageCleared = true; }

        // The timestamp is not part of IsEmpty, so it never keeps an override alive by itself.
        ov.UpdatedAt = DateTime.UtcNow;

        // An override left with no differences is deleted if it existed, and a new empty one is
        // never added; SaveChangesAsync still runs and has nothing to write in that case.
        if (IsEmpty(ov))
        {
            if (!isNew) _user.CatalogTypeOverrides.Remove(ov);   // retrouver l'original = supprimer la surcharge
        }
        else if (isNew)
        {
            _user.CatalogTypeOverrides.Add(ov);
        }

        // For an existing non-empty override, the tracked entity's changed properties are written
        // here.
        await _user.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Mutates the given types in place; types without an override row are untouched, and an empty
    /// input returns without querying.
    /// </summary>
    public async Task ApplyAsync(IReadOnlyCollection<CoinType> types, CancellationToken ct = default)
    {
        if (types.Count == 0) return;
        var ids = types.Select(t => t.Id).ToList();
        var ovs = await _user.CatalogTypeOverrides.AsNoTracking()
            .Where(o => ids.Contains(o.CoinTypeId)).ToListAsync(ct);
        if (ovs.Count == 0) return;
        // ToDictionary throws if two override rows share a CoinTypeId.
        var map = ovs.ToDictionary(o => o.CoinTypeId);
        foreach (var t in types)
            if (map.TryGetValue(t.Id, out var o)) Overlay(t, o);
    }

    public async Task ApplyOneAsync(CoinType type, CancellationToken ct = default)
    {
        // A null type, such as the one CoinTypeResolver.GetAsync passes for an unknown id, is
        // ignored.
        if (type is null) return;
        var o = await _user.CatalogTypeOverrides.AsNoTracking().FirstOrDefaultAsync(x => x.CoinTypeId == type.Id, ct);
        if (o is not null) Overlay(type, o);
    }

    /// <summary>
    /// Deleting the row is enough to restore the catalogue values, since the catalogue table itself
    /// is never changed; an absent row is a no-op.
    /// </summary>
    public async Task ResetAsync(Guid coinTypeId, CancellationToken ct = default)
    {
        var ov = await _user.CatalogTypeOverrides.FirstOrDefaultAsync(x => x.CoinTypeId == coinTypeId, ct);
        if (ov is null) return;
        _user.CatalogTypeOverrides.Remove(ov);
        await _user.SaveChangesAsync(ct);
    }

    public Task<bool> HasOverrideAsync(Guid coinTypeId, CancellationToken ct = default)
        => _user.CatalogTypeOverrides.AsNoTracking().AnyAsync(x => x.CoinTypeId == coinTypeId, ct);

    // ---------------------------------------------------------------- helpers

    private static void Overlay(CoinType t, CatalogTypeOverride o)
    {
        // Only non-null override fields replace catalogue values, so null means keep the original.
        if (o.Authority is not null) t.Authority = o.Authority;
        if (o.Tribe is not null) t.Tribe = o.Tribe;
        if (o.Denomination is not null) t.Denomination = o.Denomination;
        if (o.Material is not null) t.Material = o.Material;
        if (o.Mint is not null) t.Mint = o.Mint;
        if (o.Region is not null) t.Region = o.Region;
        if (o.TypeFormat is not null) t.TypeFormat = o.TypeFormat;
        if (o.WeightGrams is not null) t.WeightGrams = o.WeightGrams;
        if (o.DiameterMm is not null) t.DiameterMm = o.DiameterMm;
        if (o.AxisHours is not null) t.AxisHours = o.AxisHours;
        if (o.DateFrom is not null) t.DateFrom = o.DateFrom;
        if (o.DateTo is not null) t.DateTo = o.DateTo;
        if (o.ObverseLegend is not null) t.ObverseLegend = o.ObverseLegend;
        if (o.ObverseDescription is not null) t.ObverseDescription = o.ObverseDescription;
        if (o.ReverseLegend is not null) t.ReverseLegend = o.ReverseLegend;
        if (o.ReverseDescription is not null) t.ReverseDescription = o.ReverseDescription;
        if (o.FrenchDisplayDescription is not null) t.FrenchDisplayDescription = o.FrenchDisplayDescription;
        if (o.ReferencePrimary is not null) t.ReferencePrimary = o.ReferencePrimary;
        if (o.RicReference is not null) t.RicReference = o.RicReference;
        if (o.CrawfordReference is not null) t.CrawfordReference = o.CrawfordReference;
        if (o.Notes is not null) t.Notes = o.Notes;

        // The cleared flag is checked first, so a row carrying both a flag and a path removes that
        // side; SaveAsync never writes both together.
        if (o.ObverseImageCleared)
        {
            t.Images.RemoveAll(m => m.Side == ImageSide.Obverse);
        }
        else if (!string.IsNullOrWhiteSpace(o.ObverseImagePath))
        {
            ReplaceImage(t, ImageSide.Obverse, o.ObverseImagePath!, o.ObverseImageSha256);
        }

        if (o.ReverseImageCleared)
        {
            t.Images.RemoveAll(m => m.Side == ImageSide.Reverse);
        }
        else if (!string.IsNullOrWhiteSpace(o.ReverseImagePath))
        {
            ReplaceImage(t, ImageSide.Reverse, o.ReverseImagePath!, o.ReverseImageSha256);
        }
    }

    private static void ReplaceImage(CoinType t, ImageSide side, string path, string? sha)
    {
        // Every existing image on that side is removed first, which leaves exactly one user-owned
        // image for it.
        t.Images.RemoveAll(m => m.Side == side);
        t.Images.Add(new ImageAsset
        {
            CoinTypeId = t.Id, Side = side, LocalPath = path, Sha256 = sha,
            IsUserOwned = true, Source = "Utilisateur", LicenseName = "—"
        });
    }

    /// <summary>
    /// The comparison is ordinal and case-sensitive: "Aes" against "AES" counts as a change and
    /// keeps "Aes", while equal strings or two nulls give null.
    /// </summary>
    private static string? Diff(string? edited, string? original) => string.Equals(edited, original, StringComparison.Ordinal) ? null : edited;

    /// <summary>
    /// Whitespace-only image paths count as empty, matching how SaveAsync and Overlay ignore them.
    /// </summary>
    private static bool IsEmpty(CatalogTypeOverride o) =>
        o.Authority is null && o.Tribe is null && o.Denomination is null && o.Material is null
        && o.Mint is null && o.Region is null && o.TypeFormat is null
        && o.WeightGrams is null && o.DiameterMm is null && o.AxisHours is null
        && o.DateFrom is null && o.DateTo is null
        && o.ObverseLegend is null && o.ObverseDescription is null
        && o.ReverseLegend is null && o.ReverseDescription is null && o.FrenchDisplayDescription is null
        && o.ReferencePrimary is null && o.RicReference is null && o.CrawfordReference is null && o.Notes is null
        && string.IsNullOrWhiteSpace(o.ObverseImagePath) && string.IsNullOrWhiteSpace(o.ReverseImagePath)
        && !o.ObverseImageCleared && !o.ReverseImageCleared;
}
