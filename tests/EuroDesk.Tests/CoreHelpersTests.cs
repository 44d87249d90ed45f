/*
 * Tests CatalogTerms' French-to-English country and composition mapping, the localized CoinType
 * properties, and FtsQueryBuilder's term quoting. CatalogTermsTests switches the static
 * CoinType.IsEnglishProvider for the length of one read. It therefore sits in the "Static
 * language" collection, so it does not run in parallel with other classes that change that static.
 */
using EuroDesk.Core;
using EuroDesk.Core.Search;
using Xunit;

namespace EuroDesk.Tests;

[Collection("Static language")]
public class CatalogTermsTests
{
    /// <summary>
    /// The finally restores the previous provider, so a throwing read cannot leave the global
    /// language switched for later tests.
    /// </summary>
    private static T InLanguage<T>(bool english, Func<T> read)
    {
        var previous = EuroDesk.Core.Entities.CoinType.IsEnglishProvider;
        EuroDesk.Core.Entities.CoinType.IsEnglishProvider = () => english;
        try { return read(); }
        finally { EuroDesk.Core.Entities.CoinType.IsEnglishProvider = previous; }
    }

    /// <summary>
    /// Lookup trims and ignores case. Unknown names, blank input and French mode return the input
    /// unchanged, spaces included.
    /// </summary>
    [Theory]
    [InlineData("Allemagne", true, "Germany")]
    [InlineData(" allemagne ", true, "Germany")]
    [InlineData("Allemagne", false, "Allemagne")]
    [InlineData("Atlantide", true, "Atlantide")]
    [InlineData(" ", true, " ")]
    public void Country_TranslatesOnlyInEnglish(string french, bool english, string expected) =>
        Assert.Equal(expected, InLanguage(english, () => CatalogTerms.Country(french)));

    /// <summary>
    /// Only whole labels match: "Bimétallique doré" stays untranslated even though "bimétallique"
    /// alone is known.
    /// </summary>
    [Theory]
    [InlineData("Bimétallique : centre maillechort, couronne cupronickel", true, "Bimetallic: nickel brass centre, cupronickel ring")]
    [InlineData("bimétallique", true, "Bimetallic")]
    [InlineData("Bimétallique doré", true, "Bimétallique doré")]
    [InlineData("Or nordique", false, "Or nordique")]
    public void Composition_MatchesTheWholeLabel(string french, bool english, string expected) =>
        Assert.Equal(expected, InLanguage(english, () => CatalogTerms.Composition(french)));

    /// <summary>
    /// The reverse mapping needs no language switch, and names already stored in French come back
    /// as given.
    /// </summary>
    [Theory]
    [InlineData("Vatican City", "Vatican")]
    [InlineData(" netherlands ", "Pays-Bas")]
    [InlineData("France", "France")]
    [InlineData("Allemagne", "Allemagne")]
    public void CountryFromDisplay_MapsTheEnglishNameBackToTheStoredOne(string display, string expected) =>
        Assert.Equal(expected, CatalogTerms.CountryFromDisplay(display));

    [Fact]
    public void PlainTranslations_IgnoreTheLanguage()
    {
        // These translate even in French mode, and return null rather than the input for null or
        // unknown values.
        Assert.Equal(("Greece", "Nordic gold"), InLanguage(false, () => (CatalogTerms.CountryEnglish("Grèce"), CatalogTerms.CompositionEnglish("Or nordique"))));
        Assert.Null(CatalogTerms.CountryEnglish(null));
        Assert.Null(CatalogTerms.CompositionEnglish("Titane"));
    }

    /// <summary>
    /// A blank English theme falls back to the French one, and French mode shows the French theme
    /// even when an English one exists.
    /// </summary>
    [Theory]
    [InlineData(true, "Peace", "Peace", "Germany")]
    [InlineData(true, " ", "Paix", "Germany")]
    [InlineData(false, "Peace", "Paix", "Allemagne")]
    public void CoinType_LocalizedText_FallsBackToFrench(bool english, string themeEn, string expectedTheme, string expectedCountry)
    {
        var type = TestDb.Type("Allemagne", 200, 2020, theme: "Paix", themeEn: themeEn);
        Assert.Equal((expectedTheme, expectedCountry), InLanguage(english, () => (type.ThemeLocalized, type.IssuingCountryLocalized)));
    }
}

public class FtsQueryBuilderTests
{
    /// <summary>
    /// Each term is quoted and suffixed with * for prefix matching. Commas, semicolons,
    /// parentheses, slashes, apostrophes, double quotes and no-break spaces act as separators and
    /// are dropped, while hyphens stay inside a term. Input that leaves no term gives null.
    /// </summary>
    [Theory]
    [InlineData(null, null)]
    [InlineData("();", null)]
    [InlineData(";\u00A0;", null)]
    [InlineData("euro, 2", "\"euro\"* \"2\"*")]
    [InlineData("l'Élysée", "\"l\"* \"Élysée\"*")]
    [InlineData("2-euro \"x\"", "\"2-euro\"* \"x\"*")]
    [InlineData("a\u00A0/b", "\"a\"* \"b\"*")]
    public void Build_QuotesEachTermAsAPrefix(string? input, string? expected) =>
        Assert.Equal(expected, FtsQueryBuilder.Build(input));
}
