/*
 * Tests DashboardService.GetStatsAsync and GetFeaturedAsync over catalogue types seeded in TestDb
 * and coins added directly to db.User. Stats are expected to leave out sold coins and to read
 * authority, mint and period from each coin's catalogue type. A coin with no type uses its own
 * fields, and with no coins at all the stats fall back to the catalogue. The class shares the
 * "Static language" collection with tests that change the global language, so they never run
 * together.
 */
using EuroDesk.Core;
using EuroDesk.Core.Dashboard;
using EuroDesk.Core.Entities;
using EuroDesk.Services.Dashboard;
using Xunit;

namespace EuroDesk.Tests;

[Collection("Static language")]
public class DashboardTests
{
    /// <summary>
    /// Sets a mint and optionally one reference image whose path records country and side, so
    /// thumbnail assertions can tell which type supplied an image.
    /// </summary>
    private static CoinType Type(string country, int cents, int year, CoinKind kind, ImageSide? image = null, string? mint = null)
    {
        var t = TestDb.Type(country, cents, year, kind);
        t.Mint = mint;
        if (image is { } side) t.Images.Add(new ImageAsset { Side = side, LocalPath = $"reference/{country}-{side}.png" });
        return t;
    }

    [Fact]
    public async Task Stats_SumOwnedCoins_OverTheirCatalogueTypes()
    {
        var comm = Type("France", 200, 2012, CoinKind.Commemorative2Euro, ImageSide.Reverse, "Pessac");
        var circ = Type("Allemagne", 100, 2002, CoinKind.Circulation, ImageSide.Obverse, "Berlin");
        circ.DateTo = 2020;
        using var db = new TestDb(comm, circ, Type("Italie", 50, 2002, CoinKind.Circulation), Type("Malte", 10, 2008, CoinKind.Circulation));
        var old = new DateTime(2020, 1, 1);
        // Coin 5 is Sold and is left out of every figure. That gives 4 coins and 10 + 5.5 = 15.5,
        // not 114.5. Coin 2's blank Authority falls back to its type, making 2 Allemagne coins.
        // Coin 4 has no type and adds Monaco, so there are 3 authorities but only 2 mints.
        db.User.CollectionCoins.AddRange(
            new CollectionCoin { InventoryNumber = "1", CoinTypeId = comm.Id, EstimatedValue = 10m, CreatedAt = old },
            new CollectionCoin { InventoryNumber = "2", CoinTypeId = circ.Id, EstimatedValue = 5.5m, Authority = " ", CreatedAt = old.AddDays(1) },
            new CollectionCoin { InventoryNumber = "3", CoinTypeId = circ.Id, CreatedAt = old.AddDays(2),
                Images = { new ImageAsset { Side = ImageSide.Reverse, LocalPath = "/photos/3.png", IsUserOwned = true } } },
            new CollectionCoin { InventoryNumber = "4", Authority = "Monaco", Denomination = "1 euro", CreatedAt = old.AddDays(3) },
            new CollectionCoin { InventoryNumber = "5", CoinTypeId = comm.Id, Status = CoinStatus.Sold, EstimatedValue = 99m });
        await db.User.SaveChangesAsync();

        var stats = await new DashboardService(db.Catalog, db.User, db.Resolver).GetStatsAsync();

        Assert.Equal((4, 15.5m, 3, 2), (stats.CollectionCount, stats.EstimatedValueTotal, stats.AuthorityCount, stats.MintCount));
        // The period spans the owned types: 2002 from the Allemagne type up to its DateTo of 2020.
        Assert.Equal((2002, 2020), (stats.PeriodFrom!.Value, stats.PeriodTo!.Value));
        // 2 of the 4 catalogue types are owned, which gives 50 percent. Only the France type is a
        // 2-euro commemorative.
        Assert.Equal((50.0, 1, 4, false), (stats.CataloguePercent, stats.Commemorative2EuroCount, stats.CatalogueTypeCount, stats.BasedOnCatalogue));
        Assert.Equal(new LabeledCount("Allemagne", 2), stats.TopAuthoritiesCollection[0]);
        // Slices are sorted by colour only to make the comparison order-free. 2 of 4 coins fall in
        // one slice (50 percent) and one coin in each of the others.
        Assert.Equal(new[] { (2, 50.0, "#2C7FDC"), (1, 25.0, "#C7CDD6"), (1, 25.0, "#F16D50") },
            stats.PeriodDistributionCollection.Select(s => (s.Count, s.Percent, s.ColorHex)).OrderBy(s => s.ColorHex));
        Assert.Equal(new[] { (3, 75.0), (1, 25.0) }, stats.PeriodDistribution.Select(s => (s.Count, s.Percent)));
        // Newest CreatedAt comes first, and the sold coin has no entry.
        Assert.Equal(new[] { "Monaco", "Allemagne", "Allemagne", "France" }, stats.RecentAcquisitions.Select(r => r.Authority));
        // A coin's own photo takes precedence over its type's reference image. Monaco has neither,
        // so its thumbnail is null.
        Assert.Equal(new[] { null, "/photos/3.png", "reference/Allemagne-Obverse.png", "reference/France-Reverse.png" },
            stats.RecentAcquisitions.Select(r => r.ThumbnailPath));
        Assert.Equal(circ.Id, stats.Featured!.Id);
    }

