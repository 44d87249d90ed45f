/*
 * Runs AppDatabaseInitializer.Initialize against a fresh temporary data root per test instance. A
 * reference catalogue and a reference images folder sit in AppContext.BaseDirectory, as an
 * installed layout has them. The tests check copying the reference with its images, refreshing
 * only when the reference changes, seeding the wishlist, splitting a legacy database, applying a
 * staged catalogue, and logging a crash when the data root holds a non-SQLite file. The reference
 * files live in the shared binaries folder, so Dispose deletes them and the class belongs to the
 * "Start-up" test collection.
 */
using EuroDesk.App.Bootstrap;
using EuroDesk.Core.Entities;
using EuroDesk.Data;
using EuroDesk.Infrastructure;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace EuroDesk.Tests.App;

/// <summary>
/// AppDatabaseInitializer as the app runs it at start-up; the reference catalogue is the one an
/// installed layout puts beside the binaries.
/// </summary>
[Collection("Start-up")]
public class StartupTests : IDisposable
{
    /// <summary>
    /// This path is the same for every test, unlike the data root, so tests that write it must not
    /// overlap.
    /// </summary>
    private readonly string _reference = Path.Combine(AppContext.BaseDirectory, "eurodesk-reference.db");
    private readonly string _referenceImages = Path.Combine(AppContext.BaseDirectory, "images", "reference");
    /// <summary>
    /// xUnit creates a new instance per test, so each test gets its own data root under the temp
    /// folder.
    /// </summary>
    private readonly AppPaths _paths = new(Path.Combine(Path.GetTempPath(), "eurodesk-start-" + Guid.NewGuid().ToString("N")));

    private static List<string> Authorities(string db)
    {
        using var c = new CatalogDbContext(new DbContextOptionsBuilder<CatalogDbContext>().UseSqlite("Data Source=" + db).Options);
        // Authorities are sorted, so comparisons do not depend on row order.
        return c.CoinTypes.Select(t => t.Authority!).OrderBy(a => a).ToList();
    }

    private static UserDbContext User(string db) => new(new DbContextOptionsBuilder<UserDbContext>().UseSqlite("Data Source=" + db).Options);

    private void WriteReference(params CoinType[] types)
    {
        // Pooled SQLite connections can keep the file open, so pools are cleared before deleting
        // and again after writing.
        SqliteConnection.ClearAllPools();
        File.Delete(_reference);
        TestDb.CreateCatalog(_reference, types);
        SqliteConnection.ClearAllPools();
    }

    [Fact]
    public void Copies_the_reference_with_its_images_and_refreshes_only_when_it_changes()
    {
        var wanted = TestDb.Type("France", 200, 2007);
        wanted.IsWanted = true;
        WriteReference(wanted);
        Directory.CreateDirectory(_referenceImages);
        File.WriteAllText(Path.Combine(_referenceImages, "fr.png"), "png");

        AppDatabaseInitializer.Initialize(_paths);
        Assert.Equal(["France"], Authorities(_paths.CatalogDatabase));
        Assert.True(File.Exists(Path.Combine(_paths.ReferenceImagesDir, "fr.png")));
        Assert.True(File.Exists(_paths.CatalogHashFile));
        using (var user = User(_paths.UserDatabase))
        {
            Assert.Equal(wanted.Id, Assert.Single(user.Wishlist).CoinTypeId);   // seeded from the catalogue's marks
            Assert.Empty(user.CatalogTypeOverrides);
        }

        // The same reference again: the catalogue in place stays as it is.
        TestDb.CreateCatalog(_paths.CatalogDatabase, TestDb.Type("Autriche", 100, 2002));
        AppDatabaseInitializer.Initialize(_paths);
        Assert.Equal(["Autriche", "France"], Authorities(_paths.CatalogDatabase));

        // A changed reference replaces it.
        WriteReference(TestDb.Type("Allemagne", 1, 2002));
        AppDatabaseInitializer.Initialize(_paths);
        Assert.Equal(["Allemagne"], Authorities(_paths.CatalogDatabase));
    }

    [Fact]
    public void Applies_a_staged_catalogue_and_splits_a_legacy_database()
    {
        Directory.CreateDirectory(_paths.Root);
        var type = TestDb.Type("France", 50, 2002);
        WriteReference(type);
        // The legacy database at Paths.Database holds the catalogue tables plus one collection
        // coin, which should move to the user database.
        TestDb.CreateCatalog(_paths.Database, type);
        using (var legacy = new EuroDeskDbContext(new DbContextOptionsBuilder<EuroDeskDbContext>().UseSqlite("Data Source=" + _paths.Database).Options))
        {
            legacy.CollectionCoins.Add(new CollectionCoin { InventoryNumber = "AD-0001", CoinTypeId = type.Id });
            legacy.SaveChanges();
        }
        SqliteConnection.ClearAllPools();

        AppDatabaseInitializer.Initialize(_paths);
        Assert.Equal(["France"], Authorities(_paths.CatalogDatabase));
        // Splitting leaves a backup of the legacy file with the .pre-split.bak suffix.
        Assert.True(File.Exists(_paths.Database + ".pre-split.bak"));
        using (var user = User(_paths.UserDatabase))
        {
            Assert.Equal("AD-0001", Assert.Single(user.CollectionCoins).InventoryNumber);
            user.CatalogTypeOverrides.Add(new CatalogTypeOverride { CoinTypeId = type.Id, Mint = "Pessac" });   // the patched table
            user.SaveChanges();
        }

        // A staged catalogue with a pending version file of "2" replaces the catalogue in place.
        // The version file then reads "2", and the staged file is gone.
        TestDb.CreateCatalog(_paths.StagedCatalogDatabase, TestDb.Type("Autriche", 10, 2002));
        File.WriteAllText(_paths.PendingCatalogVersionFile, "2");
        SqliteConnection.ClearAllPools();
        AppDatabaseInitializer.Initialize(_paths);
        Assert.Equal(["Autriche"], Authorities(_paths.CatalogDatabase));
        Assert.Equal("2", File.ReadAllText(_paths.CatalogVersionFile));
        Assert.False(File.Exists(_paths.StagedCatalogDatabase));
    }

    [Fact]
    public void A_data_root_whose_database_is_not_sqlite_stops_the_start_and_logs_the_crash()
    {
        Directory.CreateDirectory(_paths.Root);
        File.WriteAllText(_paths.Database, "not a database");

        // Start throws on the non-SQLite file. LogFatal returns the crash log path, and the log
        // holds SQLite's error text.
        var ex = Assert.ThrowsAny<Exception>(() => EuroDesk.App.App.Start(_paths));
        Assert.Equal(_paths.CrashLogFile, GlobalExceptionHandler.LogFatal(ex, "Fatal"));   // as Program.Main does
        Assert.Contains("file is not a database", File.ReadAllText(_paths.CrashLogFile));
    }

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        File.Delete(_reference);
        if (Directory.Exists(_referenceImages)) Directory.Delete(_referenceImages, true);
        // Failures to delete the temporary root are ignored so they cannot fail the test.
        try { Directory.Delete(_paths.Root, true); } catch { }
    }
}
