/*
 * Drives the page for adding or editing one collection coin. The constructor starts LoadAsync,
 * which either loads an existing coin or prefills a new one from a catalogue type, then fills
 * empty photo slots with the type's reference images. Form values stay as text until Save parses
 * them into a new CollectionCoin. Save then either adds the coin with its picked photos and
 * provenance, or updates it and replaces the picked photos and provenance through separate calls.
 * The crop panel commands share _cropTarget and CropImagePath and end in SetFace, and Save, Cancel
 * and a completed Delete return to the collection page.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EuroDesk.App.Services;
using EuroDesk.Core;
using EuroDesk.Core.Catalogue;
using EuroDesk.Core.Collection;
using EuroDesk.Core.Entities;
using EuroDesk.Core.Images;
using EuroDesk.Core.Pdf;
using Microsoft.Extensions.DependencyInjection;

namespace EuroDesk.App.ViewModels;

/// <summary>
/// ViewModel de l'écran « Ma pièce » dédié à une pièce de la collection — ajout (depuis un
/// type du catalogue ou identification) ou modification. Le type de référence est figé : la fiche
/// emprunte ses métadonnées et ses images de référence comme solutions de repli.
/// </summary>
public partial class CollectionCoinEditViewModel : ViewModelBase
{
    private readonly ICollectionService _collection;
    private readonly ICatalogueService _catalogue;
    private readonly IImageStorage _imageStorage;
    private readonly ICoinPdfGenerator _pdf;
    private readonly DialogService _dialog;
    private readonly NavigationService _navigation;
    private readonly NotificationService _notifications;
    private readonly IServiceProvider _sp;

    /// <summary>
    /// Null while the coin has never been stored, which selects the add path in LoadAsync, Save,
    /// Delete and ExportPdf; Save fills it with the id returned by AddAsync.
    /// </summary>
    private Guid? _coinId;
    /// <summary>
    /// In edit mode, PopulateFromCoin overwrites the constructor's value with the stored coin's
    /// CoinTypeId.
    /// </summary>
    private Guid? _coinTypeId;
    /// <summary>
    /// Set only when a photo comes from the picker, the crop panel or an identification, so Save
    /// stores only such photos; photos loaded from an existing coin leave these flags false and are
    /// not stored again.
    /// </summary>
    private bool _obversePicked;
    private bool _reversePicked;
    /// <summary>
    /// Paths of the type's reference images, kept apart from the displayed paths so
    /// ApplyReferencePreview can offer them only when no user photo exists.
    /// </summary>
    private string? _obverseRefPath;
    private string? _reverseRefPath;
    private readonly string? _initialObversePhotoPath;

    [ObservableProperty] private bool _isEdit;
    /// <summary>
    /// Starts as the add title; LoadAsync switches it to the edit title once an id is known.
    /// </summary>
    [ObservableProperty] private string _pageTitle = L.T("CceAddCoinTitle");

    // En-tête informatif — le type est connu, le reste est saisissable
    [ObservableProperty] private string _typeTitle = L.T("CceCoinToIdentify");
    [ObservableProperty] private string _typeSubtitle = "";
    [ObservableProperty] private string _authority = "";
    [ObservableProperty] private string _denomination = "";
    [ObservableProperty] private string _material = "";
    [ObservableProperty] private string _dateText = "";
    [ObservableProperty] private string _description = "";
    /// <summary>
    /// Choice lists for the form; the text properties still accept values outside them.
    /// </summary>
    public string[] Materials { get; } = MaterialCatalog.All;
    public string[] Denominations { get; } = DenominationCatalog.All;

    // Fiche
    [ObservableProperty] private string _inventoryNumber = "";
    [ObservableProperty] private string _weightText = "";
    [ObservableProperty] private string _diameterText = "";
    [ObservableProperty] private string _axisText = "";
    [ObservableProperty] private string _grade = "";

    // Provenance & valeurs
    [ObservableProperty] private string _purchasePriceText = "";
    [ObservableProperty] private string _purchaseCurrency = "EUR";
    [ObservableProperty] private string _estimatedValueText = "";
    [ObservableProperty] private string _seller = "";
    [ObservableProperty] private string _notes = "";
    [ObservableProperty] private bool _isFavorite;

    // Possession
    [ObservableProperty] private bool _isOwned = true;
    [ObservableProperty] private bool _isForSale;

    // Historique de provenance
    public ObservableCollection<ProvenanceEvent> ProvenanceEvents { get; } = new();

    [ObservableProperty] private string _newProvenanceHouse = "";
    [ObservableProperty] private string _newProvenanceCollection = "";
    [ObservableProperty] private string _newProvenanceSeller = "";
    [ObservableProperty] private string _newProvenanceLot = "";
    [ObservableProperty] private string _newProvenanceYear = "";

    [ObservableProperty] private DateTimeOffset? _purchaseDate;

    // Photos de la pièce — retenue par l'utilisateur, sinon image de référence
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasObverseUserPhoto))]
    private string? _obverseImagePath;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasReverseUserPhoto))]
    private string? _reverseImagePath;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasObverseUserPhoto))]
    private bool _obverseIsReference;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasReverseUserPhoto))]
    private bool _reverseIsReference;

    // Recadrage (0 = avers, 1 = revers)
    [ObservableProperty] private bool _cropVisible;
    [ObservableProperty] private string? _cropImagePath;
    /// <summary>
    /// Side the crop panel writes to: 0 for obverse, any other value for reverse, as read by
    /// SetFace.
    /// </summary>
    private int _cropTarget;

    /// <summary>
    /// True only for a real user photo, so a reference image shown as a fallback can never be
    /// cropped.
    /// </summary>
    public bool HasObverseUserPhoto => !string.IsNullOrWhiteSpace(ObverseImagePath) && !ObverseIsReference;
    public bool HasReverseUserPhoto => !string.IsNullOrWhiteSpace(ReverseImagePath) && !ReverseIsReference;

    public CollectionCoinEditViewModel(Guid? coinId, Guid? fromCoinTypeId,
        ICollectionService collection, ICatalogueService catalogue, IImageStorage imageStorage,
        ICoinPdfGenerator pdf, DialogService dialog, NavigationService navigation,
        NotificationService notifications, IServiceProvider sp, string? initialObversePhotoPath = null)
    {
        _coinId = coinId;
        _coinTypeId = fromCoinTypeId;
        _collection = collection;
        _catalogue = catalogue;
        _imageStorage = imageStorage;
        _pdf = pdf;
        _dialog = dialog;
        _navigation = navigation;
        _notifications = notifications;
        _sp = sp;
        _initialObversePhotoPath = initialObversePhotoPath;
        // Not awaited, so the properties fill in after each awaited service call completes, after
        // construction returns.
        _ = LoadAsync();
    }

    /// <summary>
    /// Resolves every dependency from the provider and passes the provider along too, for services
    /// that are fetched only when a command needs them.
    /// </summary>
    public static CollectionCoinEditViewModel Create(IServiceProvider sp, Guid? coinId, Guid? fromCoinTypeId, string? initialObversePhotoPath = null) =>
        new(coinId, fromCoinTypeId,
            sp.GetRequiredService<ICollectionService>(), sp.GetRequiredService<ICatalogueService>(),
            sp.GetRequiredService<IImageStorage>(), sp.GetRequiredService<ICoinPdfGenerator>(),
            sp.GetRequiredService<DialogService>(), sp.GetRequiredService<NavigationService>(),
            sp.GetRequiredService<NotificationService>(), sp, initialObversePhotoPath);

    private async Task LoadAsync()
    {
        if (_coinId is { } id)
        {
            // Édition d'une pièce existante
            var coin = await _collection.GetByIdAsync(id);
            // The coin is populated before the type lookup, because PopulateFromCoin sets
            // _coinTypeId from the stored coin when the caller passed no type id.
            if (coin is not null) PopulateFromCoin(coin);
            IsEdit = true;
            PageTitle = L.T("CceEditCoinTitle");

            // Les images de référence du type restent disponibles en repli d'affichage
            if (_coinTypeId is { } typeId)
            {
                var type = await _catalogue.GetByIdAsync(typeId);
                if (type is not null) SetReferenceImages(type);
            }
        }
        else
        {
            // A new coin gets a suggested inventory number even without a type; the header,
            // identification fields and reference images need a type that is found.
            InventoryNumber = await _collection.SuggestInventoryNumberAsync();
            if (_coinTypeId is { } tid)
            {
                var type = await _catalogue.GetByIdAsync(tid);
                if (type is not null)
                {
                    SetTypeHeader(type);
                    PrefillIdentification(type);
                    SetReferenceImages(type);
                }
            }
        }

        // Photo issue d'une identification
        if (!string.IsNullOrWhiteSpace(_initialObversePhotoPath))
        {
            ObverseImagePath = _initialObversePhotoPath;
            ObverseIsReference = false;
            _obversePicked = true;
        }
        // Runs last so it only fills slots that neither the stored coin nor the identification
        // photo filled.
        ApplyReferencePreview();
    }

    /// <summary>Images de référence du type, utilisées en repli d'affichage.</summary>
    private void SetReferenceImages(CoinType type)
    {
        // The obverse falls back to the first image of any side, while the reverse has no
        // fallback; with a single Reverse image, both slots show that same file.
        _obverseRefPath = (type.Images.FirstOrDefault(i => i.Side == ImageSide.Obverse)
                          ?? type.Images.FirstOrDefault())?.LocalPath;
        _reverseRefPath = type.Images.FirstOrDefault(i => i.Side == ImageSide.Reverse)?.LocalPath;
    }

    private void ApplyReferencePreview()
    {
        // Each side is flagged as reference, so HasObverseUserPhoto and HasReverseUserPhoto stay
        // false and the crop commands refuse it.
        if (string.IsNullOrWhiteSpace(ObverseImagePath) && !string.IsNullOrWhiteSpace(_obverseRefPath))
        {
            ObverseImagePath = _obverseRefPath;
            ObverseIsReference = true;
        }
        if (string.IsNullOrWhiteSpace(ReverseImagePath) && !string.IsNullOrWhiteSpace(_reverseRefPath))
        {
            ReverseImagePath = _reverseRefPath;
            ReverseIsReference = true;
        }
    }

    private void PopulateFromCoin(CollectionCoin coin)
    {
        _coinTypeId = coin.CoinTypeId;
        if (coin.CoinType is not null) SetTypeHeader(coin.CoinType);

        // The coin's own value wins and the type's value is the fallback; for example, a null coin
        // Authority with a type Authority shows the type's text.
        Authority = coin.Authority ?? coin.CoinType?.Authority ?? "";
        Denomination = coin.Denomination ?? coin.CoinType?.Denomination ?? "";
        Material = coin.Material ?? coin.CoinType?.Material ?? "";
        DateText = coin.DateText ?? (coin.CoinType is not null ? CoinFormat.DateRange(coin.CoinType.DateFrom, coin.CoinType.DateTo) : "");
        Description = coin.Description ?? (coin.CoinType?.ObverseDescriptionLocalized) ?? "";

        InventoryNumber = coin.InventoryNumber;
        // Numbers are formatted in the current culture, and ParseDecimal reads them back with
        // fr-FR first and then the invariant culture.
        WeightText = coin.WeightGrams?.ToString(CultureInfo.CurrentCulture) ?? "";
        DiameterText = coin.DiameterMm?.ToString(CultureInfo.CurrentCulture) ?? "";
        AxisText = coin.AxisHours?.ToString() ?? "";
        Grade = coin.Grade ?? "";
        PurchasePriceText = coin.PurchasePrice?.ToString(CultureInfo.CurrentCulture) ?? "";
        PurchaseCurrency = coin.PurchaseCurrency ?? "EUR";
        // The stored DateTime is tagged Local before wrapping it, so the offset is the machine's;
        // Save reads back .DateTime and drops that offset.
        PurchaseDate = coin.PurchaseDate is { } d ? new DateTimeOffset(DateTime.SpecifyKind(d, DateTimeKind.Local)) : null;
        EstimatedValueText = coin.EstimatedValue?.ToString(CultureInfo.CurrentCulture) ?? "";
        Seller = coin.Seller ?? "";
        Notes = coin.Notes ?? "";
        IsFavorite = coin.IsFavorite;
        // Any status other than Owned shows as not owned, and Save maps that back to Wanted.
        IsOwned = coin.Status == CoinStatus.Owned;
        IsForSale = coin.IsForSale;

        // Only user-owned images become photos here; the type's reference images are added later
        // by ApplyReferencePreview.
        ObverseImagePath = coin.Images.FirstOrDefault(i => i.IsUserOwned && i.Side == ImageSide.Obverse)?.LocalPath;
        ReverseImagePath = coin.Images.FirstOrDefault(i => i.IsUserOwned && i.Side == ImageSide.Reverse)?.LocalPath;

        // Events are shown sorted by their stored Order, and that list order is what Save
        // renumbers from.
        foreach (var ev in coin.ProvenanceEvents.OrderBy(e => e.Order))
            ProvenanceEvents.Add(ev);
    }

    private void SetTypeHeader(CoinType type)
    {
        // A blank type Authority shows a fallback title, and any other value shows the issuing
        // country.
        TypeTitle = string.IsNullOrWhiteSpace(type.Authority) ? L.T("CceTypeFallback") : type.IssuingCountryLocalized;
        // Blank parts are dropped before joining, so a type with no mint gives "denomination —
        // date range" with no empty separator.
        TypeSubtitle = string.Join(" — ",
            new[] { type.Denomination, type.Mint, CoinFormat.DateRange(type.DateFrom, type.DateTo) }
            .Where(s => !string.IsNullOrWhiteSpace(s)));
    }

    /// <summary>
    /// Copies the type's values into editable fields for a new coin; Save stores whatever they hold
    /// as the coin's own values.
    /// </summary>
    private void PrefillIdentification(CoinType type)
    {
        Authority = type.Authority ?? "";
        Denomination = type.Denomination ?? "";
        Material = type.Material ?? "";
        DateText = CoinFormat.DateRange(type.DateFrom, type.DateTo);
        Description = type.ObverseDescriptionLocalized ?? "";
    }

    [RelayCommand]
    private async Task PickObverse()
    {
        var path = await _dialog.PickImageAsync();
        // A cancelled picker leaves the current photo and its reference flag unchanged.
        if (path is null) return;
        ObverseImagePath = path;
        ObverseIsReference = false;
        _obversePicked = true;
    }

    [RelayCommand]
    private async Task PickReverse()
    {
        var path = await _dialog.PickImageAsync();
        if (path is null) return;
        ReverseImagePath = path;
        ReverseIsReference = false;
        _reversePicked = true;
    }

    [RelayCommand]
    private void CropObverse()
    {
        if (!HasObverseUserPhoto) return;
        // Remembers the side before opening the panel, because SetFace later decides where the
        // result goes from this value alone.
        _cropTarget = 0;
        CropImagePath = ObverseImagePath;
        CropVisible = true;
    }

    [RelayCommand]
    private void CropReverse()
    {
        if (!HasReverseUserPhoto) return;
        _cropTarget = 1;
        CropImagePath = ReverseImagePath;
        CropVisible = true;
    }

    [RelayCommand]
    private void CancelCrop() => CropVisible = false;

    [RelayCommand]
    private void DetourInCrop()
    {
        if (string.IsNullOrWhiteSpace(CropImagePath)) return;
        var remover = _sp.GetRequiredService<IImageBackgroundRemover>();
        // A non-null result replaces the image in the panel, which stays open so the user can
        // still crop or commit it.
        var res = remover.RemoveBackgroundToTemp(CropImagePath);
        if (res is not null) { CropImagePath = res; return; }
        _notifications.Notify(L.T("CceBackgroundNotRemoved"));
    }

    /// <summary>
    /// The four values go unchanged to the cropper; a null result falls back to the uncropped panel
    /// image instead of discarding the user's choice.
    /// </summary>
    public void ApplyCrop(double relX, double relY, double relW, double relH)
    {
        if (string.IsNullOrWhiteSpace(CropImagePath)) { CropVisible = false; return; }
        var cropper = _sp.GetRequiredService<IImageCropper>();
        var res = cropper.CropToTemp(CropImagePath, relX, relY, relW, relH);
        SetFace(res ?? CropImagePath);
    }

    /// <summary>
    /// Confirmation sans rognage : enregistre l'image courante pour le côté en cours, ou ferme
    /// simplement le panneau si aucune image n'est chargée.
    /// </summary>
    public void CommitCrop()
    {
        if (!string.IsNullOrWhiteSpace(CropImagePath)) SetFace(CropImagePath);
        else CropVisible = false;
    }

    /// <summary>
    /// Marks the side as a picked user photo, so Save stores the file, and then closes the panel.
    /// </summary>
    private void SetFace(string path)
    {
        if (_cropTarget == 0)
        {
            ObverseImagePath = path;
            ObverseIsReference = false;
            _obversePicked = true;
        }
        else
        {
            ReverseImagePath = path;
            ReverseIsReference = false;
            _reversePicked = true;
        }
        CropVisible = false;
    }

    [RelayCommand]
    private void AddProvenance()
    {
        // An entry needs at least a house, collection or seller; a lot or year alone is ignored.
        if (string.IsNullOrWhiteSpace(NewProvenanceHouse) && string.IsNullOrWhiteSpace(NewProvenanceCollection) && string.IsNullOrWhiteSpace(NewProvenanceSeller))
            return;

        // A year that does not parse gives no date, and a valid one becomes 1 January of that
        // year, for example 1987 gives 1987-01-01.
        int? year = int.TryParse(NewProvenanceYear, out var y) ? y : null;
        ProvenanceEvents.Add(new ProvenanceEvent
        {
            AuctionHouse = NullIfEmpty(NewProvenanceHouse),
            Collection = NullIfEmpty(NewProvenanceCollection),
            Seller = NullIfEmpty(NewProvenanceSeller),
            LotNumber = NullIfEmpty(NewProvenanceLot),
            Date = year.HasValue ? new DateTime(year.Value, 1, 1) : null,
            EventType = ProvenanceEventType.Acquisition,
            Order = ProvenanceEvents.Count
        });

        // Clears the entry fields only after a successful add, so an ignored entry keeps what was
        // typed.
        NewProvenanceHouse = NewProvenanceCollection = NewProvenanceSeller = NewProvenanceLot = NewProvenanceYear = "";
    }

    [RelayCommand]
    private void RemoveProvenance(ProvenanceEvent ev)
    {
        if (ev is not null) ProvenanceEvents.Remove(ev);
    }

    [RelayCommand]
    private async Task Save()
    {
        var coin = new CollectionCoin
        {
            Id = _coinId ?? Guid.NewGuid(),
            CoinTypeId = _coinTypeId,
            InventoryNumber = string.IsNullOrWhiteSpace(InventoryNumber) ? "AD-0001" : InventoryNumber.Trim(),
            Status = IsOwned ? CoinStatus.Owned : CoinStatus.Wanted,
            WeightGrams = ParseDecimal(WeightText),
            DiameterMm = ParseDecimal(DiameterText),
            AxisHours = int.TryParse(AxisText, out var a) ? a : null,
            Grade = NullIfEmpty(Grade),
            PurchasePrice = ParseDecimal(PurchasePriceText),
            PurchaseCurrency = NullIfEmpty(PurchaseCurrency),
            PurchaseDate = PurchaseDate?.DateTime,
            EstimatedValue = ParseDecimal(EstimatedValueText),
            EstimatedCurrency = NullIfEmpty(PurchaseCurrency),
            EstimatedAt = ParseDecimal(EstimatedValueText) is not null ? DateTime.UtcNow : null,
            Seller = NullIfEmpty(Seller),
            Notes = NullIfEmpty(Notes),
            IsFavorite = IsFavorite,
            IsForSale = IsForSale,
            Authority = NullIfEmpty(Authority),
            Denomination = NullIfEmpty(Denomination),
            Material = NullIfEmpty(Material),
            DateText = NullIfEmpty(DateText),
            Description = NullIfEmpty(Description)
        };

        var isNew = _coinId is null;

        if (isNew)
        {
            // For a new coin, photos and provenance travel inside the entity passed to AddAsync;
            // provenance is renumbered 0, 1, 2 in list order, so stored orders 0 and 2 become 0
            // and 1.
            await AttachImageIfPicked(coin, ImageSide.Obverse, ObverseImagePath, _obversePicked);
            await AttachImageIfPicked(coin, ImageSide.Reverse, ReverseImagePath, _reversePicked);
            var order = 0;
            foreach (var ev in ProvenanceEvents)
            {
                ev.Order = order++;
                coin.ProvenanceEvents.Add(ev);
            }
            var newId = await _collection.AddAsync(coin);
            // Storing the new id means a later Delete or ExportPdf on this page treats the coin as
            // existing.
            _coinId = newId;
        }
        else if (_coinId is { } existingId)
        {
            // The existing coin is updated first, then each photo marked as picked is stored and
            // replaced, then the whole provenance list is handed over as it stands.
            await _collection.UpdateAsync(coin);
            if (_obversePicked) await ReplacePickedImage(existingId, ImageSide.Obverse, ObverseImagePath);
            if (_reversePicked) await ReplacePickedImage(existingId, ImageSide.Reverse, ReverseImagePath);
            await _collection.SetProvenanceAsync(existingId, ProvenanceEvents);
        }

        _notifications.Notify("✓ " + L.T("CceSave") + " « " + coin.InventoryNumber + " »");
        NavigateToCollection();
    }

    private async Task AttachImageIfPicked(CollectionCoin coin, ImageSide side, string? path, bool picked)
    {
        if (!picked || string.IsNullOrWhiteSpace(path)) return;
        // The file is first copied into collection storage, and the asset records the stored path
        // and hash rather than the source path.
        var stored = await _imageStorage.SaveCollectionImageAsync(path);
        coin.Images.Add(new ImageAsset
        {
            Side = side,
            IsUserOwned = true,
            CommercialUseAllowed = true,
            LocalPath = stored.LocalPath,
            Sha256 = stored.Sha256,
            Source = "Photo utilisateur"
        });
    }

    private async Task ReplacePickedImage(Guid coinId, ImageSide side, string? path)
    {
        if (string.IsNullOrWhiteSpace(path)) return;
        var stored = await _imageStorage.SaveCollectionImageAsync(path);
        await _collection.ReplaceImageAsync(coinId, new ImageAsset
        {
            Side = side,
            IsUserOwned = true,
            CommercialUseAllowed = true,
            LocalPath = stored.LocalPath,
            Sha256 = stored.Sha256,
            Source = "Photo utilisateur"
        });
    }

    [RelayCommand]
    private void Cancel() => NavigateToCollection();

    [RelayCommand]
    private async Task Delete()
    {
        // A coin that was never saved has nothing to delete, so the page just closes; a declined
        // confirmation keeps the page open.
        if (_coinId is null) { NavigateToCollection(); return; }
        if (!await _dialog.ConfirmAsync(L.T("CceDeleteCoinTitle"), L.T("CceDeleteCoinConfirm"))) return;
        await _collection.DeleteAsync(_coinId.Value);
        _notifications.Notify("✓ " + L.T("CcdDeleted"));
        NavigateToCollection();
    }

    [RelayCommand]
    private async Task ExportPdf()
    {
        if (_coinId is null) return;
        // Reloads the stored coin, so the PDF reflects the last save and not unsaved edits; an
        // unsaved coin exports nothing.
        var coin = await _collection.GetByIdAsync(_coinId.Value);
        if (coin is null) return;
        var suggested = "EuroDesk_" + coin.InventoryNumber;
        var path = await _dialog.SaveFileAsync(suggested, "pdf", L.T("CcePdfDocument"));
        if (path is null) return;
        await _pdf.GenerateCollectionCoinAsync(coin, path);
        _notifications.Notify(L.T("NotifyPdfExported"));
    }

    private void NavigateToCollection()
    {
        // A view model is resolved from the provider on each navigation, whether fresh or shared
        // depends on its registration.
        var vm = _sp.GetRequiredService<CollectionViewModel>();
        _navigation.Navigate(vm);
    }

    /// <summary>
    /// Whitespace-only text becomes null, and any other text is trimmed.
    /// </summary>
    private static string? NullIfEmpty(string s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>
    /// French format first: "12,5" parses as 12.5; "12.5" fails in fr-FR, because the point is not
    /// its decimal separator, and then parses as 12.5 in the invariant culture; text that fails
    /// both gives null.
    /// </summary>
    private static decimal? ParseDecimal(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        var t = text.Trim();
        if (decimal.TryParse(t, NumberStyles.Number, CultureInfo.GetCultureInfo("fr-FR"), out var v)) return v;
        if (decimal.TryParse(t, NumberStyles.Number, CultureInfo.InvariantCulture, out v)) return v;
        return null;
    }
}
