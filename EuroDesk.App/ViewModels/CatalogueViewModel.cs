/*
 * Drives a browsable catalogue of coin types. It fills the country and denomination filter options
 * once at startup and overlays the user's own coin photos and wishlist flags onto each list item.
 * It rebuilds the item list either from a free-text search or from a filtered, paged catalogue
 * query. It also feeds a detail panel, an image zoom, wishlist toggling, type deletion and
 * navigation to other screens. Every catalogue, search and collection call shares one semaphore,
 * so only one runs at a time. A counter lets a newer reload make older ones give up. The
 * constructor starts the load sequence: filter options, then any pending preset, then overlays,
 * then the first reload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EuroDesk.App.Services;
using EuroDesk.Core.Catalogue;
using EuroDesk.Core.Collection;
using EuroDesk.Core.Search;
using EuroDesk.Core.Entities;
using EuroDesk.Core;
using Microsoft.Extensions.DependencyInjection;
using DeskSuite.Localization;

namespace EuroDesk.App.ViewModels;

public partial class CatalogueViewModel : ViewModelBase
{
    /// <summary>
    /// The service provider is used to resolve the dialog and notification services at call time
    /// and to build the view models that are navigated to.
    /// </summary>
    private readonly ICatalogueService _catalogue;
    private readonly ISearchService _search;
    private readonly ICollectionService _collection;
    private readonly IWishlistService _wishlist;
    private readonly IServiceProvider _sp;
    private readonly NavigationService _navigation;

    // Images de l'utilisateur par type, pour l'affichage grille/liste : avers, sinon n'importe laquelle.
    private readonly Dictionary<Guid, string> _userObv = new();
    /// <summary>
    /// Reverse-side user images only, with no fallback to another side. For both dictionaries the
    /// first collection coin of a type that has a matching image wins.
    /// </summary>
    private readonly Dictionary<Guid, string> _userRev = new();
    /// <summary>
    /// Replaced as a whole when overlays load, then kept in step one id at a time by
    /// ToggleWishlistAsync.
    /// </summary>
    private HashSet<Guid> _wantedIds = new();

    /// <summary>
    /// A non-blank query switches ReloadAsync into search mode, which ignores the filters and
    /// paging.
    /// </summary>
    [ObservableProperty] private string _query = "";
    [ObservableProperty] private bool _isListView;
    [ObservableProperty] private string _resultSummary = "";
    [ObservableProperty] private string _pageInfo = "";
    [ObservableProperty] private bool _canPrev;
    [ObservableProperty] private bool _canNext;
    [ObservableProperty] private bool _isBusy;

    // Filtres
    private const int SearchLimit = 100;

    /// <summary>
    /// The filters hold display strings. The "all" entries are sentinels that BuildFilter turns
    /// into null. Every change resets to the first page and reloads.
    /// </summary>
    [ObservableProperty] private string _selectedCountry = AllCountries;
    [ObservableProperty] private string _selectedDenomination = AllDenominations;
    [ObservableProperty] private string _selectedNature = AllNatures;
    [ObservableProperty] private string _selectedPageSize = "25";

    public ObservableCollection<string> PageSizeOptions { get; } =
        ["25", "50", "100", PageSizeAll];

    /// <summary>
    /// These getters call L.T on every read. BuildFilter and ApplyPreset compare selections with
    /// these results using ordinary string equality.
    /// </summary>
    private static string AllCountries => L.T("CatAllCountries");
    private static string AllDenominations => L.T("CatAllDenominations");
    private static string AllNatures => L.T("CatAllNatures");
    private static string NatureCirculation => L.T("NatureCirculation");
    private static string NatureCommemorative => L.T("NatureCommemorative");

    /// <summary>
    /// The options start with only the sentinel entry; InitAsync appends the loaded values after
    /// it.
    /// </summary>
    public ObservableCollection<string> CountryOptions { get; } = [AllCountries];
    public ObservableCollection<string> DenominationOptions { get; } = [AllDenominations];
    public ObservableCollection<string> NatureOptions { get; } =
        [AllNatures, NatureCirculation, NatureCommemorative];

    public ObservableCollection<CoinTypeListItem> Items { get; } = new();

    public CatalogueViewModel(
        ICatalogueService catalogue,
        ISearchService search,
        ICollectionService collection,
        IWishlistService wishlist,
        IServiceProvider sp,
        NavigationService navigation)
    {
        _catalogue = catalogue;
        _search = search;
        _collection = collection;
        _wishlist = wishlist;
        _sp = sp;
        _navigation = navigation;
        // Not awaited, so the constructor returns before the options and items are filled, and
        // Preset can arrive before or after loading ends.
        _ = InitAsync();
    }

    /// <summary>
    /// Pending preset values, held until the filter options exist and then cleared.
    /// </summary>
    private string? _presetCountry;
    private CoinKind? _presetKind;

    /// <summary>Prépare un filtre (ex. depuis l'analyse d'une pièce) appliqué dès le chargement.</summary>
    public void Preset(string? country, CoinKind? kind)
    {
        _presetCountry = country;
        _presetKind = kind;
        // Once the options are loaded the preset applies at once; before that, InitAsync applies
        // it after filling the options.
        if (_optionsLoaded)
            ApplyPreset();
    }

    private void ApplyPreset()
    {
        // A raw country is turned into its display form, falling back to the raw value. Each
        // property set below triggers its own change handler and so its own reload.
        if (_presetCountry is { } c)
            SelectedCountry = CatalogTerms.Country(c) ?? c;
        // Any kind other than Commemorative2Euro is shown as circulation.
        if (_presetKind is { } k)
            SelectedNature = k == CoinKind.Commemorative2Euro ? NatureCommemorative : NatureCirculation;
        // Cleared so the preset applies only once.
        _presetCountry = null;
        _presetKind = null;
    }

    private bool _optionsLoaded;

    private async Task InitAsync()
    {
        // Countries are converted to display names and sorted case-insensitively by the current
        // culture before being appended.
        var countries = (await _catalogue.GetCountriesAsync())
            .Select(c => CatalogTerms.Country(c) ?? c)
            .OrderBy(c => c, StringComparer.Create(Localizer.Current.Culture, ignoreCase: true));
        AddOptions(CountryOptions, [], countries);
        // The canonical denominations come first, then database values that are not already
        // present.
        AddOptions(DenominationOptions, DenominationCatalog.All, await _catalogue.GetDenominationsAsync());
        // Set before ApplyPreset so that a later Preset call applies directly instead of waiting.
        _optionsLoaded = true;
        ApplyPreset();
        // Under the gate, since the preset may already have started a reload on the shared
        // contexts.
        await _dbGate.WaitAsync();
        try
        {
            await LoadCollectionOverlaysAsync();
        }
        finally
        {
            _dbGate.Release();
        }
        // Runs after the overlays so the first list already carries user images and wishlist
        // flags.
        await ReloadAsync();
    }

    /// <summary>
    /// Builds per-type image paths from collection coins and skips coins without a type. For
    /// example, if the first coin of a type has only a user reverse image, the obverse lookup falls
    /// back to it, so both dictionaries get that path and later coins of the type are ignored. A
    /// coin with no user images sets nothing, which leaves room for a later coin.
    /// </summary>
    private async Task LoadCollectionOverlaysAsync()
    {
        _userObv.Clear();
        _userRev.Clear();
        var all = await _collection.GetAllAsync();
        foreach (var c in all)
        {
            if (c.CoinTypeId is not { } id)
                continue;
            if (!_userObv.ContainsKey(id))
            {
                var img = c.Images.FirstOrDefault(i => i.IsUserOwned && i.Side == ImageSide.Obverse)
                          ?? c.Images.FirstOrDefault(i => i.IsUserOwned);
                if (img is not null)
                    _userObv[id] = img.LocalPath;
            }

            if (!_userRev.ContainsKey(id))
            {
                var img = c.Images.FirstOrDefault(i => i.IsUserOwned && i.Side == ImageSide.Reverse);
                if (img is not null)
                    _userRev[id] = img.LocalPath;
            }
        }

        var wanted = await _wishlist.GetWantedIdsAsync();
        _wantedIds = wanted.ToHashSet();
    }

    private static void AddOptions(ObservableCollection<string> target, IEnumerable<string> canonical, IEnumerable<string> fromDb)
    {
        // Seeding with the existing entries stops a database value that matches the sentinel,
        // ignoring case, from being added. Blanks are skipped and the first spelling seen is kept.
        var seen = new HashSet<string>(target, StringComparer.OrdinalIgnoreCase);
        foreach (var v in canonical.Concat(fromDb))
            if (!string.IsNullOrWhiteSpace(v) && seen.Add(v))
                target.Add(v);
    }

    private CancellationTokenSource? _debounceCts;

    /// <summary>
    /// Typing is debounced, while filter and page-size changes below reload immediately.
    /// </summary>
    partial void OnQueryChanged(string value)
    {
        _page = 0;
        DebouncedReload();
    }

    partial void OnSelectedCountryChanged(string value)
    {
        _page = 0;
        _ = ReloadAsync();
    }

    partial void OnSelectedDenominationChanged(string value)
    {
        _page = 0;
        _ = ReloadAsync();
    }

    partial void OnSelectedNatureChanged(string value)
    {
        _page = 0;
        _ = ReloadAsync();
    }

    partial void OnSelectedPageSizeChanged(string value)
    {
        _page = 0;
        _ = ReloadAsync();
    }

    /// <summary>
    /// Each call cancels the previous wait. After typing "a" then "b" 100 ms apart, only the wait
    /// started by "b" runs its full 180 ms and reaches ReloadAsync.
    /// </summary>
    private async void DebouncedReload()
    {
        _debounceCts?.Cancel();
        var cts = _debounceCts = new CancellationTokenSource();
        try
        {
            await Task.Delay(180, cts.Token);
        }
        catch (TaskCanceledException)
        {
            return;
        }

        // Guards the case where a newer keystroke cancelled this source after the delay had
        // already finished.
        if (!cts.IsCancellationRequested)
            await ReloadAsync();
    }

    private CatalogueFilter BuildFilter()
    {
        // Any nature label that matches neither circulation nor commemorative, including the "all"
        // sentinel, means no kind restriction.
        CoinKind? kind = SelectedNature switch
        {
            var s when s == NatureCirculation => CoinKind.Circulation,
            var s when s == NatureCommemorative => CoinKind.Commemorative2Euro,
            _ => null,
        };
        // The displayed country is mapped back through CatalogTerms.CountryFromDisplay, while the
        // denomination is passed as shown.
        return new CatalogueFilter(
            SelectedCountry == AllCountries ? null : CatalogTerms.CountryFromDisplay(SelectedCountry),
            SelectedDenomination == AllDenominations ? null : SelectedDenomination,
            kind);
    }

    [RelayCommand]
    private void ResetFilters()
    {
        SelectedCountry = AllCountries;
        SelectedDenomination = AllDenominations;
        SelectedNature = AllNatures;
    }

    /// <summary>
    /// _page is zero-based. _total comes from the last non-search count. _detailId names the type
    /// shown in the detail panel and stays set after the panel closes.
    /// </summary>
    private int _page;
    private int _total;
    private Guid? _detailId;

    /// <summary>
    /// Bumped by each reload; a reload whose token is no longer the latest stops before querying or
    /// before touching Items.
    /// </summary>
    private int _reloadToken;

    // Un seul accès DbContext à la fois (résumé + liste en parallèle casse EF Core).
    private readonly SemaphoreSlim _dbGate = new(1, 1);

    /// <summary>
    /// Unknown strings fall back to 25. For "all", int.MaxValue always yields a single page, so
    /// _page stays 0 and the offset product is 0.
    /// </summary>
    private int CurrentPageSize => SelectedPageSize switch
    {
        "50" => 50,
        "100" => 100,
        var s when s == PageSizeAll => int.MaxValue,
        _ => 25,
    };

    private static string PageSizeAll => L.T("CatPageAll");

    private async Task ReloadAsync()
    {
        var token = ++_reloadToken;
        IsBusy = true;
        try
        {
            // Search mode is capped at SearchLimit and does not refresh _total.
            var searching = !string.IsNullOrWhiteSpace(Query);
            var filter = BuildFilter();
            var pageSize = CurrentPageSize;
            IReadOnlyList<CoinType> list;
            await _dbGate.WaitAsync();
            try
            {
                // A reload that waited behind others abandons here if a newer one started
                // meanwhile, so it does not query for nothing.
                if (token != _reloadToken)
                    return;
                if (searching)
                    list = await _search.SearchCoinTypesAsync(Query, SearchLimit);
                else
                {
                    _total = await _catalogue.CountAsync(filter);
                    list = await _catalogue.GetPageAsync(_page * pageSize, pageSize, filter);
                }
            }
            finally
            {
                _dbGate.Release();
            }
            // A newer reload may have started during the query, and this result must not overwrite
            // it.
            if (token != _reloadToken)
                return;
            Items.Clear();
            foreach (var t in list)
            {
                _userObv.TryGetValue(t.Id, out var obv);
                _userRev.TryGetValue(t.Id, out var rev);
                // Overlay paths are null when the user has no matching image.
                Items.Add(new CoinTypeListItem(t, obv, rev, _wantedIds.Contains(t.Id)));
            }

            if (searching)
            {
                ResultSummary = $"{Items.Count} {L.T("CatResultsFor")} « {Query} »";
                PageInfo = "";
                CanPrev = CanNext = false;
            }
            else
            {
                // With a total of 51 and a page size of 25, Ceiling(2.04) gives 3 pages. A total
                // of 0 still counts as 1 page, which shows the item count instead of a page
                // counter.
                var pages = Math.Max(1, (int)Math.Ceiling(_total / (double)pageSize));
                ResultSummary = $"{_total:N0} {L.T("CatTypesInCatalogue")}";
                PageInfo = pages == 1 ? $"{Items.Count} {L.T("CatShown")}" : $"{L.T("CatPage")} {_page + 1} / {pages}";
                CanPrev = _page > 0;
                CanNext = _page < pages - 1;
            }
        }
        finally
        {
            // Only the latest reload clears the busy flag, so an abandoned one cannot hide the
            // progress of the running one.
            if (token == _reloadToken)
                IsBusy = false;
        }
    }

    [RelayCommand]
    private void ShowGrid() => IsListView = false;

    [RelayCommand]
    private void ShowList() => IsListView = true;

    [RelayCommand]
    private void NextPage()
    {
        // CanNext comes from the last non-search reload and is false in search mode.
        if (CanNext)
        {
            _page++;
            _ = ReloadAsync();
        }
    }

    [RelayCommand]
    private void PrevPage()
    {
        if (CanPrev)
        {
            _page--;
            _ = ReloadAsync();
        }
    }

    [ObservableProperty] private bool _detailVisible;

    [ObservableProperty] private string _detailTitle = "";
    [ObservableProperty] private string _detailSubtitle = "";
    [ObservableProperty] private string _detailDescription = "";
    [ObservableProperty] private string _detailAuthority = "—";
    [ObservableProperty] private string _detailMint = "—";
    [ObservableProperty] private string _detailDate = "—";
    [ObservableProperty] private string _detailMaterial = "—";
    [ObservableProperty] private string _detailReference = "—";
    [ObservableProperty] private string _detailNature = "—";
    [ObservableProperty] private int _detailTab;
    [ObservableProperty] private bool _hasDetailDescription;
    [ObservableProperty] private string? _detailObverseDescription;
    [ObservableProperty] private string? _detailReverseDescription;
    [ObservableProperty] private string? _detailObverseImagePath;
    [ObservableProperty] private string? _detailReverseImagePath;
    [ObservableProperty] private bool _detailHasReverse;
    [ObservableProperty] private bool _zoomVisible;
    [ObservableProperty] private string? _zoomImagePath;

    [RelayCommand]
    private void SelectTab(string? index)
    {
        // The tab index arrives as a string command parameter; non-numeric input is ignored.
        if (int.TryParse(index, out var tab))
            DetailTab = tab;
    }

    private static string DescriptionOf(CoinType t)
    {
        // Prefers the display description; otherwise joins the trimmed non-blank obverse and
        // reverse texts line by line, giving an empty string when both are blank.
        if (!string.IsNullOrWhiteSpace(t.DisplayDescriptionLocalized))
            return t.DisplayDescriptionLocalized.Trim();
        return string.Join(Environment.NewLine,
            new[] { t.ObverseDescriptionLocalized, t.ReverseDescriptionLocalized }
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(s => s!.Trim()));
    }

    /// <summary>
    /// Marks the selected item, then reads the type and the whole collection under the gate,
    /// skipping the collection read when the type is missing. A missing type returns with the panel
    /// unchanged.
    /// </summary>
    public async Task SelectAsync(CoinTypeListItem item)
    {
        foreach (var x in Items)
            x.IsSelected = x == item;
        CoinType? t;
        IReadOnlyList<CollectionCoin> owned;
        await _dbGate.WaitAsync();
        try
        {
            t = await _catalogue.GetByIdAsync(item.Id);
            owned = t is null ? Array.Empty<CollectionCoin>() : await _collection.GetAllAsync();
        }
        finally
        {
            _dbGate.Release();
        }

        if (t is null)
            return;
        _detailId = t.Id;
        DetailDescription = DescriptionOf(t);
        HasDetailDescription = DetailDescription.Length > 0;
        // Opens on tab 1 when there is no description to show on tab 0.
        DetailTab = HasDetailDescription ? 0 : 1;
        // The check is on the raw country, but the localized form is what gets shown.
        DetailTitle = string.IsNullOrWhiteSpace(t.IssuingCountry) ? L.T("CatCoinFallback") : t.IssuingCountryLocalized;
        // Blank parts are dropped, so a denomination and a date with no mint mark give two parts
        // joined by one separator.
        DetailSubtitle = string.Join(" — ", new[] { t.Denomination, t.MintMark, CoinFormat.DateRange(t.DateFrom, t.DateTo) }
            .Where(s => !string.IsNullOrWhiteSpace(s)));
        DetailAuthority = Dash(t.IssuingCountryLocalized);
        DetailMint = Dash(t.MintMark);
        DetailDate = Dash(CoinFormat.DateRange(t.DateFrom, t.DateTo));
        DetailMaterial = Dash(t.CompositionLocalized);
        DetailReference = Dash(t.ReferencePrimary ?? t.KmNumber ?? t.NumistaNumber);
        DetailNature = t.Kind == CoinKind.Commemorative2Euro ? L.T("CatNatureCommemorativeSingular") : L.T("NatureCirculation");
        DetailObverseDescription = t.ObverseDescriptionLocalized;
        DetailReverseDescription = t.ReverseDescriptionLocalized;

        // The catalogue obverse falls back to the first image of any side; the reverse must truly
        // be a reverse.
        var obverse = t.Images.FirstOrDefault(i => i.Side == ImageSide.Obverse)
                      ?? t.Images.FirstOrDefault();
        var reverse = t.Images.FirstOrDefault(i => i.Side == ImageSide.Reverse);
        DetailObverseImagePath = obverse?.LocalPath;
        DetailReverseImagePath = reverse?.LocalPath;
        DetailHasReverse = reverse != null;

        // The collection is read fresh here, not taken from the cached overlays. The first owned
        // coin of the type overrides each side only when it has a user image for that side, using
        // the same rules as LoadCollectionOverlaysAsync.
        var ownedMatch = owned.FirstOrDefault(c => c.CoinTypeId == t.Id);
        if (ownedMatch is not null)
        {
            var obv = ownedMatch.Images.FirstOrDefault(i => i.IsUserOwned && i.Side == ImageSide.Obverse)
                      ?? ownedMatch.Images.FirstOrDefault(i => i.IsUserOwned);
            var rev = ownedMatch.Images.FirstOrDefault(i => i.IsUserOwned && i.Side == ImageSide.Reverse);
            if (obv is not null)
                DetailObverseImagePath = obv.LocalPath;
            if (rev is not null)
            {
                DetailReverseImagePath = rev.LocalPath;
                DetailHasReverse = true;
            }
        }

        DetailVisible = true;
    }

    [RelayCommand]
    private void CloseDetail() => DetailVisible = false;

    [RelayCommand]
    private void ShowZoom(string? path)
    {
        // Blank paths are ignored so the zoom never opens empty.
        if (string.IsNullOrWhiteSpace(path))
            return;
        ZoomImagePath = path;
        ZoomVisible = true;
    }

    [RelayCommand]
    private void CloseZoom() => ZoomVisible = false;

    /// <summary>
    /// The item flag is updated only after the store call succeeds, so an exception leaves the
    /// display unchanged. _wantedIds follows it, so the next reload shows the new state.
    /// </summary>
    public async Task ToggleWishlistAsync(CoinTypeListItem item)
    {
        var newValue = !item.IsWanted;
        await _wishlist.SetWantedAsync(item.Id, newValue);
        item.IsWanted = newValue;
        if (newValue) _wantedIds.Add(item.Id); else _wantedIds.Remove(item.Id);
    }

    public async Task DeleteTypeAsync(CoinTypeListItem item)
    {
        // The confirmation label joins the non-blank authority and denomination; if the user
        // declines, nothing is deleted.
        var dialog = _sp.GetRequiredService<DialogService>();
        var label = string.Join(" — ", new[] { item.Authority, item.Denomination }
            .Where(s => !string.IsNullOrWhiteSpace(s)));
        var ok = await dialog.ConfirmAsync(
            L.T("CatDeleteTitle"),
            $"{L.T("CatDeleteConfirm1")} « {label} » {L.T("CatDeleteConfirm2")}\n" +
            L.T("CatDeleteConfirm3"));
        if (!ok)
            return;

        // Only the current page is changed in place: the item is removed and the total is
        // decremented, floored at 0, without reloading. Page info and navigation stay as they were
        // until the next reload. The delete goes through the same gate as the reads.
        await _dbGate.WaitAsync();
        try
        {
            await _catalogue.DeleteTypeAsync(item.Id);
        }
        finally
        {
            _dbGate.Release();
        }
        Items.Remove(item);
        // Closes the detail panel if it was showing the deleted type.
        if (_detailId == item.Id)
            DetailVisible = false;
        _total = Math.Max(0, _total - 1);
        _sp.GetRequiredService<NotificationService>().Notify(L.T("NotifyTypeDeleted"));
    }

    [RelayCommand]
    private void OpenFullFiche()
    {
        if (_detailId is not { } id)
            return;
        // The id is passed as an extra constructor argument beside the services that
        // ActivatorUtilities resolves from the provider.
        var vm = ActivatorUtilities.CreateInstance<CoinTypeDetailViewModel>(_sp, id);
        _navigation.Navigate(vm);
    }

    [RelayCommand]
    private void AddDetailToCollection()
    {
        // Does nothing until a type has been shown in the detail panel.
        if (_detailId is not { } id)
            return;
        var vm = CollectionCoinEditViewModel.Create(_sp, null, id, null);
        _navigation.Navigate(vm);
    }

    /// <summary>
    /// Gives the detail fields a visible placeholder when a value is blank.
    /// </summary>
    private static string Dash(string? v) => string.IsNullOrWhiteSpace(v) ? "—" : v;
}
