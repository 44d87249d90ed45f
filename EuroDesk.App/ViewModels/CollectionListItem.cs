using EuroDesk.App.Services;
using EuroDesk.Core;
using EuroDesk.Core.Entities;

namespace EuroDesk.App.ViewModels;

/// <summary>
/// Une ligne de la collection ou de la liste des ventes : un instantané de la pièce, les champs
/// de la pièce l'emportant sur ceux de son type.
/// </summary>
public class CollectionListItem
{
    public Guid Id { get; }
    public string InventoryNumber { get; }
    public string Title { get; }
    public string Subtitle { get; }
    public string? ImagePath { get; }

    public CollectionListItem(CollectionCoin c)
    {
        var t = c.CoinType;
        Id = c.Id;
        InventoryNumber = c.InventoryNumber;
        var country = c.Authority ?? t?.Authority;
        Title = Join(" — ", string.IsNullOrWhiteSpace(country) ? null : CatalogTerms.Country(country), c.Denomination ?? t?.Denomination);
        if (Title.Length == 0) Title = L.T("CceCoinToIdentify");
        Subtitle = Join(" · ", c.DateText ?? (t is null ? null : CoinFormat.DateRange(t.DateFrom, t.DateTo)), c.Grade);
        // The user's obverse photo first, then the type's image.
        ImagePath = (c.Images.FirstOrDefault(i => i.IsUserOwned && i.Side == ImageSide.Obverse)
                     ?? c.Images.FirstOrDefault(i => i.IsUserOwned)
                     ?? t?.Images.FirstOrDefault(i => i.Side == ImageSide.Obverse)
                     ?? t?.Images.FirstOrDefault())?.LocalPath;
    }

    private static string Join(string separator, params string?[] parts) =>
        string.Join(separator, parts.Where(p => !string.IsNullOrWhiteSpace(p)));
}
