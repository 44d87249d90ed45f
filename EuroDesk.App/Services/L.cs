using DeskSuite.Localization;

namespace EuroDesk.App.Services;

/// <summary>Raccourci vers la table de chaînes de la langue courante.</summary>
public static class L
{
    public static string T(string key) => Localizer.Current[key];
}
