#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using EuroDesk.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace EuroDesk.Data.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(EuroDeskDbContext))]
    [Migration("20260820173958_InitialCreate")]
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Ids are Guids stored as TEXT, and the triggers copy that same text into
            // CoinTypeSearch, which is why the delete by CoinTypeId matches. Decimals such as
            // WeightGrams are TEXT too: exact, but compared as strings in SQL, so "10.5" sorts
            // before "9.0".
            migrationBuilder.CreateTable(
                name: "CoinTypes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    ExternalId = table.Column<string>(type: "TEXT", nullable: false),
                    SourceName = table.Column<string>(type: "TEXT", nullable: false),
                    SourceUrl = table.Column<string>(type: "TEXT", nullable: false),
                    Authority = table.Column<string>(type: "TEXT", nullable: true),
                    Ruler = table.Column<string>(type: "TEXT", nullable: true),
                    Tribe = table.Column<string>(type: "TEXT", nullable: true),
                    Culture = table.Column<int>(type: "INTEGER", nullable: false),
                    DenominationCents = table.Column<int>(type: "INTEGER", nullable: true),
                    Denomination = table.Column<string>(type: "TEXT", nullable: true),
                    Region = table.Column<string>(type: "TEXT", nullable: true),
                    RegionEn = table.Column<string>(type: "TEXT", nullable: true),
                    Theme = table.Column<string>(type: "TEXT", nullable: true),
                    ThemeEn = table.Column<string>(type: "TEXT", nullable: true),
                    EdgeInscription = table.Column<string>(type: "TEXT", nullable: true),
                    EdgeInscriptionEn = table.Column<string>(type: "TEXT", nullable: true),
                    ObverseDescription = table.Column<string>(type: "TEXT", nullable: true),
                    ObverseDescriptionEn = table.Column<string>(type: "TEXT", nullable: true),
                    ReverseDescription = table.Column<string>(type: "TEXT", nullable: true),
                    ReverseDescriptionEn = table.Column<string>(type: "TEXT", nullable: true),
                    ObverseLegend = table.Column<string>(type: "TEXT", nullable: true),
                    ReverseLegend = table.Column<string>(type: "TEXT", nullable: true),
                    OriginalDescription = table.Column<string>(type: "TEXT", nullable: true),
                    FrenchDisplayDescription = table.Column<string>(type: "TEXT", nullable: true),
                    EnglishDisplayDescription = table.Column<string>(type: "TEXT", nullable: true),
                    Mint = table.Column<string>(type: "TEXT", nullable: true),
                    DateFrom = table.Column<int>(type: "INTEGER", nullable: true),
                    DateTo = table.Column<int>(type: "INTEGER", nullable: true),
                    Material = table.Column<string>(type: "TEXT", nullable: true),
                    WeightGrams = table.Column<decimal>(type: "TEXT", nullable: true),
                    DiameterMm = table.Column<decimal>(type: "TEXT", nullable: true),
                    AxisHours = table.Column<int>(type: "INTEGER", nullable: true),
                    TypeFormat = table.Column<string>(type: "TEXT", nullable: true),
                    Designer = table.Column<string>(type: "TEXT", nullable: true),
                    ReferencePrimary = table.Column<string>(type: "TEXT", nullable: true),
                    RicReference = table.Column<string>(type: "TEXT", nullable: true),
                    CrawfordReference = table.Column<string>(type: "TEXT", nullable: true),
                    NomismaAuthorityUri = table.Column<string>(type: "TEXT", nullable: true),
                    NomismaMintUri = table.Column<string>(type: "TEXT", nullable: true),
                    NomismaDenominationUri = table.Column<string>(type: "TEXT", nullable: true),
                    Notes = table.Column<string>(type: "TEXT", nullable: true),
                    IsWanted = table.Column<bool>(type: "INTEGER", nullable: false),
                    WantedNotes = table.Column<string>(type: "TEXT", nullable: true),
                    TargetPrice = table.Column<decimal>(type: "TEXT", nullable: true),
                    WantedPriority = table.Column<int>(type: "INTEGER", nullable: true),
                    SourceUpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ImportedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Kind = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Only Id is a key, so nothing stops two rows with the same SourceName and
                    // ExternalId.
                    table.PrimaryKey("PK_CoinTypes", x => x.Id);
                });

            // No key to any other table. RawPayloadPath and PayloadSha256 are required, so a
            // record cannot be stored without its payload path and hash.
            migrationBuilder.CreateTable(
                name: "SourceRecords",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Provider = table.Column<string>(type: "TEXT", nullable: false),
                    ExternalId = table.Column<string>(type: "TEXT", nullable: false),
                    RecordUrl = table.Column<string>(type: "TEXT", nullable: false),
                    License = table.Column<string>(type: "TEXT", nullable: false),
                    LicenseUrl = table.Column<string>(type: "TEXT", nullable: true),
                    RawPayloadPath = table.Column<string>(type: "TEXT", nullable: false),
                    PayloadSha256 = table.Column<string>(type: "TEXT", nullable: false),
                    RetrievedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SourceRecords", x => x.Id);
                });

            // Rows and Columns carry no check here, so zero or negative sizes are not refused by
            // the database.
            migrationBuilder.CreateTable(
                name: "Trays",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Rows = table.Column<int>(type: "INTEGER", nullable: false),
                    Columns = table.Column<int>(type: "INTEGER", nullable: false),
                    PhysicalLocation = table.Column<string>(type: "TEXT", nullable: true),
                    ColorStyle = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Trays", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "CoinReferences",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    CoinTypeId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Catalogue = table.Column<string>(type: "TEXT", nullable: false),
                    Reference = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CoinReferences", x => x.Id);
                    // Cascade: deleting a type removes its catalogue references. Variants and
                    // external identifiers below follow the same rule.
                    table.ForeignKey(
                        name: "FK_CoinReferences_CoinTypes_CoinTypeId",
                        column: x => x.CoinTypeId,
                        principalTable: "CoinTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "CoinVariants",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    CoinTypeId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Year = table.Column<int>(type: "INTEGER", nullable: true),
                    MintMark = table.Column<string>(type: "TEXT", nullable: true),
                    Mintage = table.Column<long>(type: "INTEGER", nullable: true),
                    Notes = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CoinVariants", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CoinVariants_CoinTypes_CoinTypeId",
                        column: x => x.CoinTypeId,
                        principalTable: "CoinTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "ExternalIdentifiers",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    CoinTypeId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Scheme = table.Column<string>(type: "TEXT", nullable: false),
                    Value = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ExternalIdentifiers", x => x.Id);
                    table.ForeignKey(
                        name: "FK_ExternalIdentifiers_CoinTypes_CoinTypeId",
                        column: x => x.CoinTypeId,
                        principalTable: "CoinTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // CoinTypeId and CoinVariantId have no foreign key, so a coin may keep naming a type
            // or variant that has since been deleted. InventoryNumber is required but not unique.
            migrationBuilder.CreateTable(
                name: "CollectionCoins",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    InventoryNumber = table.Column<string>(type: "TEXT", nullable: false),
                    CoinTypeId = table.Column<Guid>(type: "TEXT", nullable: true),
                    CoinVariantId = table.Column<Guid>(type: "TEXT", nullable: true),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    WeightGrams = table.Column<decimal>(type: "TEXT", nullable: true),
                    DiameterMm = table.Column<decimal>(type: "TEXT", nullable: true),
                    AxisHours = table.Column<int>(type: "INTEGER", nullable: true),
                    Grade = table.Column<string>(type: "TEXT", nullable: true),
                    Surface = table.Column<string>(type: "TEXT", nullable: true),
                    Patina = table.Column<string>(type: "TEXT", nullable: true),
                    Authority = table.Column<string>(type: "TEXT", nullable: true),
                    Denomination = table.Column<string>(type: "TEXT", nullable: true),
                    Material = table.Column<string>(type: "TEXT", nullable: true),
                    DateText = table.Column<string>(type: "TEXT", nullable: true),
                    Year = table.Column<int>(type: "INTEGER", nullable: true),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    PurchasePrice = table.Column<decimal>(type: "TEXT", nullable: true),
                    PurchaseCurrency = table.Column<string>(type: "TEXT", nullable: true),
                    PurchaseDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    EstimatedValue = table.Column<decimal>(type: "TEXT", nullable: true),
                    EstimatedCurrency = table.Column<string>(type: "TEXT", nullable: true),
                    EstimatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Seller = table.Column<string>(type: "TEXT", nullable: true),
                    AuctionHouse = table.Column<string>(type: "TEXT", nullable: true),
                    AuctionName = table.Column<string>(type: "TEXT", nullable: true),
                    LotNumber = table.Column<string>(type: "TEXT", nullable: true),
                    TrayId = table.Column<Guid>(type: "TEXT", nullable: true),
                    TrayPosition = table.Column<int>(type: "INTEGER", nullable: true),
                    IsFavorite = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsForSale = table.Column<bool>(type: "INTEGER", nullable: false),
                    PresumedMetal = table.Column<string>(type: "TEXT", nullable: true),
                    ReadableLegend = table.Column<string>(type: "TEXT", nullable: true),
                    Notes = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // TrayId and TrayPosition are independent nullable columns. The database does
                    // not tie a position to the tray's Rows × Columns, does not stop two coins
                    // sharing a slot, and allows a position with no tray.
                    table.PrimaryKey("PK_CollectionCoins", x => x.Id);
                    // No delete action. With SQLite foreign-key enforcement on, deleting a tray
                    // that still holds coins is refused, so its coins must be unassigned or moved
                    // first.
                    table.ForeignKey(
                        name: "FK_CollectionCoins_Trays_TrayId",
                        column: x => x.TrayId,
                        principalTable: "Trays",
                        principalColumn: "Id");
                });

            // The key to CollectionCoins has no delete action, unlike provenance and valuations. A
            // coin with photos cannot be deleted while ImageAssets rows still point at it. Both
            // owner ids may be null. The licence flags are required, so every image row must state
            // them.
            migrationBuilder.CreateTable(
                name: "ImageAssets",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    CoinTypeId = table.Column<Guid>(type: "TEXT", nullable: true),
                    CollectionCoinId = table.Column<Guid>(type: "TEXT", nullable: true),
                    Side = table.Column<int>(type: "INTEGER", nullable: false),
                    LocalPath = table.Column<string>(type: "TEXT", nullable: false),
                    Source = table.Column<string>(type: "TEXT", nullable: true),
                    SourceUrl = table.Column<string>(type: "TEXT", nullable: true),
                    Creator = table.Column<string>(type: "TEXT", nullable: true),
                    CreditLine = table.Column<string>(type: "TEXT", nullable: true),
                    LicenseName = table.Column<string>(type: "TEXT", nullable: true),
                    LicenseUrl = table.Column<string>(type: "TEXT", nullable: true),
                    CommercialUseAllowed = table.Column<bool>(type: "INTEGER", nullable: false),
                    RequiresAttribution = table.Column<bool>(type: "INTEGER", nullable: false),
                    ThumbnailPath = table.Column<string>(type: "TEXT", nullable: true),
                    Sha256 = table.Column<string>(type: "TEXT", nullable: true),
                    IsUserOwned = table.Column<bool>(type: "INTEGER", nullable: false),
                    RetrievedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ImageAssets", x => x.Id);
                    // No foreign key to CoinTypes: DbSplitMigrator drops that table from the user
                    // database, where such a key would refuse every new photo.
                    table.ForeignKey(
                        name: "FK_ImageAssets_CollectionCoins_CollectionCoinId",
                        column: x => x.CollectionCoinId,
                        principalTable: "CollectionCoins",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "ProvenanceEvents",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    CollectionCoinId = table.Column<Guid>(type: "TEXT", nullable: false),
                    EventType = table.Column<int>(type: "INTEGER", nullable: false),
                    Seller = table.Column<string>(type: "TEXT", nullable: true),
                    AuctionHouse = table.Column<string>(type: "TEXT", nullable: true),
                    Collection = table.Column<string>(type: "TEXT", nullable: true),
                    LotNumber = table.Column<string>(type: "TEXT", nullable: true),
                    Date = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Url = table.Column<string>(type: "TEXT", nullable: true),
                    Price = table.Column<decimal>(type: "TEXT", nullable: true),
                    Currency = table.Column<string>(type: "TEXT", nullable: true),
                    DocumentPath = table.Column<string>(type: "TEXT", nullable: true),
                    Notes = table.Column<string>(type: "TEXT", nullable: true),
                    Order = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProvenanceEvents", x => x.Id);
                    // Cascade: deleting a collection coin removes its provenance events, and its
                    // valuations below. Order is a plain int with no uniqueness, so equal values
                    // can occur and their relative order is then undefined.
                    table.ForeignKey(
                        name: "FK_ProvenanceEvents_CollectionCoins_CollectionCoinId",
                        column: x => x.CollectionCoinId,
                        principalTable: "CollectionCoins",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Amount, Currency, Source and ValuationDate are required here, unlike the coin's own
            // optional EstimatedValue fields.
            migrationBuilder.CreateTable(
                name: "ValuationEntries",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    CollectionCoinId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Amount = table.Column<decimal>(type: "TEXT", nullable: false),
                    Currency = table.Column<string>(type: "TEXT", nullable: false),
                    Source = table.Column<string>(type: "TEXT", nullable: false),
                    SourceUrl = table.Column<string>(type: "TEXT", nullable: true),
                    ValuationDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    GradeAtValuation = table.Column<string>(type: "TEXT", nullable: true),
                    Notes = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ValuationEntries", x => x.Id);
                    table.ForeignKey(
                        name: "FK_ValuationEntries_CollectionCoins_CollectionCoinId",
                        column: x => x.CollectionCoinId,
                        principalTable: "CollectionCoins",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each foreign-key column gets its own index, so lookups by owner and cascade deletes
            // avoid full scans.
            migrationBuilder.CreateIndex(
                name: "IX_CoinReferences_CoinTypeId",
                table: "CoinReferences",
                column: "CoinTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_CoinVariants_CoinTypeId",
                table: "CoinVariants",
                column: "CoinTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_CollectionCoins_TrayId",
                table: "CollectionCoins",
                column: "TrayId");

            migrationBuilder.CreateIndex(
                name: "IX_ExternalIdentifiers_CoinTypeId",
                table: "ExternalIdentifiers",
                column: "CoinTypeId");

            // CoinTypeId is indexed even though it has no foreign key, so image lookups by type
            // stay indexed.
            migrationBuilder.CreateIndex(
                name: "IX_ImageAssets_CoinTypeId",
                table: "ImageAssets",
                column: "CoinTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_ImageAssets_CollectionCoinId",
                table: "ImageAssets",
                column: "CollectionCoinId");

            migrationBuilder.CreateIndex(
                name: "IX_ProvenanceEvents_CollectionCoinId",
                table: "ProvenanceEvents",
                column: "CollectionCoinId");

            migrationBuilder.CreateIndex(
                name: "IX_ValuationEntries_CollectionCoinId",
                table: "ValuationEntries",
                column: "CollectionCoinId");

            // Full-text index over the French and English text of each type, searched by
            // CoinSearchService. Diacritics are kept, so "émission" and "emission" are distinct
            // tokens (the English fallback there covers the plain form).
            migrationBuilder.Sql(@"CREATE VIRTUAL TABLE CoinTypeSearch USING fts5(
    CoinTypeId UNINDEXED, Authority, Denomination, Material, Region, RegionEn, Theme, ThemeEn,
    ObverseDescription, ObverseDescriptionEn, ReverseDescription, ReverseDescriptionEn,
    EdgeInscription, EdgeInscriptionEn, tokenize = 'unicode61 remove_diacritics 0');");
            // Shared by the insert and update triggers. A new searchable column must be added to
            // the virtual table and to both lists. Columns left out, such as the legends, Ruler
            // and Mint, cannot be found through search.
            const string columns = "CoinTypeId, Authority, Denomination, Material, Region, RegionEn, Theme, ThemeEn, "
                + "ObverseDescription, ObverseDescriptionEn, ReverseDescription, ReverseDescriptionEn, EdgeInscription, EdgeInscriptionEn";
            const string values = "new.Id, new.Authority, new.Denomination, new.Material, new.Region, new.RegionEn, new.Theme, new.ThemeEn, "
                + "new.ObverseDescription, new.ObverseDescriptionEn, new.ReverseDescription, new.ReverseDescriptionEn, new.EdgeInscription, new.EdgeInscriptionEn";
            // Columns and values are paired by position, so both lists must keep the same order
            // and count. Otherwise text lands in the wrong search column, or the insert fails and
            // aborts the CoinTypes write with it.
            migrationBuilder.Sql($"CREATE TRIGGER CoinTypes_ai AFTER INSERT ON CoinTypes BEGIN INSERT INTO CoinTypeSearch ({columns}) VALUES ({values}); END;");
            // Deleting a type also drops its search row. Its references, variants and identifiers
            // go by cascade, but collection coins and images that name it stay.
            migrationBuilder.Sql("CREATE TRIGGER CoinTypes_ad AFTER DELETE ON CoinTypes BEGIN DELETE FROM CoinTypeSearch WHERE CoinTypeId = old.Id; END;");
            // Deleting by old.Id and inserting with new.Id keeps exactly one search row per type,
            // even if Id itself changes. It fires on every update, including changes to columns
            // the search ignores, such as IsWanted.
            migrationBuilder.Sql("CREATE TRIGGER CoinTypes_au AFTER UPDATE ON CoinTypes BEGIN DELETE FROM CoinTypeSearch WHERE CoinTypeId = old.Id; "
                + $"INSERT INTO CoinTypeSearch ({columns}) VALUES ({values}); END;");
        }
    }
}
