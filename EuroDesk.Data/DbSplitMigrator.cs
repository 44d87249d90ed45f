/*
 * Splits one legacy SQLite database into a catalog file and a user file, once. Each target starts
 * as a full copy of the old file; the catalog copy then loses user tables and collection images,
 * while the user copy loses catalog tables, search objects and coin-type images and gains a
 * Wishlist table. The old file is then renamed with a .pre-split.bak suffix.
 */
using Microsoft.Data.Sqlite;

namespace EuroDesk.Data;

public static class DbSplitMigrator
{
    public static void SplitIfNeeded(string oldDbPath, string catalogDbPath, string userDbPath)
    {
        // Either target already present counts as done, so a rerun after a failed rename never
        // overwrites split data.
        if (File.Exists(catalogDbPath) || File.Exists(userDbPath)) return;
        if (!File.Exists(oldDbPath)) return;

        Copy(oldDbPath, catalogDbPath);
        WithConnection(catalogDbPath, cn =>
        {
            // Foreign keys are switched off on this connection so the deletes and drops aren't
            // checked against references from other tables.
            Exec(cn, "PRAGMA foreign_keys=OFF;");
            Exec(cn, "DELETE FROM ImageAssets WHERE CollectionCoinId IS NOT NULL;");
            foreach (var t in new[] { "ProvenanceEvents", "ValuationEntries", "CollectionCoins", "Trays" })
                Exec(cn, $"DROP TABLE IF EXISTS \"{t}\";");
            Exec(cn, "VACUUM;");
        });

        Copy(oldDbPath, userDbPath);
        WithConnection(userDbPath, cn =>
        {
            Exec(cn, "PRAGMA foreign_keys=OFF;");
            Exec(cn, "DELETE FROM ImageAssets WHERE CoinTypeId IS NOT NULL;");
            foreach (var t in new[] { "CoinTypes_ai", "CoinTypes_ad", "CoinTypes_au" })
                Exec(cn, $"DROP TRIGGER IF EXISTS {t};");
            Exec(cn, "DROP TABLE IF EXISTS CoinTypeSearch;");

            foreach (var t in new[] { "CoinReferences", "ExternalIdentifiers", "SourceRecords", "CoinTypes" })
                Exec(cn, $"DROP TABLE IF EXISTS \"{t}\";");

            Exec(cn, @"CREATE TABLE IF NOT EXISTS ""Wishlist""
                       (""Id"" TEXT NOT NULL CONSTRAINT ""PK_Wishlist"" PRIMARY KEY,
                        ""CoinTypeId"" TEXT NOT NULL, ""Notes"" TEXT NULL,
                        ""TargetPrice"" TEXT NULL, ""Priority"" INTEGER NULL,
                        ""AddedAt"" TEXT NOT NULL);");
            // Unique on CoinTypeId, so each coin type can appear in the wishlist at most once.
            Exec(cn, @"CREATE UNIQUE INDEX IF NOT EXISTS ""IX_Wishlist_CoinTypeId""
                       ON ""Wishlist"" (""CoinTypeId"");");

            Exec(cn, "VACUUM;");
        });

        // Pooled connections can keep the old file open; clearing them lets the rename go through.
        SqliteConnection.ClearAllPools();
        try { File.Move(oldDbPath, oldDbPath + ".pre-split.bak", overwrite: true); } catch { }
    }

    private static void Copy(string src, string dst)
    {
        // File.Copy copies only the main file, so the log is checkpointed and truncated first to
        // put all committed data into it.
        WithConnection(src, cn => Exec(cn, "PRAGMA wal_checkpoint(TRUNCATE);"));
        File.Copy(src, dst, overwrite: true);
    }

    private static void WithConnection(string dbPath, Action<SqliteConnection> action)
    {
        using var cn = new SqliteConnection($"Data Source={dbPath}");
        cn.Open();
        action(cn);
    }

    private static void Exec(SqliteConnection cn, string sql)
    {
        using var cmd = cn.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }
}
