/*
 * Turns a catalogue coin type into display-ready strings for one list row. Labels and image paths
 * are resolved once in the constructor, so the bindings read fixed values. Afterwards only the
 * selection and wanted flags can change, and they raise change notifications.
 */
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EuroDesk.Core;
using EuroDesk.Core.Entities;

namespace EuroDesk.App.ViewModels;

/// <summary>
/// One row in the coins/banknotes list; wraps a <see cref="CoinType"/> for binding.
/// </summary>
public partial class CoinTypeListItem : ObservableObject
{
    public System.Guid Id { get; }
    public string Authority { get; }
    public string Denomination { get; }
    public string MintAndDate { get; }
    public string Reference { get; }
    public string Material { get; }
    public string NatureLabel { get; }
    public string? ObverseImagePath { get; }
    public string? ReverseImagePath { get; }

    /// <summary>The obverse image.</summary>
    public string? ImagePath => ObverseImagePath;
    public bool HasImage => !string.IsNullOrWhiteSpace(ObverseImagePath);
    public bool HasReverse => !string.IsNullOrWhiteSpace(ReverseImagePath);

    [ObservableProperty] private bool _isSelected;

    /// <summary>Marked by the collector as wanted.</summary>
    [ObservableProperty] private bool _isWanted;

    public CoinTypeListItem(CoinType t, string? userObverse = null, string? userReverse = null,
        bool wanted = false)
    {
        Id = t.Id;
        // An empty or whitespace authority shows the localized unknown-country label. Otherwise
        // the localized issuing country is shown rather than the raw authority text.
        Authority = string.IsNullOrWhiteSpace(t.Authority) ? Services.L.T("CatUnknownCountry") : t.IssuingCountryLocalized;
        Denomination = t.Denomination ?? "";
        MintAndDate = CoinFormat.MintAndDate(t.Mint, t.DateFrom, t.DateTo);
        // Falls back from the primary reference to the KM number, then to an empty string.
        Reference = t.ReferencePrimary ?? t.KmNumber ?? "";
        Material = t.CompositionLocalized ?? "";
        NatureLabel = Nature(t.Kind);
        IsWanted = wanted;
        // A user-supplied path wins, then the first image marked obverse, then the first image of
        // any side. So a type with only a reverse image still gets a thumbnail here.
        ObverseImagePath = userObverse
            ?? t.Images.FirstOrDefault(i => i.Side == ImageSide.Obverse)?.LocalPath
            ?? t.Images.FirstOrDefault()?.LocalPath;
        // There is no any-side fallback here, so without a reverse image HasReverse stays false.
        ReverseImagePath = userReverse
            ?? t.Images.FirstOrDefault(i => i.Side == ImageSide.Reverse)?.LocalPath;
    }

    /// <summary>
    /// Any kind other than Commemorative2Euro, including values added later, is labelled as circulation.
    /// </summary>
    private static string Nature(CoinKind k) => k switch
    {
        CoinKind.Circulation   => Services.L.T("NatureCirculation"),
        CoinKind.Commemorative2Euro => Services.L.T("CatNatureCommemorativeSingular"),
        _                            => Services.L.T("NatureCirculation"),
    };
}
