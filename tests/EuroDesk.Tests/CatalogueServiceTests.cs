/*
 * Tests CatalogueService over a TestDb that holds the catalogue context and the editorial override
 * service. The tests cover paging order, filters and counts, the distinct option lists, reading
 * one type with its overrides and related types, and deleting a type with its dependent rows. Each
 * test seeds its own types with TestDb.Type(country, cents, year, optional kind). Where overrides
 * matter, a test first saves one through db.Overrides and then reads through the service.
 */
using EuroDesk.Core;
using EuroDesk.Core.Catalogue;
using EuroDesk.Core.Entities;
using EuroDesk.Services.Catalogue;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace EuroDesk.Tests;

public class CatalogueServiceTests
{
    private static CoinType WithImage(CoinType t)
    {
        // The image path is built from ExternalId, so each type gets its own path.
        t.Images.Add(new ImageAsset { Side = ImageSide.Obverse, LocalPath = "reference/" + t.ExternalId + ".png" });
        return t;
    }

    [Fact]
    public async Task BrowsePage_OrdersByCountryDenominationYear_AndShowsOverrides()
    {
        var fr2 = TestDb.Type("France", 200, 2012, CoinKind.Commemorative2Euro);
        var fr1 = TestDb.Type("France", 1, 2002);
        var de = TestDb.Type("Allemagne", 200, 2002);
        var it = TestDb.Type("Italie", 50, 2002);
        var fr2b = TestDb.Type("France", 200, 2002);
        using var db = new TestDb(fr2, fr1, de, it, fr2b);
        var catalogue = new CatalogueService(db.Catalog, db.Overrides);
        // The override changes only fr1's denomination label to "1 centime"; the page read below
        // is expected to show that label at fr1's position.
        await db.Overrides.SaveAsync(new CoinType { Id = fr1.Id, Authority = "France", Denomination = "1 centime",
            Material = fr1.Material, DateFrom = 2002 });

        var all = await catalogue.GetPageAsync(0, 10);
        // The order is by country, then cents, then year: fr2b (2002) comes before fr2 (2012), and
        // both come after fr1's 1 cent.
        Assert.Equal(new[] { de.Id, fr1.Id, fr2b.Id, fr2.Id, it.Id }, all.Select(t => t.Id));
        Assert.Equal("1 centime", all[1].Denomination);

        // The first argument acts as an offset: skipping 1 of the France types (fr1, fr2b, fr2)
        // and taking 2 gives fr2b and fr2.
        var page = await catalogue.GetPageAsync(1, 2, new CatalogueFilter(Country: "France"));
        Assert.Equal(new[] { fr2b.Id, fr2.Id }, page.Select(t => t.Id));
    }

    [Theory]
    [InlineData(null, null, null, 4)]
    [InlineData("France", null, null, 2)]
    [InlineData(" ", " ", null, 4)]
    [InlineData(null, "2 euro", null, 2)]
    [InlineData(null, null, CoinKind.Commemorative2Euro, 1)]
    [InlineData("France", "2 euro", CoinKind.Circulation, 0)]
    public async Task Count_AppliesEachFilter(string? country, string? denomination, CoinKind? kind, int expected)
    {
        using var db = new TestDb(TestDb.Type("France", 200, 2012, CoinKind.Commemorative2Euro), TestDb.Type("France", 1, 2002),
            TestDb.Type("Allemagne", 200, 2002), TestDb.Type("Italie", 50, 2002));
        var catalogue = new CatalogueService(db.Catalog, db.Overrides);
        var filter = new CatalogueFilter(country, denomination, kind);

        Assert.Equal(expected, await catalogue.CountAsync(filter));
        // The page, taken with room for all, must hold as many types as CountAsync reports for
        // every filter.
        Assert.Equal(expected, (await catalogue.GetPageAsync(0, 50, filter)).Count);
    }

