/*
 * Builds the whole coin edit view in code. It is a scrollable column of cards (a header with
 * actions, photos, identification, specimen data, provenance and notes) whose inputs bind by
 * property name to the DataContext. A crop overlay sits on top of the form and is shown or hidden
 * by CropVisible. Pointer events on the crop canvas go to the OnCrop handlers, and Apply calls
 * OnCropApply. The crop controls are registered in a NameScope and kept in fields for those
 * handlers, so InitializeComponent has to run before any handler reads them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using Avalonia.Threading;
using EuroDesk.App.Converters;
using EuroDesk.App.Localization;
using EuroDesk.App.Services;
using EuroDesk.App.ViewModels;
using EuroDesk.Core.Entities;
using DeskSuite.Localization.Avalonia;

namespace EuroDesk.App.Views;

public partial class CollectionCoinEditView : UserControl
{
    // The crop panel's controls, read by the crop handlers; set in InitializeComponent.
    private Canvas CropCanvas = null!;
    private Rectangle CropRect = null!;
    /// <summary>
    /// CropRect starts hidden, with IsVisible set to false at creation.
    /// </summary>
    private Image CropImage = null!;

    /// <summary>
    /// Registers the PathToBitmap converter before any binding uses it. The crop overlay is the
    /// last child of the root Panel, so it is drawn above the scroll viewer when visible.
    /// </summary>
    private void InitializeComponent()
    {
        var pathToBitmap = new PathToBitmapConverter();
        Resources["PathToBitmap"] = pathToBitmap;

        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("field"))
        {
            Setters =
            {
                new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush")),
                new Setter(TextBlock.FontSizeProperty, 12d),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 4)),
            }
        });
        Styles.Add(new Style(x => x.OfType<TextBox>())
        {
            Setters = { new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(8)) }
        });

        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        header.Children.Add(new StackPanel
        {
            [Grid.ColumnProperty] = 0,
            Spacing = 2,
            Children =
            {
                new TextBlock { Classes = { "h1" }, [!TextBlock.TextProperty] = new Binding("PageTitle") },
                new TextBlock
                {
                    FontWeight = FontWeight.SemiBold,
                    [!TextBlock.TextProperty] = new Binding("TypeTitle"),
                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextPrimaryBrush"),
                },
                new TextBlock { Classes = { "muted" }, [!TextBlock.TextProperty] = new Binding("TypeSubtitle") },
            }
        });
        header.Children.Add(new StackPanel
        {
            [Grid.ColumnProperty] = 1,
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Top,
            Children =
            {
                new Button
                {
                    Content = Tr("CceExportPdf"),
                    Classes = { "ghost" },
                    [!Button.CommandProperty] = new Binding("ExportPdfCommand"),
                    [!Visual.IsVisibleProperty] = new Binding("IsEdit"),
                },
                new Button
                {
                    Content = Tr("CceDelete"),
                    Classes = { "ghost" },
                    [!Button.CommandProperty] = new Binding("DeleteCommand"),
                    [!Visual.IsVisibleProperty] = new Binding("IsEdit"),
                },
                new Button
                {
                    Content = Tr("CceCancel"),
                    Classes = { "ghost" },
                    [!Button.CommandProperty] = new Binding("CancelCommand"),
                },
                new Button
                {
                    Content = Tr("CceSave"),
                    Classes = { "accent" },
                    [!Button.CommandProperty] = new Binding("SaveCommand"),
                },
            }
        });

        var photos = new Grid { ColumnDefinitions = new ColumnDefinitions("*,16,*") };
        photos.Children.Add(new StackPanel
        {
            [Grid.ColumnProperty] = 0,
            Spacing = 8,
            Children =
            {
                PhotoFrame("CceObverse", "ObverseImagePath", "ObverseIsReference", pathToBitmap),
                new Button
                {
                    Content = Tr("CceAddObversePhoto"),
                    Classes = { "ghost" },
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    [!Button.CommandProperty] = new Binding("PickObverseCommand"),
                },
                new Button
                {
                    Content = Tr("CceCropObverse"),
                    Classes = { "ghost" },
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    [!Button.CommandProperty] = new Binding("CropObverseCommand"),
                    [!Visual.IsVisibleProperty] = new Binding("HasObverseUserPhoto"),
                },
            }
        });
        photos.Children.Add(new StackPanel
        {
            [Grid.ColumnProperty] = 2,
            Spacing = 8,
            Children =
            {
                PhotoFrame("CceReverse", "ReverseImagePath", "ReverseIsReference", pathToBitmap),
                new Button
                {
                    Content = Tr("CceAddReversePhoto"),
                    Classes = { "ghost" },
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    [!Button.CommandProperty] = new Binding("PickReverseCommand"),
                },
                new Button
                {
                    Content = Tr("CceCropReverse"),
                    Classes = { "ghost" },
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    [!Button.CommandProperty] = new Binding("CropReverseCommand"),
                    [!Visual.IsVisibleProperty] = new Binding("HasReverseUserPhoto"),
                },
            }
        });

        var identification = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,16,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            Children =
            {
                Field(0, 0, "CceIssuingCountry", new TextBox
                {
                    PlaceholderText = Tr("CcePlaceholderCountry"),
                    [!TextBox.TextProperty] = new Binding("Authority"),
                }),
                Field(0, 2, "CceDenomination", new AutoCompleteBox
                {
                    FilterMode = AutoCompleteFilterMode.Contains,
                    MinimumPrefixLength = 0,
                    PlaceholderText = Tr("CcePlaceholderDenom"),
                    [!AutoCompleteBox.TextProperty] = new Binding("Denomination"),
                    [!AutoCompleteBox.ItemsSourceProperty] = new Binding("Denominations"),
                }),
                Field(1, 0, "CceCompositionAlloy", new AutoCompleteBox
                {
                    FilterMode = AutoCompleteFilterMode.StartsWith,
                    MinimumPrefixLength = 0,
                    PlaceholderText = Tr("CcePlaceholderComposition"),
                    [!AutoCompleteBox.TextProperty] = new Binding("Material"),
                    [!AutoCompleteBox.ItemsSourceProperty] = new Binding("Materials"),
                }),
                Field(1, 2, "CceYear", new TextBox
                {
                    PlaceholderText = Tr("CcePlaceholderYear"),
                    [!TextBox.TextProperty] = new Binding("DateText"),
                }),
            }
        };
        var description = new StackPanel
        {
            Children =
            {
                FieldLabel("CceDescription"),
                new TextBox
                {
                    AcceptsReturn = true,
                    TextWrapping = TextWrapping.Wrap,
                    MinHeight = 70,
                    PlaceholderText = Tr("CcePlaceholderDescription"),
                    [!TextBox.TextProperty] = new Binding("Description"),
                },
            }
        };

        var price = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,8,90"),
            Children =
            {
                new TextBox
                {
                    [Grid.ColumnProperty] = 0,
                    PlaceholderText = "ex. 250",
                    [!TextBox.TextProperty] = new Binding("PurchasePriceText"),
                },
                new TextBox
                {
                    [Grid.ColumnProperty] = 2,
                    [!TextBox.TextProperty] = new Binding("PurchaseCurrency"),
                },
            }
        };
        var seller = Field(2, 0, "CceSellerHouse", new TextBox { [!TextBox.TextProperty] = new Binding("Seller") });
        Grid.SetColumnSpan(seller, 3);
        var specimen = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,16,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto"),
            Children =
            {
                Field(0, 0, "CceInventoryNumber", new TextBox { [!TextBox.TextProperty] = new Binding("InventoryNumber") }),
                Field(0, 2, "CceGrade", new TextBox { [!TextBox.TextProperty] = new Binding("Grade") }),
                Field(1, 0, "CceWeightG", new TextBox { PlaceholderText = "ex. 3,21", [!TextBox.TextProperty] = new Binding("WeightText") }),
                Field(1, 2, "CceDiameterMm", new TextBox { PlaceholderText = "ex. 18", [!TextBox.TextProperty] = new Binding("DiameterText") }),
                seller,
                Field(3, 0, "CcePricePaid", price),
                Field(3, 2, "CcePurchaseDate", new DatePicker { [!DatePicker.SelectedDateProperty] = new Binding("PurchaseDate") }),
                Field(4, 0, "CceEstimatedValue", new TextBox { PlaceholderText = "ex. 350", [!TextBox.TextProperty] = new Binding("EstimatedValueText") }),
                new StackPanel
                {
                    [Grid.RowProperty] = 4,
                    [Grid.ColumnProperty] = 2,
                    Margin = new Thickness(0, 0, 0, 10),
                    VerticalAlignment = VerticalAlignment.Bottom,
                    Spacing = 6,
                    Children =
                    {
                        new CheckBox { Content = Tr("CceIOwn"), [!ToggleButton.IsCheckedProperty] = new Binding("IsOwned") },
                        new CheckBox { Content = Tr("CceMarkFavorite"), [!ToggleButton.IsCheckedProperty] = new Binding("IsFavorite") },
                        new CheckBox { Content = Tr("CceForSale"), [!ToggleButton.IsCheckedProperty] = new Binding("IsForSale") },
                    }
                },
            }
        };

        var provenanceList = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<ProvenanceEvent>((item, _) => BuildProvenanceRow(item)),
            [!ItemsControl.ItemsSourceProperty] = new Binding("ProvenanceEvents"),
        };
        var provenanceEntry = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,8,*,8,*,8,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            Children =
            {
                new TextBox
                {
                    [Grid.RowProperty] = 0,
                    [Grid.ColumnProperty] = 0,
                    PlaceholderText = Tr("CceAuctionHouse"),
                    [!TextBox.TextProperty] = new Binding("NewProvenanceHouse"),
                },
                new TextBox
                {
                    [Grid.RowProperty] = 0,
                    [Grid.ColumnProperty] = 2,
                    PlaceholderText = Tr("CceCollection"),
                    [!TextBox.TextProperty] = new Binding("NewProvenanceCollection"),
                },
                new TextBox
                {
                    [Grid.RowProperty] = 0,
                    [Grid.ColumnProperty] = 4,
                    PlaceholderText = Tr("CceSeller"),
                    [!TextBox.TextProperty] = new Binding("NewProvenanceSeller"),
                },
                new Button
                {
                    [Grid.RowProperty] = 0,
                    [Grid.ColumnProperty] = 6,
                    Content = Tr("CceAdd"),
                    Classes = { "ghost" },
                    [!Button.CommandProperty] = new Binding("AddProvenanceCommand"),
                },
                new TextBox
                {
                    [Grid.RowProperty] = 1,
                    [Grid.ColumnProperty] = 0,
                    Margin = new Thickness(0, 8, 0, 0),
                    PlaceholderText = Tr("CceLot"),
                    [!TextBox.TextProperty] = new Binding("NewProvenanceLot"),
                },
                new TextBox
                {
                    [Grid.RowProperty] = 1,
                    [Grid.ColumnProperty] = 2,
                    Margin = new Thickness(0, 8, 0, 0),
                    PlaceholderText = Tr("CceYearShort"),
                    [!TextBox.TextProperty] = new Binding("NewProvenanceYear"),
                },
            }
        };

        var notes = new TextBox
        {
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 90,
            [!TextBox.TextProperty] = new Binding("Notes"),
        };

        var form = new StackPanel
        {
            Margin = new Thickness(28),
            Spacing = 18,
            MaxWidth = 920,
            HorizontalAlignment = HorizontalAlignment.Left,
            Children =
            {
                header,
                Card(12, Heading("CcePhotos"), photos),
                Card(12, Heading("CceIdentification"), identification, description),
                Card(12, Heading("CceSpecimenData"), specimen),
                Card(12, Heading("CceProvenance"), provenanceList, provenanceEntry),
                Card(8, Heading("CceNotes"), notes),
            }
        };

        var cropImage = new Image
        {
            Name = "CropImage",
            Stretch = Stretch.Uniform,
            [!Image.SourceProperty] = new Binding("CropImagePath") { Converter = pathToBitmap },
        };
        var cropRect = new Rectangle
        {
            Name = "CropRect",
            Stroke = new ImmutableSolidColorBrush(0xFF2E6BE6),
            StrokeThickness = 2,
            Fill = new ImmutableSolidColorBrush(0x332E6BE6),
            IsVisible = false,
        };
        var cropCanvas = new Canvas
        {
            Name = "CropCanvas",
            Background = new ImmutableSolidColorBrush(0x01000000),
            Children = { cropRect },
        };
        cropCanvas.PointerPressed += OnCropPressed;
        cropCanvas.PointerMoved += OnCropMoved;
        cropCanvas.PointerReleased += OnCropReleased;

        var applyButton = new Button
        {
            [Grid.ColumnProperty] = 3,
            Content = Tr("CceApply"),
            Classes = { "accent" },
        };
        applyButton.Click += OnCropApply;

        var cropOverlay = new Panel
        {
            Background = new ImmutableSolidColorBrush(0xB4000000),
            [!Visual.IsVisibleProperty] = new Binding("CropVisible"),
            Children =
            {
                new Border
                {
                    CornerRadius = new CornerRadius(14),
                    Padding = new Thickness(18),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    MaxWidth = 640,
                    [!Border.BackgroundProperty] = new DynamicResourceExtension("SurfaceBrush"),
                    Child = new StackPanel
                    {
                        Spacing = 12,
                        Children =
                        {
                            Heading("CceCropTitle"),
                            new TextBlock
                            {
                                Text = Tr("CceCropHint"),
                                Classes = { "muted" },
                                FontSize = 12,
                                TextWrapping = TextWrapping.Wrap,
                            },
                            new Border
                            {
                                Width = 560,
                                Height = 560,
                                CornerRadius = new CornerRadius(10),
                                ClipToBounds = true,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                [!Border.BackgroundProperty] = new DynamicResourceExtension("BackgroundBrush"),
                                Child = new Panel { Children = { cropImage, cropCanvas } },
                            },
                            new Grid
                            {
                                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
                                Children =
                                {
                                    new Button
                                    {
                                        [Grid.ColumnProperty] = 0,
                                        Content = Tr("CceRemoveBackground"),
                                        Classes = { "ghost" },
                                        [!Button.CommandProperty] = new Binding("DetourInCropCommand"),
                                    },
                                    new Button
                                    {
                                        [Grid.ColumnProperty] = 2,
                                        Content = Tr("CceCropCancel"),
                                        Classes = { "ghost" },
                                        Margin = new Thickness(0, 0, 10, 0),
                                        [!Button.CommandProperty] = new Binding("CancelCropCommand"),
                                    },
                                    applyButton,
                                }
                            },
                        }
                    }
                }
            }
        };

        Content = new Panel
        {
            Children =
            {
                new ScrollViewer { Content = form },
                cropOverlay,
            }
        };

        var nameScope = new NameScope();
        nameScope.Register("CropImage", cropImage);
        nameScope.Register("CropCanvas", cropCanvas);
        nameScope.Register("CropRect", cropRect);
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
        CropImage = cropImage;
        CropCanvas = cropCanvas;
        CropRect = cropRect;
    }

    /// <summary>
    /// Looks up the translation once, so texts set through Tr stay fixed after the controls are
    /// built.
    /// </summary>
    private static string Tr(string key) => TranslationSource.Instance[key];

    private static TextBlock Heading(string key) => new() { Text = Tr(key), Classes = { "h2" } };

    private static TextBlock FieldLabel(string key) => new() { Text = Tr(key), Classes = { "field" } };

    /// <summary>
    /// Places a label above an input in the given grid cell. The caller's grid must define that row
    /// and column; for example, seller goes to row 2, column 0, and then spans 3 columns.
    /// </summary>
    private static StackPanel Field(int row, int column, string labelKey, Control input)
    {
        return new StackPanel
        {
            [Grid.RowProperty] = row,
            [Grid.ColumnProperty] = column,
            Margin = new Thickness(0, 0, 0, 10),
            Children = { FieldLabel(labelKey), input },
        };
    }

    /// <summary>
    /// The first child is normally a Heading, and spacing sets the gap between it and the content
    /// that follows.
    /// </summary>
    private static Border Card(double spacing, params Control[] children)
    {
        var panel = new StackPanel { Spacing = spacing };
        panel.Children.AddRange(children);
        return new Border { Classes = { "card" }, Child = panel };
    }

    /// <summary>
    /// Later Panel children draw above earlier ones. A loaded image therefore covers the
    /// placeholder text, and the badge sits at the top left over the image, visible only while the
    /// referenceFlag property is true.
    /// </summary>
    private static Border PhotoFrame(string placeholderKey, string photoPath, string referenceFlag, IValueConverter converter)
    {
        var badge = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(8),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(8, 3),
            Background = new ImmutableSolidColorBrush(0xFF233461),
            [!Visual.IsVisibleProperty] = new Binding(referenceFlag),
            Child = new TextBlock
            {
                Text = Tr("CceReferenceImage"),
                FontSize = 10,
                FontWeight = FontWeight.SemiBold,
                Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
            },
        };
        return new Border
        {
            Height = 180,
            CornerRadius = new CornerRadius(10),
            ClipToBounds = true,
            [!Border.BackgroundProperty] = new DynamicResourceExtension("BackgroundBrush"),
            Child = new Panel
            {
                Children =
                {
                    new TextBlock
                    {
                        Text = Tr(placeholderKey),
                        Classes = { "muted" },
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                    },
                    new Image
                    {
                        Stretch = Stretch.Uniform,
                        [!Image.SourceProperty] = new Binding(photoPath) { Converter = converter },
                    },
                    badge,
                }
            }
        };
    }
}
