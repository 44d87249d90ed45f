using CommunityToolkit.Mvvm.ComponentModel;

namespace EuroDesk.App.Services;

/// <summary>Le view model affiché dans la zone de contenu de la fenêtre principale.</summary>
public partial class NavigationService : ObservableObject
{
    [ObservableProperty] private object? _current;

    public void Navigate(object viewModel) => Current = viewModel;
}
