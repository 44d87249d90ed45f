using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace EuroDesk.App.Views;

/// <summary>
/// Editor del tipo di moneta: un'unica pagina scorrevole con immagini,
/// identificazione, descrizione, iscrizioni, riferimenti e note.
/// </summary>
public partial class CoinTypeEditView : UserControl
{
    /// <summary>
    /// Built from the matching XAML; bindings are compiled against
    /// CoinTypeEditViewModel (TypeTitle, SaveCommand, etc.).
    /// </summary>
    public CoinTypeEditView()
    {
        // Must run first: it loads the XAML tree, so the named controls and styles exist.
        InitializeComponent();
    }
}
