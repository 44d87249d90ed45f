using System.Globalization;

namespace EuroDesk.App.ViewModels;

/// <summary>
/// Shared formatting for coin date fields and combined mint/date labels.
/// </summary>
public static class CoinFormat
{
    /// <summary>
    /// A fixed culture keeps year text the same whatever the machine's culture is.
    /// </summary>
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-FR");

    /// <summary>Formats one calendar year as a plain string.</summary>
    public static string Year(int year) => year.ToString(Fr);

    /// <summary>
    /// Range label: one year or <c>from – to</c>; empty when both bounds are null.
    /// </summary>
    public static string DateRange(int? from, int? to)
    {
        if (from is null && to is null)
        {
            return "";
        }

        if (from is not null && to is not null)
        {
            // Equal bounds collapse to one year, so (1999, 1999) gives "1999".
            return from == to ? Year(from.Value) : $"{Year(from.Value)} – {Year(to.Value)}";
        }

        // Exactly one bound is set here, so a half-open range shows just that year: (null, 2002)
        // gives "2002".
        return Year((from ?? to)!.Value);
    }

    /// <summary>
    /// Combined line for search/result labels: <c>Mint, Date</c> — omits a missing half; both empty → empty string.
    /// </summary>
    public static string MintAndDate(string? mint, int? from, int? to)
    {
        var dates = DateRange(from, to);
        if (!string.IsNullOrWhiteSpace(mint) && !string.IsNullOrWhiteSpace(dates))
        {
            return $"{mint}, {dates}";
        }

        // A whitespace-only mint counts as missing, so only the dates are returned, which may be
        // empty.
        return string.IsNullOrWhiteSpace(mint) ? dates : mint;
    }
}
