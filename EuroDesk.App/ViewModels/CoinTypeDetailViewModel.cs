/*
 * Shows one catalogue coin type, looked up by the id given to the constructor, as display strings
 * for a detail page. It then adds the user's ownership data, group counts and related types from
 * the collection and catalogue services. Loading starts in the constructor and is not awaited, so
 * commands can run before it ends; the export and print commands check `_type`, which is set only
 * once the lookup finds the type. Commands send the user to other view models through the
 * navigation service, set the wishlist flag, open the source link, or build a PDF that is saved or
 * opened.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Globalization;
using DeskSuite.Localization;
using EuroDesk.App.Services;
using EuroDesk.Core;
using EuroDesk.Core.Catalogue;
using EuroDesk.Core.Collection;
using EuroDesk.Core.Entities;
using EuroDesk.Core.Pdf;
using Microsoft.Extensions.DependencyInjection;

namespace EuroDesk.App.ViewModels;

public partial class CoinTypeDetailViewModel : ViewModelBase
{
    /// <summary>
    /// Catalogue type being shown; loading filters the user's collection by it, and `OpenRelated`
    /// compares against it to avoid reopening the same page.
    /// </summary>
    private readonly Guid _id;
    private readonly ICatalogueService _catalogue;
    private readonly IWishlistService _wishlist;
    private readonly ICollectionService _collection;
    private readonly ICoinPdfGenerator _pdf;
    private readonly DialogService _dialog;
    private readonly IServiceProvider _sp;
    private readonly NavigationService _navigation;
    private readonly NotificationService _notifications;

    /// <summary>
    /// `_type` stays null when the lookup fails or returns nothing, which makes `ExportPdf` and
    /// `Print` return without doing anything.
    /// </summary>
    private Guid? _myCoinId;
    private CoinType? _type;

    /// <summary>
    /// Starts true so the view shows the loading state before the constructor's background load
    /// sets any data.
    /// </summary>
    [ObservableProperty]
    private bool _isLoading = true;

    [ObservableProperty]
    private bool _notFound;

    [ObservableProperty]
    private string _breadcrumb = "Catalogue";

    [ObservableProperty]
    private string _title = "";

    [ObservableProperty]
    private string _subtitle = "";

    [ObservableProperty]
    private string _authority = "—";

    [ObservableProperty]
    private string _mint = "—";

    [ObservableProperty]
    private string _date = "—";

    [ObservableProperty]
    private string _material = "—";

    [ObservableProperty]
    private string _denomination = "—";

    [ObservableProperty]
    private string _nature = "—";

    [ObservableProperty]
    private string _weight = "—";

    [ObservableProperty]
    private string _diameter = "—";

    [ObservableProperty]
    private string _edgeInscription = "—";

    [ObservableProperty]
    private string _referencePrimary = "—";

    [ObservableProperty]
    private string _obverseDescription;

    [ObservableProperty]
    private string _reverseDescription;

    [ObservableProperty]
    private string _generalDescription;

    [ObservableProperty]
    private bool _hasGeneralDescription;

    [ObservableProperty]
    private string _obverseImagePath;

    [ObservableProperty]
    private string _reverseImagePath;

    [ObservableProperty]
    private bool _hasImage;

    [ObservableProperty]
    private bool _hasReverse;

    [ObservableProperty]
    private string _imageLicense;

    [ObservableProperty]
    private string _imageCredit;

    [ObservableProperty]
    private string _imageSource;

    [ObservableProperty]
    private string _sourceName;

    [ObservableProperty]
    private string _sourceUrl;

    [ObservableProperty]
    private string _dataLicense = "ODbL-1.0";

    [ObservableProperty]
    private int _selectedTab;

    [ObservableProperty]
    private bool _isOwned;

    /// <summary>
    /// Placeholder until `LoadOwnershipAsync` replaces it with localized text.
    /// </summary>
    [ObservableProperty]
    private string _ownedStatus = "Non possédée";

    [ObservableProperty]
    private string _myNotes;

    [ObservableProperty]
    private bool _hasNotes;

    [ObservableProperty]
    private string _purchasePriceText = "—";

    [ObservableProperty]
    private string _purchaseDateText = "—";

    [ObservableProperty]
    private string _sellerText = "—";

    [ObservableProperty]
    private string _estimatedValueText = "—";

    [ObservableProperty]
    private string _periodLabel = "—";

    [ObservableProperty]
    private string _groupLabel = "";

    [ObservableProperty]
    private string _catalogueCountText = "";

    [ObservableProperty]
    private string _ownedGroupText = "";

    [ObservableProperty]
    private bool _hasSourceLink;

    [ObservableProperty]
    private string _relatedTitle = "";

    [ObservableProperty]
    private bool _hasRelated;

    [ObservableProperty]
    private bool _hasVariants;

    /// <summary>
    /// Get-only collections are cleared and refilled in place, so bindings keep the same instance
    /// across loads.
    /// </summary>
    public ObservableCollection<RelatedCoinItem> RelatedCoins { get; } = new();

    public ObservableCollection<VariantItem> Variants { get; } = new();

    public ObservableCollection<CoinReference> References { get; } = new();

    public ObservableCollection<ExternalIdentifier> ExternalIdentifiers { get; } = new();

    public CoinTypeDetailViewModel(
        Guid id,
        ICatalogueService catalogue,
        IWishlistService wishlist,
        ICollectionService collection,
        ICoinPdfGenerator pdf,
        DialogService dialog,
        IServiceProvider sp,
        NavigationService navigation,
        NotificationService notifications)
    {
        _id = id;
        _catalogue = catalogue;
        _wishlist = wishlist;
        _collection = collection;
        _pdf = pdf;
        _dialog = dialog;
        _sp = sp;
        _navigation = navigation;
        _notifications = notifications;
        // The discard lets the constructor return at once; each property raises its change event
        // as `LoadAsync` sets it.
        _ = LoadAsync();
    }

    /// <summary>
    /// Numbers and dates are formatted with fr-FR whatever the UI culture is: a weight of 8.5 shows
    /// as "8,5 g", and "N0" groups thousands with the French separator.
    /// </summary>
    static readonly System.Globalization.CultureInfo Fr = System.Globalization.CultureInfo.GetCultureInfo("fr-FR");

    private async Task LoadAsync()
    {
        IsLoading = true;

        // Runs from the constructor without being awaited; the view shows the loading state until
        // every await below has finished, and a failure is shown instead of being lost.
        try
        {
            var t = await _catalogue.GetByIdAsync(_id);
            if (t is null)
            {
                // Only `NotFound` and `IsLoading` change here; every other property keeps its
                // default and `_type` stays null.
                NotFound = true;
                IsLoading = false;
                return;
            }

            _type = t;
            Breadcrumb = $"{L.T("DetBreadcrumb")}  ›  {NatureLabel(t.Kind)}";
            // Blank parts are dropped before joining. For example, a country of "France", a
            // denomination of "2 euro" and no mint mark give "France — 2 euro" with no trailing
            // comma. A blank `IssuingCountry` puts the localized fallback word in place of the
            // country.
            Title = string.Join(" — ", new[]
            {
                string.IsNullOrWhiteSpace(t.IssuingCountry) ? L.T("DetCoinFallback") : t.IssuingCountryLocalized,
                string.Join(", ", new[] { t.Denomination, t.MintMark }.Where(s => !string.IsNullOrWhiteSpace(s)))
            }.Where(s => !string.IsNullOrWhiteSpace(s)));
            Subtitle = string.Join(" — ", new[] { NatureLabel(t.Kind), CoinFormat.DateRange(t.DateFrom, t.DateTo) }
                .Where(s => !string.IsNullOrWhiteSpace(s)));

            Authority = Dash(t.IssuingCountryLocalized);
            Mint = Dash(t.MintMark);
            Date = Dash(CoinFormat.DateRange(t.DateFrom, t.DateTo));
            Material = Dash(t.CompositionLocalized);
            Denomination = Dash(t.Denomination);
            Nature = NatureLabel(t.Kind);
            // Null weight or diameter shows a dash rather than a zero.
            Weight = t.WeightGrams is null ? "—" : t.WeightGrams.Value.ToString(Fr) + " g";
            Diameter = t.DiameterMm is null ? "—" : t.DiameterMm.Value.ToString(Fr) + " mm";
            EdgeInscription = Dash(t.EdgeInscriptionLocalized);
            // `??` skips only nulls: an empty `ReferencePrimary` stops the chain, and `Dash` then
            // shows "—" without trying the KM or Numista numbers.
            ReferencePrimary = Dash(t.ReferencePrimary ?? t.KmNumber ?? t.NumistaNumber);

            // Descriptions (traduites si disponibles)
            ObverseDescription = t.ObverseDescriptionLocalized;
            ReverseDescription = t.ReverseDescriptionLocalized;
            GeneralDescription = t.DisplayDescriptionLocalized;
            HasGeneralDescription = !string.IsNullOrWhiteSpace(t.DisplayDescriptionLocalized);

            // License & source transparency
            SourceName = t.SourceName;
            SourceUrl = t.SourceUrl;
            HasSourceLink = !string.IsNullOrWhiteSpace(t.SourceUrl);
            // Only an exact match on this source name gives a dash; every other source, null
            // included, shows ODbL-1.0.
            DataLicense = t.SourceName == "Wikimedia Commons" ? "—" : "ODbL-1.0";

            // Period / group labels
            PeriodLabel = NatureLabel(t.Kind);
            GroupLabel = Dash(t.IssuingCountryLocalized);

            // Variants with proper sorting (year numeric, then mint mark)
            Variants.Clear();
            // Years sort by number, and null years come first under the default comparer. Rows
            // with the same year then sort by mint mark. Missing year, mint mark or mintage cells
            // show "—".
            foreach (var v in t.Variants.OrderBy(v => v.Year).ThenBy(v => v.MintMark))
            {
                Variants.Add(new VariantItem(
                    v.Year?.ToString(Fr) ?? "—",
                    string.IsNullOrWhiteSpace(v.MintMark) ? "—" : v.MintMark,
                    v.Mintage is null ? "—" : v.Mintage.Value.ToString("N0", Fr)));
            }
            HasVariants = Variants.Count > 0;

            // The obverse slot falls back to the first image of any side. The reverse has no
            // fallback, so a type with only one image shows no reverse.
            var obverse = t.Images.FirstOrDefault(i => i.Side == ImageSide.Obverse) ?? t.Images.FirstOrDefault();
            var reverse = t.Images.FirstOrDefault(i => i.Side == ImageSide.Reverse);
            if (obverse is not null)
            {
                ObverseImagePath = obverse.LocalPath;
                HasImage = true;
                ImageLicense = obverse.LicenseName;
                ImageCredit = obverse.Creator ?? obverse.CreditLine;
                ImageSource = obverse.Source;
            }
            // Set even when null, which clears the reverse path. `LoadOwnershipAsync` runs after
            // this and can replace both paths with the user's own photos.
            ReverseImagePath = reverse?.LocalPath;
            HasReverse = reverse is not null;

            References.Clear();
            foreach (var r in t.References) References.Add(r);

            ExternalIdentifiers.Clear();
            foreach (var e in t.ExternalIdentifiers) ExternalIdentifiers.Add(e);

            // The collection is read once and shared by the ownership lookup and the in-group
            // count below.
            var all = await _collection.GetAllAsync();
            await LoadOwnershipAsync(all);

            // IssuingCountry is Authority under another name, so the count and ownedInGroup below
            // use the same key.
            var total = await _catalogue.CountGroupAsync(t.IssuingCountry);
            CatalogueCountText = $"{total} {L.T("DetTypesInCatalogue")}";

            // Counts collection entries, not types: two specimens of one matching type add 2.
            int ownedInGroup = all.Count(c => SameCountry(c.CoinType, t));

            OwnedGroupText = ownedInGroup > 0
                ? $"{ownedInGroup} {L.T("DetOwnedInCollection")}"
                : L.T("DetNoneInCollection");

            // Passes this type's id, its issuing country and a limit of 14. Each result's
            // thumbnail falls back to any image when there is no obverse.
            var related = await _catalogue.GetRelatedTypesAsync(_id, t.IssuingCountry, 14);
            RelatedCoins.Clear();
            foreach (var r in related)
            {
                var img = r.Images.FirstOrDefault(i => i.Side == ImageSide.Obverse) ?? r.Images.FirstOrDefault();
                RelatedCoins.Add(new RelatedCoinItem(
                    r.Id,
                    img?.LocalPath,
                    Dash(r.Denomination),
                    CoinFormat.DateRange(r.DateFrom, r.DateTo)));
            }

            HasRelated = RelatedCoins.Count > 0;
            RelatedTitle = string.IsNullOrWhiteSpace(GroupLabel) ? L.T("DetSimilarCoins") : $"{L.T("DetOtherCoins")} · {GroupLabel}";

            IsLoading = false;
        }
        catch (Exception ex)
        {
            IsLoading = false;
            // The exception message is shown to the user, and the page stays on whatever
            // properties were already set.
            _notifications.Notify(L.T("CrashAvoided") + " " + ex.Message);
        }
    }

    /// <summary>
    /// A null type on the collection entry never matches. A blank authority on the shown type also
    /// matches nothing, so the count is 0. The comparison ignores case, so "france" matches
    /// "France".
    /// </summary>
    private static bool SameCountry(CoinType? c, CoinType t)
    {
        if (c is null)
        {
            return false;
        }

        return !string.IsNullOrWhiteSpace(t.Authority)
            && string.Equals(c.Authority, t.Authority, StringComparison.OrdinalIgnoreCase);
    }

    private async Task LoadOwnershipAsync(IReadOnlyList<CollectionCoin> all)
    {
        // Several specimens of one type are possible. One gives the plain status; three give the
        // status, "· 3" and the specimens word.
        var owned = all.Where(c => c.CoinTypeId == _id).ToList();
        IsOwned = owned.Count > 0;
        OwnedStatus = IsOwned
            ? owned.Count == 1 ? L.T("DetOwnedStatus") : $"{L.T("DetOwnedStatus")} · {owned.Count} {L.T("DetOwnedSpecimens")}"
            : L.T("DetNotOwnedStatus");

        if (owned.Count == 0)
        {
            return;
        }

        // Details come from the first matching entry in the order `GetAllAsync` returned them; any
        // other specimens affect only the count.
        var primary = owned[0];
        _myCoinId = primary.Id;
        MyNotes = primary.Notes;
        HasNotes = !string.IsNullOrWhiteSpace(primary.Notes);
        // The amount is rounded to a whole number by "N0" and followed by the stored currency text
        // as it is.
        PurchasePriceText = primary.PurchasePrice is null
            ? "—"
            : primary.PurchasePrice.Value.ToString("N0", Fr) + " " + primary.PurchaseCurrency;
        // The date is written day/month/year with two-digit day and month; a null date gives a
        // dash.
        PurchaseDateText = primary.PurchaseDate?.ToString("dd/MM/yyyy", Fr) ?? "—";
        SellerText = Dash(primary.Seller);
        EstimatedValueText = primary.EstimatedValue is null
            ? "—"
            : primary.EstimatedValue.Value.ToString("N0", Fr) + " " + primary.EstimatedCurrency;

        // Only images marked as the user's own are used: first an obverse, else any side. When one
        // exists, it replaces the catalogue image path set by `LoadAsync`, while the catalogue
        // licence and credit texts stay as they were.
        var image = primary.Images.FirstOrDefault(i => i.IsUserOwned && i.Side == ImageSide.Obverse)
                    ?? primary.Images.FirstOrDefault(i => i.IsUserOwned);
        var reverse = primary.Images.FirstOrDefault(i => i.IsUserOwned && i.Side == ImageSide.Reverse);
        if (image is not null)
        {
            ObverseImagePath = image.LocalPath;
            HasImage = true;
        }

        if (reverse is not null)
        {
            ReverseImagePath = reverse.LocalPath;
            HasReverse = true;
        }
    }

    /// <summary>
    /// Null, empty and whitespace-only strings all become an em dash, so every field always has
    /// visible text.
    /// </summary>
    private static string Dash(string value) => string.IsNullOrWhiteSpace(value) ? "—" : value;

    /// <summary>
    /// Any kind other than Commemorative2Euro shows the circulation label.
    /// </summary>
    private static string NatureLabel(CoinKind k) => k switch
    {
        CoinKind.Circulation => L.T("NatureCirculation"),
        CoinKind.Commemorative2Euro => L.T("CatNatureCommemorativeSingular"),
        _ => L.T("NatureCirculation")
    };

    /// <summary>
    /// The view passes the tab index as a string; text that isn't an integer leaves the selected
    /// tab as it is, and "2" selects tab 2.
    /// </summary>
    [RelayCommand]
    private void SelectTab(string index)
    {
        if (int.TryParse(index, out var i))
        {
            SelectedTab = i;
        }
    }

    [RelayCommand]
    private void Back()
    {
        // Builds a new catalogue view model through the service provider each time instead of
        // returning to an earlier instance.
        var catalogue = ActivatorUtilities.CreateInstance<CatalogueViewModel>(_sp);
        _navigation.Navigate(catalogue);
    }

    [RelayCommand]
    private void AddToCollection()
    {
        // Opens the collection editor for this type, passing this type's id and null for the other
        // two arguments.
        var edit = CollectionCoinEditViewModel.Create(_sp, null, _id, null);
        _navigation.Navigate(edit);
    }

    [RelayCommand]
    private async Task AddToFavorites()
    {
        // Setting the flag to true again for a type already wanted still shows the notification.
        await _wishlist.SetWantedAsync(_id, true);
        _notifications.Notify(L.T("NotifyWishlistAdded"));
    }

    [RelayCommand]
    private void EditType()
    {
        var edit = CoinTypeEditViewModel.Create(_sp, _id);
        _navigation.Navigate(edit);
    }

    [RelayCommand]
    private void OpenRelated(Guid id)
    {
        // An empty id or this page's own id does nothing. Any other id gets a new instance whose
        // constructor starts its own load, with the extra `id` argument filled in by
        // `ActivatorUtilities`.
        if (id == Guid.Empty || id == _id)
        {
            return;
        }

        var vm = ActivatorUtilities.CreateInstance<CoinTypeDetailViewModel>(_sp, id);
        _navigation.Navigate(vm);
    }

    [RelayCommand]
    private void OpenSource()
    {
        if (string.IsNullOrWhiteSpace(SourceUrl))
        {
            return;
        }

        try
        {
            // `UseShellExecute` hands the URL to the system's default handler. If that fails, the
            // URL is shown in a notification so the user can still copy it.
            Process.Start(new ProcessStartInfo(SourceUrl) { UseShellExecute = true });
        }
        catch
        {
            _notifications.Notify(L.T("DetLinkPrefix") + " " + SourceUrl);
        }
    }

    [RelayCommand]
    private async Task ExportPdf()
    {
        if (_type is null)
        {
            return;
        }

        // The suggested file name uses the type's authority. A null path ends the command without
        // writing anything.
        var path = await _dialog.SaveFileAsync("EuroDesk_" + _type.Authority, "pdf", L.T("DetPdfDocument"));
        if (path is null)
        {
            return;
        }

        await _pdf.GenerateCoinTypeAsync(ResolveImages(_type), path);
        _notifications.Notify("✓ " + L.T("DetExportPdf"));
    }

    [RelayCommand]
    private async Task Print()
    {
        if (_type is null)
        {
            return;
        }

        // The temp name comes from the type id in "N" format (32 hex digits, no hyphens), so
        // printing the same type again writes to the same file.
        var temp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"EuroDesk_{_type.Id:N}.pdf");
        await _pdf.GenerateCoinTypeAsync(ResolveImages(_type), temp);
        try
        {
            // Opens the PDF with its default application. If that fails, the file path is shown in
            // a notification.
            Process.Start(new ProcessStartInfo(temp) { UseShellExecute = true });
        }
        catch
        {
            _notifications.Notify(L.T("DetPdfGenerated") + " " + temp);
        }
    }

    /// <summary>
    /// Changes the image paths on the cached `_type` in place and returns the same instance. A null
    /// result from the resolver leaves that image's path unchanged. Properties already bound to
    /// image paths keep the strings they were given.
    /// </summary>
    private static CoinType ResolveImages(CoinType t)
    {
        foreach (var img in t.Images)
        {
            var resolved = ImagePathResolver.Resolve(img.LocalPath);
            if (resolved is not null)
            {
                img.LocalPath = resolved;
            }
        }

        return t;
    }
}