    [Fact]
    public async Task EmptyCollection_FallsBackToTheCatalogue_AndFeaturedTakesATypeWithAnyImage()
    {
        // This type has only a reverse image, yet it is featured and its reverse path fills
        // ObverseImagePath, so any image qualifies.
        var reverseOnly = Type("Luxembourg", 200, 2004, CoinKind.Commemorative2Euro, ImageSide.Reverse);
        using var db = new TestDb(Type("Luxembourg", 100, 2002, CoinKind.Circulation), reverseOnly, Type("Estonie", 200, 2011, CoinKind.Circulation));

        var stats = await new DashboardService(db.Catalog, db.User, db.Resolver).GetStatsAsync();

        // With no coins the stats switch to the catalogue, and TopAuthorities counts the two
        // Luxembourg types.
        Assert.True(stats.BasedOnCatalogue);
        Assert.Equal((0, (int?)null, 0.0), (stats.CollectionCount, stats.PeriodFrom, stats.CataloguePercent));
        Assert.Equal(new LabeledCount("Luxembourg", 2), stats.TopAuthorities[0]);
        Assert.Empty(stats.PeriodDistributionCollection);
        Assert.Equal(reverseOnly.Id, stats.Featured!.Id);
        Assert.Equal("reference/Luxembourg-Reverse.png", stats.Featured.ObverseImagePath);
    }

    [Fact]
    public async Task Featured_DescribesThePinnedType()
    {
        var type = Type("France", 200, 2012, CoinKind.Commemorative2Euro, ImageSide.Obverse, "Pessac");
        type.DateTo = 2012;
        type.WeightGrams = 8.5m;
        type.Images.Add(new ImageAsset { Side = ImageSide.Reverse, LocalPath = "reference/rev.png" });
        // An empty country and no DateFrom yield the localized PdfCoinType title and a subtitle of
        // denomination and DateTo only.
        var anonymous = TestDb.Type("", 100, 2002);
        anonymous.DateFrom = null;
        anonymous.DateTo = 2005;
        using var db = new TestDb(type, anonymous);
        var dashboard = new DashboardService(db.Catalog, db.User, db.Resolver);

        var featured = (await dashboard.GetFeaturedAsync(type.Id))!;
        // The subtitle joins denomination, mint and year with dashes, and the weight text uses a
        // comma decimal.
        Assert.Equal(("France", "2 euro — Pessac — 2012", "8,5 g"), (featured.Title, featured.Subtitle, featured.WeightText));
        Assert.Equal(("reference/France-Obverse.png", "reference/rev.png"), (featured.ObverseImagePath, featured.ReverseImagePath));

        var plain = (await dashboard.GetFeaturedAsync(anonymous.Id))!;
        Assert.Equal((DeskSuite.Localization.Localizer.Current["PdfCoinType"], "1 euro — 2005"), (plain.Title, plain.Subtitle));
        // An unknown id gives null.
        Assert.Null(await dashboard.GetFeaturedAsync(Guid.NewGuid()));
    }
}
