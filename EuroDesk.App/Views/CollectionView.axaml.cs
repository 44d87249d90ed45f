/*
 * Code-behind that only loads its XAML; the bound view model holds the behaviour.
 */
using Avalonia.Controls;

namespace EuroDesk.App.Views;

public partial class CollectionView : UserControl
{
    public CollectionView()
    {
        InitializeComponent();
    }
}
