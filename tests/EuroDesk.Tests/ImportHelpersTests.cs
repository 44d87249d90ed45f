/*
 * Table-driven tests for the import helpers. They cover the Nomisma URI labeller, the normalizer
 * for materials and denominations, the French text builder for authorities, descriptions and coin
 * headers, and the Numista licence classifier. Every helper is called statically without a
 * database, so each case just compares one call's result with the expected value.
 */
using EuroDesk.Import.Nomisma;
using EuroDesk.Import.Numista;
using Xunit;

namespace EuroDesk.Tests;

public class ImportHelpersTests
{
    /// <summary>
    /// The label comes from the last path segment, with any trailing slash ignored. Underscores and
    /// hyphen runs become single spaces and words are capitalised, while short codes and numerals
    /// such as av, ae2 and iii are upper-cased. A bare slug works too, and "/" or null give null.
    /// </summary>
    [Theory]
    [InlineData("http://nomisma.org/id/rome", "Rome")]
    [InlineData("http://nomisma.org/id/rome/", "Rome")]
    [InlineData("http://nomisma.org/id/av", "AV")]
    [InlineData("http://nomisma.org/id/ae2", "AE2")]
    [InlineData("http://nomisma.org/id/lugdunum_gaul", "Lugdunum Gaul")]
    [InlineData("http://nomisma.org/id/mars--ultor", "Mars Ultor")]
    [InlineData("http://nomisma.org/id/constantine_iii", "Constantine III")]
    [InlineData("rome", "Rome")]
    [InlineData("/", null)]
    [InlineData(null, null)]
    public void NomismaUri_Label_ReadsTheSlug(string? uri, string? expected) => Assert.Equal(expected, NomismaUri.Label(uri));

    /// <summary>
    /// Known terms are trimmed and matched ignoring case, but unknown input comes back exactly as
    /// given, surrounding spaces included.
    /// </summary>
    [Theory]
    [InlineData(true, " AR ", "Argent")]
    [InlineData(true, "aes", "Bronze")]
    [InlineData(true, "Unobtainium ", "Unobtainium ")]
    [InlineData(true, "", "")]
    [InlineData(false, "Quarter Stater", "Quart de statère")]
    [InlineData(false, " drachma", "Drachme")]
    [InlineData(false, "zecchino", "zecchino")]
    public void NumismaticNormalizer_GivesFrenchLabels_AndPassesUnknownsThrough(bool material, string raw, string expected) =>
        Assert.Equal(expected, material ? NumismaticNormalizer.Material(raw) : NumismaticNormalizer.Denomination(raw));

    /// <summary>
    /// Known names are trimmed and mapped to French forms; unknown names pass through unchanged and
    /// null stays null.
    /// </summary>
    [Theory]
    [InlineData(" Marcus Aurelius ", "Marc Aurèle")]
    [InlineData("Caesar", "Caesar")]
    [InlineData(null, null)]
    public void FrenchNumismatics_Authority(string? english, string? expected) => Assert.Equal(expected, FrenchNumismatics.Authority(english));

    /// <summary>
    /// Known phrases are translated: r. and l. become à droite and à gauche, the first letter is
    /// capitalised and spaces before commas are removed. Unknown words such as palm stay in
    /// English, and blank input gives null.
    /// </summary>
    [Theory]
    [InlineData("Laureate head of Trajan r.", "Tête laurée de Trajan à droite")]
    [InlineData("Victory standing l., holding wreath and palm", "La Victoire debout à gauche, tenant couronne et palm")]
    [InlineData("the emperor , seated", "L'empereur, assis")]
    [InlineData("Bust of Marcus Aurelius", "Buste de Marc Aurèle")]
    [InlineData("Laureate, draped and cuirassed bust of Hadrian r.", "Buste lauré, drapé et cuirassé de Hadrien à droite")]
    [InlineData("  ", null)]
    public void FrenchNumismatics_TranslateDescription(string? english, string? expected) =>
        Assert.Equal(expected, FrenchNumismatics.TranslateDescription(english));

