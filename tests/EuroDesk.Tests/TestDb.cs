/*
 * Gives each test a fresh catalogue and user database on disk, the services built over them, and a
 * factory for minimal coin types; disposing it closes both contexts and removes the folder.
 */
using EuroDesk.Core;
using EuroDesk.Core.Entities;
using EuroDesk.Data;
using EuroDesk.Services.Catalogue;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace EuroDesk.Tests;

/// <summary>
/// A catalogue database made by EuroDeskDbContext's migration (as the reference catalogue is) and a
/// user database, both real SQLite files in a temp folder, opened as the app opens them.
/// </summary>
public sealed class TestDb : IDisposable
{
    /// <summary>
    /// A new folder for each instance, so tests do not share database files.
    /// </summary>
    public string Dir { get; } = Path.Combine(Path.GetTempPath(), "eurodesk-tests-" + Guid.NewGuid().ToString("N"));
    public string CatalogPath => Path.Combine(Dir, "catalog.db");
    public string UserPath => Path.Combine(Dir, "user.db");
    public CatalogDbContext Catalog { get; }
    public UserDbContext User { get; }
    public EditorialOverrideService Overrides { get; }
    public CoinTypeResolver Resolver { get; }

    public TestDb(params CoinType[] types)
    {
        Directory.CreateDirectory(Dir);
        // The catalogue is written and its context closed before Catalog opens it.
        CreateCatalog(CatalogPath, types);
        Catalog = new CatalogDbContext(new DbContextOptionsBuilder<CatalogDbContext>().UseSqlite("Data Source=" + CatalogPath).Options);
        User = new UserDbContext(new DbContextOptionsBuilder<UserDbContext>().UseSqlite("Data Source=" + UserPath).Options);
        // The user database is made from the current model with EnsureCreated, while the catalogue
        // goes through migrations.
        User.Database.EnsureCreated();
        Overrides = new EditorialOverrideService(User, Catalog);
        Resolver = new CoinTypeResolver(Catalog, Overrides);
    }

    /// <summary>A catalogue made by EuroDeskDbContext's migration, as the reference catalogue is.</summary>
    public static void CreateCatalog(string path, params CoinType[] types)
    {
        using var legacy = new EuroDeskDbContext(new DbContextOptionsBuilder<EuroDeskDbContext>().UseSqlite("Data Source=" + path).Options);
        legacy.Database.Migrate();
        legacy.CoinTypes.AddRange(types);
        legacy.SaveChanges();
    }

    /// <summary>
    /// Fills the required source fields and derives the rest. Type("France", 200, 2013) gets
    /// ExternalId KM#France2002013 and Denomination 2 euro; 50 cents gives 50 cent, and 150 would
    /// give 1 euro by integer division.
    /// </summary>
    public static CoinType Type(string country, int cents, int year, CoinKind kind = CoinKind.Circulation, string? theme = null, string? themeEn = null) => new()
    {
        ExternalId = $"KM#{country}{cents}{year}", SourceName = "Test", SourceUrl = "https://example.org/" + cents,
        Authority = country, DenominationCents = cents, Denomination = cents >= 100 ? $"{cents / 100} euro" : $"{cents} cent",
        DateFrom = year, Kind = kind, Theme = theme, ThemeEn = themeEn, Material = "Acier cuivré",
    };

    public void Dispose()
    {
        Catalog.Dispose();
        User.Dispose();
        // Clearing the pools closes SQLite connections still holding the files; a delete that
        // fails anyway is ignored.
        SqliteConnection.ClearAllPools();
        try { Directory.Delete(Dir, true); } catch { }
    }
}
