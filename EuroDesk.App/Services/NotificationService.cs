using CommunityToolkit.Mvvm.ComponentModel;

namespace EuroDesk.App.Services;

/// <summary>La ligne de notification de la fenêtre principale.</summary>
public partial class NotificationService : ObservableObject
{
    [ObservableProperty] private string? _message;

    public void Notify(string message) => Message = message;
}
