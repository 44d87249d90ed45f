/*
 * Searches the coin-type catalogue. A full-text query over CoinTypeSearch returns ranked ids, and
 * in English mode a short first page is topped up by an in-memory scan of normalized English
 * fields. The collected ids then load coin types with their images. These are put back into id
 * order and passed to the editorial override service before being returned.
 */
using System.Globalization;
using System.Linq.Expressions;
using System.Text;
using EuroDesk.Core;
using EuroDesk.Core.Catalogue;
using EuroDesk.Core.Entities;
using EuroDesk.Core.Search;
using EuroDesk.Data;
using Microsoft.EntityFrameworkCore;

namespace EuroDesk.Services.Search;

public class CoinSearchService : ISearchService
{
    private readonly CatalogDbContext _db;
    private readonly IEditorialOverrideService _overrides;

    public CoinSearchService(CatalogDbContext db, IEditorialOverrideService overrides)
    {
        _db = db;
        _overrides = overrides;
    }

    public async Task<IReadOnlyList<CoinType>> SearchCoinTypesAsync(string query, int limit = 50, int offset = 0, CancellationToken ct = default)
    {
        var fts = FtsQueryBuilder.Build(query);
        // A null built query means there is nothing searchable, so no database call is made.
        if (fts == null) return Array.Empty<CoinType>();

        // Limit and offset are sent as query parameters. The column is aliased Value because
        // SqlQueryRaw over a scalar type reads a column of that name.
        var ids = await _db.Database.SqlQueryRaw<string>(
            "SELECT CoinTypeId AS Value FROM CoinTypeSearch WHERE CoinTypeSearch MATCH {0} ORDER BY rank LIMIT {1} OFFSET {2}",
            fts, limit, offset).ToListAsync(ct);
        var guids = ids.Select(Guid.Parse).ToList();

        // Anglais : complément ASCII — un mot accentué (« émission ») ne matche pas le
        // jeton anglais « emission » dans l'index FTS. On scanne alors les champs anglais normalisés.
        if (CatalogTerms.English && offset == 0 && guids.Count < limit)
        {
            var seen = guids.ToHashSet();
            // Scan hits come after the full-text hits and only up to the limit, and the set skips
            // ids already found. With a limit of 50 and 47 full-text hits, at most 3 scan ids are
            // added.
            foreach (var id in await SearchEnglishAsync(query, ct))
            {
                if (guids.Count >= limit) break;
                if (seen.Add(id)) guids.Add(id);
            }
        }
        if (guids.Count == 0) return Array.Empty<CoinType>();

        // The Contains filter does not keep the order of guids, which is why the results are
        // re-sorted below.
        var coins = await _db.CoinTypes.AsNoTracking()
            .Include(c => c.Images)
            .Where(c => guids.Contains(c.Id))
            .ToListAsync(ct);

        // Restore relevance order.
        var rank = new Dictionary<Guid, int>();
        for (var i = 0; i < guids.Count; i++) rank[guids[i]] = i;
        // Any id missing from the rank map gets int.MaxValue and sorts last.
        var ordered = coins.OrderBy(t => rank.TryGetValue(t.Id, out var r) ? r : int.MaxValue).ToList();
        await _overrides.ApplyAsync(ordered, ct);
        return ordered;
    }

    // Scan avec normalisation en mémoire (accents, casse) et correspondance par préfixe
    // de mot, pour que « 10 » ramène un jeton « 10f ».
    private async Task<IReadOnlyList<Guid>> SearchEnglishAsync(string query, CancellationToken ct)
    {
        // Terms come from the normalized query, so "Émission 10" yields "emission" and "10".
        var terms = Normalize(query).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (terms.Length == 0) return Array.Empty<Guid>();

        // Every coin type is read, projected to just the searched fields, in authority then
        // denomination order; that order becomes the order of the scan hits.
        var rows = await _db.CoinTypes.AsNoTracking()
            .OrderBy(t => t.Authority).ThenBy(t => t.DenominationCents)
            .Select(t => new
            {
                t.Id, t.Authority, t.Material, t.Denomination, t.RegionEn, t.ThemeEn,
                t.ObverseDescriptionEn, t.ReverseDescriptionEn, t.EdgeInscriptionEn, t.EnglishDisplayDescription
            })
            .ToListAsync(ct);

        var result = new List<Guid>();
        foreach (var r in rows)
        {
            var corpus = Normalize(CatalogTerms.CountryEnglish(r.Authority) + " " + CatalogTerms.CompositionEnglish(r.Material) + " "
                + r.Denomination + " " + r.RegionEn + " " + r.ThemeEn + " "
                + r.ObverseDescriptionEn + " " + r.ReverseDescriptionEn + " " + r.EdgeInscriptionEn + " " + r.EnglishDisplayDescription);
            var words = corpus.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Each term must be the prefix of at least one word in the row, in any order, so "10
            // euro" matches a row containing "10f" and "europe".
            if (terms.All(term => words.Any(w => w.StartsWith(term, StringComparison.Ordinal))))
                result.Add(r.Id);
        }
        return result;
    }

    // Minuscule + sans diacritique (NFD, retrait des marques combinantes) : « émission » -> « emission ».
    private static string Normalize(string text)
    {
        var sb = new StringBuilder(text.Length);
        foreach (var c in text.Normalize(NormalizationForm.FormD))
        {
            // After FormD decomposition an accented letter is a base letter followed by a
            // combining mark, so dropping the mark leaves the plain letter.
            if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue;
            // Anything that is not a letter or digit becomes a space, so "2-euro" splits into "2"
            // and "euro".
            sb.Append(char.IsLetterOrDigit(c) ? char.ToLowerInvariant(c) : ' ');
        }
        return sb.ToString();
    }
}
