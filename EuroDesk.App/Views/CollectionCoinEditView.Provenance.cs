using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Input;
using Avalonia.VisualTree;
using EuroDesk.App.Converters;
using EuroDesk.App.ViewModels;
using EuroDesk.Core.Collection;
using EuroDesk.Core.Entities;

namespace EuroDesk.App.Views;

public partial class CollectionCoinEditView : UserControl
{
    private static readonly PathToBitmapConverter PathToBitmap = new PathToBitmapConverter();

    /// <summary>
    /// Builds one provenance row: the details take the remaining width and the remove button keeps
    /// its own size.
    /// </summary>
    private static Control BuildProvenanceRow(ProvenanceEvent ev)
    {
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 3, 0, 3)
        };

        var details = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(details, 0);
        // A resource observable keeps the brush following resource changes instead of reading it
        // once.
        details.Bind(TextBlock.ForegroundProperty, details.GetResourceObservable("TextPrimaryBrush"));

        var year = new Run();
        year.Bind(Run.TextProperty, new Binding("Date.Year"));
        details.Inlines!.Add(year);
        // Plain spaces keep the four bound details apart on one line.
        details.Inlines.Add(" ");

        var auctionHouse = new Run();
        auctionHouse.Bind(Run.TextProperty, new Binding("AuctionHouse"));
        details.Inlines.Add(auctionHouse);
        details.Inlines.Add(" ");

        var collection = new Run();
        collection.Bind(Run.TextProperty, new Binding("Collection"));
        details.Inlines.Add(collection);
        details.Inlines.Add(" ");

        var seller = new Run();
        seller.Bind(Run.TextProperty, new Binding("Seller"));
        details.Inlines.Add(seller);

        row.Children.Add(details);

        var remove = new Button
        {
            Content = "✕",
            Padding = new Thickness(8, 4, 8, 4)
        };
        Grid.SetColumn(remove, 1);
        remove.Classes.Add("ghost");
        // The row's DataContext is the event, so the command is taken from the nearest
        // ItemsControl's DataContext, the edit view model. It resolves only once the row sits
        // inside an ItemsControl.
        remove.Bind(Button.CommandProperty, new Binding("DataContext." + nameof(CollectionCoinEditViewModel.RemoveProvenanceCommand))
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ItemsControl)
            }
        });
        // An empty binding passes the row's own DataContext, the event, as the parameter to
        // RemoveProvenanceCommand.
        remove.Bind(Button.CommandParameterProperty, new Binding());

        row.Children.Add(remove);

        return row;
    }
}
