using System;
using EuroDesk.Core.Entities;
using System.Collections.Generic;
using System.Linq;

namespace EuroDesk.Core;

/// <summary>
/// Traduction des valeurs du catalogue affichées à l'écran : le pays (dans la liste des sélecteurs et la
/// description pays) et la composition. La base garde le français comme référence; l'anglais n'existe
/// qu'ICI, à l'affichage. Hors anglais, chaque fonction rend la valeur telle quelle. Les traductions sont
/// en dur dans ces dictionnaires.
/// </summary>
public static class CatalogTerms
{
    /// <summary>Actif quand l'anglais est choisi.</summary>
    public static bool English => CoinType.IsEnglishProvider?.Invoke() ?? false;

    /// <summary>
    /// Lookups trim the input and ignore case. Identity entries such as France keep
    /// CountryFromDisplay round-tripping in English mode.
    /// </summary>
    private static readonly Dictionary<string, string> CountriesEn = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Allemagne"] = "Germany",
        ["Andorre"] = "Andorra",
        ["Autriche"] = "Austria",
        ["Belgique"] = "Belgium",
        ["Bulgarie"] = "Bulgaria",
        ["Chypre"] = "Cyprus",
        ["Croatie"] = "Croatia",
        ["Espagne"] = "Spain",
        ["Estonie"] = "Estonia",
        ["Finlande"] = "Finland",
        ["France"] = "France",
        ["Grèce"] = "Greece",
        ["Irlande"] = "Ireland",
        ["Italie"] = "Italy",
        ["Lettonie"] = "Latvia",
        ["Lituanie"] = "Lithuania",
        ["Luxembourg"] = "Luxembourg",
        ["Malte"] = "Malta",
        ["Monaco"] = "Monaco",
        ["Pays-Bas"] = "Netherlands",
        ["Portugal"] = "Portugal",
        ["Saint-Marin"] = "San Marino",
        ["Slovaquie"] = "Slovakia",
        ["Slovénie"] = "Slovenia",
        ["Vatican"] = "Vatican City",
    };

    /// <summary>
    /// Matching is on the whole string, so the two detailed bimetallic labels need their own keys;
    /// a value that only starts with "Bimétallique" is not translated.
    /// </summary>
    private static readonly Dictionary<string, string> CompositionsEn = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Bimétallique : centre maillechort, couronne cupronickel"] = "Bimetallic: nickel brass centre, cupronickel ring",
        ["Bimétallique : centre cupronickel, couronne maillechort"] = "Bimetallic: cupronickel centre, nickel brass ring",
        ["Bimétallique"] = "Bimetallic",
        ["Acier cuivré"] = "Copper-plated steel",
        ["Or nordique"] = "Nordic gold",
        ["Cupronickel"] = "Cupronickel",
        ["Maillechort"] = "Nickel brass",
        ["Argent"] = "Silver",
        ["Or"] = "Gold",
    };

    /// <summary>Traduction en pur (sans le contrôle de langue) du pays, si elle existe.</summary>
    public static string? CountryEnglish(string? french)
        => french is not null && CountriesEn.TryGetValue(french.Trim(), out var en) ? en : null;

    /// <summary>Traduction en pur (sans le contrôle de langue) de la composition, si elle existe.</summary>
    public static string? CompositionEnglish(string? french)
        => french is not null && CompositionsEn.TryGetValue(french.Trim(), out var en) ? en : null;

    /// <summary>Le nom du pays pour l'affichage (anglais si choisi, inchangé si le pays est inconnu).</summary>
    public static string Country(string french) => Translate(CountriesEn, french);

    /// <summary>La composition pour l'affichage (anglais si choisi, inchangée si elle est inconnue).</summary>
    public static string Composition(string french) => Translate(CompositionsEn, french);

    /// <summary>
    /// Du nom affiché par le sélecteur vers le code pays stocké en base : le sélecteur suit l'anglais, la base
    /// reste en français. Un nom déjà français passe tel quel (mode français, ou base déjà en français).
    /// </summary>
    public static string CountryFromDisplay(string display)
        => display is not null && CountriesFr.TryGetValue(display.Trim(), out var fr) ? fr : display;

    /// <summary>
    /// Null or blank input, French mode, or an unknown value all return the original string
    /// untrimmed. Only a hit returns the trimmed translation.
    /// </summary>
    private static string Translate(Dictionary<string, string> en, string french)
        => string.IsNullOrWhiteSpace(french) || !English ? french
            : en.TryGetValue(french.Trim(), out var eng) ? eng : french;

    /// <summary>
    /// This must stay below CountriesEn, because static fields initialise in text order and an
    /// earlier position would invert a still-null dictionary. ToDictionary throws on a duplicate
    /// key, so two French names sharing one English value (case ignored) would fail type
    /// initialisation.
    /// </summary>
    private static readonly Dictionary<string, string> CountriesFr = CountriesEn.ToDictionary(
        kv => kv.Value, kv => kv.Key, StringComparer.OrdinalIgnoreCase);
}