    [Fact]
    public async Task OptionLists_AreDistinct_AndSorted()
    {
        // This type has no cents and only its own label, and it is expected to sort after every
        // type that has cents.
        var noCents = TestDb.Type("Malte", 0, 2008);
        noCents.DenominationCents = null;
        noCents.Denomination = "Standarduri";
        // 201 cents labelled "2 euro" shares the Italie type's label, and the list holds that
        // label once.
        var twoLabels = TestDb.Type("Malte", 201, 2009);
        twoLabels.Denomination = "2 euro";
        // Empty country, denomination and material are expected to be left out of all three lists.
        var blank = TestDb.Type("", 10, 2002);
        blank.Denomination = "";
        blank.Material = "";
        using var db = new TestDb(TestDb.Type("Italie", 200, 2002), TestDb.Type("Autriche", 5, 2002), noCents, twoLabels,
            TestDb.Type("Autriche", 50, 2002), blank);
        // Raw SQL gives the 50-cent type a second material, "Or nordique", beside the default
        // "Acier cuivré" that the other types carry.
        db.Catalog.Database.ExecuteSql($"UPDATE CoinTypes SET Material = 'Or nordique' WHERE DenominationCents = 50");
        var catalogue = new CatalogueService(db.Catalog, db.Overrides);

        Assert.Equal(new[] { "Autriche", "Italie", "Malte" }, await catalogue.GetCountriesAsync());
        Assert.Equal(new[] { "5 cent", "50 cent", "2 euro", "Standarduri" }, await catalogue.GetDenominationsAsync());
        Assert.Equal(new[] { "Acier cuivré", "Or nordique" }, await catalogue.GetMaterialsAsync());
    }

    [Fact]
    public async Task TypeSheet_ReadsTypeWithVariants_RelatedTypesWithImages_AndGroupCount()
    {
        var type = WithImage(TestDb.Type("Grèce", 200, 2004));
        type.Variants.Add(new CoinVariant { Year = 2004, Mintage = 35_000_000 });
        var related = WithImage(TestDb.Type("Grèce", 100, 2002));
        var noImage = TestDb.Type("Grèce", 50, 2002);
        var elsewhere = WithImage(TestDb.Type("Chypre", 100, 2008));
        using var db = new TestDb(type, related, noImage, elsewhere);
        var catalogue = new CatalogueService(db.Catalog, db.Overrides);
        // The override adds Notes, while the variants and images on the sheet still come from the
        // catalogue rows.
        await db.Overrides.SaveAsync(new CoinType { Id = type.Id, Authority = "Grèce", Denomination = "2 euro",
            Material = type.Material, DateFrom = 2004, Notes = "Jeux olympiques" });

        var sheet = (await catalogue.GetByIdAsync(type.Id))!;
        Assert.Equal("Jeux olympiques", sheet.Notes);
        Assert.Equal(35_000_000, Assert.Single(sheet.Variants).Mintage);
        Assert.Single(sheet.Images);
        // Only Grèce types with an image count as related, and never the type itself. The type
        // without an image and the Chypre type are left out, yet the group count is three, all
        // Grèce types.
        Assert.Equal(new[] { related.Id }, (await catalogue.GetRelatedTypesAsync(type.Id, "Grèce")).Select(t => t.Id));
        Assert.Equal(3, await catalogue.CountGroupAsync("Grèce"));
        Assert.Null(await catalogue.GetByIdAsync(Guid.NewGuid()));
    }

    [Fact]
    public async Task DeleteType_RemovesTheTypeWithItsImagesVariantsAndSearchRow()
    {
        var doomed = WithImage(TestDb.Type("Finlande", 200, 2004));
        doomed.Variants.Add(new CoinVariant { Year = 2004 });
        var kept = TestDb.Type("Finlande", 100, 2002);
        using var db = new TestDb(doomed, kept);
        var catalogue = new CatalogueService(db.Catalog, db.Overrides);

        await catalogue.DeleteTypeAsync(doomed.Id);

        Assert.Equal(new[] { kept.Id }, await db.Catalog.CoinTypes.Select(t => t.Id).ToListAsync());
        Assert.Empty(await db.Catalog.ImageAssets.ToListAsync());
        Assert.Empty(await db.Catalog.CoinVariants.ToListAsync());
        // The search table is read with raw SQL, because only its CoinTypeId column is needed to
        // see that the deleted type's row is gone.
        var searchRows = await db.Catalog.Database.SqlQueryRaw<string>("SELECT CoinTypeId AS Value FROM CoinTypeSearch").ToListAsync();
        Assert.Equal(new[] { kept.Id }, searchRows.Select(Guid.Parse));
    }
}
