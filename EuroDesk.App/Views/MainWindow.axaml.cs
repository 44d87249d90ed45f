/*
 * Main window code-behind; it only loads the XAML layout.
 */
using Avalonia.Controls;

namespace EuroDesk.App.Views;

public partial class MainWindow : Window
{
    public MainWindow() => InitializeComponent();
}
