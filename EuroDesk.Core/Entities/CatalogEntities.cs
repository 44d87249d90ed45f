using System.ComponentModel.DataAnnotations.Schema;

namespace EuroDesk.Core.Entities;

public class CoinType
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string ExternalId { get; set; } = null!; // e.g., "Q123" or FU reference
    public string SourceName { get; set; } = null!; // Wikidata, NGC, FU
    public string SourceUrl { get; set; } = null!;

    // Geography and authority
    [NotMapped] public string IssuingCountry { get => Authority!; set => Authority = value; }
    public string? Authority { get; set; }
    public string? Ruler { get; set; }
    public string? Tribe { get; set; }
    public CoinCulture Culture { get; set; }

    // Denomination/value
    public int? DenominationCents { get; set; }
    public string? Denomination { get; set; }

    // Program/set/theme
    [NotMapped] public string? SeriesName { get => Region; set => Region = value; }
    public string? Region { get; set; }
    [NotMapped] public string? SeriesNameEn { get => RegionEn; set => RegionEn = value; }
    public string? RegionEn { get; set; }
    public string? Theme { get; set; }
    public string? ThemeEn { get; set; }

    // Localized description fields. Display depends on UI language.
    public string? EdgeInscription { get; set; }
    public string? EdgeInscriptionEn { get; set; }
    public string? ObverseDescription { get; set; }
    public string? ObverseDescriptionEn { get; set; }
    public string? ReverseDescription { get; set; }
    public string? ReverseDescriptionEn { get; set; }
    public string? ObverseLegend { get; set; }
    public string? ReverseLegend { get; set; }
    public string? OriginalDescription { get; set; }
    public string? FrenchDisplayDescription { get; set; }
    public string? EnglishDisplayDescription { get; set; }

    // Minting data and totals
    [NotMapped] public string? MintMark { get => Mint; set => Mint = value; }
    public string? Mint { get; set; }
    [NotMapped] public int? FirstYear { get => DateFrom; set => DateFrom = value; }
    public int? DateFrom { get; set; }
    public int? DateTo { get; set; }
    [NotMapped] public string? Composition { get => Material; set => Material = value; }
    public string? Material { get; set; } // CuNi, Cu, AR, BI, etc.
    // Diamètre/Poids/Axe au niveau TYPE.
    [NotMapped] public decimal? Diameter { get => DiameterMm; set => DiameterMm = value; }
    [NotMapped] public decimal? Weight { get => WeightGrams; set => WeightGrams = value; }
    public decimal? WeightGrams { get; set; }
    public decimal? DiameterMm { get; set; }
    public int? AxisHours { get; set; }
    public string? TypeFormat { get; set; }   // ex "Ronde", "Flan spécial"
    public string? Designer { get; set; }

    // References by catalog system
    public string? ReferencePrimary { get; set; }  // Original primary reference (e.g. "Hendin 1234")
    /// <summary>
    /// Alias over RicReference; a value assigned here is stored in that column, so the two names
    /// always share one value.
    /// </summary>
    [NotMapped] public string? KmNumber { get => RicReference; set => RicReference = value; }
    public string? RicReference { get; set; } // e.g. KM#Y-12 ; RIC#123 ; Crawford#48/2b ; Cohen#2
    /// <summary>
    /// Alias over CrawfordReference; writing either name changes the same stored value.
    /// </summary>
    [NotMapped] public string? NumistaNumber { get => CrawfordReference; set => CrawfordReference = value; }
    public string? CrawfordReference { get; set; }

    // Nomisma resolution
    public string? NomismaAuthorityUri { get; set; } // e.g. http://nomisma.org/id/ptolemaic
    public string? NomismaMintUri { get; set; } // e.g. http://nomisma.org/id/alexandria
    public string? NomismaDenominationUri { get; set; } // e.g. http://nomisma.org/id/drachm

    // User notes
    public string? Notes { get; set; }

    // Wanted-coin tracking (Catalogue → Wanted). Set manually by the user per catalogue entry.
    public bool IsWanted { get; set; }
    public string? WantedNotes { get; set; }
    /// <summary>Prix cible d'achat. NULL = non renseigné (saisi par l'utilisateur).</summary>
    public decimal? TargetPrice { get; set; }
    /// <summary>Priorité de chasse de cette pièce (1 = haute). NULL = non priorisée (saisi par l'utilisateur).</summary>
    public int? WantedPriority { get; set; }

    // Source refresh tracking. NULL for sources without such metadata.
    public DateTime? SourceUpdatedAt { get; set; }

    /// <summary>
    /// Defaults to UTC at construction; a value loaded from storage replaces it.
    /// </summary>
    public DateTime ImportedAt { get; set; } = DateTime.UtcNow;

    public List<CoinReference> References { get; set; } = new();
    public List<ExternalIdentifier> ExternalIdentifiers { get; set; } = new();
    public List<ImageAsset> Images { get; set; } = new();
    public List<CoinVariant> Variants { get; set; } = new();
    public List<CollectionCoin> Coins { get; set; } = new();

    /// <summary>
    /// Kind is stored as a simple discriminator.
    /// </summary>
    public CoinKind Kind { get; set; } = CoinKind.Circulation;

    // Localized helpers.
    // UI sets the provider; entity reads it via IsEnglishProvider delegate to avoid Core->UI dependency.
    // Falls back to French if translation missing.
    public static Func<bool>? IsEnglishProvider { get; set; }
    /// <summary>
    /// Reads the provider on every access, so switching UI language takes effect on the next
    /// property read without reloading entities. With no provider set, French is used.
    /// </summary>
    private static bool UseEnglish => IsEnglishProvider?.Invoke() ?? false;

    /// <summary>
    /// English is returned only when English is active and the English text is not null, empty or
    /// whitespace; otherwise the French value is returned, which may itself be null.
    /// </summary>
    private static string? Localized(string? en, string? fr) => (UseEnglish && !string.IsNullOrWhiteSpace(en)) ? en : fr;

    [NotMapped] public string? ThemeLocalized => Localized(ThemeEn, Theme);
    /// <summary>
    /// Not routed through Localized: the country text comes from CatalogTerms, keyed on the stored
    /// Authority value rather than a separate English column.
    /// </summary>
    [NotMapped] public string? IssuingCountryLocalized => CatalogTerms.Country(Authority);
    [NotMapped] public string? CompositionLocalized => CatalogTerms.Composition(Material);
    // Le pays est expose separement via IssuingCountryLocalized (Authority), pas dans la serie.
    [NotMapped] public string? SeriesNameLocalized => Localized(RegionEn, Region);
    [NotMapped] public string? EdgeInscriptionLocalized => Localized(EdgeInscriptionEn, EdgeInscription);
    [NotMapped] public string? ObverseDescriptionLocalized => Localized(ObverseDescriptionEn, ObverseDescription);
    [NotMapped] public string? ReverseDescriptionLocalized => Localized(ReverseDescriptionEn, ReverseDescription);
    [NotMapped] public string? DisplayDescriptionLocalized => Localized(EnglishDisplayDescription, FrenchDisplayDescription);
}

