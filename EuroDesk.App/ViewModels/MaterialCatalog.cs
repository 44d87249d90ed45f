namespace EuroDesk.App.ViewModels;

/// <summary>Les compositions que CatalogTerms sait traduire, pour les listes de saisie.</summary>
public static class MaterialCatalog
{
    public static readonly string[] All =
    [
        "Acier cuivré", "Or nordique", "Cupronickel", "Maillechort", "Bimétallique",
        "Bimétallique : centre maillechort, couronne cupronickel",
        "Bimétallique : centre cupronickel, couronne maillechort", "Argent", "Or",
    ];
}
