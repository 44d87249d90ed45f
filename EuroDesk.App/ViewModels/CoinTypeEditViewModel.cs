/*
 * The view model loads one coin type by id into editable string properties, lets the user pick or
 * remove the obverse and reverse images, and on save rebuilds a CoinType from the form and hands
 * it to the editorial override service. The constructor starts the load and keeps its task, and
 * Save awaits that task before writing anything. Four flags record what happened to each image
 * side during the session, and only newly picked files are copied into image storage before the
 * override is saved. Numbers are shown and parsed with the fr-FR culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EuroDesk.App.Services;
using EuroDesk.Core;
using EuroDesk.Core.Catalogue;
using EuroDesk.Core.Entities;
using EuroDesk.Core.Images;
using Microsoft.Extensions.DependencyInjection;

namespace EuroDesk.App.ViewModels;

/// <summary>
/// Carte éditable d'un type : métadonnées + images. L'enregistrement écrit un override local (la collection
/// et les numéros de catalogue sont intouchables).
/// </summary>
public partial class CoinTypeEditViewModel : ViewModelBase
{
    /// <summary>
    /// One culture formats numbers on load and parses them on save, so values round-trip: a weight
    /// of 7.5 is shown as "7,5" and reads back as 7.5.
    /// </summary>
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-FR");

    /// <summary>
    /// True only for a non-blank path; the attribute on the backing field raises change
    /// notification for this property whenever the path changes.
    /// </summary>
    public bool HasObverseImage => !string.IsNullOrWhiteSpace(ObverseImagePath);
    public bool HasReverseImage => !string.IsNullOrWhiteSpace(ReverseImagePath);

    [ObservableProperty] private string _typeTitle = "";
    [ObservableProperty] private string _typeSubtitle = "";
    [NotifyPropertyChangedFor(nameof(HasObverseImage))] [ObservableProperty] private string? _obverseImagePath;
    [NotifyPropertyChangedFor(nameof(HasReverseImage))] [ObservableProperty] private string? _reverseImagePath;

    [ObservableProperty] private string _authority = "";
    [ObservableProperty] private string _tribe = "";
    [ObservableProperty] private string _denomination = "";
    [ObservableProperty] private string _material = "";
    [ObservableProperty] private string _mint = "";
    [ObservableProperty] private string _region = "";
    [ObservableProperty] private string _typeFormat = "";

    [ObservableProperty] private string _weightText = "";
    [ObservableProperty] private string _diameterText = "";
    [ObservableProperty] private string _axisText = "";

    [ObservableProperty] private string _dateFromText = "";
    [ObservableProperty] private string _dateToText = "";

    [ObservableProperty] private string _description = "";
    [ObservableProperty] private string _obverseLegend = "";
    [ObservableProperty] private string _obverseDescription = "";
    [ObservableProperty] private string _reverseLegend = "";
    [ObservableProperty] private string _reverseDescription = "";

    [ObservableProperty] private string _referencePrimary = "";
    [ObservableProperty] private string _ricReference = "";
    [ObservableProperty] private string _crawfordReference = "";
    [ObservableProperty] private string _notes = "";

    /// <summary>
    /// The pick lists come from the core catalogues, and the editable fields stay free text, so a
    /// value outside these lists is still kept.
    /// </summary>
    public string[] Materials { get; } = MaterialCatalog.All;
    public string[] Denominations { get; } = DenominationCatalog.All;

    private readonly Guid _id;
    private readonly ICatalogueService _catalogue;
    private readonly IEditorialOverrideService _overrides;
    private readonly IImageStorage _imageStorage;
    private readonly DialogService _dialog;
    private readonly NavigationService _navigation;
    private readonly NotificationService _notifications;
    private readonly IServiceProvider _sp;

    // Changements d'image à la sauvegarde : _picked = nouvelle image, _cleared = retrait, ni l'un ni l'autre = inchangé.
    private bool _obversePicked;
    private bool _reversePicked;
    private bool _obverseCleared;
    private bool _reverseCleared;

    // The load started by the constructor; Save waits for it.
    private readonly Task _load;

    public CoinTypeEditViewModel(
        Guid id,
        ICatalogueService catalogue,
        IEditorialOverrideService overrides,
        IImageStorage imageStorage,
        DialogService dialog,
        NavigationService navigation,
        NotificationService notifications,
        IServiceProvider sp)
    {
        _id = id;
        _catalogue = catalogue;
        _overrides = overrides;
        _imageStorage = imageStorage;
        _dialog = dialog;
        _navigation = navigation;
        _notifications = notifications;
        _sp = sp;
        // The task is not awaited here, so a catalogue exception does not escape the constructor;
        // it is kept in _load and surfaces again when Save awaits it.
        _load = LoadAsync();
    }

    /// <summary>
    /// GetRequiredService throws if any dependency is not registered; the provider itself is kept
    /// so NavigateToDetail can build the detail view model later.
    /// </summary>
    public static CoinTypeEditViewModel Create(IServiceProvider sp, Guid id) =>
        new(id,
            sp.GetRequiredService<ICatalogueService>(),
            sp.GetRequiredService<IEditorialOverrideService>(),
            sp.GetRequiredService<IImageStorage>(),
            sp.GetRequiredService<DialogService>(),
            sp.GetRequiredService<NavigationService>(),
            sp.GetRequiredService<NotificationService>(),
            sp);

    private async Task LoadAsync()
    {
        CoinType? type;
        try
        {
            type = await _catalogue.GetByIdAsync(_id);
        }
        catch (Exception ex)
        {
            // The failure is shown at once; the form stays empty and Save, which awaits this load,
            // fails with it.
            _notifications.Notify(L.T("CrashAvoided") + " " + ex.Message);
            throw;
        }
        // When no type has this id, every property keeps its empty default and no notification is
        // shown.
        if (type is null) return;

        // The title falls back from the localized issuing country to the tribe, and then to a
        // localized default text.
        TypeTitle = type.IssuingCountryLocalized ?? type.Tribe ?? L.T("EditTypeFallback");
        // Blank parts are dropped before joining, so "Denier" and "Lugdunum" give "Denier —
        // Lugdunum", one part alone gives no dash, and none gives an empty subtitle.
        TypeSubtitle = string.Join(" — ", new[] { type.Denomination, type.Mint }
            .Where(s => !string.IsNullOrWhiteSpace(s)));

        // With no image marked Obverse, the first image of any side is used, so a type whose only
        // image is a reverse shows that same file in both slots.
        var obverse = type.Images.FirstOrDefault(i => i.Side == ImageSide.Obverse) ?? type.Images.FirstOrDefault();
        var reverse = type.Images.FirstOrDefault(i => i.Side == ImageSide.Reverse);
        ObverseImagePath = obverse?.LocalPath;
        ReverseImagePath = reverse?.LocalPath;

        Authority = type.Authority ?? "";
        Tribe = type.Tribe ?? "";
        Denomination = type.Denomination ?? "";
        Material = type.Material ?? "";
        Mint = type.Mint ?? "";
        Region = type.Region ?? "";
        TypeFormat = type.TypeFormat ?? "";

        // Missing measurements become empty text rather than "0", so Save turns them back into
        // null.
        WeightText = type.WeightGrams?.ToString(Fr) ?? "";
        DiameterText = type.DiameterMm?.ToString(Fr) ?? "";
        AxisText = type.AxisHours?.ToString(Fr) ?? "";

        DateFromText = type.DateFrom?.ToString(Fr) ?? "";
        DateToText = type.DateTo?.ToString(Fr) ?? "";

        Description = type.FrenchDisplayDescription ?? "";
        ObverseLegend = type.ObverseLegend ?? "";
        ObverseDescription = type.ObverseDescription ?? "";
        ReverseLegend = type.ReverseLegend ?? "";
        ReverseDescription = type.ReverseDescription ?? "";

        ReferencePrimary = type.ReferencePrimary ?? "";
        RicReference = type.RicReference ?? "";
        CrawfordReference = type.CrawfordReference ?? "";
        Notes = type.Notes ?? "";
    }

    [RelayCommand]
    private async Task Save()
    {
        // A failed load fails the save too, through the app's error handler, so the empty form is
        // never written over the type's values.
        await _load;
        // Only the id and the edited fields are set; blank text becomes null, and text that does
        // not parse also becomes null, so a mistyped number is saved as no value.
        var type = new CoinType
        {
            Id = _id,
            Authority = NullIfEmpty(Authority),
            Tribe = NullIfEmpty(Tribe),
            Denomination = NullIfEmpty(Denomination),
            Material = NullIfEmpty(Material),
            Mint = NullIfEmpty(Mint),
            Region = NullIfEmpty(Region),
            TypeFormat = NullIfEmpty(TypeFormat),
            WeightGrams = ParseDecimal(WeightText),
            DiameterMm = ParseDecimal(DiameterText),
            AxisHours = ParseInt(AxisText),
            DateFrom = ParseYear(DateFromText),
            DateTo = ParseYear(DateToText),
            FrenchDisplayDescription = NullIfEmpty(Description),
            ObverseLegend = NullIfEmpty(ObverseLegend),
            ObverseDescription = NullIfEmpty(ObverseDescription),
            ReverseLegend = NullIfEmpty(ReverseLegend),
            ReverseDescription = NullIfEmpty(ReverseDescription),
            ReferencePrimary = NullIfEmpty(ReferencePrimary),
            RicReference = NullIfEmpty(RicReference),
            CrawfordReference = NullIfEmpty(CrawfordReference),
            Notes = NullIfEmpty(Notes),
        };

        // Any failure in image import or the override write is reported and the method returns
        // without navigating, so the user keeps the form and the entries.
        try
        {
            // Nouvelle image choisie : on l'importe dans le stockage collection avant d'écrire l'override.
            string? obversePath = null, obverseSha = null, reversePath = null, reverseSha = null;
            // An image is imported only if it was picked in this session and the file still
            // exists; a path loaded from the catalogue is never re-imported, and a picked file
            // deleted since passes null for that side.
            if (_obversePicked && !string.IsNullOrWhiteSpace(ObverseImagePath) && File.Exists(ObverseImagePath))
            {
                var stored = await _imageStorage.SaveCollectionImageAsync(ObverseImagePath);
                obversePath = stored.LocalPath;
                obverseSha = stored.Sha256;
            }
            if (_reversePicked && !string.IsNullOrWhiteSpace(ReverseImagePath) && File.Exists(ReverseImagePath))
            {
                var stored = await _imageStorage.SaveCollectionImageAsync(ReverseImagePath);
                reversePath = stored.LocalPath;
                reverseSha = stored.Sha256;
            }

            // Path and hash stay null for a side with no new image, and the clear flags tell the
            // service which sides were removed.
            await _overrides.SaveAsync(type, obversePath, obverseSha, reversePath, reverseSha,
                _obverseCleared, _reverseCleared);
        }
        catch (Exception ex)
        {
            _notifications.Notify(L.T("EditSaveFailed") + " " + ex.Message);
            return;
        }

        // Navigation happens only after a successful save, and it replaces this view with a fresh
        // detail view model.
        _notifications.Notify(L.T("EditSheetUpdated"));
        NavigateToDetail();
    }

    [RelayCommand]
    private async Task PickObverse()
    {
        // A null path means the dialog was cancelled, so the image and the flags stay as they
        // were.
        var path = await _dialog.PickImageAsync();
        if (path is null) return;
        ObverseImagePath = path;
        // Picking resets the cleared flag, so a pick made after a removal counts as a replacement.
        _obversePicked = true;
        _obverseCleared = false;
    }

    [RelayCommand]
    private async Task PickReverse()
    {
        var path = await _dialog.PickImageAsync();
        if (path is null) return;
        ReverseImagePath = path;
        _reversePicked = true;
        _reverseCleared = false;
    }

    [RelayCommand]
    private void RemoveObverse()
    {
        // Removing resets the picked flag, so a file picked earlier is not imported on save.
        ObverseImagePath = null;
        _obversePicked = false;
        _obverseCleared = true;
    }

    [RelayCommand]
    private void RemoveReverse()
    {
        ReverseImagePath = null;
        _reversePicked = false;
        _reverseCleared = true;
    }

    [RelayCommand]
    private void Cancel() => NavigateToDetail();

    /// <summary>
    /// ActivatorUtilities passes _id as the extra constructor argument and resolves the other
    /// parameters from the provider; both Save and Cancel end here.
    /// </summary>
    private void NavigateToDetail()
        => _navigation.Navigate(ActivatorUtilities.CreateInstance<CoinTypeDetailViewModel>(_sp, _id));

    // --- Analyseurs d'entrée (fr-FR d'abord, invariant en repli pour les décimaux : les saisies collées en anglais passent) ---

    private static string? NullIfEmpty(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>
    /// Years and integers accept only fr-FR integers, with an optional sign and surrounding spaces:
    /// "-27" gives -27, while "27,5" or "abc" give null, with no invariant fallback.
    /// </summary>
    private static int? ParseYear(string? text) =>
        int.TryParse((text ?? "").Trim(), NumberStyles.Integer, Fr, out var v) ? v : null;

    private static int? ParseInt(string? text) =>
        int.TryParse((text ?? "").Trim(), NumberStyles.Integer, Fr, out var v) ? v : null;

    private static decimal? ParseDecimal(string? text)
    {
        // Null or whitespace input gives null before any parsing is tried.
        if (string.IsNullOrWhiteSpace(text)) return null;
        var t = text.Trim();
        // fr-FR reads a comma as the decimal mark, so "7,5" gives 7.5, and "1,234" is read here as
        // 1.234, not 1234.
        if (decimal.TryParse(t, NumberStyles.Number, Fr, out var v)) return v;
        // Reached only when fr-FR fails, for example "7.5", which the invariant culture reads as
        // 7.5.
        if (decimal.TryParse(t, NumberStyles.Number, CultureInfo.InvariantCulture, out v)) return v;
        return null;
    }
}
