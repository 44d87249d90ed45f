/*
 * Turns a header-led euro CSV into CoinType objects, one per catalogue code, and can then attach
 * local reference images to them from a second CSV. Both passes treat the first non-blank line as
 * the header and lowercase its names. They read later lines through SplitCsv and MapRow into
 * case-insensitive column dictionaries, so column order is free. Import builds a type from the
 * first row of each code, counts later rows as duplicates, and lets every accepted row add a year
 * and mint variant. AttachMedia matches codes against the km, Numista and external ids of the
 * types it is given, and returns how many images it added.
 */
using System.Globalization;
using System.Text;
using EuroDesk.Core;
using EuroDesk.Core.Entities;

namespace EuroDesk.Import.Euro;

/// <summary>
/// Import d'un catalogue hors-ligne des monnaies euro décimales (données publiques).
/// </summary>
public class EuroCsvImporter
{
    /// <summary>
    /// Returns types in first-seen order with a report. Every data line is exactly one of rejected,
    /// imported or duplicate, so RecordsRead equals the sum of those three counters.
    /// </summary>
    public (List<CoinType> types, ImportReport report) Import(IEnumerable<string> csvLines)
    {
        var report = new ImportReport { Source = "Euro CSV" };
        // Codes are compared without case, so rows keyed "KM-1" and "km-1" end up in one type.
        var byKey = new Dictionary<string, CoinType>(StringComparer.OrdinalIgnoreCase);
        var list = new List<CoinType>();
        string[]? header = null;

        foreach (var line in csvLines)
        {
            if (string.IsNullOrWhiteSpace(line)) continue;
            var fields = SplitCsv(line);
            // Later lines are matched to these names by position.
            if (header is null) { header = fields.Select(f => f.Trim().ToLowerInvariant()).ToArray(); continue; }

            report.RecordsRead++;
            var row = MapRow(header, fields);
            // The key prefers km, then numista, then external_id, and is trimmed; a row with an
            // empty km and numista "N12" is keyed "N12".
            var code = FirstNonEmpty(Get(row, "km"), Get(row, "numista"), Get(row, "external_id"));
            // A rejected row adds no variant and is logged under "(unknown)".
            if (string.IsNullOrWhiteSpace(code)) { report.RecordsRejected++; report.AddAnomaly("(unknown)", "Ligne sans code catalogue (km / numista / external_id)"); continue; }

            // Only the first row of a code builds the type; descriptive columns on later rows with
            // that code are ignored.
            if (!byKey.TryGetValue(code, out var type))
            {
                type = BuildType(row, code);
                byKey[code] = type;
                list.Add(type);
                report.RecordsImported++;

                // Missing-data counters are raised once per type, not once per row.
                if (string.IsNullOrWhiteSpace(type.IssuingCountry)) report.MissingAuthority++;
                if (string.IsNullOrWhiteSpace(type.Denomination)) report.MissingDenomination++;
                if (type.FirstYear is null) report.MissingDates++;
            }
            else report.Duplicates++;

            // Runs for new and duplicate rows alike, so several rows that share a code but differ
            // in year collect into that type's variant list.
            AttachVariant(type, row, report);
        }

        return (list, report);
    }

