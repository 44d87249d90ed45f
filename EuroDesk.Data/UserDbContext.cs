using EuroDesk.Core.Entities;
using Microsoft.EntityFrameworkCore;

namespace EuroDesk.Data;

/// <summary>
/// The personal database: the collection, its photos, provenance, valuations and trays, the
/// wishlist and the editorial overrides of catalogue types. Catalogue types live in the catalogue
/// database, so the navigations to them are kept out of this schema.
/// </summary>
public class UserDbContext(DbContextOptions<UserDbContext> options) : DbContext(options)
{
    public DbSet<CollectionCoin>      CollectionCoins      => Set<CollectionCoin>();
    public DbSet<ImageAsset>          ImageAssets          => Set<ImageAsset>();
    public DbSet<ProvenanceEvent>     ProvenanceEvents     => Set<ProvenanceEvent>();
    public DbSet<ValuationEntry>      ValuationEntries     => Set<ValuationEntry>();
    public DbSet<Tray>                Trays                => Set<Tray>();
    public DbSet<UserWishlist>        Wishlist             => Set<UserWishlist>();
    public DbSet<CatalogTypeOverride> CatalogTypeOverrides => Set<CatalogTypeOverride>();

    protected override void OnModelCreating(ModelBuilder b)
    {
        base.OnModelCreating(b);
        b.Entity<CollectionCoin>().Ignore(x => x.CoinType);
        b.Entity<ImageAsset>().Ignore(x => x.CoinType);
        b.Entity<UserWishlist>(e =>
        {
            e.ToTable("Wishlist");
            e.HasIndex(x => x.CoinTypeId).IsUnique();
        });
        b.Entity<CatalogTypeOverride>().HasIndex(x => x.CoinTypeId).IsUnique();
    }
}
