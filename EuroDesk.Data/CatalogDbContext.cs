/*
 * Maps the catalog side of the SQLite store through Entity Framework Core: coin types with their
 * variants, images, catalogue references and external identifiers, plus standalone source records.
 * OnModelCreating sets column lengths, decimal precision and indexes, and makes each child table
 * cascade-delete with its coin type. Both save overloads write changes first and then checkpoint
 * the write-ahead log.
 */
using EuroDesk.Core.Entities;
using Microsoft.EntityFrameworkCore;

namespace EuroDesk.Data;

public class CatalogDbContext(DbContextOptions<CatalogDbContext> options) : DbContext(options)
{
    /// <summary>
    /// Each set is an expression-bodied property, so every access calls Set&lt;T&gt;() instead of
    /// reading a stored field.
    /// </summary>
    public DbSet<CoinType>          CoinTypes         => Set<CoinType>();
    public DbSet<CoinVariant>       CoinVariants      => Set<CoinVariant>();
    public DbSet<ImageAsset>        ImageAssets       => Set<ImageAsset>();
    public DbSet<CoinReference>     CoinReferences    => Set<CoinReference>();
    public DbSet<ExternalIdentifier> ExternalIdentifiers => Set<ExternalIdentifier>();
    public DbSet<SourceRecord>      SourceRecords     => Set<SourceRecord>();

    protected override void OnModelCreating(ModelBuilder b)
    {
        base.OnModelCreating(b);

        b.Entity<CoinType>(e =>
        {
            e.HasKey(x => x.Id);
            e.Property(x => x.Authority).HasMaxLength(200);
            e.Property(x => x.Ruler).HasMaxLength(200);
            e.Property(x => x.Tribe).HasMaxLength(200);
            e.Property(x => x.Denomination).HasMaxLength(120);
            e.Property(x => x.Material).HasMaxLength(80);
            e.Property(x => x.Mint).HasMaxLength(120);
            e.Property(x => x.Theme).HasMaxLength(200);
            e.Property(x => x.ThemeEn).HasMaxLength(200);
            e.Property(x => x.EdgeInscription).HasMaxLength(200);
            e.Property(x => x.EdgeInscriptionEn).HasMaxLength(200);
            e.Property(x => x.Designer).HasMaxLength(200);
            e.Property(x => x.TargetPrice).HasPrecision(18, 2);
            e.Property(x => x.WeightGrams).HasPrecision(10, 3);
            e.Property(x => x.DiameterMm).HasPrecision(10, 2);
            // None of these indexes is unique, so rows may repeat Kind, Authority,
            // DenominationCents or ExternalId.
            e.HasIndex(x => x.Kind);
            e.HasIndex(x => x.Authority);
            e.HasIndex(x => x.DenominationCents);
            e.HasIndex(x => x.ExternalId);
            // Coins is left out of this model, so this context neither maps nor loads it.
            e.Ignore(x => x.Coins);
        });

        b.Entity<CoinVariant>(e =>
        {
            e.HasKey(x => x.Id);
            e.Property(x => x.MintMark).HasMaxLength(20);
            e.HasIndex(x => x.CoinTypeId);
            // The composite index serves lookups by coin type, year and mint mark together; it is
            // not unique, so two variants may share all three.
            e.HasIndex(x => new { x.CoinTypeId, x.Year, x.MintMark });
            e.HasOne(x => x.CoinType).WithMany(t => t.Variants)
             .HasForeignKey(x => x.CoinTypeId).OnDelete(DeleteBehavior.Cascade);
        });

        b.Entity<ImageAsset>(e =>
        {
            e.HasKey(x => x.Id);
            e.Property(x => x.LocalPath).HasMaxLength(500);
            e.HasIndex(x => x.CoinTypeId);
            // CollectionCoin is ignored here; only the coin-type link below is mapped, so deleting
            // a coin type removes its images.
            e.Ignore(x => x.CollectionCoin);
            e.HasOne(x => x.CoinType).WithMany(t => t.Images)
             .HasForeignKey(x => x.CoinTypeId).OnDelete(DeleteBehavior.Cascade);
        });

        b.Entity<CoinReference>(e =>
        {
            e.HasKey(x => x.Id);
            e.Property(x => x.Catalogue).HasMaxLength(60);
            e.Property(x => x.Reference).HasMaxLength(120);
            e.HasIndex(x => new { x.Catalogue, x.Reference });
            e.HasOne(x => x.CoinType).WithMany(t => t.References)
             .HasForeignKey(x => x.CoinTypeId).OnDelete(DeleteBehavior.Cascade);
        });

        b.Entity<ExternalIdentifier>(e =>
        {
            e.HasKey(x => x.Id);
            e.Property(x => x.Scheme).HasMaxLength(60);
            e.Property(x => x.Value).HasMaxLength(200);
            e.HasIndex(x => new { x.Scheme, x.Value });
            e.HasOne(x => x.CoinType).WithMany(t => t.ExternalIdentifiers)
             .HasForeignKey(x => x.CoinTypeId).OnDelete(DeleteBehavior.Cascade);
        });

        b.Entity<SourceRecord>(e =>
        {
            e.HasKey(x => x.Id);
            e.Property(x => x.Provider).HasMaxLength(60);
            // SourceRecord has no relationship configured; the non-unique index only speeds
            // lookups by provider plus external id.
            e.HasIndex(x => new { x.Provider, x.ExternalId });
        });
    }

    /// <summary>
    /// EF Core's parameterless SaveChanges routes through this overload, so every synchronous save
    /// is followed by a TRUNCATE checkpoint; any exception from the checkpoint is discarded and the
    /// row count from the save is still returned.
    /// </summary>
    public override int SaveChanges(bool acceptAllChangesOnSuccess)
    {
        var result = base.SaveChanges(acceptAllChangesOnSuccess);
        try { Database.ExecuteSqlRaw("PRAGMA wal_checkpoint(TRUNCATE);"); } catch { }
        return result;
    }

    public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess,
        CancellationToken ct = default)
    {
        var result = await base.SaveChangesAsync(acceptAllChangesOnSuccess, ct);
        // Runs only after the save has completed; the same token applies to the checkpoint, and a
        // cancellation there is swallowed by the catch like any other error.
        try { await Database.ExecuteSqlRawAsync("PRAGMA wal_checkpoint(TRUNCATE);", ct); } catch { }
        return result;
    }
}
