/*
 * Maps a view model to its view by replacing "ViewModel" with "View" throughout the full type
 * name, for example EuroDesk.App.ViewModels.CollectionViewModel to
 * EuroDesk.App.Views.CollectionView; otherwise it shows a not-found text.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using EuroDesk.App.ViewModels;

namespace EuroDesk.App;

/// <summary>Associe XxxViewModel à la vue XxxView du même assembly.</summary>
public class ViewLocator : IDataTemplate
{
    public Control? Build(object? param)
    {
        var name = param!.GetType().FullName!.Replace("ViewModel", "View");
        return Type.GetType(name) is { } type
            ? (Control)Activator.CreateInstance(type)!
            : new TextBlock { Text = "Not found: " + name };
    }

    public bool Match(object? data) => data is ViewModelBase;
}