    /// <summary>
    /// Rattache des images de référence issues du manifeste Commons (colonnes :
    /// catalog_code, side, filename, source_url, author, license, rights_status).
    /// Seuls des chemins locaux sont référencés ; rien n'est téléchargé.
    /// </summary>
    public int AttachMedia(IEnumerable<CoinType> types, IEnumerable<string> mediaCsvLines, ImportReport? report = null)
    {
        // Every non-blank id of each type becomes a trimmed, case-insensitive key; TryAdd keeps
        // the first type when two types share an id.
        var index = new Dictionary<string, CoinType>(StringComparer.OrdinalIgnoreCase);
        foreach (var t in types)
            foreach (var key in new[] { t.KmNumber, t.NumistaNumber, t.ExternalId })
                if (!string.IsNullOrWhiteSpace(key)) index.TryAdd(key!.Trim(), t);

        string[]? header = null;
        int added = 0;
        foreach (var line in mediaCsvLines)
        {
            if (string.IsNullOrWhiteSpace(line)) continue;
            var fields = SplitCsv(line);
            if (header is null) { header = fields.Select(f => f.Trim().ToLowerInvariant()).ToArray(); continue; }

            var row = MapRow(header, fields);
            var code = Get(row, "catalog_code");
            var file = Get(row, "filename");
            // Rows lacking a code or filename are skipped without an anomaly, unlike unknown codes
            // below.
            if (string.IsNullOrWhiteSpace(code) || string.IsNullOrWhiteSpace(file)) continue;

            // An unknown code is only recorded when a report was passed in.
            if (!index.TryGetValue(code.Trim(), out var coin)) { report?.AddAnomaly(code, "coin_media : code catalogue inconnu"); continue; }

            // Any unrecognised or empty side falls back to Other.
            var side = Get(row, "side").ToLowerInvariant() switch
            {
                "obverse" or "avers" => ImageSide.Obverse,
                "reverse" or "revers" => ImageSide.Reverse,
                "edge" or "tranche" => ImageSide.Edge,
                _ => ImageSide.Other,
            };
            var rights = Get(row, "rights_status").Trim().ToLowerInvariant();
            var license = NullIfEmpty(Get(row, "license"));
            // Paths are relative, so filename " 2e_fr.jpg " becomes "reference/2e_fr.jpg".
            var relPath = "reference/" + file.Trim();

            // An image counts as already present when its side and path match ignoring case, so
            // rerunning the same manifest adds nothing and returns 0.
            if (!coin.Images.Any(i => i.Side == side && string.Equals(i.LocalPath, relPath, StringComparison.OrdinalIgnoreCase)))
            {
                // RequiresAttribution is false only for rights_status "public", "pd" or "cc0". The
                // author column fills both Creator and CreditLine, and CommercialUseAllowed is set
                // true for every row.
                coin.Images.Add(new ImageAsset
                {
                    CoinTypeId = coin.Id, Side = side, Source = "Wikimedia Commons",
                    SourceUrl = NullIfEmpty(Get(row, "source_url")),
                    Creator = NullIfEmpty(Get(row, "author")),
                    CreditLine = NullIfEmpty(Get(row, "author")),
                    LicenseName = license, CommercialUseAllowed = true,
                    RequiresAttribution = rights is not ("public" or "pd" or "cc0"),
                    LocalPath = relPath, IsUserOwned = false,
                });
                // Only newly added images count toward the return value.
                added++;
            }
        }
        return added;
    }

    /// <summary>
    /// Builds a type from a single row; cents, kind, dates and sizes are parsed here, and text that
    /// cannot be parsed becomes null.
    /// </summary>
    private static CoinType BuildType(Dictionary<string, string> row, string code)
    {
        // When cents parse, the label comes from DenominationLabel and the denomination column is
        // ignored; otherwise that column is used as given.
        var cents = ParseInt(Get(row, "denomination_cents"));
        // Only the listed spellings mark a commemorative coin; blank or unknown kinds become
        // Circulation.
        var kind = Get(row, "kind").ToLowerInvariant() switch
        {
            "commemorative" or "commemorative2euro" or "commémorative" or "comm" => CoinKind.Commemorative2Euro,
            _ => CoinKind.Circulation,
        };

        // ExternalId falls back to the key code, Ruler repeats the country, and FirstYear falls
        // back to the year column. ReferencePrimary takes km before numista and is "" when both
        // are blank.
        return new CoinType
        {
            ExternalId = FirstNonEmpty(Get(row, "external_id"), code),
            SourceName = "Import CSV euro",
            SourceUrl = Get(row, "source_url"), // the column is NOT NULL: "" when the CSV has no link
            Kind = kind,
            IssuingCountry = NullIfEmpty(Get(row, "country")),
            Ruler = NullIfEmpty(Get(row, "country")),
            DenominationCents = cents,
            Denomination = cents is { } c ? DenominationLabel(c) : NullIfEmpty(Get(row, "denomination")),
            SeriesName = NullIfEmpty(Get(row, "series")),
            SeriesNameEn = NullIfEmpty(Get(row, "series_en")),
            Theme = NullIfEmpty(Get(row, "theme")),
            ThemeEn = NullIfEmpty(Get(row, "theme_en")),
            EdgeInscription = NullIfEmpty(Get(row, "edge")),
            EdgeInscriptionEn = NullIfEmpty(Get(row, "edge_en")),
            ObverseDescription = NullIfEmpty(Get(row, "obverse")),
            ObverseDescriptionEn = NullIfEmpty(Get(row, "obverse_en")),
            ReverseDescription = NullIfEmpty(Get(row, "reverse")),
            ReverseDescriptionEn = NullIfEmpty(Get(row, "reverse_en")),
            EnglishDisplayDescription = NullIfEmpty(Get(row, "description_en")),
            Composition = NullIfEmpty(Get(row, "composition")),
            Diameter = ParseDecimal(Get(row, "diameter_mm")),
            Weight = ParseDecimal(Get(row, "weight_g")),
            Designer = NullIfEmpty(Get(row, "designer")),
            FirstYear = ParseInt(Get(row, "first_year")) ?? ParseInt(Get(row, "year")),
            KmNumber = NullIfEmpty(Get(row, "km")),
            NumistaNumber = NullIfEmpty(Get(row, "numista")),
            ReferencePrimary = FirstNonEmpty(Get(row, "km"), Get(row, "numista")),
            ImportedAt = DateTime.UtcNow,
        };
    }

