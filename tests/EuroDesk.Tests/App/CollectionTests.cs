/*
 * Exercises the collection coin editor, its crop and background-removal tools, the collection
 * list, the coin detail and the for-sale list through AppHarness. Two further tests render
 * CollectionCoinEditView in an Avalonia headless session. Type seeds one France 2 euro type with a
 * reference obverse. NewFromType opens a new-coin editor for that type. AddFromType fills that
 * editor, saves one coin with a picked reverse photo and one provenance entry, and returns the
 * single stored coin, on which the later tests edit, list, export and delete. Png draws a known
 * pattern so crop and background-removal results can be checked pixel by pixel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Headless;
using Avalonia.Threading;
using Avalonia.VisualTree;
using EuroDesk.App.Services;
using EuroDesk.App.ViewModels;
using EuroDesk.App.Views;
using EuroDesk.Core;
using EuroDesk.Core.Collection;
using EuroDesk.Core.Entities;
using EuroDesk.Data;
using SkiaSharp;
using Xunit;

namespace EuroDesk.Tests.App;

/// <summary>The collection: a coin added, edited, cropped and deleted; its list, detail and the for-sale list.</summary>
[Collection("Static language")]
public class CollectionTests
{
    private static CoinType Type()
    {
        var t = TestDb.Type("France", 200, 2002);
        // The reference obverse gives a new coin's editor a picture to show; NewFromType waits on
        // exactly that.
        t.Images.Add(new ImageAsset { Side = ImageSide.Obverse, LocalPath = "reference/obv.png" });
        return t;
    }

    /// <summary>A 16×16 white photo with a red 8×8 square in its middle.</summary>
    private static string Png(AppHarness h, string name)
    {
        // The file lands under the harness data root; the caller chooses its name.
        var path = Path.Combine(h.Paths.Root, name);
        using var bitmap = new SKBitmap(16, 16);
        bitmap.Erase(SKColors.White);
        // The red square covers x and y from 4 to 11. Pixel (0,0) is therefore white and (8,8)
        // red, and a crop from 0.25 to 0.75 of the 16 pixels takes exactly the square.
        for (var x = 4; x < 12; x++)
            for (var y = 4; y < 12; y++) bitmap.SetPixel(x, y, SKColors.Red);
        using var image = SKImage.FromBitmap(bitmap);
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }

    private static async Task<CollectionCoinEditViewModel> NewFromType(AppHarness h, Guid typeId)
    {
        // In the tests, a null coin id with a type id opens a new coin based on that type; the
        // reverse, a coin id with a null type, edits an existing coin.
        var vm = CollectionCoinEditViewModel.Create(h.Services, null, typeId);
        // ObverseIsReference turning true is the sign that the type's data has loaded into the
        // editor.
        await AppHarness.Until(() => vm.ObverseIsReference);
        return vm;
    }

    private static async Task<CollectionCoin> AddFromType(AppHarness h, Guid typeId)
    {
        var vm = await NewFromType(h, typeId);
        // The file name does not decide the side: it is picked as the reverse, and the stored
        // image is expected to have Side Reverse.
        h.Dialogs.ImagePath = Png(h, "obverse.png");
        await vm.PickReverseCommand.ExecuteAsync(null);
        vm.Grade = "SUP";
        // The price is typed with a comma and stored as 12.5m.
        vm.PurchasePriceText = "12,50";
        vm.NewProvenanceHouse = "MDC Monaco";
        vm.NewProvenanceYear = "2019";
        // A provenance year alone becomes an Acquisition event dated 1 January of that year, as
        // the first test checks.
        vm.AddProvenanceCommand.Execute(null);
        await vm.SaveCommand.ExecuteAsync(null);
        // Assert.Single fails when the save stored no coin or more than one.
        return Assert.Single(await h.Get<ICollectionService>().GetAllAsync());
    }

    [Fact]
    public async Task Add_FromATypeWithAPhotoAndProvenance()
    {
        var type = Type();
        using var h = new AppHarness(type);

        var coin = await AddFromType(h, type.Id);

        Assert.IsType<CollectionViewModel>(h.Get<NavigationService>().Current);
        // With an empty collection, the first inventory number is AD-0001.
        Assert.Equal(("AD-0001", type.Id, CoinStatus.Owned), (coin.InventoryNumber, coin.CoinTypeId, coin.Status));
        Assert.Equal(("France", "2 euro", "SUP", 12.5m), (coin.Authority, coin.Denomination, coin.Grade, coin.PurchasePrice));
        // Only the picked photo is stored, copied into the data root; the type's reference obverse is not.
        var photo = Assert.Single(coin.Images);
        Assert.Equal(ImageSide.Reverse, photo.Side);
        Assert.StartsWith(h.Paths.CollectionImagesDir, photo.LocalPath);
        Assert.True(File.Exists(photo.LocalPath));
        var ev = Assert.Single(coin.ProvenanceEvents);
        Assert.Equal(("MDC Monaco", ProvenanceEventType.Acquisition, new DateTime(2019, 1, 1)), (ev.AuctionHouse, ev.EventType, ev.Date));
    }

    [Fact]
    public async Task Edit_ChangesFieldsReplacesAPhotoAndRemovesAnEntry_KeepsTheOthers()
    {
        var type = Type();
        using var h = new AppHarness(type);
        var coin = await AddFromType(h, type.Id);
        // Fields the editor does not show, as a coin brought over from the legacy database has them.
        var variant = Guid.NewGuid();
        // These fields are written through UserDbContext because the editor has no inputs for
        // them; the test then checks that saving keeps them.
        var db = h.Get<UserDbContext>();
        var stored = db.CollectionCoins.Find(coin.Id)!;
        (stored.Year, stored.AuctionHouse, stored.CoinVariantId) = (2002, "MDC Monaco", variant);
        db.SaveChanges();

        var vm = CollectionCoinEditViewModel.Create(h.Services, coin.Id, null);
        // The wait covers both edit mode and the provenance list being loaded, since the removal
        // below indexes that list.
        await AppHarness.Until(() => vm.IsEdit && vm.ProvenanceEvents.Count == 1);
        Assert.Equal(("SUP", coin.Images[0].LocalPath), (vm.Grade, vm.ReverseImagePath));
        vm.Grade = "TTB";
        // Clearing IsOwned is expected to store the status Wanted.
        vm.IsOwned = false;
        h.Dialogs.ImagePath = Png(h, "other.png");
        await vm.PickReverseCommand.ExecuteAsync(null);
        vm.RemoveProvenanceCommand.Execute(vm.ProvenanceEvents[0]);
        await vm.SaveCommand.ExecuteAsync(null);

        var saved = await h.Get<ICollectionService>().GetByIdAsync(coin.Id);
        Assert.Equal(("TTB", CoinStatus.Wanted), (saved.Grade, saved.Status));
        Assert.Equal((2002, "MDC Monaco", variant), (saved.Year, saved.AuctionHouse, saved.CoinVariantId));
        var photo = Assert.Single(saved.Images);
        // The replacement photo gets a new path, and it is the only image left.
        Assert.NotEqual(coin.Images[0].LocalPath, photo.LocalPath);
        Assert.Equal(ImageSide.Reverse, photo.Side);
        Assert.Empty(saved.ProvenanceEvents);
    }

    [Fact]
    public async Task CropAndBackgroundRemoval_MakeTheirFiles()
    {
        var type = Type();
        using var h = new AppHarness(type);
        var vm = await NewFromType(h, type.Id);
        h.Dialogs.ImagePath = Png(h, "photo.png");
        await vm.PickObverseCommand.ExecuteAsync(null);

        // Opening the crop for the picked obverse makes CropVisible true. Background removal then
        // writes a new file: its white corner becomes fully transparent (alpha 0), while the red
        // centre stays opaque (255).
        vm.CropObverseCommand.Execute(null);
        Assert.True(vm.CropVisible);
        vm.DetourInCropCommand.Execute(null);
        Assert.NotEqual(h.Dialogs.ImagePath, vm.CropImagePath);
        using (var detoured = SKBitmap.Decode(vm.CropImagePath))
            Assert.Equal((0, 255), (detoured.GetPixel(0, 0).Alpha, detoured.GetPixel(8, 8).Alpha));

        // The arguments act as fractions of the picture. On 16 pixels, 0.25 and 0.5 give an 8×8
        // crop starting at pixel 4, which is all red. Applying the crop also closes the crop view.
        vm.ApplyCrop(0.25, 0.25, 0.5, 0.5);
        Assert.False(vm.CropVisible);
        using var cropped = SKBitmap.Decode(vm.ObverseImagePath);
        Assert.Equal((8, 8, SKColors.Red), (cropped.Width, cropped.Height, cropped.GetPixel(0, 0)));
    }

    [Fact]
    public async Task Crop_DraggedFromTheMarginAboveAWidePhoto_EndsWhereTheSelectionEnds()
    {
        var type = Type();
        using var h = new AppHarness(type);
        var vm = await NewFromType(h, type.Id);
        // The picked photo is 32×16, twice as wide as it is high, and its pixels are left as a
        // fresh bitmap has them.
        h.Dialogs.ImagePath = Path.Combine(h.Paths.Root, "wide.png");
        using (var wide = new SKBitmap(32, 16))
        using (var image = SKImage.FromBitmap(wide))
        using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
            File.WriteAllBytes(h.Dialogs.ImagePath, data.ToArray());
        await vm.PickObverseCommand.ExecuteAsync(null);
        vm.CropObverseCommand.Execute(null);
        // SkiaDrawn gives the image control the photo's real size, which the drag coordinates
        // depend on.
        using var session = HeadlessUnitTestSession.StartNew(typeof(SkiaDrawn));

        await session.Dispatch(() =>
        {
            // The 900×900 window gives the edit view room for its 560×560 crop canvas.
            var window = new Window { Width = 900, Height = 900, Content = new CollectionCoinEditView { DataContext = vm } };
            window.Show();
            Dispatcher.UIThread.RunJobs();
            // The 560×560 canvas shows the photo 560×280 from y = 140: the drag starts 40 above it
            // and ends at half its height.
            var canvas = window.GetVisualDescendants().OfType<Canvas>().Single(c => c.Name == "CropCanvas");
            // Points are given in canvas coordinates and translated into the window's, where the
            // mouse events are raised.
            Point At(double x, double y) => canvas.TranslatePoint(new Point(x, y), window)!.Value;
            // The photo is scaled to 560×280 and centred at y = (560 − 280) / 2 = 140. The drag
            // runs from y = 100, which is 40 above the photo, to y = 280, the photo's middle. The
            // part above is clamped to the top edge, so the crop is the full 32 wide and half of
            // 16, that is 8, high.
            window.MouseDown(At(0, 100), MouseButton.Left);
            window.MouseMove(At(560, 280));
            window.MouseUp(At(560, 280), MouseButton.Left);
            // The Apply button is found by its localized caption and clicked by raising its Click
            // routed event.
            window.GetVisualDescendants().OfType<Button>().Single(b => Equals(b.Content, L.T("CceApply")))
                .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }, CancellationToken.None);

        using var cropped = SKBitmap.Decode(vm.ObverseImagePath);
        Assert.Equal((32, 8), (cropped.Width, cropped.Height));
    }

    /// <summary>The app drawn by Skia, so an image control holds the photo's real size.</summary>
    private static class SkiaDrawn
    {
        /// <summary>
        /// Skia with UseHeadlessDrawing off renders for real, unlike the default headless drawing.
        /// </summary>
        public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<EuroDesk.App.App>()
            .UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
    }

    [Fact]
    public async Task BackgroundRemoval_OnAPlainImage_KeepsItAndSaysSo()
    {
        var type = Type();
        using var h = new AppHarness(type);
        var vm = await NewFromType(h, type.Id);
        var plain = Path.Combine(h.Paths.Root, "plain.png");
        // An all-white 8×8 picture leaves background removal nothing to separate.
        using (var bitmap = new SKBitmap(8, 8))
        {
            bitmap.Erase(SKColors.White);
            File.WriteAllBytes(plain, SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100).ToArray());
        }
        h.Dialogs.ImagePath = plain;
        await vm.PickObverseCommand.ExecuteAsync(null);
        vm.CropObverseCommand.Execute(null);

        vm.DetourInCropCommand.Execute(null);

        // The crop keeps the original path instead of a new file, and a notification reports that
        // the background was not removed.
        Assert.Equal(plain, vm.CropImagePath);
        Assert.Equal(L.T("CceBackgroundNotRemoved"), h.Get<NotificationService>().Message);
    }

    [Fact]
    public async Task Collection_ListsTheCoin_AndItsDetailShowsAndExportsIt()
    {
        var type = Type();
        using var h = new AppHarness(type);
        var coin = await AddFromType(h, type.Id);

        var list = h.Get<CollectionViewModel>();
        // The list loads asynchronously, so the test waits for the one row.
        await AppHarness.Until(() => list.Items.Count == 1);
        var row = list.Items[0];
        // The subtitle joins the type's year and the grade with a middle dot.
        Assert.Equal(("France — 2 euro", "2002 · SUP", "AD-0001"), (row.Title, row.Subtitle, row.InventoryNumber));

        list.OpenCommand.Execute(row);
        var detail = Assert.IsType<CollectionCoinDetailViewModel>(h.Get<NavigationService>().Current);
        // HasProvenance turning true is the sign that the detail has loaded.
        await AppHarness.Until(() => detail.HasProvenance);
        Assert.Equal(("France — 2 euro", "AD-0001"), (detail.Title, detail.Subtitle));
        // The price paid shows as "12,5 EUR", although AddFromType never sets a currency.
        Assert.Equal(("France", "2002", "SUP", "12,5 EUR"), (detail.IssuingCountry, detail.Year, detail.Grade, detail.PricePaid));
        Assert.Equal(coin.Images[0].LocalPath, detail.ReverseImagePath);
        Assert.True(detail.HasCatalogueEntry);

        detail.OpenZoomCommand.Execute(detail.ReverseImagePath);
        Assert.Equal((true, coin.Images[0].LocalPath), (detail.IsZoomOpen, detail.ZoomImagePath));

        h.Dialogs.SavePath = Path.Combine(h.Paths.Root, "coin.pdf");
        await detail.ExportPdfCommand.ExecuteAsync(null);
        // Only a non-empty file is checked, not the PDF's content.
        Assert.True(new FileInfo(h.Dialogs.SavePath).Length > 0);

        // Each command navigates on its own: first to the type sheet, then, from the same detail,
        // to the coin editor.
        detail.SeeCatalogueCommand.Execute(null);
        Assert.IsType<CoinTypeDetailViewModel>(h.Get<NavigationService>().Current);
        detail.EditCommand.Execute(null);
        Assert.IsType<CollectionCoinEditViewModel>(h.Get<NavigationService>().Current);
    }

    [Fact]
    public async Task Collection_AddsACoinWithNoType()
    {
        // The harness starts without any catalogue type, and the collection starts empty.
        using var h = new AppHarness();
        var list = h.Get<CollectionViewModel>();
        await AppHarness.Until(() => list.IsEmpty);

        list.AddCoinCommand.Execute(null);
        var vm = Assert.IsType<CollectionCoinEditViewModel>(h.Get<NavigationService>().Current);
        // The new coin's editor fills in AD-0001 once loaded; waiting on it avoids saving too
        // early.
        await AppHarness.Until(() => vm.InventoryNumber == "AD-0001");
        vm.Authority = "Italie";
        await vm.SaveCommand.ExecuteAsync(null);

        var coin = Assert.Single(await h.Get<ICollectionService>().GetAllAsync());
        // A coin saved without a type keeps the authority typed in and a null CoinTypeId.
        Assert.Equal(("Italie", null), (coin.Authority, coin.CoinTypeId));
    }

    [Fact]
    public async Task Detail_DeletesOnlyAfterConfirmation()
    {
        var type = Type();
        using var h = new AppHarness(type);
        var coin = await AddFromType(h, type.Id);
        var detail = h.Create<CollectionCoinDetailViewModel>(coin.Id);
        // A non-empty Title shows that the detail has loaded the coin.
        await AppHarness.Until(() => detail.Title != "");

        // With confirmation refused, delete leaves the coin stored; once confirmation is accepted,
        // the coin is removed and navigation returns to the collection.
        h.Dialogs.Confirm = false;
        await detail.DeleteCommand.ExecuteAsync(null);
        Assert.Single(await h.Get<ICollectionService>().GetAllAsync());

        h.Dialogs.Confirm = true;
        await detail.DeleteCommand.ExecuteAsync(null);
        Assert.Empty(await h.Get<ICollectionService>().GetAllAsync());
        Assert.IsType<CollectionViewModel>(h.Get<NavigationService>().Current);
    }

    [Fact]
    public async Task ForSale_ListsTheCoinsMarkedForSale()
    {
        using var h = new AppHarness();
        var collection = h.Get<ICollectionService>();
        // Only the first coin has IsForSale set, so it is the only one the list is expected to
        // show.
        var sold = await collection.AddAsync(new CollectionCoin { InventoryNumber = "AD-0001", Authority = "Malte", IsForSale = true });
        await collection.AddAsync(new CollectionCoin { InventoryNumber = "AD-0002", Authority = "Chypre" });

        var vm = h.Create<ExchangesViewModel>();
        // A non-empty Summary shows that the list has loaded.
        await AppHarness.Until(() => vm.Summary != "");

        Assert.Equal([sold], vm.Items.Select(i => i.Id));
        Assert.False(vm.IsEmpty);
        vm.Open(vm.Items[0]);
        Assert.IsType<CollectionCoinEditViewModel>(h.Get<NavigationService>().Current);
    }

    [Fact]
    public async Task EditView_ShowsTheViewModelsValues()
    {
        var type = Type();
        using var h = new AppHarness(type);
        var vm = await NewFromType(h, type.Id);
        // This session uses the app with default headless drawing; real sizes are not needed here.
        using var session = HeadlessUnitTestSession.StartNew(typeof(EuroDesk.App.App));

        var (boxes, blocks) = await session.Dispatch(() =>
        {
            var window = new Window { Content = new CollectionCoinEditView { DataContext = vm } };
            window.Show();
            // Values are set after the window is shown, and RunJobs then flushes pending UI work
            // so the bound controls hold them.
            vm.Grade = "SPL";
            (vm.NewProvenanceYear, vm.NewProvenanceHouse, vm.NewProvenanceCollection, vm.NewProvenanceSeller) = ("2019", "MDC", "Coll. P", "Numis");
            vm.AddProvenanceCommand.Execute(null);
            Dispatcher.UIThread.RunJobs();
            return (window.GetVisualDescendants().OfType<TextBox>().Select(t => t.Text).ToList(),
                window.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Inlines?.Text ?? t.Text).ToList());
        }, CancellationToken.None);

        Assert.Contains("AD-0001", boxes);
        Assert.Contains("France", boxes);
        Assert.Contains("SPL", boxes);
        Assert.Contains(vm.PageTitle, blocks);
        Assert.Contains(vm.TypeSubtitle, blocks);
        // The added provenance entry shows as year, house, collection and seller joined by spaces.
        Assert.Contains("2019 MDC Coll. P Numis", blocks);
    }
}
