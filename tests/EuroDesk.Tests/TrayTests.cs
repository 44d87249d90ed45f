/*
 * Checks TrayService on the user database. It covers creating trays with trimmed or default names
 * and clamped sizes, placing a coin at a position, and listing trays, tray coins and unplaced
 * coins. It also covers renaming, unassigning and deleting.
 */
using EuroDesk.Core;
using EuroDesk.Core.Entities;
using EuroDesk.Services.Trays;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace EuroDesk.Tests;

public class TrayTests
{
    [Fact]
    public async Task Trays_CreateAssignListAndUnassign()
    {
        var type = TestDb.Type("Croatie", 200, 2023);
        using var db = new TestDb(type);
        var trays = new TrayService(db.User, db.Resolver);
        var placed = new CollectionCoin { InventoryNumber = "1", CoinTypeId = type.Id };
        // Dated a day ahead, loose comes before placed in the final unplaced list; the sold coin
        // is not listed as unplaced.
        var loose = new CollectionCoin { InventoryNumber = "2", CreatedAt = DateTime.UtcNow.AddDays(1) };
        db.User.CollectionCoins.AddRange(placed, loose, new CollectionCoin { InventoryNumber = "3", Status = CoinStatus.Sold });
        await db.User.SaveChangesAsync();

        // Surrounding spaces are trimmed from the name, and a blank name becomes Nouveau plateau.
        var b = await trays.CreateAsync("  Tiroir B ", 4, 6, "Étagère 2");
        await trays.CreateAsync(" ", 5, 5, null);
        await trays.AssignAsync(placed.Id, b, 3);
        // An unknown coin id is ignored: no exception is thrown, and the tray still holds one
        // coin.
        await trays.AssignAsync(Guid.NewGuid(), b, 4);

        var all = await trays.GetAllAsync();
        Assert.Equal(new[] { ("Nouveau plateau", 0), ("Tiroir B", 1) }, all.Select(t => (t.Name, t.Coins.Count)));
        var inTray = Assert.Single(await trays.GetTrayCoinsAsync(b));
        Assert.Equal((3, type.Id), (inTray.TrayPosition!.Value, inTray.CoinType!.Id));
        Assert.Equal(new[] { loose.Id }, (await trays.GetUnassignedAsync()).Select(c => c.Id));

        // Blank arguments keep the old name but clear the physical location.
        await trays.RenameAsync(b, " ", " ");
        await trays.UnassignAsync(placed.Id);
        var renamed = (await trays.GetAllAsync()).Single(t => t.Id == b);
        Assert.Equal("Tiroir B", renamed.Name);
        Assert.Null(renamed.PhysicalLocation);
        Assert.Equal(new[] { loose.Id, placed.Id }, (await trays.GetUnassignedAsync()).Select(c => c.Id));
    }

    /// <summary>
    /// Each side is clamped to 1..20, so 0 becomes 1 and 25 becomes 20.
    /// </summary>
    [Theory]
    [InlineData(0, 25, 1, 20)]
    [InlineData(20, 1, 20, 1)]
    public async Task Create_ClampsTheSizeBetween1And20(int rows, int columns, int expectedRows, int expectedColumns)
    {
        using var db = new TestDb();
        var id = await new TrayService(db.User, db.Resolver).CreateAsync("P", rows, columns, null);

        var tray = await db.User.Trays.AsNoTracking().SingleAsync(t => t.Id == id);
        Assert.Equal((expectedRows, expectedColumns), (tray.Rows, tray.Columns));
    }

    [Fact]
    public async Task Delete_KeepsTheCoins_Unplaced()
    {
        using var db = new TestDb();
        var trays = new TrayService(db.User, db.Resolver);
        var coin = new CollectionCoin { InventoryNumber = "1" };
        db.User.CollectionCoins.Add(coin);
        await db.User.SaveChangesAsync();
        var id = await trays.CreateAsync("P", 5, 5, null);
        await trays.AssignAsync(coin.Id, id, 12);

        // Deleting the tray removes it but keeps its coin, with both tray fields cleared.
        await trays.DeleteAsync(id);

        Assert.Empty(await trays.GetAllAsync());
        var kept = await db.User.CollectionCoins.AsNoTracking().SingleAsync();
        Assert.Null(kept.TrayId);
        Assert.Null(kept.TrayPosition);
    }
}
