using System.Globalization;
using System.Text;

namespace EuroDesk.Import.Nomisma;

/// <summary>
/// Human-readable view of a Nomisma code URI: "…/mint/rome" → "Rome", "…/metal/av"
/// → "AV", "…/deity/jupiter" → "Jupiter". The slug is already English and near a proper
/// name for most corpora, so capitalising the words is the right degree of readability.
/// </summary>
public static class NomismaUri
{
    /// <summary>Last path segment of the URI, percent-naive (codes are plain ASCII slugs).</summary>
    public static string? Slug(string? uri)
    {
        if (string.IsNullOrWhiteSpace(uri))
        {
            return null;
        }

        // A trailing slash is trimmed first so ".../mint/rome/" still yields "rome" rather than an
        // empty slug.
        var s = uri.TrimEnd('/');
        var i = s.LastIndexOf('/');
        // A URI with no slash at all is returned whole as its own slug.
        return i < 0 || i == s.Length - 1 ? s : s[(i + 1)..];
    }

    /// <summary>Readable label for a Nomisma code URI, or null if none.</summary>
    public static string? Label(string? uri)
    {
        var slug = Slug(uri);
        if (string.IsNullOrWhiteSpace(slug))
        {
            return null;
        }

        // Underscores and hyphens both separate words; runs of separators produce no empty words,
        // so each word passed to FormatWord has at least one character.
        var words = slug.Split(new[] { '_', '-' }, StringSplitOptions.RemoveEmptyEntries);
        var sb = new StringBuilder();
        for (var i = 0; i < words.Length; i++)
        {
            if (i > 0)
            {
                sb.Append(' ');
            }

            sb.Append(FormatWord(words[i]));
        }

        return sb.ToString();
    }

    private static string FormatWord(string w)
    {
        // Keep short all-Roman-numeral / metal codes in their classical upper form.
        if (w.Length <= 4 && (IsRomanNumeral(w) || IsMetalCode(w)))
        {
            return w.ToUpperInvariant();
        }

        // Only the first letter is raised; the rest of the slug keeps its case.
        return char.ToUpper(w[0], CultureInfo.InvariantCulture) + w[1..];
    }

    private static bool IsMetalCode(string w)
    {
        var x = w.ToLowerInvariant();
        // Besides the listed codes, any "ae"-prefixed code of three letters or fewer counts, e.g.
        // "ae2" becomes "AE2".
        return x is "ae" or "ar" or "av" or "el" or "bi" || (x.StartsWith("ae") && x.Length <= 3);
    }

    private static bool IsRomanNumeral(string w)
    {
        var x = w.ToLowerInvariant();
        foreach (var ch in x)
        {
            if (ch is not ('c' or 'd' or 'i' or 'l' or 'm' or 'v' or 'x'))
            {
                return false;
            }
        }

        // An empty word is never taken as a Roman numeral.
        return w.Length > 0;
    }
}
