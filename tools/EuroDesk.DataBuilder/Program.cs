using System.Security.Cryptography;
using System.Text;
using EuroDesk.Data;
using EuroDesk.Import;
using EuroDesk.Import.Euro;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace EuroDesk.DataBuilder;

/// <summary>
/// Builds the reference catalogue: seed/euro-coins.csv and seed/coin-media.csv through
/// EuroCsvImporter into dist/eurodesk-reference.sqlite (EuroDeskDbContext's migration, so the
/// full-text table and its triggers come with it), and seed/images/reference into dist/images/reference.
/// It reads seed/ and writes tools/EuroDesk.DataBuilder/dist/ beside EuroDesk.sln. Each type's id
/// is derived from its ExternalId, so a rebuilt reference keeps the ids the user's data points at.
/// </summary>
public static class Program
{
    public const string DatabaseName = "eurodesk-reference.sqlite";

    public static int Main()
    {
        if (FindRepoRoot() is not { } root) { Console.Error.WriteLine("EuroDesk.DataBuilder: EuroDesk.sln not found"); return 2; }
        var (seedDir, distDir) = (Path.Combine(root, "seed"), Path.Combine(root, "tools", "EuroDesk.DataBuilder", "dist"));
        var report = Build(seedDir, distDir);
        Console.WriteLine($"{report.Source}: read {report.RecordsRead}, types {report.RecordsImported}, rejected {report.RecordsRejected}, "
            + $"duplicates {report.Duplicates}, missing country {report.MissingAuthority}, missing denomination {report.MissingDenomination}, missing dates {report.MissingDates}");
        foreach (var (code, message) in report.Anomalies) Console.WriteLine($"  anomaly {code}: {message}");
        Console.WriteLine("Written " + Path.Combine(Path.GetFullPath(distDir), DatabaseName));
        return 0;
    }

    public static ImportReport Build(string seedDir, string distDir)
    {
        var importer = new EuroCsvImporter();
        var (types, report) = importer.Import(File.ReadLines(Path.Combine(seedDir, "euro-coins.csv")));
        foreach (var type in types) type.Id = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(type.ExternalId)));
        var media = Path.Combine(seedDir, "coin-media.csv");
        if (File.Exists(media)) importer.AttachMedia(types, File.ReadLines(media), report);

        Directory.CreateDirectory(distDir);
        var db = Path.Combine(distDir, DatabaseName);
        SqliteConnection.ClearAllPools();
        foreach (var suffix in new[] { "", "-wal", "-shm" }) File.Delete(db + suffix);
        var options = new DbContextOptionsBuilder<EuroDeskDbContext>().UseSqlite("Data Source=" + db).Options;
        using (var context = new EuroDeskDbContext(options))
        {
            context.Database.Migrate();
            context.CoinTypes.AddRange(types);
            context.SaveChanges();
        }
        SqliteConnection.ClearAllPools();

        var images = Path.Combine(distDir, "images", "reference");
        if (Directory.Exists(images)) Directory.Delete(images, true);
        Directory.CreateDirectory(images);
        var seedImages = Path.Combine(seedDir, "images", "reference");
        if (Directory.Exists(seedImages))
            foreach (var f in Directory.GetFiles(seedImages)) File.Copy(f, Path.Combine(images, Path.GetFileName(f)));
        return report;
    }

    /// <summary>The folder holding EuroDesk.sln (or .slnx), walking up from the current directory, then from the binary.</summary>
    private static string? FindRepoRoot()
    {
        foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            for (var dir = new DirectoryInfo(start); dir is not null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "EuroDesk.sln")) || File.Exists(Path.Combine(dir.FullName, "EuroDesk.slnx")))
                    return dir.FullName;
        return null;
    }
}
