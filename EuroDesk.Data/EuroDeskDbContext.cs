using EuroDesk.Core.Entities;
using Microsoft.EntityFrameworkCore;

namespace EuroDesk.Data;

/// <summary>
/// The single database that older versions kept, catalogue and collection together. It is split
/// into the catalogue and user databases at start-up, and its migration builds the reference
/// catalogue (with the full-text search table).
/// </summary>
public class EuroDeskDbContext(DbContextOptions<EuroDeskDbContext> options) : DbContext(options)
{
    public DbSet<CoinType>           CoinTypes           => Set<CoinType>();
    public DbSet<CoinVariant>        CoinVariants        => Set<CoinVariant>();
    public DbSet<ImageAsset>         ImageAssets         => Set<ImageAsset>();
    public DbSet<CoinReference>      CoinReferences      => Set<CoinReference>();
    public DbSet<ExternalIdentifier> ExternalIdentifiers => Set<ExternalIdentifier>();
    public DbSet<SourceRecord>       SourceRecords       => Set<SourceRecord>();
    public DbSet<CollectionCoin>     CollectionCoins     => Set<CollectionCoin>();
    public DbSet<ProvenanceEvent>    ProvenanceEvents    => Set<ProvenanceEvent>();
    public DbSet<ValuationEntry>     ValuationEntries    => Set<ValuationEntry>();
    public DbSet<Tray>               Trays               => Set<Tray>();

    protected override void OnModelCreating(ModelBuilder b)
    {
        base.OnModelCreating(b);
        // A coin keeps only its type's id: the split leaves the coins in a database without
        // CoinTypes, where a foreign key to that table would refuse every typed coin.
        b.Entity<CoinType>().Ignore(x => x.Coins);
        b.Entity<CollectionCoin>().Ignore(x => x.CoinType);
    }
}
