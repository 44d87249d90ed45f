using DeskSuite.Localization;

namespace EuroDesk.App.Localization;

/// <summary>Les tables de chaînes, français et anglais, remises à la bibliothèque de localisation.</summary>
public static class Strings
{
    public static void Register()
    {
        Localizer.Load("fr", French);
        Localizer.Load("en", English);
    }

    public static readonly Dictionary<string, string> French = new()
    {
    };

    public static readonly Dictionary<string, string> English = new()
    {
    };
}
