namespace EuroDesk.Core.Dashboard;

/// <summary>Statistiques du tableau de bord.</summary>
public record DashboardStats
{
    /// <summary>Nombre total de pièces de la collection locale.</summary>
    public int CollectionCount { get; init; }
    /// <summary>Valeur estimée totale de la collection locale.</summary>
    public decimal EstimatedValueTotal { get; init; }
    /// <summary>Nombre d'autorités émettrices distinctes.</summary>
    public int AuthorityCount { get; init; }
    /// <summary>Nombre d'ateliers distincts.</summary>
    public int MintCount { get; init; }
    /// <summary>
    /// Bornes de période couvertes par le matériel numismatique.
    /// Restent NULL si aucune date n'est connue.
    /// </summary>
    public int? PeriodFrom { get; init; }
    /// <summary>
    /// Both bounds stay null when no date is known, so consumers must check for null before
    /// building a period range.
    /// </summary>
    public int? PeriodTo { get; init; }
    /// <summary>Pourcentage du catalogue représenté par la collection.</summary>
    public double CataloguePercent { get; init; }
    /// <summary>Nombre de types de 2 euros commémoratifs.</summary>
    public int Commemorative2EuroCount { get; init; }
    /// <summary>Nombre de types du catalogue.</summary>
    public int CatalogueTypeCount { get; init; }
    /// <summary>Distribution des pièces du catalogue par tranche de dates de frappe.</summary>
    public IReadOnlyList<PeriodSlice> PeriodDistribution { get; init; } = Array.Empty<PeriodSlice>();
    /// <summary>Autorités les plus représentées, triées décroissant par nombre de pièces.</summary>
    public IReadOnlyList<LabeledCount> TopAuthorities { get; init; } = Array.Empty<LabeledCount>();
    /// <summary>Distribution des pièces de la collection locale par tranche de dates de frappe.</summary>
    public IReadOnlyList<PeriodSlice> PeriodDistributionCollection { get; init; } = Array.Empty<PeriodSlice>();
    /// <summary>Autorités les plus représentées dans la collection locale.</summary>
    public IReadOnlyList<LabeledCount> TopAuthoritiesCollection { get; init; } = Array.Empty<LabeledCount>();
    /// <summary>Dernières pièces ajoutées à la collection locale.</summary>
    public IReadOnlyList<RecentAcquisition> RecentAcquisitions { get; init; } = Array.Empty<RecentAcquisition>();
    /// <summary>Vrai si Featured est un repli sur le catalogue entier.</summary>
    public bool BasedOnCatalogue { get; init; }
    /// <summary>
    /// Null when there is no featured coin to show.
    /// </summary>
    public FeaturedCoin? Featured { get; init; }
}
