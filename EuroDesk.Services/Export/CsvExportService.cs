/*
 * Writes the whole collection to a CSV file: one header row, then one row per coin from the
 * collection service. Text fields are quoted, and numbers and dates are formatted with the
 * invariant culture, so the output does not depend on the machine's regional settings.
 */
using System.Globalization;
using System.Text;
using EuroDesk.Core.Collection;
using EuroDesk.Core.Entities;
using EuroDesk.Core.Export;

namespace EuroDesk.Services.Export;

public class CsvExportService : IExportService
{
    private readonly ICollectionService _collection;

    public CsvExportService(ICollectionService collection)
    {
        _collection = collection;
    }

    public async Task ExportCollectionCsvAsync(string targetPath, CancellationToken ct = default)
    {
        var all = await _collection.GetAllAsync(ct);
        var sb = new StringBuilder();
        // The header order must match the order of the values in each row below, because nothing
        // ties a column name to its value.
        sb.AppendLine(string.Join(",", new[] { "Inventaire", "Autorite", "Denomination", "Atelier", "DateDe", "DateA", "Metal", "PoidsG", "DiametreMm", "Axe", "Etat", "PrixPaye", "Devise", "DateAchat", "ValeurEstimee", "Vendeur", "Favori", "Notes" }));
        foreach (var c in all)
        {
            // The coin type may be null, and its six columns then come out as empty fields.
            var t = c.CoinType;
            sb.AppendLine(string.Join(",", new[]
            {
                Csv(c.InventoryNumber),
                Csv(t?.Authority),
                Csv(t?.Denomination),
                Csv(t?.Mint),
                Num(t?.DateFrom),
                Num(t?.DateTo),
                Csv(t?.Material),
                Num(c.WeightGrams),
                Num(c.DiameterMm),
                Num(c.AxisHours),
                Csv(c.Grade),
                Num(c.PurchasePrice),
                Csv(c.PurchaseCurrency),
                c.PurchaseDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "",
                Num(c.EstimatedValue),
                Csv(c.Seller),
                c.IsFavorite ? "oui" : "non",
                Csv(c.Notes),
            }));
        }
        // UTF8Encoding(true) writes a UTF-8 byte order mark at the start of the file.
        await File.WriteAllTextAsync(targetPath, sb.ToString(), new UTF8Encoding(true), ct);
    }

    /// <summary>
    /// Null or empty gives an empty unquoted field. Otherwise inner quotes are doubled and the
    /// value is wrapped in quotes, so commas and line breaks stay inside one field: a"b becomes
    /// "a""b".
    /// </summary>
    private static string Csv(string? value)
    {
        if (string.IsNullOrEmpty(value)) return "";
        var doubled = value.Replace("\"", "\"\"");
        return "\"" + doubled + "\"";
    }

    /// <summary>
    /// The invariant culture keeps "." as the decimal separator, so 2.5 never becomes "2,5" and
    /// splits into two fields.
    /// </summary>
    private static string Num(decimal? v) => v?.ToString(CultureInfo.InvariantCulture) ?? "";
    private static string Num(int? v) => v?.ToString(CultureInfo.InvariantCulture) ?? "";
}
