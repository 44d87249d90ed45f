/*
 * Immutable records carry dashboard data: labeled counts, period slices with percent and color,
 * recent acquisitions and a featured coin, with RecentAcquisition deriving its display text from
 * raw fields.
 */
using System;

namespace EuroDesk.Core.Dashboard;

public record LabeledCount(string Label, int Count);

public record PeriodSlice(string Label, int Count, double Percent, string ColorHex);

public record RecentAcquisition(
    Guid CollectionCoinId,
    string Authority,
    string Denomination,
    string Mint,
    int? DateFrom,
    int? DateTo,
    DateTime AddedAt,
    string ThumbnailPath,
    DateTime? PurchaseDate = null)
{
    /// <summary>
    /// Returns Authority unchanged, so both names always show the same value.
    /// </summary>
    public string IssuingCountry => Authority;

    public string YearText => FormatYear(DateFrom, DateTo);
    public bool HasYear => !string.IsNullOrEmpty(YearText);
    public bool HasMint => !string.IsNullOrWhiteSpace(Mint);

    /// <summary>
    /// Empty when no purchase date is set; otherwise the date is formatted as two-digit day and
    /// month, then a four-digit year.
    /// </summary>
    public string PurchaseText => PurchaseDate is { } d
        ? $"Acheté le {d:dd/MM/yyyy}"
        : "";

    /// <summary>
    /// Both years null gives "", which makes HasYear false. 1999 and 2001 give "1999 – 2001", equal
    /// years give "1999", and a single known year is shown alone.
    /// </summary>
    private static string FormatYear(int? from, int? to)
    {
        if (from is null && to is null) return "";
        if (from is not null && to is not null)
            return from == to ? from.Value.ToString() : $"{from} – {to}";
        return (from ?? to)!.Value.ToString();
    }
}

public record FeaturedCoin(
    Guid Id,
    string Title,
    string Subtitle,
    string Authority,
    string Mint,
    string DateText,
    string Material,
    string Reference,
    string ObverseLegend,
    string ReverseLegend,
    string ObverseDescription,
    string ObverseImagePath,
    string ReverseImagePath,
    string TypeFormat = null,
    string WeightText = null,
    string DiameterText = null,
    string AxisText = null,
    string EdgeText = null)
{
    public string IssuingCountry => Authority;
}