    /// <summary>
    /// Each part appears only when given. Negative years print as positive with av. J.-C., and a
    /// range crossing zero labels both ends. Equal years use en, a missing start uses vers, and no
    /// input at all gives Monnaie.
    /// </summary>
    [Theory]
    [InlineData("Augustus", "Denier", "Argent", "Lugdunum", -15, -12, "Denier en argent de Auguste, frappé à Lugdunum entre 15 et 12 av. J.-C.")]
    [InlineData(null, null, null, "Gaul, uncertain", -60, -50, "Monnaie, frappé en Gaul, uncertain entre 60 et 50 av. J.-C.")]
    [InlineData("Tiberius", "As", null, null, -27, 14, "As de Tibère entre 27 av. J.-C. et 14 apr. J.-C.")]
    [InlineData(null, "Aureus", null, null, 117, 117, "Aureus en 117 apr. J.-C.")]
    [InlineData(null, "Aureus", null, null, null, 117, "Aureus vers 117 apr. J.-C.")]
    [InlineData(null, null, null, null, null, null, "Monnaie.")]
    public void FrenchNumismatics_Compose_Header(string? authority, string? denomination, string? material, string? mint, int? from, int? to, string expected) =>
        Assert.Equal(expected, FrenchNumismatics.Compose(authority, denomination, material, mint, from, to, null, null, null, null));

    /// <summary>
    /// Each face becomes its own paragraph after a blank line, with the trimmed legend in French
    /// quotes followed by the translated description. The reverse here has only a legend, so it
    /// gets no description sentence.
    /// </summary>
    [Fact]
    public void FrenchNumismatics_Compose_AddsEachFaceWithLegendAndTranslation() =>
        Assert.Equal("Denier.\n\nAvers : « IMP CAES ». Tête nue à droite.\n\nRevers : « S C ».",
            FrenchNumismatics.Compose(null, "Denier", null, null, null, null, " IMP CAES ", "bare head r.", "S C", null));

    /// <summary>
    /// Only public domain, plain CC BY and CC BY-SA count as reusable, and commercial use follows
    /// reusability. NC, ND and unknown names become Tous droits réservés with no URL. A URL passed
    /// with a reusable licence is kept, otherwise the standard Creative Commons URL is filled in.
    /// </summary>
    [Theory]
    [InlineData("CC0", null, "Domaine public (CC0)", "https://creativecommons.org/publicdomain/zero/1.0/", true)]
    [InlineData("Public Domain", "https://pd.example", "Domaine public (CC0)", "https://pd.example", true)]
    [InlineData("CC BY 4.0", null, "CC BY", "https://creativecommons.org/licenses/by/4.0/", true)]
    [InlineData("cc-by-sa 4.0", null, "CC BY-SA", "https://creativecommons.org/licenses/by-sa/4.0/", true)]
    [InlineData("CC BY-NC-SA 3.0", null, "Tous droits réservés", null, false)]
    [InlineData("CC BY-ND 4.0", "https://x.example", "Tous droits réservés", null, false)]
    [InlineData("Copyright", null, "Tous droits réservés", null, false)]
    [InlineData(null, null, "Tous droits réservés", null, false)]
    public void NumistaLicense_ClassifyByName(string? name, string? url, string expectedName, string? expectedUrl, bool reusable)
    {
        var info = NumistaLicense.ClassifyByName(name, url);
        Assert.Equal((expectedName, expectedUrl, reusable, reusable), (info.LicenseName, info.LicenseUrl, info.IsFreelyReusable, info.CommercialUseAllowed));
    }

    [Theory]
    [InlineData("CC-BY 3.0", "CC BY 3.0", "https://creativecommons.org/licenses/by/3.0/")]
    [InlineData("© Jean Bernard, cc by", "CC BY 4.0", "https://creativecommons.org/licenses/by/4.0/")]
    [InlineData("Domaine public", "Domaine public (CC0)", "https://creativecommons.org/publicdomain/zero/1.0/")]
    [InlineData("CC BY-SA 4.0", "Tous droits réservés", null)]
    [InlineData("CC BY-NC 4.0", "Tous droits réservés", null)]
    [InlineData("Tous droits réservés", "Tous droits réservés", null)]
    [InlineData("", "Tous droits réservés", null)]
    public void NumistaLicense_Classify_FromTheCopyrightLine(string copyright, string expectedName, string? expectedUrl)
    {
        var info = NumistaLicense.Classify(copyright);
        // Reusability is expected exactly when a URL is returned.
        Assert.Equal((expectedName, expectedUrl, expectedUrl is not null), (info.LicenseName, info.LicenseUrl, info.IsFreelyReusable));
    }
}
