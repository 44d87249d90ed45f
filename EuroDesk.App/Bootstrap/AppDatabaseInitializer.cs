using EuroDesk.Data;
using EuroDesk.Infrastructure;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace EuroDesk.App.Bootstrap;

/// <summary>
/// Gere les deux bases (catalogue de reference + base perso).
/// A chaque lancement : detecte si la reference embarquee a change et
/// rafraichit le catalogue SANS toucher aux donnees perso.
/// </summary>
public static class AppDatabaseInitializer
{
    public static void Initialize(AppPaths paths)
    {
        paths.EnsureDirectories();

        // 1) Si un catalogue a ete "stage" par la mise a jour, l'appliquer AVANT
        //    ouverture. Non destructif : echange du fichier residant,
        //    les tables user sont dans l'autre .db.
        ApplyStagedCatalogIfPresent(paths);

        // 2) Scinder l'ancienne base unique en catalogue + perso.
        DbSplitMigrator.SplitIfNeeded(paths.Database, paths.CatalogDatabase, paths.UserDatabase);

        RefreshCatalogFromReferenceIfChanged(paths);

        var catalogOptions = new DbContextOptionsBuilder<CatalogDbContext>()
            .UseSqlite("Data Source=" + paths.CatalogDatabase).Options;
        var userOptions = new DbContextOptionsBuilder<UserDbContext>()
            .UseSqlite("Data Source=" + paths.UserDatabase).Options;

        // This runs only when no reference was found and nothing was staged, so the app still
        // starts with an empty catalog schema.
        if (!File.Exists(paths.CatalogDatabase))
        {
            using var empty = new CatalogDbContext(catalogOptions);
            empty.Database.EnsureCreated();
        }

        using (var user = new UserDbContext(userOptions))
        {
            user.Database.EnsureCreated();
            // EnsureCreated leaves an existing user database unchanged, so later tables are added
            // by these patches.
            EnsureUserSchemaPatches(user);
        }

        // Perso sans liste de souhaits : on l'alimente depuis le catalogue.
        RebuildWishlistIfNeeded(paths, catalogOptions, userOptions);
    }

    /// <summary>
    /// Alimente la liste de souhaits a partir des types du catalogue marques
    /// (IsWanted), uniquement si le perso n'en contient encore aucune.
    /// </summary>
    private static void RebuildWishlistIfNeeded(AppPaths paths, DbContextOptions<CatalogDbContext> catalogOptions, DbContextOptions<UserDbContext> userOptions)
    {
        if (!File.Exists(paths.CatalogDatabase)) return;
        try
        {
            using var user = new UserDbContext(userOptions);
            // Any existing wishlist row stops seeding, so entries the user deleted are never
            // brought back from the catalog.
            if (user.Wishlist.Any()) return; // perso existant : rien a faire
            using var catalog = new CatalogDbContext(catalogOptions);
            var marked = catalog.CoinTypes.AsNoTracking()
                .Where(t => t.IsWanted)
                .Select(t => new { t.Id, t.WantedNotes, t.TargetPrice, t.WantedPriority })
                .ToList();
            if (marked.Count == 0) return;
            foreach (var m in marked)
                user.Wishlist.Add(new EuroDesk.Core.Entities.UserWishlist
                {
                    CoinTypeId = m.Id,
                    Notes = m.WantedNotes,
                    TargetPrice = m.TargetPrice,
                    Priority = m.WantedPriority
                });
            user.SaveChanges();
        }
        catch
        {
            // Ne jamais bloquer le demarrage ; reessai au prochain lancement.
        }
    }

    // Tables user creees plus tard dans le cycle de vie : EnsureCreated ne touche
    // pas les .db existants, on les pose au demarrage. Idempotent.
    private static void EnsureUserSchemaPatches(UserDbContext user)
    {
        try
        {
            user.Database.ExecuteSqlRaw(@"CREATE TABLE IF NOT EXISTS ""CatalogTypeOverrides"" (
    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_CatalogTypeOverrides"" PRIMARY KEY,
    ""CoinTypeId"" TEXT NOT NULL,
    ""Authority"" TEXT NULL, ""Tribe"" TEXT NULL, ""Denomination"" TEXT NULL,
    ""Material"" TEXT NULL, ""Mint"" TEXT NULL, ""Region"" TEXT NULL, ""TypeFormat"" TEXT NULL,
    ""WeightGrams"" REAL NULL, ""DiameterMm"" REAL NULL, ""AxisHours"" INTEGER NULL,
    ""DateFrom"" INTEGER NULL, ""DateTo"" INTEGER NULL,
    ""ObverseLegend"" TEXT NULL, ""ObverseDescription"" TEXT NULL,
    ""ReverseLegend"" TEXT NULL, ""ReverseDescription"" TEXT NULL,
    ""FrenchDisplayDescription"" TEXT NULL, ""ReferencePrimary"" TEXT NULL,
    ""RicReference"" TEXT NULL, ""CrawfordReference"" TEXT NULL, ""Notes"" TEXT NULL,
    ""ObverseImagePath"" TEXT NULL, ""ObverseImageSha256"" TEXT NULL,
    ""ReverseImagePath"" TEXT NULL, ""ReverseImageSha256"" TEXT NULL,
    ""ObverseImageCleared"" INTEGER NOT NULL DEFAULT 0,
    ""ReverseImageCleared"" INTEGER NOT NULL DEFAULT 0,
    ""UpdatedAt"" TEXT NOT NULL
);");
            // The unique index allows at most one override row per catalog type.
            user.Database.ExecuteSqlRaw("CREATE UNIQUE INDEX IF NOT EXISTS \"IX_CatalogTypeOverrides_CoinTypeId\" ON \"CatalogTypeOverrides\" (\"CoinTypeId\");");
        }
        catch { /* on retentera au prochain demarrage */ }
    }

