/*
 * Avalonia user control whose constructor builds its visual tree from the paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using DeskSuite.Localization;
using EuroDesk.App.ViewModels;
using Avalonia.Controls.Shapes;
using Avalonia.Media.Immutable;

namespace EuroDesk.App.Views;

public partial class CollectionCoinDetailView : UserControl
{
    public CollectionCoinDetailView()
    {
        // Named child controls stay null until this call loads the markup, so it must run first.
        InitializeComponent();
    }
}