    /// <summary>
    /// Adds at most one variant per year and mint pair; a row with neither is ignored.
    /// </summary>
    private static void AttachVariant(CoinType type, Dictionary<string, string> row, ImportReport report)
    {
        var year = ParseInt(Get(row, "year"));
        var mint = NullIfEmpty(Get(row, "mint_mark"));
        if (year is null && mint is null) return;

        // Two rows with no year and the same mint match, since null equals null and mint marks
        // compare without case; the mintage of a later matching row is dropped.
        var exists = type.Variants.Any(v => v.Year == year && string.Equals(v.MintMark, mint, StringComparison.OrdinalIgnoreCase));
        if (!exists)
            type.Variants.Add(new CoinVariant { Year = year, MintMark = mint, Mintage = ParseLong(Get(row, "mintage")) });
    }

    /// <summary>
    /// Pairs header and field by position up to the shorter of the two. Missing trailing fields
    /// leave their columns absent, extra fields are dropped, and a repeated header name keeps the
    /// last value.
    /// </summary>
    private static Dictionary<string, string> MapRow(string[] header, string[] fields)
    {
        var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < header.Length && i < fields.Length; i++) dict[header[i]] = fields[i].Trim();
        return dict;
    }

    /// <summary>
    /// Absent columns read as "", so callers can chain Trim and ToLowerInvariant without null
    /// checks.
    /// </summary>
    private static string Get(Dictionary<string, string> row, string key) =>
        row.TryGetValue(key, out var v) ? v : "";

    /// <summary>
    /// Splits one line on commas outside quotes; a record cannot span lines because input arrives
    /// line by line.
    /// </summary>
    private static string[] SplitCsv(string line)
    {
        var fields = new List<string>();
        var current = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            if (quoted)
            {
                if (c == '"')
                {
                    // Inside quotes, a doubled quote yields one literal quote, so "a""b" gives
                    // a"b.
                    if (i + 1 < line.Length && line[i + 1] == '"') { current.Append('"'); i++; }
                    else quoted = false;
                }
                else current.Append(c);
            }
            else
            {
                // A quote opens quoting even mid-field, so ab"c,d"e reads as the single field
                // abc,de.
                if (c == '"') quoted = true;
                else if (c == ',') { fields.Add(current.ToString()); current.Clear(); }
                else current.Append(c);
            }
        }
        // The last field is always added, so "a," yields two fields and an empty line yields one.
        fields.Add(current.ToString());
        return fields.ToArray();
    }

    /// <summary>
    /// Formats with a French decimal comma: 1 gives "1 cent", 20 gives "20 cents", 200 gives "2 €"
    /// and 250 gives "2,50 €"; zero or negative values fall into the cents branch.
    /// </summary>
    private static string DenominationLabel(int cents) => cents switch
    {
        1 => "1 cent",
        < 100 => $"{cents} cents",
        100 => "1 €",
        _ => cents % 100 == 0 ? $"{cents / 100} €" : $"{cents / 100},{cents % 100:00} €",
    };

    private static string? NullIfEmpty(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
    /// <summary>
    /// Returns "" rather than null when every value is blank, which Import treats as a missing
    /// code.
    /// </summary>
    private static string FirstNonEmpty(params string?[] values) => values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v))?.Trim() ?? "";
    /// <summary>
    /// Integers are read in invariant culture without group separators, so "1 000" or "1,000" give
    /// null.
    /// </summary>
    private static int? ParseInt(string? s) => int.TryParse((s ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : null;
    private static long? ParseLong(string? s) => long.TryParse((s ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : null;
    /// <summary>
    /// Tries invariant culture first, then French, so "23.25" and "23,25" both give 23.25; a value
    /// that fails both becomes null.
    /// </summary>
    private static decimal? ParseDecimal(string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return null;
        var t = s.Trim();
        return decimal.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v
            : (decimal.TryParse(t, NumberStyles.Number, CultureInfo.GetCultureInfo("fr-FR"), out var w) ? w : null);
    }
}