    private static void ApplyStagedCatalogIfPresent(AppPaths paths)
    {
        // Nothing is staged on most launches, so the catalog in place is kept as is.
        if (!File.Exists(paths.StagedCatalogDatabase)) return;
        try
        {
            // Pooled SQLite connections can keep the old catalog file open, and the delete below
            // would then fail.
            SqliteConnection.ClearAllPools();
            // The old -wal and -shm files go too, otherwise SQLite could replay a stale journal
            // over the new catalog file.
            foreach (var suffix in new[] { "", "-wal", "-shm" })
            {
                var f = paths.CatalogDatabase + suffix;
                if (File.Exists(f)) File.Delete(f);
            }
            File.Move(paths.StagedCatalogDatabase, paths.CatalogDatabase);
            // The version file moves only after the catalog is in place, so a failed swap leaves
            // the old version recorded and the staged file is tried again.
            if (File.Exists(paths.PendingCatalogVersionFile))
                File.Move(paths.PendingCatalogVersionFile, paths.CatalogVersionFile, overwrite: true);
        }
        catch { /* stage non appliquee — on retentera au prochain demarrage */ }
    }

    private static void CopyReferenceImages(string referenceDb, AppPaths paths)
    {
        var sourceDir = Path.Combine(Path.GetDirectoryName(referenceDb)!, "images", "reference");
        if (!Directory.Exists(sourceDir)) return;

        Directory.CreateDirectory(paths.ReferenceImagesDir);
        // Aucune version de catalogue connue => on ecrase toutes les images ;
        // sinon on ne copie que celles qui manquent.
        bool overwrite = !File.Exists(paths.CatalogVersionFile);
        foreach (var f in Directory.GetFiles(sourceDir))
        {
            var target = Path.Combine(paths.ReferenceImagesDir, Path.GetFileName(f));
            if (overwrite || !File.Exists(target)) File.Copy(f, target, overwrite: true);
        }
    }

    private static void CopyWithWal(string sourceDb, string targetDb)
    {
        File.Copy(sourceDb, targetDb, overwrite: true);
        foreach (var suffix in new[] { "-wal", "-shm" })
        {
            var src = sourceDb + suffix;
            if (File.Exists(src)) File.Copy(src, targetDb + suffix, overwrite: true);
        }
    }

    private static void RefreshCatalogFromReferenceIfChanged(AppPaths paths)
    {
        var referenceDb = TryFindReferenceDb();
        if (referenceDb is null) return;

        string referenceHash;
        // A SHA-256 of the whole reference file, as upper-case hex, is the change marker; any byte
        // change forces a full catalog refresh.
        try { referenceHash = HashFile(referenceDb); }
        catch { return; /* reference illisible : on garde le catalogue en place */ }

        var currentHash = File.Exists(paths.CatalogHashFile) ? SafeRead(paths.CatalogHashFile) : null;
        // A matching hash alone is not enough: a deleted catalog file is rebuilt even when the
        // hash file still matches.
        if (File.Exists(paths.CatalogDatabase)
            && string.Equals(currentHash, referenceHash, StringComparison.OrdinalIgnoreCase))
        {
            return; // deja la derniere reference
        }

        try
        {
            // The same close-and-delete order as the staged swap, so no open handle or leftover
            // journal survives the copy.
            SqliteConnection.ClearAllPools();
            foreach (var suffix in new[] { "", "-wal", "-shm" })
            {
                var f = paths.CatalogDatabase + suffix;
                if (File.Exists(f)) File.Delete(f);
            }
            CopyWithWal(referenceDb, paths.CatalogDatabase);
            CopyReferenceImages(referenceDb, paths);
            // The hash is written last, so if the copy fails partway the next launch sees a
            // mismatch and retries.
            File.WriteAllText(paths.CatalogHashFile, referenceHash);
        }
        catch { /* catalogue inchange en cas d'echec d'ecriture */ }
    }

    private static string HashFile(string path)
    {
        using var fs = File.OpenRead(path);
        return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(fs));
    }

    private static string? SafeRead(string path)
    {
        try { return File.ReadAllText(path).Trim(); }
        catch { return null; }
    }

    private static string? TryFindReferenceDb()
    {
        foreach (var p in new[]
        {
            Path.Combine(AppContext.BaseDirectory, "catalog", "eurodesk-reference.db"),
            Path.Combine(AppContext.BaseDirectory, "eurodesk-reference.db")
        })
        {
            if (File.Exists(p)) return p;
        }
        // Outside an installed layout, this walks up from the binary folder to the solution root
        // to use the builder output or the seed file.
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir is not null; dir = dir.Parent)
        {
            if (File.Exists(Path.Combine(dir.FullName, "EuroDesk.slnx")) || File.Exists(Path.Combine(dir.FullName, "EuroDesk.sln")))
            {
                var candidate = Path.Combine(dir.FullName, "tools", "EuroDesk.DataBuilder", "dist", "eurodesk-reference.sqlite");
                if (File.Exists(candidate)) return candidate;
                var seed = Path.Combine(dir.FullName, "seed", "eurodesk-reference.db");
                // The search stops at the first folder that holds a solution file, even when
                // neither candidate exists there.
                return File.Exists(seed) ? seed : null;
            }
        }
        return null;
    }
}
