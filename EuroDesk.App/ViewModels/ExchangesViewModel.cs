/*
 * Loads the coins flagged for sale into an observable list for the view and derives an empty flag
 * and a localized count summary from it. It also navigates to the full collection or to the edit
 * view of a chosen item. The constructor starts loading without awaiting it, so Items may fill
 * only after construction returns.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using EuroDesk.App.Services;
using EuroDesk.Core.Collection;

namespace EuroDesk.App.ViewModels;

/// <summary>
/// Verkaufsliste: Exemplare mit ForSale-Flag in einer
/// abgegrenzten Arbeitsliste — zum Verkauf oder Tausch.
/// </summary>
public partial class ExchangesViewModel : ViewModelBase
{
    private readonly ICollectionService _collection;
    private readonly IServiceProvider _sp;
    private readonly NavigationService _navigation;

    public ObservableCollection<CollectionListItem> Items { get; } = [];

    [ObservableProperty] private bool _isEmpty;

    [ObservableProperty] private string _summary = "";

    public ExchangesViewModel(ICollectionService collection, IServiceProvider sp, NavigationService navigation)
    {
        _collection = collection;
        _sp = sp;
        _navigation = navigation;

        LoadAsync();
    }

    private async Task LoadAsync()
    {
        var coins = await _collection.GetForSaleAsync();
        Items.Clear();
        foreach (var e in coins) Items.Add(new CollectionListItem(e));

        // Both values are set after the list is filled, so they reflect the fetched count; for
        // example, 3 coins give "3 " followed by the localized ExForExchange text.
        IsEmpty = Items.Count == 0;
        Summary = $"{Items.Count} {L.T("ExForExchange")}";
    }

    [RelayCommand]
    private void OpenCollection() => _navigation.Navigate(_sp.GetRequiredService<CollectionViewModel>());

    public void Open(CollectionListItem item) =>
        _navigation.Navigate(CollectionCoinEditViewModel.Create(_sp, item.Id, null, null));
}