public class CoinVariant
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CoinTypeId { get; set; }
    public CoinType CoinType { get; set; } = null!;

    public int? Year { get; set; }
    public string? MintMark { get; set; }
    public long? Mintage { get; set; }
    public string? Notes { get; set; }
}

public class CollectionCoin
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string InventoryNumber { get; set; } = string.Empty;
    /// <summary>
    /// Nullable link to the catalogue: when it is null, the custom type fields below describe the
    /// coin instead.
    /// </summary>
    public Guid? CoinTypeId { get; set; }
    public CoinType? CoinType { get; set; }
    /// <summary>
    /// Only the identifier is held; there is no navigation property to the variant.
    /// </summary>
    public Guid? CoinVariantId { get; set; }

    public CoinStatus Status { get; set; }

    // Specific-coin overrides (null = inherit from type where applicable)
    public decimal? WeightGrams { get; set; }
    public decimal? DiameterMm { get; set; }
    public int? AxisHours { get; set; }

    // Condition
    [NotMapped] public string? ConditionGrade { get => Grade; set => Grade = value; }
    public string? Grade { get; set; }
    public string? Surface { get; set; } // FDC, Prf, MS, etc.
    public string? Patina { get; set; }

    // Custom type fields (only used when not found in catalog)
    [NotMapped] public string? IssuingCountry { get => Authority; set => Authority = value; }
    public string? Authority { get; set; }
    public string? Denomination { get; set; }
    public string? Material { get; set; }
    public string? DateText { get; set; }
    /// <summary>
    /// Year of issue for this coin. Optional.
    /// </summary>
    public int? Year { get; set; }
    public string? Description { get; set; }

    // User-assigned purchase data
    public decimal? PurchasePrice { get; set; }
    public string? PurchaseCurrency { get; set; }
    public DateTime? PurchaseDate { get; set; }

    // Estimated value
    public decimal? EstimatedValue { get; set; }
    public string? EstimatedCurrency { get; set; }
    public DateTime? EstimatedAt { get; set; }

    // Legacy provenance fields retained for migration/display fallback
    public string? Seller { get; set; }
    public string? AuctionHouse { get; set; }
    public string? AuctionName { get; set; }
    public string? LotNumber { get; set; }

    // Physical organization (tray)
    public Guid? TrayId { get; set; }
    public Tray? Tray { get; set; }
    /// <summary>
    /// Slot index within the tray, from 1 up to Rows times Columns; a 5x5 tray gives slots 1 to 25.
    /// </summary>
    public int? TrayPosition { get; set; } // 1..(Rows*Columns)

    // Display flags
    public bool IsFavorite { get; set; }
    public bool IsForSale { get; set; }

    // Alloy override (null = inherit from type)
    public string? PresumedMetal { get; set; }
    public string? ReadableLegend { get; set; }
    public string? Notes { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Starts equal to CreatedAt only by both defaulting to the UTC time at construction; nothing
    /// here updates it on later changes.
    /// </summary>
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    public List<ImageAsset> Images { get; set; } = new();
    public List<ProvenanceEvent> ProvenanceEvents { get; set; } = new();
    public List<ValuationEntry> Valuations { get; set; } = new();
}

