using Avalonia.Controls;

namespace EuroDesk.App.Views;

/// <summary>The coin type sheet; all behaviour lives in CoinTypeDetailViewModel.</summary>
public partial class CoinTypeDetailView : UserControl
{
    public CoinTypeDetailView()
    {
        InitializeComponent();
    }
}
