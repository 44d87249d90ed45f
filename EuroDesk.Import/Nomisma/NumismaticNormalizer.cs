/*
 * Maps Nomisma material and denomination codes, and their English names, to French labels through
 * case-insensitive lookups, handing unmatched input back unchanged.
 */
namespace EuroDesk.Import.Nomisma;

/// <summary>Normalise les valeurs contrôlées Nomisma vers des libellés français.</summary>
public static class NumismaticNormalizer
{
    /// <summary>
    /// Short codes and English words share one table, so "AR", "ar" and "Silver" all give "Argent".
    /// </summary>
    private static readonly Dictionary<string, string> Materials = new(StringComparer.OrdinalIgnoreCase)
    {
        ["ar"] = "Argent", ["av"] = "Or", ["ae"] = "Bronze", ["aes"] = "Bronze", ["el"] = "Électrum",
        ["bi"] = "Billon", ["pb"] = "Plomb", ["or"] = "Orichalque", ["cu"] = "Cuivre",
        ["silver"] = "Argent", ["gold"] = "Or", ["bronze"] = "Bronze", ["copper"] = "Cuivre",
        ["lead"] = "Plomb", ["billon"] = "Billon", ["electrum"] = "Électrum", ["potin"] = "Potin", ["tin"] = "Étain",
    };

    /// <summary>
    /// Keys may contain spaces, as "quarter stater" shows; "unit" is mapped to "Bronze".
    /// </summary>
    private static readonly Dictionary<string, string> Denominations = new(StringComparer.OrdinalIgnoreCase)
    {
        ["denarius"] = "Denier", ["aureus"] = "Aureus", ["sestertius"] = "Sesterce",
        ["dupondius"] = "Dupondius", ["as"] = "As", ["antoninianus"] = "Antoninien",
        ["quinarius"] = "Quinaire", ["semis"] = "Semis", ["quadrans"] = "Quadrans",
        ["solidus"] = "Solidus", ["follis"] = "Follis", ["nummus"] = "Nummus",
        ["siliqua"] = "Silique", ["miliarense"] = "Miliarensis",
        ["tremissis"] = "Trémissis", ["stater"] = "Statère", ["quarter stater"] = "Quart de statère",
        ["drachm"] = "Drachme", ["drachma"] = "Drachme", ["hemidrachm"] = "Hémidrachme",
        ["tetradrachm"] = "Tétradrachme", ["obol"] = "Obole", ["unit"] = "Bronze",
    };

    /// <summary>
    /// Blank input comes back as is. Lookup uses the trimmed value, but a miss returns the raw,
    /// untrimmed string, so " ar " gives "Argent" while " xyz " stays " xyz ".
    /// </summary>
    public static string Material(string raw) =>
        string.IsNullOrWhiteSpace(raw) ? raw : (Materials.TryGetValue(raw.Trim(), out var fr) ? fr : raw);

    public static string Denomination(string raw) =>
        string.IsNullOrWhiteSpace(raw) ? raw : (Denominations.TryGetValue(raw.Trim(), out var fr) ? fr : raw);
}
