/*
 * Exercises the euro CSV import end to end. First EuroCsvImporter runs alone on the in-memory rows
 * below: coin rows become types with year variants, then media rows are attached to them. Then
 * DataBuilder.Program.Build writes the same rows to a SQLite catalogue and copies the images, and
 * the result is read back through EF Core and the search service. Both tests share the two string
 * arrays as seed data.
 */
using EuroDesk.Core;
using EuroDesk.Data;
using EuroDesk.Import.Euro;
using EuroDesk.Services.Catalogue;
using EuroDesk.Services.Search;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace EuroDesk.Tests;

public class ImportTests
{
    /// <summary>
    /// The header plus five data rows: two KM#1 rows for different years, a lowercase km#1 repeat
    /// of 1999 with no mintage, a Numista-coded commemorative whose quoted theme holds a comma, and
    /// a row with neither catalogue code.
    /// </summary>
    private static readonly string[] Coins =
    [
        "km,numista,kind,country,denomination_cents,theme,theme_en,year,mint_mark,mintage",
        "KM#1,,circulation,France,200,Arbre,Tree,1999,,1000",
        "KM#1,,circulation,France,200,Arbre,Tree,2001,,2000",
        "km#1,,circulation,France,200,Arbre,Tree,1999,,",
        ",N-42,commemorative,Allemagne,200,\"Cathédrale de Cologne, Rhénanie\",Cologne Cathedral,2011,A,",
        ",,circulation,France,50,,,2001,,",
    ];
    /// <summary>
    /// KM#999 matches no coin row, so this is the media row expected to end up as an anomaly.
    /// </summary>
    private static readonly string[] Media =
    [
        "catalog_code,side,filename,source_url,author,license,rights_status",
        "KM#1,obverse,fr-1-obverse.png,,,,public",
        "N-42,reverse,de-42-reverse.png,,,,",
        "KM#999,obverse,missing.png,,,,",
    ];

    [Fact]
    public void Import_MakesTypesAndVariants_AndAttachesMedia()
    {
        var importer = new EuroCsvImporter();
        var (types, report) = importer.Import(Coins);

        // RecordsRead is 5 although six lines are given, so the header is not counted.
        Assert.Equal((5, 2, 1, 2), (report.RecordsRead, report.RecordsImported, report.RecordsRejected, report.Duplicates));
        var france = Assert.Single(types, t => t.KmNumber == "KM#1");
        // There are only two variants: the lowercase km#1 row adds no third one, and the 1999
        // mintage stays 1000 rather than taking that row's empty value.
        Assert.Equal(new int?[] { 1999, 2001 }, france.Variants.Select(v => v.Year));
        Assert.Equal(1000, france.Variants[0].Mintage);
        var cologne = Assert.Single(types, t => t.NumistaNumber == "N-42");
        // 200 cents with kind commemorative becomes the 2 € commemorative kind, and the quoted
        // comma stays inside the theme.
        Assert.Equal((CoinKind.Commemorative2Euro, "2 €", "Cathédrale de Cologne, Rhénanie"), (cologne.Kind, cologne.Denomination, cologne.Theme));

        Assert.Equal(2, importer.AttachMedia(types, Media, report));
        // The media filename is stored under reference/, relative to the images folder.
        Assert.Equal((ImageSide.Obverse, "reference/fr-1-obverse.png"), (france.Images.Single().Side, france.Images.Single().LocalPath));
        Assert.Equal(ImageSide.Reverse, cologne.Images.Single().Side);
        Assert.Contains(report.Anomalies, a => a.Code == "KM#999");
        Assert.Equal(2, report.Anomalies.Count);
    }

    [Fact]
    public async Task DataBuilder_WritesASearchableCatalogue_AndReplacesItOnRebuild()
    {
        var root = Path.Combine(Path.GetTempPath(), "eurodesk-builder-" + Guid.NewGuid().ToString("N"));
        var (seed, dist) = (Path.Combine(root, "seed"), Path.Combine(root, "dist"));
        Directory.CreateDirectory(Path.Combine(seed, "images", "reference"));
        File.WriteAllLines(Path.Combine(seed, "euro-coins.csv"), Coins);
        File.WriteAllLines(Path.Combine(seed, "coin-media.csv"), Media);
        File.WriteAllBytes(Path.Combine(seed, "images", "reference", "fr-1-obverse.png"), [1, 2, 3]);
        try
        {
            DataBuilder.Program.Build(seed, dist);
            var db = "Data Source=" + Path.Combine(dist, DataBuilder.Program.DatabaseName);
            // Opens a fresh context on each call so every read sees the database file as the
            // latest Build left it.
            List<Guid> Ids() { using var c = new CatalogDbContext(new DbContextOptionsBuilder<CatalogDbContext>().UseSqlite(db).Options); return c.CoinTypes.Select(t => t.Id).OrderBy(i => i).ToList(); }
            var firstIds = Ids();
            var report = DataBuilder.Program.Build(seed, dist);
            Assert.Equal(firstIds, Ids());   // the same seed gives the same ids, so the user's data stays attached
            Assert.Equal(2, report.RecordsImported);
            Assert.True(File.Exists(Path.Combine(dist, "images", "reference", "fr-1-obverse.png")));

            using var catalog = new CatalogDbContext(new DbContextOptionsBuilder<CatalogDbContext>().UseSqlite(db).Options);
            using var user = new UserDbContext(new DbContextOptionsBuilder<UserDbContext>().UseSqlite("Data Source=" + Path.Combine(root, "user.db")).Options);
            user.Database.EnsureCreated();
            // Two types, three variants (1999, 2001, 2011) and the two media rows that matched a
            // type.
            Assert.Equal((2, 3, 2), (catalog.CoinTypes.Count(), catalog.CoinVariants.Count(), catalog.ImageAssets.Count()));

            var found = await new CoinSearchService(catalog, new EditorialOverrideService(user, catalog)).SearchCoinTypesAsync("cologne");
            Assert.Equal("N-42", Assert.Single(found).NumistaNumber);
        }
        finally
        {
            // Closes pooled connections first so the database files are no longer held open when
            // the folder is deleted.
            SqliteConnection.ClearAllPools();
            Directory.Delete(root, true);
        }
    }
}
