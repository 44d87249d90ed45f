/*
 * Exercises CollectionService against a fresh TestDb in each test. The cases cover adding and
 * reading back coins with resolved catalogue types, updating, deleting, replacing one photo side,
 * rewriting provenance, suggesting inventory numbers and listing coins for sale or with
 * provenance. Each test writes through the service built from db.User and db.Resolver. It reads
 * back either through the service or straight from db.User tables, so it can see rows left behind.
 * The Coin and Event helpers build unsaved entities.
 */
using EuroDesk.Core;
using EuroDesk.Core.Entities;
using EuroDesk.Services.Collection;
using EuroDesk.Services.Trays;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace EuroDesk.Tests;

public class CollectionServiceTests
{
    /// <summary>
    /// Adds one user-owned image per requested side, with a path built from the number and side.
    /// For example, AD-0001 with Reverse gives /photos/AD-0001-Reverse.png, which the
    /// image-replacement test expects to survive.
    /// </summary>
    private static CollectionCoin Coin(string number, Guid? typeId = null, params ImageSide[] photos)
    {
        var coin = new CollectionCoin { InventoryNumber = number, CoinTypeId = typeId };
        foreach (var side in photos)
            coin.Images.Add(new ImageAsset { Side = side, LocalPath = $"/photos/{number}-{side}.png", IsUserOwned = true });
        return coin;
    }

    private static ProvenanceEvent Event(string seller, int order) => new() { Seller = seller, Order = order, EventType = ProvenanceEventType.Dealer };

    [Fact]
    public async Task AddThenRead_FillsCatalogueTypeWithOverrides_ImagesAndOrderedProvenance()
    {
        var type = TestDb.Type("Slovénie", 200, 2007, CoinKind.Commemorative2Euro);
        using var db = new TestDb(type);
        var collection = new CollectionService(db.User, db.Resolver);
        // The override changes Denomination to "2 euros". Reading that value back shows
        // GetAllAsync resolves coin types with overrides applied, not as raw catalogue rows.
        await db.Overrides.SaveAsync(new CoinType { Id = type.Id, Authority = "Slovénie", Denomination = "2 euros",
            Material = type.Material, DateFrom = 2007 });
        var typed = Coin("AD-0002", type.Id, ImageSide.Obverse, ImageSide.Reverse);
        // The events are added with Order 1 before Order 0, so the read-back proves provenance is
        // sorted by Order and not by insertion.
        typed.ProvenanceEvents.AddRange(new[] { Event("Second", 1), Event("First", 0) });

        var id = await collection.AddAsync(typed);
        // AD-0001 is added second but is listed first, so the list is expected sorted by inventory
        // number. It has no type, hence the null CoinType.
        await collection.AddAsync(Coin("AD-0001"));

        var all = await collection.GetAllAsync();
        Assert.Equal(new[] { "AD-0001", "AD-0002" }, all.Select(c => c.InventoryNumber));
        Assert.Null(all[0].CoinType);
        var read = all[1];
        Assert.Equal(id, read.Id);
        Assert.Equal(type.Id, read.CoinType!.Id);
        Assert.Equal("2 euros", read.CoinType.Denomination);
        Assert.Equal(2, read.Images.Count);
        Assert.Equal(new[] { "First", "Second" }, read.ProvenanceEvents.Select(e => e.Seller));
    }

    [Fact]
    public async Task Update_CopiesEditedFields_KeepsCreationDateAndTrayPlace()
    {
        using var db = new TestDb();
        var collection = new CollectionService(db.User, db.Resolver);
        var trays = new TrayService(db.User, db.Resolver);
        var id = await collection.AddAsync(new CollectionCoin { InventoryNumber = "AD-0001", Grade = "TB", CreatedAt = new DateTime(2020, 1, 1) });
        // The coin is placed at position 7 on a 5 by 5 tray. The update object sets neither tray
        // nor CreatedAt, so both must keep their stored values.
        await trays.AssignAsync(id, await trays.CreateAsync("Plateau", 5, 5, null), 7);

        await collection.UpdateAsync(new CollectionCoin { Id = id, InventoryNumber = "AD-0100", Grade = "SUP", IsForSale = true, Notes = "Belle patine" });

        var stored = await collection.GetByIdAsync(id);
        Assert.Equal(("AD-0100", "SUP", true, "Belle patine"), (stored.InventoryNumber, stored.Grade, stored.IsForSale, stored.Notes));
        Assert.Equal(new DateTime(2020, 1, 1), stored.CreatedAt);
        Assert.Equal(7, stored.TrayPosition);
        Assert.NotNull(stored.TrayId);
    }

