using System.Text.RegularExpressions;

namespace EuroDesk.Import.Numista;

/// <summary>How the content of a Numista entry may be reused by EuroDesk.</summary>
public record NumistaLicenseInfo(
    string LicenseName,
    string? LicenseUrl,
    bool CommercialUseAllowed,
    bool RequiresAttribution,
    bool IsFreelyReusable)
{
    /// <summary>No open licence: can only be linked to, never bundled or redistributed.</summary>
    public static readonly NumistaLicenseInfo Restricted = new(
        LicenseName: "Tous droits réservés",
        LicenseUrl: null,
        CommercialUseAllowed: false,
        RequiresAttribution: false,
        IsFreelyReusable: false);
}

/// <summary>
/// Numista licenses each item's data and images separately; we treat the whole entry
/// conservatively and only bundle it when the licence is explicitly permissive
/// (CC0 = public domain, or CC BY). Anything else stays a link-out.
/// </summary>
public static class NumistaLicense
{
    /// <summary>
    /// Classifie via la licence structurée renvoyée par l'API détail Numista
    /// (<c>issue.commons_license_type</c> + <c>issue.commons_license_url</c>).
    /// C'est la source de vérité : la catégorie même comptée dans <c>counts_types</c>
    /// peut être <c>0</c> alors que la fiche a bien une licence CC 3.0 légitime
    /// (« ressources utilisables avec attribution »).
    /// </summary>
    public static NumistaLicenseInfo ClassifyByName(string? licenseName, string? licenseUrl = null)
    {
        // No licence name means nothing proves reuse is allowed, so the entry stays link-out only.
        if (string.IsNullOrWhiteSpace(licenseName))
        {
            return NumistaLicenseInfo.Restricted;
        }

        // Lower-casing once lets every later Contains and regex test run case-sensitive on plain
        // lowercase text.
        var n = licenseName.ToLowerInvariant();

        // CC0 / domaine public : ni contrôle ni attribution.
        if (n.Contains("cc0") || n.Contains("public domain") || n.Contains("domaine public"))
        {
            return new NumistaLicenseInfo("Domaine public (CC0)",
                licenseUrl ?? "https://creativecommons.org/publicdomain/zero/1.0/", true, false, true);
        }

        // Clauses bloquantes : non-commerciale ou pas de dérivé (NC, ND).
        var hasNc = Regex.IsMatch(n, @"nc\b") || n.Contains("noncommercial") || n.Contains("non-commercial");
        var hasNd = Regex.IsMatch(n, @"nd\b") || n.Contains("noderiv");
        // NC or ND blocks bundling even when the name also says CC BY, so this test must run
        // before the CC BY check.
        if (hasNc || hasNd)
        {
            return NumistaLicenseInfo.Restricted;
        }

        // A share-alike clause only changes the label and default URL here; the entry is still
        // freely reusable.
        var saClause = Regex.IsMatch(n, @"sa\b") || n.Contains("share");
        var isCcBy = n.Contains("cc by") || n.Contains("cc-by") || n.Contains("ccby");
        if (isCcBy)
        {
            return new NumistaLicenseInfo(saClause ? "CC BY-SA" : "CC BY",
                licenseUrl ?? (saClause ? "https://creativecommons.org/licenses/by-sa/4.0/" : "https://creativecommons.org/licenses/by/4.0/"),
                true, true, true);
        }

        // Any name not recognised as CC0 or CC BY falls back to restricted.
        return NumistaLicenseInfo.Restricted;
    }

    /// <summary>
    /// Déduit la licence depuis la valeur du champ «&nbsp;Copyrights&nbsp;» de Numista.
    /// Méthode de repli quand on n'a que la chaîne d'affichage ; préférer <see cref="ClassifyByName"/>
    /// avec <c>commons_license_type</c> quand il est disponible.
    /// </summary>
    public static NumistaLicenseInfo Classify(string? copyright)
    {
        if (string.IsNullOrWhiteSpace(copyright))
        {
            return NumistaLicenseInfo.Restricted;
        }

        var c = copyright.ToLowerInvariant();

        // CC0 / domaine public : ni contrôle ni attribution exigés.
        if (c.Contains("cc0") || c.Contains("public domain") || c.Contains("domaine public"))
        {
            return new NumistaLicenseInfo("Domaine public (CC0)",
                "https://creativecommons.org/publicdomain/zero/1.0/", true, false, true);
        }

        // Clauses cherchées juste après « by » pour ne pas confondre « ND » (pas de dérivé,
        // licence interdite) avec un « nd » quelconque dans le nom d'un auteur.
        var hasSa = Regex.IsMatch(c, @"by[\s\-]?sa") || c.Contains("share");
        // Anchoring on "by" keeps an "nc" or "nd" inside an author's name from blocking the
        // licence.
        var hasNc = Regex.IsMatch(c, @"by[\s\-]?nc") || c.Contains("noncommercial") || c.Contains("non-commercial");
        var hasNd = Regex.IsMatch(c, @"by[\s\-]?nd") || c.Contains("noderiv");

        // Group 1 captures an optional version right after "cc by"; "CC-BY 3.0" gives "3.0", while
        // a bare "cc by" gets 4.0 below.
        var match = Regex.Match(c, @"cc[\s\-]?by(?:[\s\-]?(\d+(?:\.\d+)?))?");
        // Unlike ClassifyByName, a share-alike clause makes the entry restricted in this fallback
        // path.
        if (match.Success && !hasSa && !hasNc && !hasNd)
        {
            var ver = match.Groups[1].Success ? match.Groups[1].Value : "4.0";
            return new NumistaLicenseInfo($"CC BY {ver}", $"https://creativecommons.org/licenses/by/{ver}/", true, true, true);
        }

        return NumistaLicenseInfo.Restricted;
    }
}
