/*
 * Turns the English descriptions of Nomisma coin records into a French paragraph, using two fixed
 * lookup tables: emperor names and descriptive terms. Compose builds a header sentence from the
 * denomination, metal, ruler, mint and dates, with the ruler name from Authority and the dates
 * from FormatPeriod. It then adds one paragraph per face through ComposeFace. ComposeFace runs the
 * free-text description through TranslateDescription, which rewrites the string in passes:
 * abbreviations first, then ruler names, then the term table in order. It then tidies spacing and
 * capitalises the first letter. The class keeps no state beyond the two read-only tables.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace EuroDesk.Import.Nomisma;

/// <summary>
/// Translates the English epigraphic vocabulary used in the Nomisma descriptions
/// (CRRO, RRC) into French numismatic terms, then assembles a description. The sources
/// are formal and highly formulaic, so a deterministic term table works well.
/// </summary>
public static class FrenchNumismatics
{
    // ---- Authorities (emperors, republic) -------------------------------------------

    private static readonly Dictionary<string, string> Authorities = new(StringComparer.OrdinalIgnoreCase)
    {
        // Imperial Rome (CRRO)
        ["Augustus"] = "Auguste", ["Tiberius"] = "Tibère", ["Caligula"] = "Caligula",
        ["Claudius II"] = "Claude II le Gothique", ["Claudius"] = "Claude", ["Nero"] = "Néron", ["Galba"] = "Galba", ["Otho"] = "Othon",
        ["Vitellius"] = "Vitellius", ["Vespasian"] = "Vespasien", ["Titus"] = "Titus",
        ["Domitian"] = "Domitien", ["Nerva"] = "Nerva", ["Trajan"] = "Trajan", ["Hadrian"] = "Hadrien",
        ["Antoninus Pius"] = "Antonin le Pieux", ["Marcus Aurelius"] = "Marc Aurèle",
        ["Lucius Verus"] = "Lucius Vérus", ["Commodus"] = "Commode", ["Pertinax"] = "Pertinax",
        ["Septimius Severus"] = "Septime Sévère", ["Caracalla"] = "Caracalla", ["Geta"] = "Géta",
        ["Macrinus"] = "Macrin", ["Elagabalus"] = "Élagabal", ["Severus Alexander"] = "Sévère Alexandre",
        ["Maximinus Thrax"] = "Maximin le Thrace", ["Gordian III"] = "Gordien III",
        ["Philip I"] = "Philippe l'Arabe", ["Trajan Decius"] = "Trajan Dèce", ["Trebonianus Gallus"] = "Trébonien Galle",
        ["Valerian"] = "Valérien", ["Gallienus"] = "Gallien",
        ["Aurelian"] = "Aurélien", ["Probus"] = "Probus", ["Diocletian"] = "Dioclétien",
        ["Maximian"] = "Maximien Hercule", ["Constantine"] = "Constantin Ier", ["Licinius"] = "Licinius",
        ["Julian"] = "Julien", ["Valentinian I"] = "Valentinien Ier", ["Valens"] = "Valens",
        ["Gratian"] = "Gratien", ["Theodosius I"] = "Théodose Ier", ["Arcadius"] = "Arcadius",
        ["Honorius"] = "Honorius",
    };

    // ---- Term table (English descriptor phrase -> French) ---------------------------

    // Longest/most-specific first: a phrase containing 'head' must beat the bare 'head'.
    private static readonly (string En, string Fr)[] Terms =
    {
        // head / bust
        ("laureate head of", "tête laurée de"),
        ("radiate head of", "tête radiée de"),
        ("bare head of", "tête nue de"),
        ("diademed head of", "tête diadémée de"),
        ("laureate, draped and cuirassed bust of", "buste lauré, drapé et cuirassé de"),
        ("laureate and draped bust of", "buste lauré et drapé de"),
        ("draped bust of", "buste drapé de"),
        ("cuirassed bust of", "buste cuirassé de"),
        ("laureate bust of", "buste lauré de"),
        ("radiate bust of", "buste radié de"),
        ("draped and cuirassed", "drapé et cuirassé"),
        ("bare head", "tête nue"),
        ("laureate head", "tête laurée"),
        ("radiate head", "tête radiée"),
        ("diademed head", "tête diadémée"),
        ("head of", "tête de"),
        ("bust of", "buste de"),
        ("head", "tête"),
        ("bust", "buste"),
        ("laureate", "laurée"),
        ("radiate", "radiée"),
        ("draped", "drapé"),
        ("cuirassed", "cuirassé"),
        ("diademed", "diadémée"),
        ("veiled", "voilée"),
        ("bearded", "barbu"),
        ("helmeted", "casqué"),
        ("bare", "nue"),
        // attitude / hands / legs
        ("standing", "debout"),
        ("seated", "assis"),
        ("enthroned", "trônant"),
        ("reclining", "allongé"),
        ("advancing", "s'avançant"),
        ("walking", "marchant"),
        ("holding", "tenant"),
        ("resting on", "posé sur"),
        ("resting", "appuyant"),
        ("facing", "de face"),
        ("in military dress", "en tenue militaire"),
        ("military dress", "tenue militaire"),
        ("in his right hand", "de la main droite"),
        ("in his left hand", "de la main gauche"),
        ("in right hand", "de la main droite"),
        ("in left hand", "de la main gauche"),
        ("right hand", "main droite"),
        ("left hand", "main gauche"),
        ("right foot", "pied droit"),
        ("left foot", "pied gauche"),
        ("right knee", "genou droit"),
        ("left knee", "genou gauche"),
        ("right shoulder", "épaule droite"),
        ("left shoulder", "épaule gauche"),
        ("to right", "à droite"),
        ("to left", "à gauche"),
        ("to front", "de face"),
        ("right", "à droite"),
        ("left", "à gauche"),
        // objects
        ("cornucopia", "corne d'abondance"),
        ("olive branch", "rameau d'olivier"),
        ("wreath", "couronne"),
        ("sceptre", "sceptre"),
        ("scepter", "sceptre"),
        ("long spear", "longue lance"),
        ("spear", "lance"),
        ("shield", "bouclier"),
        ("patera", "patère"),
        ("thunderbolt", "foudre"),
        ("legionary eagle", "aigle légionnaire"),
        ("eagle", "aigle"),
        ("altar", "autel"),
        ("branch", "branche"),
        ("caduceus", "caducée"),
        ("globe", "globe"),
        ("rudder", "gouvernail"),
        ("modius", "modius"),
        ("parazonium", "parazonium"),
        ("helmet", "casque"),
        ("standard", "étendard"),
        ("club", "massue"),
        ("torch", "torche"),
        ("ears of corn", "épis de blé"),
        ("horse", "cheval"),
        ("rearing", "cabré"),
        ("galloping", "au galop"),
        ("human-headed", "à tête humaine"),
        ("boar", "sanglier"),
        ("bull", "taureau"),
        ("wheel", "roue"),
        ("torque", "torque"),
        ("lyre", "lyre"),
        ("swastika", "svastika"),
        ("crescent", "croissant"),
        ("warrior", "guerrier"),
        ("chariot", "char"),
        ("boin", "bœuf"),
        ("bird", "oiseau"),
        ("wings", "ailes"),
        ("wing", "aile"),
        ("winged", "ailé"),
        ("cross", "croix"),
        ("beaded circle", "cercle perlé"),
        ("beaded border", "grènetis"),
        ("stylized", "stylisé"),
        ("geometric", "géométrique"),
        ("design", "motif"),
        ("triskeles", "triskèle"),
        ("triskelion", "triskèle"),
        ("pellet", "globule"),
        ("annulet", "annelet"),
        ("border", "bordure"),
        ("locks", "mèches"),
        // personifications & addressee words
        ("field", "le champ"),
        ("animal", "animal"),
        ("bee", "abeille"),
        ("Victory", "la Victoire"),
        ("Peace", "la Paix"),
        ("Fortune", "la Fortune"),
        ("Providence", "la Providence"),
        ("Piety", "la Piété"),
        ("Equity", "l'Équité"),
        ("Liberality", "la Libéralité"),
        ("Hope", "l'Espérance"),
        ("Health", "la Santé"),
        ("Abundance", "l'Abondance"),
        ("Justice", "la Justice"),
        ("Nobility", "la Noblesse"),
        ("Eternity", "l'Éternité"),
        ("Happiness", "la Félicité"),
        ("Concord", "la Concorde"),
        ("Virtus", "la Virtus"),
        ("Annona", "l'Annone"),
        ("Jupiter", "Jupiter"),
        ("Mars", "Mars"),
        ("Venus", "Vénus"),
        ("Roma", "Rome"),
        ("Minerva", "Minerve"),
        ("Hercules", "Hercule"),
        ("Apollo", "Apollon"),
        ("Mercury", "Mercure"),
        ("Neptune", "Neptune"),
        ("Diana", "Diane"),
        ("Ceres", "Cérès"),
        ("Vesta", "Vesta"),
        ("Salus", "Salus"),
        ("Pax", "Pax"),
        ("Felicitas", "Felicitas"),
        ("emperor", "l'empereur"),
        ("empress", "l'impératrice"),
        ("figure", "personnage"),
        ("raising", "levant"),
        ("crowning", "couronnant"),
        ("sacrificing", "sacrifiant"),
        ("prancing", "au galop"),
        ("galloping", "au galop"),
        ("naked", "nu"),
        ("nude", "nu"),
        ("attire", "tenue"),
        ("short", "court"),
        ("long", "longue"),
        ("small", "petit"),
        ("distaff", "quenouille"),
        ("cuirass", "cuirasse"),
        ("shields", "boucliers"),
        ("shield", "bouclier"),
        ("lions", "lions"),
        ("lion", "lion"),
        ("snake", "serpent"),
        ("right knee", "genou droit"),
        ("left knee", "genou gauche"),
        ("knee", "genou"),
        ("in military", "en tenue militaire"),
        ("wearing", "portant"),
        ("around", "autour"),
        ("above", "au-dessus"),
        ("below", "en dessous"),
        ("between", "entre"),
        ("foot on", "le pied sur"),
        ("seated on", "assis sur"),
        // closed-class words
        ("his", "sa"),
        ("her", "sa"),
        ("their", "leur"),
        ("and", "et"),
        ("with", "avec"),
        ("among", "parmi"),
        ("on", "sur"),
        ("in", "en"),
        ("of", "de"),
        ("the", ""),
    };

    /// <summary>French authority name for a Nomisma English label, or the input when unknown.</summary>
    public static string? Authority(string? en)
        => string.IsNullOrWhiteSpace(en) ? en
            : (Authorities.TryGetValue(en.Trim(), out var fr) ? fr : en);

    /// <summary>Translate an English descriptor (Obverse/Reverse free text) by longest-phrase replacement.</summary>
    public static string? TranslateDescription(string? en)
    {
        // A null, empty or whitespace-only description yields null, which ComposeFace reads as "no
        // description".
        if (string.IsNullOrWhiteSpace(en))
        {
            return null;
        }

        // Every pass below rewrites this same string, so a later entry can match words that an
        // earlier pass produced if they appear as a whole word.
        var s = en.Trim();
        // The abbreviations are expanded before the tables run, for example "Jupiter standing l."
        // becomes "Jupiter standing à gauche". The trailing dot is consumed, and the French output
        // has no English term left to match.
        s = Regex.Replace(s, @"\bl\.", "à gauche", RegexOptions.IgnoreCase);
        s = Regex.Replace(s, @"\br\.", "à droite", RegexOptions.IgnoreCase);

        // Ruler names go first, with word boundaries and ignoring case. "Claudius II" has to be
        // replaced before "Claudius", or the shorter key would leave "Claude II" instead of
        // "Claude II le Gothique".
        foreach (var (k, v) in Authorities)
        {
            s = Regex.Replace(s, @"\b" + Regex.Escape(k) + @"\b", v, RegexOptions.IgnoreCase);
        }

        // Terms ordered longest-first so multi-word phrases win over their heads.
        foreach (var (phrase, fr) in Terms)
        {
            // Each term is replaced in table order, so a multi-word phrase must come before any of
            // its words that appear later. For example, "Radiate head of Augustus left" becomes
            // "Auguste" in the ruler pass, then "tête radiée de", then "à gauche", giving "tête
            // radiée de Auguste à gauche". Entries that map to "" (such as "the") leave doubled
            // spaces for the next step.
            s = Regex.Replace(s, @"\b" + Regex.Escape(phrase) + @"\b", fr, RegexOptions.IgnoreCase);
        }

        // Tidy: collapse spaces, fix punctuation spacing, single final period.
        s = Regex.Replace(s, @"\s{2,}", " ");
        // Removes the space left before a comma, period or semicolon, for example where a word
        // mapped to "" sat just before the punctuation.
        s = Regex.Replace(s, @"\s+([,.;])", "$1");
        // Collapses runs of periods, such as an abbreviation dot followed by a sentence dot, into
        // one period. This step does not add a final period; ComposeFace adds it.
        s = Regex.Replace(s, @"\.{2,}", ".").Trim();
        // The result can be an empty string rather than null when every word maps to nothing, for
        // example the input "the".
        if (s.Length > 0)
        {
            s = char.ToUpperInvariant(s[0]) + s[1..];
        }

        return s;
    }

    /// <summary>
    /// Compose the end-user-visible description paragraph: a header sentence with the
    /// denomination, metal, authority, mint and period, followed by the obverse and the
    /// reverse with their legends and translated descriptions.
    /// </summary>
    public static string Compose(
        string? authorityEn, string? denomination, string? material, string? mint,
        int? dateFrom, int? dateTo,
        string? obvLegend, string? obvDesc, string? revLegend, string? revDesc)
    {
        // The header always starts with a non-empty denomination, so the buffer is never empty
        // when the period check below runs.
        var sb = new StringBuilder();
        var auth = Authority(authorityEn);
        // A missing denomination falls back to the generic French word for coin.
        var den = string.IsNullOrWhiteSpace(denomination) ? "Monnaie" : denomination;
        sb.Append(den);
        if (!string.IsNullOrWhiteSpace(material))
        {
            // The metal is lower-cased so that it reads mid-sentence, for example "Denier en
            // argent".
            sb.Append($" en {material.ToLowerInvariant()}");
        }

        if (!string.IsNullOrWhiteSpace(auth))
        {
            sb.Append($" de {auth}");
        }

        if (!string.IsNullOrWhiteSpace(mint))
        {
            // A mint name that starts with "Gaul", in any case, takes the preposition "en" (a
            // region). Every other mint takes "à" (a city).
            var gaulish = mint.StartsWith("Gaul", StringComparison.OrdinalIgnoreCase);
            sb.Append(gaulish ? ", frappé en " : ", frappé à ").Append(mint);
        }

        // For example, dates 117 and 138 give "entre 117 et 138 apr. J.-C.", so the header reads
        // "Denier en argent de Hadrien, frappé à Rome entre 117 et 138 apr. J.-C.".
        var period = FormatPeriod(dateFrom, dateTo);
        if (period is not null)
        {
            sb.Append(' ').Append(period);
        }

        // A header that ends with a date already ends with the dot of "J.-C.", so a second period
        // is added only when there is no period, for example "Denier de Néron, frappé à Rome".
        if (sb.Length > 0 && sb[^1] != '.')
        {
            sb.Append('.');
        }

        // A face with neither a legend nor a description is left out, along with its blank-line
        // separator.
        var obv = ComposeFace("Avers", obvLegend, obvDesc);
        if (obv is not null)
        {
            sb.Append("\n\n").Append(obv);
        }

        var rev = ComposeFace("Revers", revLegend, revDesc);
        if (rev is not null)
        {
            sb.Append("\n\n").Append(rev);
        }

        return sb.ToString();
    }

    /// <summary>"Avers : « LEG ». description." with the English description translated to French.</summary>
    private static string? ComposeFace(string label, string? legend, string? desc)
    {
        // The translation runs before the emptiness test, so a description that is only whitespace
        // counts as absent.
        var d = TranslateDescription(desc);
        var haveLegend = !string.IsNullOrWhiteSpace(legend);
        if (!haveLegend && d is null)
        {
            return null;
        }

        var sb = new StringBuilder(label).Append(" : ");
        if (haveLegend)
        {
            // The legend is placed between French guillemets with inner spaces, for example "Avers
            // : « DIVVS AVGVSTVS »".
            sb.Append('«').Append(' ').Append(legend!.Trim()).Append(" »");
        }

        if (d is not null)
        {
            if (haveLegend)
            {
                // The ". " separator is needed only when both a legend and a description are
                // present. A lone description follows the label directly.
                sb.Append(". ");
            }

            sb.Append(d);
        }

        // The buffer always holds at least the label, so reading the last character cannot fail. A
        // face that already ends with sentence punctuation gets no extra period.
        var last = sb[^1];
        if (last is not ('.' or '!' or '?'))
        {
            sb.Append('.');
        }

        return sb.ToString();
    }

    /// <summary>
    /// The result is null only when both years are missing. Negative years mean BCE, and zero is
    /// formatted as CE.
    /// </summary>
    private static string? FormatPeriod(int? from, int? to)
    {
        if (from is null && to is null)
        {
            return null;
        }

        // For example, from equal to to gives "en 64 apr. J.-C.". Different years give a range
        // whose end always carries its era.
        if (from is not null && to is not null)
        {
            if (from == to)
            {
                return $"en {FormatYear(from.Value)}";
            }

            // Across the era boundary the start year needs its own era suffix.
            var start = (from < 0) != (to < 0)
                ? FormatYear(from.Value)
                : (from < 0 ? -from.Value : from.Value).ToString();
            // The start year drops its sign and suffix when both ends share an era: -44 to -27
            // gives "entre 44 et 27 av. J.-C.". When the range crosses eras, -27 to 14 gives
            // "entre 27 av. J.-C. et 14 apr. J.-C.".
            return $"entre {start} et {FormatYear(to.Value)}";
        }

        // When only one year is known, the text reads as approximate, for example "vers 250 apr.
        // J.-C.".
        var single = from ?? to;
        return $"vers {FormatYear(single!.Value)}";
    }

    // Single source of truth for signed-year formatting: the BCE sign on negatives.
    internal static string FormatYear(int y) => y >= 0 ? $"{y} apr. J.-C." : $"{-y} av. J.-C.";
}
