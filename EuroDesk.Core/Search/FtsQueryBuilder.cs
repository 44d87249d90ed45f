using System;
using System.Text;

namespace EuroDesk.Core.Search;

/// <summary>
/// Transforme le texte saisi par l'utilisateur en une requete FTS5.
/// La syntaxe brute FTS5 n'est jamais exposee a l'interface.
/// </summary>
public static class FtsQueryBuilder
{
    /// <summary>
    /// Construit une requete MATCH a partir de la saisie libre.
    ///
    /// Regles :
    /// - chaque terme est entoure de guillemets (fail-safe : jamais d'erreur de
    ///   syntaxe FTS5 a la frappe) ;
    /// - chaque terme prefixe : "mot"* ;
    /// - chaine vide ou sans caractere exploitable : retour de null (l'appelant
    ///   ne lance alors pas la requete MATCH).
    /// </summary>
    public static string? Build(string? input)
    {
        if (string.IsNullOrWhiteSpace(input)) return null;

        // A double quote is a separator, so the quote doubling below never finds one to escape.
        string[] tokens = input.Split(
            new char[] { ' ', '\t', '\n', '\r', ',', ';', '.', ':', '/', '\\',
                         '(', ')', '[', ']', '"', '\'' },
            StringSplitOptions.RemoveEmptyEntries);

        var sb = new StringBuilder();
        foreach (var raw in tokens)
        {
            var token = raw.Trim();
            // Trim also strips whitespace missing from the separator list, such as a non-breaking
            // space, which can leave a token empty.
            if (token.Length == 0) continue;

            if (sb.Length > 0) sb.Append(' ');
            // For example, "euro, 2" becomes "euro"* "2"*, with terms joined by spaces.
            sb.Append('"').Append(token.Replace("\"", "\"\"")).Append("\"*");
        }

        // Input made only of separators, such as "();", yields null.
        return sb.Length > 0 ? sb.ToString() : null;
    }
}
