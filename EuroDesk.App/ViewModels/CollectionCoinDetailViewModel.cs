/*
 * Shows one collection coin. The constructor starts a load that fetches the whole collection,
 * finds the coin by id and fills display strings, taking each field from the coin and falling back
 * to its catalogue type; empty fields show an em dash. Commands move through the shared
 * NavigationService to a fresh collection list, the editor or the type sheet. Deletion and PDF
 * export go through DialogService first. _coin stays null until the load finds the coin, and until
 * then PDF export and the type sheet do nothing.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EuroDesk.App.Services;
using EuroDesk.Core;
using EuroDesk.Core.Collection;
using EuroDesk.Core.Entities;
using EuroDesk.Core.Pdf;
using Microsoft.Extensions.DependencyInjection;

namespace EuroDesk.App.ViewModels;

/// <summary>
/// La fiche d'une pièce de la collection : ses champs (ceux de la pièce, sinon ceux de son type),
/// ses photos avec zoom, sa provenance ; modifier, voir le type, exporter en PDF, supprimer.
/// </summary>
public partial class CollectionCoinDetailViewModel : ViewModelBase
{
    /// <summary>
    /// Numbers and dates use French formatting whatever the UI language, so a weight of 7.5 shows
    /// as "7,5 g".
    /// </summary>
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-FR");

    private readonly Guid _id;
    private readonly ICollectionService _collection;
    private readonly ICoinPdfGenerator _pdf;
    private readonly DialogService _dialog;
    private readonly NavigationService _navigation;
    private readonly NotificationService _notifications;
    private readonly IServiceProvider _sp;
    private CollectionCoin? _coin;

    [ObservableProperty] private string _title = "";
    [ObservableProperty] private string _subtitle = "";
    [ObservableProperty] private string _quantityLabel = "";

    [ObservableProperty] private string? _obverseImagePath;
    [ObservableProperty] private string? _reverseImagePath;
    [ObservableProperty] private bool _hasReverseImage;

    [ObservableProperty] private string _issuingCountry = "—";
    [ObservableProperty] private string _denomination = "—";
    [ObservableProperty] private string _mint = "—";
    [ObservableProperty] private string _year = "—";
    [ObservableProperty] private string _composition = "—";
    [ObservableProperty] private string _weight = "—";
    [ObservableProperty] private string _diameter = "—";
    [ObservableProperty] private string _edge = "—";
    [ObservableProperty] private string _grade = "—";
    [ObservableProperty] private string _reference = "—";

    [ObservableProperty] private string _pricePaid = "—";
    [ObservableProperty] private string _purchaseDate = "—";
    [ObservableProperty] private string _seller = "—";
    [ObservableProperty] private string _estimatedValue = "—";

    public ObservableCollection<ProvenanceEvent> ProvenanceEvents { get; } = [];
    [ObservableProperty] private bool _hasProvenance;

    [ObservableProperty] private string _description = "";
    [ObservableProperty] private bool _hasDescription;
    [ObservableProperty] private string _notes = "";
    [ObservableProperty] private bool _hasNotes;

    [ObservableProperty] private bool _hasCatalogueEntry;

    [ObservableProperty] private bool _isZoomOpen;
    [ObservableProperty] private string? _zoomImagePath;

    public CollectionCoinDetailViewModel(Guid id, ICollectionService collection, ICoinPdfGenerator pdf,
        DialogService dialog, NavigationService navigation, NotificationService notifications, IServiceProvider sp)
    {
        _id = id;
        _collection = collection;
        _pdf = pdf;
        _dialog = dialog;
        _navigation = navigation;
        _notifications = notifications;
        _sp = sp;
        // Fire-and-forget: the constructor returns before the data arrives, and the bound
        // properties update as LoadAsync sets them.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        var all = await _collection.GetAllAsync();
        // An id that is not in the collection leaves every field at its placeholder.
        if (all.FirstOrDefault(c => c.Id == _id) is not { } c) return;
        _coin = c;
        var t = c.CoinType;

        var item = new CollectionListItem(c);
        Title = item.Title;
        Subtitle = c.InventoryNumber;
        // Specimens of the same type in the collection; a coin without a type counts alone.
        var count = t is null ? 1 : all.Count(x => x.CoinTypeId == c.CoinTypeId);
        // For example, three coins sharing the type give "3 " plus the owned-specimens text, while
        // a single coin gives "1 " plus the singular text.
        QuantityLabel = count == 1 ? "1 " + L.T("CcdSpecimen") : $"{count} {L.T("DetOwnedSpecimens")}";

        ObverseImagePath = item.ImagePath;
        // Only a user-owned reverse photo of the coin counts here; otherwise the type's first
        // reverse image is used, and if there is none the result is null, which sets
        // HasReverseImage to false.
        ReverseImagePath = (c.Images.FirstOrDefault(i => i.IsUserOwned && i.Side == ImageSide.Reverse)
                            ?? t?.Images.FirstOrDefault(i => i.Side == ImageSide.Reverse))?.LocalPath;
        HasReverseImage = ReverseImagePath is not null;

        var country = c.Authority ?? t?.Authority;
        // A blank authority stays a dash instead of going through CatalogTerms.Country.
        IssuingCountry = Dash(string.IsNullOrWhiteSpace(country) ? null : CatalogTerms.Country(country));
        Denomination = Dash(c.Denomination ?? t?.Denomination);
        Mint = Dash(t?.Mint);
        // The coin's own date text wins over the type's date range.
        Year = Dash(c.DateText ?? (t is null ? null : CoinFormat.DateRange(t.DateFrom, t.DateTo)));
        var material = c.Material ?? t?.Material;
        Composition = Dash(string.IsNullOrWhiteSpace(material) ? null : CatalogTerms.Composition(material));
        Weight = (c.WeightGrams ?? t?.WeightGrams) is { } w ? w.ToString(Fr) + " g" : "—";
        Diameter = (c.DiameterMm ?? t?.DiameterMm) is { } d ? d.ToString(Fr) + " mm" : "—";
        Edge = Dash(t?.EdgeInscriptionLocalized);
        Grade = Dash(c.Grade);
        // The type's primary reference, else its KM number; a coin without a type shows a dash.
        Reference = Dash(t?.ReferencePrimary ?? t?.KmNumber);

        PricePaid = Money(c.PurchasePrice, c.PurchaseCurrency);
        PurchaseDate = c.PurchaseDate?.ToString("dd/MM/yyyy", Fr) ?? "—";
        Seller = Dash(c.Seller);
        EstimatedValue = Money(c.EstimatedValue, c.EstimatedCurrency);

        // Events are appended in ascending Order into a list filled only by this one load from the
        // constructor.
        foreach (var e in c.ProvenanceEvents.OrderBy(e => e.Order)) ProvenanceEvents.Add(e);
        HasProvenance = ProvenanceEvents.Count > 0;

        // The coin's own description, else the type's localized obverse description, else empty,
        // which sets HasDescription to false.
        Description = c.Description ?? t?.ObverseDescriptionLocalized ?? "";
        HasDescription = Description.Length > 0;
        Notes = c.Notes ?? "";
        HasNotes = Notes.Length > 0;
        HasCatalogueEntry = t is not null;
    }

    private static string Dash(string? value) => string.IsNullOrWhiteSpace(value) ? "—" : value;

    /// <summary>
    /// For example, 1234.5 with "EUR" gives "1 234,5 EUR" using the French group separator; a null
    /// currency leaves a trailing space that Trim removes.
    /// </summary>
    private static string Money(decimal? value, string? currency) =>
        value is { } v ? (v.ToString("#,0.##", Fr) + " " + currency).Trim() : "—";

    /// <summary>
    /// CollectionViewModel is transient, so this builds a fresh list that reflects any edit or
    /// deletion.
    /// </summary>
    [RelayCommand]
    private void Back() => _navigation.Navigate(_sp.GetRequiredService<CollectionViewModel>());

    [RelayCommand]
    private void OpenZoom(string? path)
    {
        // A null or blank path, as for a missing reverse image, leaves the zoom closed.
        if (string.IsNullOrWhiteSpace(path)) return;
        ZoomImagePath = path;
        IsZoomOpen = true;
    }

    [RelayCommand]
    private void CloseZoom() => IsZoomOpen = false;

    /// <summary>
    /// Passes the type id, or null while the coin is not loaded or has no type.
    /// </summary>
    [RelayCommand]
    private void Edit() => _navigation.Navigate(CollectionCoinEditViewModel.Create(_sp, _id, _coin?.CoinTypeId));

    [RelayCommand]
    private void SeeCatalogue()
    {
        if (_coin?.CoinTypeId is { } typeId)
            _navigation.Navigate(ActivatorUtilities.CreateInstance<CoinTypeDetailViewModel>(_sp, typeId));
    }

    [RelayCommand]
    private async Task ExportPdf()
    {
        if (_coin is null) return;
        // Suggests "EuroDesk_" plus the inventory number; a cancelled dialog gives null and
        // nothing is written.
        var path = await _dialog.SaveFileAsync("EuroDesk_" + _coin.InventoryNumber, "pdf", L.T("CcePdfDocument"));
        if (path is null) return;
        await _pdf.GenerateCollectionCoinAsync(_coin, path);
        _notifications.Notify(L.T("NotifyPdfExported"));
    }

    [RelayCommand]
    private async Task Delete()
    {
        // Nothing is deleted unless the user confirms, and ConfirmAsync returns false when there
        // is no main window.
        if (!await _dialog.ConfirmAsync(L.T("CceDeleteCoinTitle"), L.T("CceDeleteCoinConfirm"))) return;
        await _collection.DeleteAsync(_id);
        _notifications.Notify("✓ " + L.T("CcdDeleted"));
        // Goes back to a freshly built list, so the deleted coin no longer appears.
        Back();
    }
}
