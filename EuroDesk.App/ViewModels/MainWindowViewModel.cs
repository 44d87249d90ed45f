/*
 * Exposes the shared navigation and notification services to the main window and switches its
 * content area. The catalogue and exchanges views get a new view model on each click; the
 * collection comes from the container, which registers it as transient, so it also reloads each
 * time.
 */
using CommunityToolkit.Mvvm.Input;
using EuroDesk.App.Services;
using Microsoft.Extensions.DependencyInjection;

namespace EuroDesk.App.ViewModels;

/// <summary>La fenêtre principale : la barre de navigation, la vue courante et la notification.</summary>
public partial class MainWindowViewModel(IServiceProvider sp, NavigationService navigation, NotificationService notifications) : ViewModelBase
{
    public NavigationService Navigation { get; } = navigation;
    public NotificationService Notifications { get; } = notifications;

    [RelayCommand]
    private void ShowCatalogue() => Navigation.Navigate(ActivatorUtilities.CreateInstance<CatalogueViewModel>(sp));

    [RelayCommand]
    private void ShowCollection() => Navigation.Navigate(sp.GetRequiredService<CollectionViewModel>());

    [RelayCommand]
    private void ShowExchanges() => Navigation.Navigate(ActivatorUtilities.CreateInstance<ExchangesViewModel>(sp));
}
