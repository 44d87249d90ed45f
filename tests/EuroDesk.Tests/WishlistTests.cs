/*
 * Checks WishlistService. Repeated adds and removes are idempotent, an id outside the catalogue is
 * stored but not listed as a type, and wanted types come back ordered by country.
 */
using EuroDesk.Services.Catalogue;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace EuroDesk.Tests;

public class WishlistTests
{
    [Fact]
    public async Task Wishlist_AddsOnce_ListsTypesByCountry_AndRemoves()
    {
        var it = TestDb.Type("Italie", 200, 2005);
        var be = TestDb.Type("Belgique", 200, 2005);
        using var db = new TestDb(it, be);
        var wishlist = new WishlistService(db.User, db.Catalog);
        var missing = Guid.NewGuid();

        await wishlist.SetWantedAsync(it.Id, true);
        await wishlist.SetWantedAsync(it.Id, true);
        await wishlist.SetWantedAsync(be.Id, true);
        await wishlist.SetWantedAsync(missing, true);

        // Three rows: it once, be, and the id with no catalogue type.
        Assert.Equal(3, await db.User.Wishlist.CountAsync());
        Assert.Equal(new[] { be.Id, it.Id }, (await wishlist.GetWantedAsync()).Select(t => t.Id));
        Assert.True(await wishlist.IsWantedAsync(it.Id));

        await wishlist.SetWantedAsync(it.Id, false);
        await wishlist.SetWantedAsync(it.Id, false);

        Assert.False(await wishlist.IsWantedAsync(it.Id));
        // After it is removed twice, be and the unknown id remain.
        Assert.Equal(new[] { be.Id, missing }.Order(), (await wishlist.GetWantedIdsAsync()).Order());
    }
}