public class ExternalIdentifier
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CoinTypeId { get; set; }
    public CoinType CoinType { get; set; } = null!;
    public string Scheme { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}

public class ImageAsset
{
    public Guid Id { get; set; } = Guid.NewGuid();
    /// <summary>
    /// Both owner keys are nullable, so an image can belong to a catalogue type, to an owned coin,
    /// or to both.
    /// </summary>
    public Guid? CoinTypeId { get; set; }
    public CoinType? CoinType { get; set; }
    public Guid? CollectionCoinId { get; set; }
    public CollectionCoin? CollectionCoin { get; set; }

    public ImageSide Side { get; set; }
    public string LocalPath { get; set; } = string.Empty;
    public string? Source { get; set; }
    public string? SourceUrl { get; set; }
    public string? Creator { get; set; }
    public string? CreditLine { get; set; }
    public string? LicenseName { get; set; }
    public string? LicenseUrl { get; set; }
    public bool CommercialUseAllowed { get; set; }
    public bool RequiresAttribution { get; set; }
    public string? ThumbnailPath { get; set; }
    public string? Sha256 { get; set; }
    public bool IsUserOwned { get; set; }
    public DateTime RetrievedAt { get; set; } = DateTime.UtcNow;
}

public class ProvenanceEvent
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CollectionCoinId { get; set; }
    public CollectionCoin CollectionCoin { get; set; } = null!;

    public ProvenanceEventType EventType { get; set; }
    public string? Seller { get; set; }
    public string? AuctionHouse { get; set; }
    public string? Collection { get; set; }
    public string? LotNumber { get; set; }
    public DateTime? Date { get; set; }
    public string? Url { get; set; }
    public decimal? Price { get; set; }
    public string? Currency { get; set; }
    public string? DocumentPath { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Position of the event within the coin's provenance history.
    /// </summary>
    public int Order { get; set; }
}

