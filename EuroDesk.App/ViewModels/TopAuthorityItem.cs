namespace EuroDesk.App.ViewModels;

/// <summary>Zeile im kompakten Ranking „Top Herkunft" der Startseite.</summary>
public record TopAuthorityItem(string Label, int Count, double BarPercent);
