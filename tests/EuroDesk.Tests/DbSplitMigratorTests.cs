/*
 * Checks DbSplitMigrator.SplitIfNeeded, which divides one legacy database into a catalogue
 * database and a user database. Each test instance gets its own temporary directory, deleted on
 * Dispose. The first test builds a legacy file through EuroDeskDbContext migrations, splits it,
 * and inspects both targets through their own contexts. It then writes to the user side through
 * CollectionService. The second test covers the cases where nothing should happen.
 */
using EuroDesk.Core;
using EuroDesk.Core.Entities;
using EuroDesk.Data;
using EuroDesk.Services.Catalogue;
using EuroDesk.Services.Collection;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace EuroDesk.Tests;

public sealed class DbSplitMigratorTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("eurodesk-split-").FullName;
    private string Legacy => Path.Combine(_dir, "eurodesk.db");
    private string CatalogPath => Path.Combine(_dir, "catalog.db");
    private string UserPath => Path.Combine(_dir, "user.db");

    public void Dispose()
    {
        // Clearing the SQLite pools releases pooled file handles, so the recursive delete does not
        // fail on files still held open.
        SqliteConnection.ClearAllPools();
        Directory.Delete(_dir, true);
    }

    private static DbContextOptions<T> Options<T>(string path) where T : DbContext =>
        new DbContextOptionsBuilder<T>().UseSqlite("Data Source=" + path).Options;

    /// <summary>
    /// The column is aliased Value because SqlQueryRaw of a scalar type reads a column of that
    /// name.
    /// </summary>
    private static List<string> Tables(DbContext db) =>
        db.Database.SqlQueryRaw<string>("SELECT name AS Value FROM sqlite_master WHERE type = 'table'").ToList();

    [Fact]
    public async Task Split_MovesCatalogueAndCollectionIntoTheirDatabases_AndKeepsABackup()
    {
        var type = TestDb.Type("Andorre", 200, 2014, CoinKind.Commemorative2Euro);
        type.Images.Add(new ImageAsset { Side = ImageSide.Obverse, LocalPath = "reference/ad.png" });
        var tray = new Tray { Name = "Plateau 1" };
        var coin = new CollectionCoin { InventoryNumber = "AD-0001", CoinTypeId = type.Id, Tray = tray, TrayPosition = 2 };
        coin.Images.Add(new ImageAsset { Side = ImageSide.Obverse, LocalPath = "/photos/ad.png", IsUserOwned = true });
        using (var legacy = new EuroDeskDbContext(Options<EuroDeskDbContext>(Legacy)))
        {
            // Migrate creates the legacy schema before seeding, and the tray is saved through the
            // coin's navigation.
            legacy.Database.Migrate();
            legacy.CoinTypes.Add(type);
            legacy.CollectionCoins.Add(coin);
            legacy.SaveChanges();
        }

        DbSplitMigrator.SplitIfNeeded(Legacy, CatalogPath, UserPath);

        // The legacy file is kept only as the .pre-split.bak backup.
        Assert.False(File.Exists(Legacy));
        Assert.True(File.Exists(Legacy + ".pre-split.bak"));
        using var catalog = new CatalogDbContext(Options<CatalogDbContext>(CatalogPath));
        Assert.Equal(type.Id, (await catalog.CoinTypes.SingleAsync()).Id);
        Assert.Equal("reference/ad.png", (await catalog.ImageAssets.SingleAsync()).LocalPath);
        // Each file holds only its own tables. The catalogue has no coin table, and the user file
        // has no type or search table but has an empty wishlist.
        Assert.DoesNotContain("CollectionCoins", Tables(catalog));

        using var user = new UserDbContext(Options<UserDbContext>(UserPath));
        var stored = await user.CollectionCoins.Include(c => c.Images).SingleAsync();
        // The coin's links to its type and tray survive, even though the type now lives in the
        // other file.
        Assert.Equal(("AD-0001", type.Id, tray.Id), (stored.InventoryNumber, stored.CoinTypeId!.Value, stored.TrayId!.Value));
        Assert.Equal("/photos/ad.png", Assert.Single(stored.Images).LocalPath);
        Assert.Equal("Plateau 1", (await user.Trays.SingleAsync()).Name);
        Assert.Empty(await user.Wishlist.ToListAsync());
        Assert.DoesNotContain("CoinTypes", Tables(user));
        Assert.DoesNotContain("CoinTypeSearch", Tables(user));

        // Adding a coin and an image after the split shows the user file accepts writes whose
        // CoinTypeId points into the catalogue file.
        var collection = new CollectionService(user, new CoinTypeResolver(catalog, new EditorialOverrideService(user, catalog)));
        var added = await collection.AddAsync(new CollectionCoin { InventoryNumber = "AD-0002", CoinTypeId = type.Id });
        await collection.ReplaceImageAsync(added, new ImageAsset { Side = ImageSide.Reverse, LocalPath = "/photos/ad2.png", IsUserOwned = true });
        Assert.Equal(2, await user.CollectionCoins.CountAsync());
    }

    [Fact]
    public void Split_DoesNothing_WithoutALegacyDatabase_OrWhenATargetExists()
    {
        // With no legacy file, no file is created.
        DbSplitMigrator.SplitIfNeeded(Legacy, CatalogPath, UserPath);
        Assert.Empty(Directory.GetFiles(_dir));

        // When a target already exists, both files stay as they are and no catalogue or backup
        // appears.
        File.WriteAllText(Legacy, "legacy");
        File.WriteAllText(UserPath, "");
        DbSplitMigrator.SplitIfNeeded(Legacy, CatalogPath, UserPath);
        Assert.Equal(new[] { Legacy, UserPath }.Order(), Directory.GetFiles(_dir).Order());
    }
}
