/*
 * Checks CoinSearchService over a three-type catalogue: word-prefix matching, editorial overrides
 * applied to the results, the result limit, and how accents and the English flag change matching.
 * The theory swaps the static CoinType.IsEnglishProvider and restores it afterwards, which is why
 * the class shares the Static language collection.
 */
using EuroDesk.Core;
using EuroDesk.Core.Entities;
using EuroDesk.Services.Search;
using Xunit;

namespace EuroDesk.Tests;

[Collection("Static language")]
public class SearchTests
{
    /// <summary>
    /// The ids are fixed once per run so the theory rows can map results back to names.
    /// </summary>
    private static readonly Guid Elysee = Guid.NewGuid(), Olympics = Guid.NewGuid(), Eagle = Guid.NewGuid();

    private static TestDb Db() => new(
        With(Elysee, TestDb.Type("France", 200, 2013, CoinKind.Commemorative2Euro, "Traité de l'Élysée", "Élysée Treaty")),
        With(Olympics, TestDb.Type("Grèce", 200, 2004, CoinKind.Commemorative2Euro, "Jeux olympiques d'Athènes", "Athens Olympic Games")),
        With(Eagle, TestDb.Type("Allemagne", 100, 2002, theme: "Aigle fédéral", themeEn: "Federal eagle")));

    private static CoinType With(Guid id, CoinType t) { t.Id = id; return t; }

    [Fact]
    public async Task Search_FindsByWordPrefix_WithOverridesApplied()
    {
        using var db = Db();
        var search = new CoinSearchService(db.Catalog, db.Overrides);
        // Saves an override for the Olympics type through the user database; the search result
        // must carry its Notes.
        await db.Overrides.SaveAsync(new CoinType { Id = Olympics, Authority = "Grèce", Denomination = "2 euro",
            Material = "Acier cuivré", DateFrom = 2004, Notes = "Athènes 2004" });

        var found = await search.SearchCoinTypesAsync("olymp athè");

        Assert.Equal("Athènes 2004", Assert.Single(found).Notes);
        // Elysee and Olympics are both 200 cents, shown as 2 euro, while Eagle at 100 cents is 1
        // euro, so there are two matches.
        Assert.Equal(2, (await search.SearchCoinTypesAsync("2 euro")).Count);
        Assert.Single(await search.SearchCoinTypesAsync("2 euro", limit: 1));
    }

    /// <summary>
    /// In French only the accented query finds Elysee. With the English flag the plain forms and
    /// germ also match, and a query of punctuation alone finds nothing without failing.
    /// </summary>
    [Theory]
    [InlineData("élysée", false, "Elysee")]
    [InlineData("elysee", false, "")]
    [InlineData("elysee", true, "Elysee")]
    [InlineData("germ", true, "Eagle")]
    [InlineData("germ", false, "")]
    [InlineData("treaty", false, "Elysee")]
    [InlineData("();", true, "")]
    public async Task Search_FrenchKeepsAccents_EnglishFallsBackToPlainForms(string query, bool english, string expected)
    {
        var previous = CoinType.IsEnglishProvider;
        CoinType.IsEnglishProvider = () => english;
        try
        {
            using var db = Db();
            var found = await new CoinSearchService(db.Catalog, db.Overrides).SearchCoinTypesAsync(query);
            var names = new Dictionary<Guid, string> { [Elysee] = "Elysee", [Olympics] = "Olympics", [Eagle] = "Eagle" };
            Assert.Equal(expected, string.Join(",", found.Select(t => names[t.Id])));
        }
        finally { CoinType.IsEnglishProvider = previous; }
    }
}
