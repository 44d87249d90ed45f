/*
 * Code-behind that forwards button clicks to CatalogueViewModel, taking the row's CoinTypeListItem
 * from the sender's DataContext; a pointer press on the zoom overlay closes the zoom.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using EuroDesk.App.ViewModels;

namespace EuroDesk.App.Views;

public partial class CatalogueView : UserControl
{
    public CatalogueView() => InitializeComponent();

    private CatalogueViewModel Vm => (CatalogueViewModel)DataContext!;

    private static CoinTypeListItem Item(object? sender) => (CoinTypeListItem)((Control)sender!).DataContext!;

    /// <summary>
    /// async void fits the event handler signature while still awaiting the view model's task.
    /// </summary>
    private async void OnSelect(object? sender, RoutedEventArgs e) => await Vm.SelectAsync(Item(sender));

    private async void OnToggleWish(object? sender, RoutedEventArgs e) => await Vm.ToggleWishlistAsync(Item(sender));

    private async void OnDelete(object? sender, RoutedEventArgs e) => await Vm.DeleteTypeAsync(Item(sender));

    private void OnZoomPressed(object? sender, PointerPressedEventArgs e) => Vm.CloseZoomCommand.Execute(null);
}
