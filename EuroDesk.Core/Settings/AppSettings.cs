namespace EuroDesk.Core.Settings;

/// <summary>
/// Reglages persistes de l'application : fournisseur de vision et cles API.
/// </summary>
public class AppSettings
{
    /// <summary>Fournisseur de vision actif.</summary>
    public VisionProvider VisionProvider { get; set; }

    /// <summary>Modele Claude utilise pour la requete.</summary>
    public string ClaudeModel { get; set; } = "claude-haiku-4-5";

    /// <summary>Cle API Claude.</summary>
    public string? AnthropicApiKey { get; set; }

    /// <summary>Modele OpenAI utilise pour la requete.</summary>
    public string OpenAiModel { get; set; } = "gpt-4o";

    /// <summary>Cle API OpenAI.</summary>
    public string? OpenAiApiKey { get; set; }

    /// <summary>Le texte de licence sur les images de la base a deja ete affiche une fois.</summary>
    public bool LicenseWelcomeShown { get; set; }

    /// <summary>Langue d'affichage : "fr" (français) ou "en" (anglais).</summary>
    public string Language { get; set; } = "fr";

    /// <summary>L'utilisateur a deja choisi sa langue (la fenêtre de choix ne réapparaît plus).</summary>
    public bool LanguageChosen { get; set; }

    /// <summary>La bande des taux de change est masquée.</summary>
    public bool TickerHidden { get; set; }
}
