/*
 * Checks the collection CSV export end to end. Two coins are stored through CollectionService,
 * CsvExportService writes the file under a French culture, and the raw bytes are compared with the
 * expected UTF-8 text.
 */
using System.Globalization;
using EuroDesk.Core.Entities;
using EuroDesk.Services.Collection;
using EuroDesk.Services.Export;
using Xunit;

namespace EuroDesk.Tests;

public class CsvExportTests
{
    [Fact]
    public async Task ExportCsv_WritesBomHeaderAndQuotedRows_WithInvariantNumbers()
    {
        var type = TestDb.Type("Pays-Bas", 200, 2013);
        type.Mint = "Utrecht";
        type.DateTo = 2014;
        using var db = new TestDb(type);
        var collection = new CollectionService(db.User, db.Resolver);
        await collection.AddAsync(new CollectionCoin
        {
            InventoryNumber = "AD-0001", CoinTypeId = type.Id, WeightGrams = 8.5m, AxisHours = 6, PurchasePrice = 3.25m,
            PurchaseDate = new DateTime(2024, 3, 9), IsFavorite = true, Seller = "Numis, \"Le Comptoir\"", Notes = "ligne 1\nligne 2",
        });
        await collection.AddAsync(new CollectionCoin { InventoryNumber = "AD-0002" });
        var path = Path.Combine(db.Dir, "collection.csv");
        var culture = CultureInfo.CurrentCulture;
        // fr-FR uses a comma decimal separator, so seeing 8.5 and 3.25 in the output proves
        // numbers are written invariantly. The finally restores the culture.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("fr-FR");
        try { await new CsvExportService(collection).ExportCollectionCsvAsync(path); }
        finally { CultureInfo.CurrentCulture = culture; }

        var bytes = await File.ReadAllBytesAsync(path);
        // The file must start with the UTF-8 byte order mark.
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes[..3]);
        var nl = Environment.NewLine;
        // Text is quoted, with inner quotes doubled and newlines kept inside the quotes. Numbers
        // and dates are unquoted, missing values leave the field blank, and booleans read oui or
        // non. Authority, mint, dates and metal come from the linked type.
        Assert.Equal(
            "Inventaire,Autorite,Denomination,Atelier,DateDe,DateA,Metal,PoidsG,DiametreMm,Axe,Etat,PrixPaye,Devise,DateAchat,ValeurEstimee,Vendeur,Favori,Notes" + nl
            + "\"AD-0001\",\"Pays-Bas\",\"2 euro\",\"Utrecht\",2013,2014,\"Acier cuivré\",8.5,,6,,3.25,,2024-03-09,,\"Numis, \"\"Le Comptoir\"\"\",oui,\"ligne 1\nligne 2\"" + nl
            + "\"AD-0002\",,,,,,,,,,,,,,,,non," + nl,
            System.Text.Encoding.UTF8.GetString(bytes[3..]));
    }
}
