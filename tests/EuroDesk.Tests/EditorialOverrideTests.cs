/*
 * Tests how EditorialOverrideService (db.Overrides) and CatalogueService keep user edits to
 * catalogue types. An edit is stored as one override row per type in the user database and laid
 * over the catalogue type on each read, while the catalogue row stays unchanged. Original reads
 * with AsNoTracking, so each call returns a fresh copy of the catalogue values, separate from any
 * edited instance.
 */
using EuroDesk.Core;
using EuroDesk.Core.Entities;
using EuroDesk.Services.Catalogue;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace EuroDesk.Tests;

public class EditorialOverrideTests
{
    private static CoinType Type()
    {
        var t = TestDb.Type("Portugal", 200, 2007, CoinKind.Commemorative2Euro, "Présidence de l'UE");
        t.Mint = "Lisbonne";
        t.WeightGrams = 8.5m;
        t.Images.Add(new ImageAsset { Side = ImageSide.Obverse, LocalPath = "reference/pt-obv.png" });
        t.Images.Add(new ImageAsset { Side = ImageSide.Reverse, LocalPath = "reference/pt-rev.png" });
        return t;
    }

    private static Task<CoinType> Original(TestDb db, Guid id) =>
        db.Catalog.CoinTypes.AsNoTracking().FirstAsync(t => t.Id == id);

    [Fact]
    public async Task EditType_SavesOnlyTheDiff_AppliesIt_AndResetRestoresTheCatalogue()
    {
        var type = Type();
        using var db = new TestDb(type);
        var catalogue = new CatalogueService(db.Catalog, db.Overrides);
        var edited = (await catalogue.GetByIdAsync(type.Id))!;
        edited.Mint = "Lisboa";
        edited.WeightGrams = 8.52m;

        // Only changed fields are stored. Authority and DateFrom stay null, meaning they are read
        // from the catalogue.
        await db.Overrides.SaveAsync(edited);

        var row = await db.User.CatalogTypeOverrides.AsNoTracking().SingleAsync();
        Assert.Equal("Lisboa", row.Mint);
        Assert.Equal(8.52m, row.WeightGrams);
        Assert.Null(row.Authority);
        Assert.Null(row.DateFrom);
        var shown = (await catalogue.GetByIdAsync(type.Id))!;
        Assert.Equal("Lisboa", shown.Mint);
        Assert.Equal(8.52m, shown.WeightGrams);
        Assert.Equal("Portugal", shown.Authority);
        // The catalogue row itself still holds Lisbonne.
        Assert.Equal("Lisbonne", (await Original(db, type.Id)).Mint);

        // Resetting removes the override, so reads show the catalogue values again.
        await db.Overrides.ResetAsync(type.Id);

        Assert.False(await db.Overrides.HasOverrideAsync(type.Id));
        Assert.Equal("Lisbonne", (await catalogue.GetByIdAsync(type.Id))!.Mint);
    }

    [Fact]
    public async Task Save_EditedBackToTheOriginal_DeletesTheRow_AndAnEmptyDiffAddsNone()
    {
        var type = Type();
        using var db = new TestDb(type);
        // Saving values identical to the catalogue creates no row.
        await db.Overrides.SaveAsync(await Original(db, type.Id));
        Assert.False(await db.Overrides.HasOverrideAsync(type.Id));

        var edited = await Original(db, type.Id);
        edited.DateTo = 2007;
        await db.Overrides.SaveAsync(edited);
        Assert.True(await db.Overrides.HasOverrideAsync(type.Id));

        // Reverting the only changed field deletes the row rather than keeping an empty one.
        edited.DateTo = null;
        await db.Overrides.SaveAsync(edited);
        Assert.False(await db.Overrides.HasOverrideAsync(type.Id));
    }

    [Fact]
    public async Task Images_PickedSideReplacesCatalogueImage_ClearedSideIsRemoved_UntouchedSideKept()
    {
        var type = Type();
        using var db = new TestDb(type);
        var catalogue = new CatalogueService(db.Catalog, db.Overrides);
        var original = await Original(db, type.Id);

        // The obverse is replaced by a user-owned image with the given hash, and the reverse is
        // hidden. The following save passes no image arguments and must leave both choices in
        // place.
        await db.Overrides.SaveAsync(original, obverseImagePath: "/data/images/mine.png", obverseSha256: "AB", clearReverse: true);
        await db.Overrides.SaveAsync(original);

        var images = (await catalogue.GetByIdAsync(type.Id))!.Images;
        var obverse = Assert.Single(images);
        Assert.Equal(ImageSide.Obverse, obverse.Side);
        Assert.Equal("/data/images/mine.png", obverse.LocalPath);
        Assert.Equal("AB", obverse.Sha256);
        Assert.True(obverse.IsUserOwned);

        await db.Overrides.SaveAsync(original, clearObverse: true, reverseImagePath: "/data/images/rev.png");
        // GetPageAsync applies the same image overrides as GetByIdAsync. After clearing the
        // obverse and setting the reverse, only the new reverse shows.
        var page = await catalogue.GetPageAsync(0, 10);
        Assert.Equal("/data/images/rev.png", Assert.Single(page[0].Images).LocalPath);

        // An image set on its own keeps the text edits saved before it.
        var edited = await Original(db, type.Id);
        edited.Mint = "Lisboa";
        await db.Overrides.SaveAsync(edited);
        // The asset has no Side, so the side argument decides which face it replaces.
        await catalogue.SetTypeImageAsync(type.Id, ImageSide.Obverse, new ImageAsset { LocalPath = "/data/images/set.png" });
        var shown = (await catalogue.GetByIdAsync(type.Id))!;
        Assert.Equal(("Lisboa", "/data/images/set.png"), (shown.Mint, shown.Images.Single(i => i.Side == ImageSide.Obverse).LocalPath));
    }
}
