/*
 * Undoes the initial schema migration by dropping ten tables in a fixed sequence, which deletes
 * every row they hold.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.Data.Sqlite;
#nullable disable
namespace EuroDesk.Data.Migrations;
public partial class InitialCreate : Migration
{
    /// <summary>
    /// Entity Framework Core runs this when the database is migrated back to a point before this
    /// migration, and each drop runs in the listed order.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable(name: "CoinReferences");
        migrationBuilder.DropTable(name: "CoinVariants");
        migrationBuilder.DropTable(name: "ExternalIdentifiers");
        migrationBuilder.DropTable(name: "ImageAssets");
        migrationBuilder.DropTable(name: "ProvenanceEvents");
        migrationBuilder.DropTable(name: "SourceRecords");
        migrationBuilder.DropTable(name: "ValuationEntries");
        migrationBuilder.DropTable(name: "CollectionCoins");
        migrationBuilder.DropTable(name: "CoinTypes");
        migrationBuilder.DropTable(name: "Trays");
    }
}