    [Fact]
    public async Task Delete_RemovesTheCoinItsPhotosAndProvenance_UnknownIdIsIgnored()
    {
        using var db = new TestDb();
        var collection = new CollectionService(db.User, db.Resolver);
        var coin = Coin("AD-0001", null, ImageSide.Obverse);
        coin.ProvenanceEvents.Add(Event("Vendeur", 0));
        // A second coin with no photos or events must remain, which shows the delete touches only
        // one coin.
        var keep = await collection.AddAsync(Coin("AD-0002"));
        var id = await collection.AddAsync(coin);

        await collection.DeleteAsync(id);
        // Deleting an unknown id must complete without throwing and change nothing.
        await collection.DeleteAsync(Guid.NewGuid());

        Assert.Equal(new[] { keep }, (await collection.GetAllAsync()).Select(c => c.Id));
        // Querying the tables directly proves the child image and provenance rows are deleted, not
        // just unlinked.
        Assert.Empty(await db.User.ProvenanceEvents.ToListAsync());
        Assert.Empty(await db.User.ImageAssets.ToListAsync());
    }

    [Fact]
    public async Task ReplaceImage_ReplacesOnlyThatSide()
    {
        using var db = new TestDb();
        var collection = new CollectionService(db.User, db.Resolver);
        var id = await collection.AddAsync(Coin("AD-0001", null, ImageSide.Obverse, ImageSide.Reverse));

        await collection.ReplaceImageAsync(id, new ImageAsset { Side = ImageSide.Obverse, LocalPath = "/photos/new.png", IsUserOwned = true });

        var images = (await collection.GetByIdAsync(id)).Images.OrderBy(i => i.Side).Select(i => i.LocalPath);
        Assert.Equal(new[] { "/photos/new.png", "/photos/AD-0001-Reverse.png" }, images);
    }

    [Fact]
    public async Task SetProvenance_ReplacesEventsInGivenOrder_FromTheInstancesReadOrAdded()
    {
        using var db = new TestDb();
        var collection = new CollectionService(db.User, db.Resolver);
        var coin = Coin("AD-0001");
        coin.ProvenanceEvents.AddRange(new[] { Event("A", 0), Event("B", 1), Event("C", 2) });
        var id = await collection.AddAsync(coin);

        // The edit screen's second save hands back the instances the first save added.
        await collection.SetProvenanceAsync(id, coin.ProvenanceEvents);
        var read = (await collection.GetByIdAsync(id)).ProvenanceEvents;
        // C and A come from the read-back and D is new with Order 9. They are expected to be
        // stored in this sequence with Order renumbered 0, 1, 2, and B removed.
        await collection.SetProvenanceAsync(id, new[] { read[2], read[0], Event("D", 9) });

        var stored = (await collection.GetByIdAsync(id)).ProvenanceEvents;
        Assert.Equal(new[] { "C", "A", "D" }, stored.Select(e => e.Seller));
        Assert.Equal(new[] { 0, 1, 2 }, stored.Select(e => e.Order));
        Assert.Equal(3, await db.User.ProvenanceEvents.CountAsync());
    }

    /// <summary>
    /// Only numbers of the form AD- followed by digits continue the sequence. INV-0100, XAD-0100
    /// and AD-0100b are ignored, so the next numbers follow AD-0009 and AD-0007. Four digits is
    /// padding, not a limit: AD-9999 leads to AD-10000.
    /// </summary>
    [Theory]
    [InlineData("", "AD-0001")]
    [InlineData("AD-0001,AD-0009,INV-0100", "AD-0010")]
    [InlineData("AD-0007,XAD-0100,AD-0100b", "AD-0008")]
    [InlineData("AD-9999", "AD-10000")]
    public async Task SuggestInventoryNumber_ContinuesTheAdSequence(string existing, string expected)
    {
        using var db = new TestDb();
        var collection = new CollectionService(db.User, db.Resolver);
        foreach (var number in existing.Split(',', StringSplitOptions.RemoveEmptyEntries))
            await collection.AddAsync(Coin(number));

        Assert.Equal(expected, await collection.SuggestInventoryNumberAsync());
    }

    [Fact]
    public async Task ForSaleAndProvenanceLists_SelectTheirCoins()
    {
        using var db = new TestDb();
        var collection = new CollectionService(db.User, db.Resolver);
        // A coin is for sale either through IsForSale or through Status ForSale. The Sold coin C
        // and coin D are excluded, and D is the only coin with provenance.
        await collection.AddAsync(new CollectionCoin { InventoryNumber = "A", IsForSale = true });
        await collection.AddAsync(new CollectionCoin { InventoryNumber = "B", Status = CoinStatus.ForSale });
        await collection.AddAsync(new CollectionCoin { InventoryNumber = "C", Status = CoinStatus.Sold });
        var withHistory = Coin("D");
        withHistory.ProvenanceEvents.Add(Event("Maison", 0));
        await collection.AddAsync(withHistory);

        Assert.Equal(new[] { "A", "B" }, (await collection.GetForSaleAsync()).Select(c => c.InventoryNumber));
        Assert.Equal("D", Assert.Single(await collection.GetWithProvenanceAsync()).InventoryNumber);
    }
}
