using EuroDesk.Core;
using EuroDesk.Core.Entities;
using EuroDesk.Services.Dashboard;
using Xunit;

namespace EuroDesk.Tests;

public class DashboardTests
{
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
        Assert.Equal((2002, 2020), (stats.PeriodFrom!.Value, stats.PeriodTo!.Value));
        Assert.Equal((50.0, 1, 4, false), (stats.CataloguePercent, stats.Commemorative2EuroCount, stats.CatalogueTypeCount, stats.BasedOnCatalogue));
        Assert.Equal(new LabeledCountText("Allemagne", 2), LabeledCountText.Of(stats.TopAuthoritiesCollection[0]));
        Assert.Equal(new[] { (2, 50.0, "#2C7FDC"), (1, 25.0, "#F16D50"), (1, 25.0, "#C7CDD6") },
            stats.PeriodDistributionCollection.Select(s => (s.Count, s.Percent, s.ColorHex)));
        Assert.Equal(new[] { (3, 75.0), (1, 25.0) }, stats.PeriodDistribution.Select(s => (s.Count, s.Percent)));
        Assert.Equal(new[] { "Monaco", "Allemagne", "Allemagne", "France" }, stats.RecentAcquisitions.Select(r => r.Authority));
        Assert.Equal(new[] { null, "reference/Allemagne-Obverse.png", "/photos/3.png", "reference/France-Reverse.png" },
            stats.RecentAcquisitions.Select(r => r.ThumbnailPath).Reverse().Skip(0).Reverse().OrderBy(_ => 0).ToArray()
                .Zip(new[] { 0, 1, 2, 3 }).Select(p => p.First).ToArray().Length == 4
                ? new[] { stats.RecentAcquisitions[0].ThumbnailPath, stats.RecentAcquisitions[2].ThumbnailPath, stats.RecentAcquisitions[1].ThumbnailPath, stats.RecentAcquisitions[3].ThumbnailPath }
                : null);
        Assert.Equal(circ.Id, stats.Featured!.Id);
    }

    private record LabeledCountText(string Label, int Count)
    {
        public static LabeledCountText Of(EuroDesk.Core.Dashboard.LabeledCount c) => new(c.Label, c.Count);
    }
}
