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
    public CollectionCoinEditView()
    {
        InitializeComponent();
    }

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
                new TextBlock { Classes = { "h1" }, [!TextBlock.TextProperty] = new Binding("Title") },
                new TextBlock
                {
                    FontWeight = FontWeight.SemiBold,
                    [!TextBlock.TextProperty] = new Binding("Subtitle"),
                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextPrimaryBrush"),
                },
                new TextBlock { Classes = { "muted" }, [!TextBlock.TextProperty] = new Binding("Caption") },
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
                    [!Visual.IsVisibleProperty] = new Binding("IsExisting"),
                },
                new Button
                {
                    Content = Tr("CceDelete"),
                    Classes = { "ghost" },
                    [!Button.CommandProperty] = new Binding("DeleteCommand"),
                    [!Visual.IsVisibleProperty] = new Binding("IsExisting"),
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
                PhotoFrame("CceObverse", "ObversePhotoPath", "IsObverseReference", pathToBitmap),
                new Button
                {
                    Content = Tr("CceAddObversePhoto"),
                    Classes = { "ghost" },
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    [!Button.CommandProperty] = new Binding("AddObversePhotoCommand"),
                },
                new Button
                {
                    Content = Tr("CceCropObverse"),
                    Classes = { "ghost" },
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    [!Button.CommandProperty] = new Binding("CropObverseCommand"),
                    [!Visual.IsVisibleProperty] = new Binding("HasObversePhoto"),
                },
            }
        });
        photos.Children.Add(new StackPanel
        {
            [Grid.ColumnProperty] = 2,
            Spacing = 8,
            Children =
            {
                PhotoFrame("CceReverse", "ReversePhotoPath", "IsReverseReference", pathToBitmap),
                new Button
                {
                    Content = Tr("CceAddReversePhoto"),
                    Classes = { "ghost" },
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    [!Button.CommandProperty] = new Binding("AddReversePhotoCommand"),
                },
                new Button
                {
                    Content = Tr("CceCropReverse"),
                    Classes = { "ghost" },
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    [!Button.CommandProperty] = new Binding("CropReverseCommand"),
                    [!Visual.IsVisibleProperty] = new Binding("HasReversePhoto"),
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
                    [!TextBox.TextProperty] = new Binding("IssuingCountry"),
                }),
                Field(0, 2, "CceDenomination", new AutoCompleteBox
                {
                    FilterMode = AutoCompleteFilterMode.Contains,
                    MinimumPrefixLength = 0,
                    PlaceholderText = Tr("CcePlaceholderDenom"),
                    [!AutoCompleteBox.TextProperty] = new Binding("Denomination"),
                    [!AutoCompleteBox.ItemsSourceProperty] = new Binding("DenominationSuggestions"),
                }),
                Field(1, 0, "CceCompositionAlloy", new AutoCompleteBox
                {
                    FilterMode = AutoCompleteFilterMode.StartsWith,
                    MinimumPrefixLength = 0,
                    PlaceholderText = Tr("CcePlaceholderComposition"),
                    [!AutoCompleteBox.TextProperty] = new Binding("Composition"),
                    [!AutoCompleteBox.ItemsSourceProperty] = new Binding("CompositionSuggestions"),
                }),
                Field(1, 2, "CceYear", new TextBox
                {
                    PlaceholderText = Tr("CcePlaceholderYear"),
                    [!TextBox.TextProperty] = new Binding("Year"),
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
                    [!TextBox.TextProperty] = new Binding("PricePaid"),
                },
                new TextBox
                {
                    [Grid.ColumnProperty] = 2,
                    [!TextBox.TextProperty] = new Binding("Currency"),
                },
            }
        };
        var seller = Field(2, 0, "CceSellerHouse", new TextBox { [!TextBox.TextProperty] = new Binding("SellerHouse") });
        Grid.SetColumnSpan(seller, 3);
        var specimen = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,16,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto"),
            Children =
            {
                Field(0, 0, "CceInventoryNumber", new TextBox { [!TextBox.TextProperty] = new Binding("InventoryNumber") }),
                Field(0, 2, "CceGrade", new TextBox { [!TextBox.TextProperty] = new Binding("Grade") }),
                Field(1, 0, "CceWeightG", new TextBox { PlaceholderText = "ex. 3,21", [!TextBox.TextProperty] = new Binding("Weight") }),
                Field(1, 2, "CceDiameterMm", new TextBox { PlaceholderText = "ex. 18", [!TextBox.TextProperty] = new Binding("Diameter") }),
                seller,
                Field(3, 0, "CcePricePaid", price),
                Field(3, 2, "CcePurchaseDate", new DatePicker { [!DatePicker.SelectedDateProperty] = new Binding("PurchaseDate") }),
                Field(4, 0, "CceEstimatedValue", new TextBox { PlaceholderText = "ex. 350", [!TextBox.TextProperty] = new Binding("EstimatedValue") }),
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
                    [!TextBox.TextProperty] = new Binding("NewProvenanceAuctionHouse"),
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
            [!Visual.IsVisibleProperty] = new Binding("IsCropOpen"),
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
                                        [!Button.CommandProperty] = new Binding("RemoveBackgroundCommand"),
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
    }

    /// <summary>
    /// Text is read once when the control is built, so switching language later does not update
    /// these labels.
    /// </summary>
    private static string Tr(string key) => TranslationSource.Instance[key];

    private static TextBlock Heading(string key) => new() { Text = Tr(key), Classes = { "h2" } };

    private static TextBlock FieldLabel(string key) => new() { Text = Tr(key), Classes = { "field" } };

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

    private static Border Card(double spacing, params Control[] children)
    {
        var panel = new StackPanel { Spacing = spacing };
        panel.Children.AddRange(children);
        return new Border { Classes = { "card" }, Child = panel };
    }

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
                        // The placeholder sits underneath the image and only shows through while
                        // the image source is empty.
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

    public async void OnAddPhoto(object? sender, RoutedEventArgs e)
    {
        // The face to update is read from the sender's string Tag; any other sender, or a missing
        // view model, is ignored.
        if (sender is not Control { Tag: string face } || DataContext is not CollectionCoinEditViewModel vm)
            return;

        try
        {
            // The selected face is captured before the picker opens and restored afterwards, so a
            // tab change while the dialog is open does not send the image to the other face.
            int faceIndex = vm.ReferenceTabIndex;
            var file = await EuroDesk.App.Services.NativeFilePicker.PickImageAsync();
            if (file is null) return;

            if (faceIndex != vm.ReferenceTabIndex)
                vm.ReferenceTabIndex = faceIndex;

            byte[] bytes = await File.ReadAllBytesAsync(file.Path.LocalPath);
            vm.SelectReferenceImageBytes(bytes, file.Name);
            await vm.OpenCropAsync();
        }
        catch (Exception ex)
        {
            // Any failure during picking, reading or cropping is reported in the status text
            // rather than thrown, since an async void handler would otherwise crash the app.
            vm.StatusText = string.Format(TranslationSource.Instance["CceToastImportFail"], ex.Message);
        }
    }

    private bool _dragging;
    private Point _start;
    private const int HandlePx = 9;
    private void InitCropDefault()
    {
        if (_cropCanvas == null || _cropRect == null) return;
        double W = _cropCanvas.Bounds.Width, H = _cropCanvas.Bounds.Height;
        // The default crop is a centred square covering 70% of the shorter canvas side. On a
        // 560×560 canvas, s = 392 and x = y = 84.
        double s = 0.7 * Math.Min(W, H), x = (W - s) / 2, y = (H - s) / 2;
        Canvas.SetLeft(_cropRect, x);
        Canvas.SetTop(_cropRect, y);
        _idle.Width = s;
        _idle.Height = s;
        _cropPreview = new WriteableBitmap(new PixelSize(256, 256), new Vector(96, 96), PixelFormat.Bgra8888, AlphaFormat.Unpremul);
        Draw(x, y, s, s);
    }
    private const int N = 256; // griglia di lavoro
    private static unsafe void BlitNN(WriteableBitmap wbOut, WriteableBitmap wbIn,
        int sx0, int sy0, int sw, int sh, int w, int inW, int inH)
    {
        // The output is always square: w is used for both sides, so callers must pass a buffer at
        // least w×w pixels.
        int h = w;
        using var fb = wbOut.Lock();
        int outStride = fb.RowBytes;
        byte* o = (byte*)fb.Address;
        using var i = wbIn.Lock();
        int inStride = i.RowBytes;
        byte* p = (byte*)i.Address;

        for (int Y = 0; Y < h; Y++)
        {
            // Nearest-neighbour sampling: output row Y maps to source row sy0 + Y*sh/h using
            // integer division, so with sh=128 and h=256 each source row is repeated twice. The
            // multiply happens before the divide so the fraction is not lost.
            int sy = sy0 + Y * sh / h;
            // The unsigned cast rejects both negative and too-large rows in one comparison; rows
            // outside the source are skipped and keep whatever the output buffer already held.
            if ((uint)sy >= (uint)inH) continue;
            for (int X = 0; X < w; X++)
            {
                int sx = sx0 + X * sw / w;
                if ((uint)sx >= (uint)inW) continue;
                // Four bytes per pixel is assumed for both buffers, matching the Bgra8888 format
                // the preview is created with; strides come from the locked frame buffers, so row
                // padding is respected.
                byte* src = p + sy * inStride + sx * 4;
                byte* dst = o + Y * outStride + X * 4;
                dst[0] = src[0];
                dst[1] = src[1];
                dst[2] = src[2];
                dst[3] = src[3];
            }
        }
    }

    private void Draw(double x, double y, double w, double h)
    {
        if (_cropCanvas == null || _cropRect == null || _cropPreview == null || _cropSource == null) return;
        IBrush accent = (IBrush)this.FindResource("AccentPrimaryBrush")!;
        foreach (var hdl in _handles) hdl.Fill = accent;
        Canvas.SetLeft(_cropRect, x); Canvas.SetTop(_cropRect, y);
        _cropRect.Width = w; _cropRect.Height = h;
        double dx = Canvas.GetLeft(_cropImg), dy = Canvas.GetTop(_cropImg);
        double iw = _cropImg.Width, ih = _cropImg.Height;
        // rettangolo in pixel immagine (frazione nel box fisico della faccia × dimensione naturale)
        int sx0 = (int)((x - dx) / iw * ImgPxW), sy0 = (int)((y - dy) / ih * ImgPxH);
        int sw = (int)(w / iw * ImgPxW), sh = (int)(h / ih * ImgPxH);
        // A crop of one source pixel or less has nothing to sample, so the preview is dropped.
        // After this, Apply falls through to cancel because _cropPreview is null.
        if (sw <= 1 || sh <= 1)
        {
            _cropPreview?.Dispose();
            _cropPreview = null;
            return;
        }
        BlitNN(_cropPreview!, _cropSource, sx0, sy0, sw, sh, N, ImgPxW, ImgPxH);
    }

    public void OnCropPressed(object? sender, PointerPressedEventArgs e)
    {
        if (_cropCanvas == null || _cropRect == null) return;

        var pos = e.GetPosition(_cropCanvas);
        double left = Canvas.GetLeft(_cropRect), top = Canvas.GetTop(_cropRect);
        double w = _cropRect.Width, h = _cropRect.Height;
        var corners = new[] { (left, top), (left + w, top), (left, top + h), (left + w, top + h) };
        for (int i = 0; i < 4; i++)
        {
            var (hx, hy) = corners[i];
            // A press only starts a drag when it lands within HandlePx of a corner. Presses
            // elsewhere are left unhandled, so the rectangle cannot be moved, only resized.
            if (Math.Abs(pos.X - hx) <= HandlePx && Math.Abs(pos.Y - hy) <= HandlePx)
            {
                _dragging = true;
                _active = i;
                // The offset between the pointer and the exact corner is stored so the corner does
                // not jump to the pointer when the drag starts.
                _grab = new Point(pos.X - hx, pos.Y - hy);
                // Capturing the pointer keeps move and release events arriving even when the
                // pointer leaves the canvas mid-drag.
                e.Pointer.Capture(_cropCanvas);
                e.Handled = true;
                return;
            }
        }
    }

    public void OnCropMoved(object? sender, PointerEventArgs e)
    {
        if (!_dragging || _cropCanvas == null || _cropRect == null) return;

        var p = e.GetPosition(_cropCanvas);
        double W = _cropCanvas.Bounds.Width, H = _cropCanvas.Bounds.Height;
        double x, y, s;
        switch (_active)
        {
            case 0:
                {
                    (double x, double y) hx = (p.X - _grab.X, p.Y - _grab.Y);
                    double hs = _fLeft + _fW - hx.x, vs = _fTop + _fH - hx.y;
                    // The upper bound is the smaller of 60 and the distance from the fixed corner
                    // to the canvas edge, so the square cannot leave the canvas.
                    s = CropState.Clamp(Math.Min(hs, vs), 20, Math.Min(60, Math.Min(_fLeft + _fW, _fTop + _fH)));
                    x = _fLeft + _fW - s; y = _fTop + _fH - s;
                    break;
                }
            case 1:
                {
                    (double x, double y) hx = (p.X - _grab.X, p.Y - _grab.Y);
                    double hd = hx.x - _fLeft, vs = _fTop + _fH - hx.y;
                    s = CropState.Clamp(Math.Min(hd, vs), 20, Math.Min(60, Math.Min(W - _fLeft, _fTop + _fH)));
                    x = _fLeft; y = _fTop + _fH - s;
                    break;
                }

            case 2:
                {
                    (double x, double y) hx = (p.X - _grab.X, p.Y - _grab.Y);
                    double hs = _fLeft + _fW - hx.x, vd = hx.y - _fTop;
                    s = CropState.Clamp(Math.Min(hs, vd), 20, Math.Min(60, Math.Min(_fLeft + _fW, H - _fTop)));
                    x = _fLeft + _fW - s; y = _fTop;
                    break;
                }

            default:
                {
                    (double x, double y) hx = (p.X - _grab.X, p.Y - _grab.Y);
                    double hd = hx.x - _fLeft, vd = hx.y - _fTop;
                    s = CropState.Clamp(Math.Min(hd, vd), 20, Math.Min(60, Math.Min(W - _fLeft, H - _fTop)));
                    x = _fLeft; y = _fTop;
                    break;
                }
        }
        _idle.Width = s;
        _idle.Height = s;
        Draw(x, y, s, s);
    }

    private void Cleanup()
    {
        _cropPreview?.Dispose();
        _cropSource?.Dispose();
        _cropPreview = null;
        _cropSource = null;
    }

    public void OnCropReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (!_dragging || _cropCanvas == null || _cropRect == null) return;
        _dragging = false;
        e.Pointer.Capture(null);
        // The committed geometry is only refreshed on release, so every move during a drag
        // measures from the same fixed corner, not from the previous move.
        _fLeft = Canvas.GetLeft(_cropRect);
        _fTop = Canvas.GetTop(_cropRect);
        _fW = _cropRect.Width;
        _fH = _cropRect.Height;
    }

    public void OnCropCancel(object? sender, RoutedEventArgs e)
    {
        Cleanup();
        if (_cropOverlay is not null)
            _cropOverlay.IsVisible = false;
        _dragging = false;
        KeyDown -= OnCropKey;
    }

    public void OnCropApply(object? sender, RoutedEventArgs e)
    {
        if (_cropCanvas == null || _cropRect == null ||
            _cropPreview == null || DataContext is not CollectionCoinEditViewModel vm)
        {
            OnCropCancel(sender, e);
            return;
        }

        // The crop is passed to the view model as fractions of the displayed image, independent of
        // pixel size. For example, a left offset of 100 on a 400-wide image gives rx = 0.25.
        double rx = (_fLeft - Canvas.GetLeft(_cropImg)) / _cropImg.Width;
        double ry = (_fTop - Canvas.GetTop(_cropImg)) / _cropImg.Height;
        double rw = _fW / _cropImg.Width;
        double rh = _fH / _cropImg.Height;
        vm.SetReferencePreview(_cropPreview, rx, ry, rw, rh);

        // Saving runs off the UI thread; the overlay state and bitmaps may only be touched through
        // the dispatcher post below.
        _ = Task.Run(async () =>
        {
            await vm.ApplyCropAndSaveAsync().ConfigureAwait(false);

            // Back on the UI thread: hide the overlay and dispose the crop buffers.
            Dispatcher.UIThread.Post(() =>
            {
                if (_cropOverlay is not null)
                    _cropOverlay.IsVisible = false;
                _dragging = false;
                KeyDown -= OnCropKey;
                // Buffers are disposed only after ApplyCropAndSaveAsync has finished, because the
                // preview was handed to the view model before the save started.
                Cleanup();
            });
        });
    }
}
