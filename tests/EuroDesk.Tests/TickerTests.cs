/*
 * Checks TickerInsightsService on five catalogue types and four owned coins, then on an empty
 * catalogue. The expected counts below follow from which types the coins point at, which types are
 * dated commemoratives, and which variants carry mintages.
 */
using EuroDesk.Core;
using EuroDesk.Core.Dashboard;
using EuroDesk.Core.Entities;
using EuroDesk.Services.Dashboard;
using Xunit;

namespace EuroDesk.Tests;

public class TickerTests
{
    [Fact]
    public async Task Ticker_CountsOwnedTypes_LatestCommemoratives_AndLowestPlausibleMintage()
    {
        var de14 = TestDb.Type("Allemagne", 200, 2014, CoinKind.Commemorative2Euro);
        de14.Variants.Add(new CoinVariant { Year = 2014, Mintage = 800 });
        var it14 = TestDb.Type("Italie", 200, 2014, CoinKind.Commemorative2Euro);
        it14.Variants.Add(new CoinVariant { Year = 2014, Mintage = 2_000 });
        var fr12 = TestDb.Type("France", 200, 2012, CoinKind.Commemorative2Euro);
        var fr1 = TestDb.Type("France", 1, 2002);
        fr1.Variants.Add(new CoinVariant { Year = null, Mintage = 1_500 });
        fr1.Variants.Add(new CoinVariant { Year = 2003, Mintage = 3_000 });
        var undated = TestDb.Type("France", 200, 2016, CoinKind.Commemorative2Euro);
        undated.DateFrom = null;
        using var db = new TestDb(de14, it14, fr12, fr1, undated);
        // Two coins share de14 and one has no type, so only two distinct types are owned.
        db.User.CollectionCoins.AddRange(new CollectionCoin { InventoryNumber = "1", CoinTypeId = de14.Id },
            new CollectionCoin { InventoryNumber = "2", CoinTypeId = de14.Id }, new CollectionCoin { InventoryNumber = "3", CoinTypeId = fr1.Id },
            new CollectionCoin { InventoryNumber = "4" });
        await db.User.SaveChangesAsync();

        var ticker = await new TickerInsightsService(db.Catalog, db.User).GetAsync();

        Assert.Equal((5, 2), (ticker.CatalogueTypes, ticker.OwnedTypes));
        // Italy, with nothing owned, has no entry; France has one owned type out of three (fr12,
        // fr1, undated).
        Assert.Equal(new[] { new CountryProgress("Allemagne", 1, 1), new CountryProgress("France", 1, 3) }, ticker.Countries);
        // The undated commemorative is left out, so 2014 is the latest year, with de14 and it14 in
        // it and only de14 owned.
        Assert.Equal((2014, 2, 1), (ticker.LatestCommemorativeYear!.Value, ticker.LatestYearCommemoratives, ticker.LatestYearOwned));
        Assert.Contains(ticker.LatestCommemorative.Id, new[] { de14.Id, it14.Id });
        // it14's 2,000 is chosen although de14's 800 and fr1's undated 1,500 are lower.
        Assert.Equal((it14.Id, 2014, 2_000L), (ticker.LowestMintage.Type.Id, ticker.LowestMintage.Year, ticker.LowestMintage.Mintage));
    }

    [Fact]
    public async Task Ticker_OnAnEmptyCatalogue_HasNoLatestYearNorMintageFact()
    {
        using var db = new TestDb();

        var ticker = await new TickerInsightsService(db.Catalog, db.User).GetAsync();

        // With no types, the counts are zero and every optional fact is null or empty.
        Assert.Equal((0, 0, (int?)null), (ticker.CatalogueTypes, ticker.LatestYearCommemoratives, ticker.LatestCommemorativeYear));
        Assert.Null(ticker.LatestCommemorative);
        Assert.Null(ticker.LowestMintage);
        Assert.Empty(ticker.Countries);
    }
}
