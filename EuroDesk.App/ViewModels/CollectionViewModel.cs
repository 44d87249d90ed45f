/*
 * Lists the collection coins as CollectionListItem rows, loaded once by a fire-and-forget call
 * from the constructor; IsEmpty and the count summary are set after the rows. Opening a row
 * navigates to a detail view model built for that coin's id, and adding starts the editor with no
 * coin and no type.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EuroDesk.App.Services;
using EuroDesk.Core.Collection;
using Microsoft.Extensions.DependencyInjection;

namespace EuroDesk.App.ViewModels;

/// <summary>
/// Ma collection : les pièces en lignes ; une ligne ouvre la fiche de la pièce, et une pièce sans
/// type du catalogue s'ajoute d'ici.
/// </summary>
public partial class CollectionViewModel : ViewModelBase
{
    private readonly ICollectionService _collection;
    private readonly IServiceProvider _sp;
    private readonly NavigationService _navigation;

    public ObservableCollection<CollectionListItem> Items { get; } = [];

    [ObservableProperty] private bool _isEmpty;

    [ObservableProperty] private string _summary = "";

    public CollectionViewModel(ICollectionService collection, IServiceProvider sp, NavigationService navigation)
    {
        _collection = collection;
        _sp = sp;
        _navigation = navigation;
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Rows appear once GetAllAsync returns; IsEmpty stays false until then, even for an empty
        // collection.
        foreach (var c in await _collection.GetAllAsync()) Items.Add(new CollectionListItem(c));
        IsEmpty = Items.Count == 0;
        Summary = $"{Items.Count} {L.T("ColCoins")}";
    }

    [RelayCommand]
    private void Open(CollectionListItem item) =>
        _navigation.Navigate(ActivatorUtilities.CreateInstance<CollectionCoinDetailViewModel>(_sp, item.Id));

    [RelayCommand]
    private void AddCoin() => _navigation.Navigate(CollectionCoinEditViewModel.Create(_sp, null, null));
}
