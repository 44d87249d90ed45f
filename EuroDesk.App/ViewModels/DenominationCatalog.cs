/*
 * Supplies display labels for euro denominations, either computed from a cent amount or taken from
 * fixed lists.
 */
namespace EuroDesk.App.ViewModels;

/// <summary>Anzeigenamen der Euro-Nominale, wahlweise mit Centwert.</summary>
public static class DenominationCatalog
{
    /// <summary>
    /// From 100 up, cents are shown as euros with a comma and two-digit cents: 205 gives "2,05 €"
    /// and 200 gives "2 €"; below 100, only 1 takes the singular.
    /// </summary>
    public static string LabelForCents(int cents) =>
        cents >= 100
            ? (cents % 100 == 0 ? $"{cents / 100} €" : $"{cents / 100},{cents % 100:00} €")
            : (cents == 1 ? "1 cent" : $"{cents} cents");

    public static readonly string[] All =
    [
        "1 cent", "2 cents", "5 cents", "10 cents", "20 cents", "50 cents", "1 €", "2 €",
    ];

    public static readonly (string Label, int Cents)[] WithCents =
    [
        ("1 cent", 1),
        ("2 cents", 2),
        ("5 cents", 5),
        ("10 cents", 10),
        ("20 cents", 20),
        ("50 cents", 50),
        ("1 €", 100),
        ("2 €", 200),
    ];
}