// A read-only capture of an external dataset's provenance for a single item (or batch).
public class SourceRecord
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Provider { get; set; } = string.Empty;
    public string ExternalId { get; set; } = string.Empty; // dataset's own row id
    public string RecordUrl { get; set; } = string.Empty; // canonical link back to the source
    public string License { get; set; } = string.Empty; // CC-BY-NC, CC-BY-SA, Copyright, Public Domain
    public string? LicenseUrl { get; set; }
    public string RawPayloadPath { get; set; } = string.Empty; // Path to the raw JSON payload
    public string PayloadSha256 { get; set; } = string.Empty; // Hash of the raw payload for reproducibility
    public DateTime RetrievedAt { get; set; } = DateTime.UtcNow;
}

public class UserWishlist
{
    public Guid Id { get; set; } = Guid.NewGuid();
    /// <summary>
    /// Only the key is held, with no navigation property to CoinType. Its TargetPrice and Priority
    /// are stored separately from the wanted fields on CoinType.
    /// </summary>
    public Guid CoinTypeId { get; set; }
    public string? Notes { get; set; }
    /// <summary>Prix cible d'achat. NULL = non renseigné (saisi par l'utilisateur). Distinct de CoinType.TargetPrice.</summary>
    public decimal? TargetPrice { get; set; }
    /// <summary>Priorité de chasse (1 = haute). NULL = non priorisée (saisi par l'utilisateur).</summary>
    public int? Priority { get; set; }
    public DateTime AddedAt { get; set; } = DateTime.UtcNow;
}

public class Tray
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Rows and Columns together bound TrayPosition; changing either changes the highest slot
    /// number available.
    /// </summary>
    public int Rows { get; set; } = 5;     // default 5x5=25 slots
    public int Columns { get; set; } = 5;
    public string? PhysicalLocation { get; set; } // A2, Shelf 3
    public string? ColorStyle { get; set; } // #RRGGBB or preset name key
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public List<CollectionCoin> Coins { get; set; } = new();
}

public class ValuationEntry
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CollectionCoinId { get; set; }
    public CollectionCoin CollectionCoin { get; set; } = null!;

    public decimal Amount { get; set; }
    /// <summary>
    /// Defaults to EUR when no currency is given; Amount is stored in this currency with no
    /// conversion.
    /// </summary>
    public string Currency { get; set; } = "EUR";
    public string Source { get; set; } = string.Empty; // Heritage Live, eBay, manual, mock
    public string? SourceUrl { get; set; }
    public DateTime ValuationDate { get; set; } = DateTime.UtcNow;
    public string? GradeAtValuation { get; set; }
    public string? Notes { get; set; }
}

public class CoinReference
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CoinTypeId { get; set; }
    public CoinType CoinType { get; set; } = null!;
    public string Catalogue { get; set; } = string.Empty; // KM, Numista
    public string Reference { get; set; } = string.Empty;
}

/// <summary>
/// The user's editorial layer over one catalogue type: a null field means "as in the catalogue".
/// </summary>
public class CatalogTypeOverride
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CoinTypeId { get; set; }
    public string? Authority { get; set; }
    public string? Tribe { get; set; }
    public string? Denomination { get; set; }
    public string? Material { get; set; }
    public string? Mint { get; set; }
    public string? Region { get; set; }
    public string? TypeFormat { get; set; }
    public decimal? WeightGrams { get; set; }
    public decimal? DiameterMm { get; set; }
    public int? AxisHours { get; set; }
    public int? DateFrom { get; set; }
    public int? DateTo { get; set; }
    public string? ObverseLegend { get; set; }
    public string? ObverseDescription { get; set; }
    public string? ReverseLegend { get; set; }
    public string? ReverseDescription { get; set; }
    public string? FrenchDisplayDescription { get; set; }
    public string? ReferencePrimary { get; set; }
    public string? RicReference { get; set; }
    public string? CrawfordReference { get; set; }
    public string? Notes { get; set; }
    public string? ObverseImagePath { get; set; }
    public string? ObverseImageSha256 { get; set; }
    public string? ReverseImagePath { get; set; }
    public string? ReverseImageSha256 { get; set; }
    public bool ObverseImageCleared { get; set; }
    public bool ReverseImageCleared { get; set; }
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}
