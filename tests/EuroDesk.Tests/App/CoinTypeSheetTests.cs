/*
 * Drives the coin type sheet, its editor and its PDF export through AppHarness, the app's own
 * service container, seeded with catalogue types. Sheet builds one France type with a mint,
 * weight, diameter, reference, three variants and two reference images. Open creates a sheet view
 * model for an id. Current takes whichever view model NavigationService shows after a command has
 * navigated. Both wait until loading has ended before any property is read. The edit tests change
 * fields and images, then check the stored editorial override and the sheet that saving or
 * cancelling leads to.
 */
using EuroDesk.App.Services;
using EuroDesk.App.ViewModels;
using EuroDesk.Core;
using EuroDesk.Core.Catalogue;
using EuroDesk.Core.Collection;
using EuroDesk.Core.Entities;
using Microsoft.Data.Sqlite;
using SkiaSharp;
using UglyToad.PdfPig;
using Xunit;

namespace EuroDesk.Tests.App;

/// <summary>The coin type sheet, the type editor and the sheet's PDF export, on the app's own container.</summary>
[Collection("Static language")]
public class CoinTypeSheetTests
{
    private static CoinType Sheet()
    {
        var t = TestDb.Type("France", 200, 2002);
        t.Mint = "Pessac";
        t.WeightGrams = 8.5m;
        t.DiameterMm = 25.75m;
        t.ReferencePrimary = "KM-1289";
        // The variants go in out of order (2003 A, 2002 B, 2002 A), so the load test can see them
        // come back sorted by year and then mint mark.
        t.Variants.AddRange([
            new CoinVariant { Year = 2003, MintMark = "A" },
            new CoinVariant { Year = 2002, MintMark = "B" },
            new CoinVariant { Year = 2002, MintMark = "A" }]);
        // The image paths are relative, and the load test expects them passed through unchanged as
        // the obverse and reverse paths.
        t.Images.AddRange([
            new ImageAsset { Side = ImageSide.Obverse, LocalPath = "reference/obv.png" },
            new ImageAsset { Side = ImageSide.Reverse, LocalPath = "reference/rev.png" }]);
        return t;
    }

    private static async Task<CoinTypeDetailViewModel> Open(AppHarness h, Guid id)
    {
        var vm = h.Create<CoinTypeDetailViewModel>(id);
        // Loading runs asynchronously, so properties read before IsLoading turns false could still
        // be empty.
        await AppHarness.Until(() => !vm.IsLoading);
        return vm;
    }

    private static async Task<CoinTypeDetailViewModel> Current(AppHarness h)
    {
        // Assert.IsType fails the test when navigation landed on another kind of page, so a
        // command that navigated elsewhere is caught here.
        var vm = Assert.IsType<CoinTypeDetailViewModel>(h.Get<NavigationService>().Current);
        await AppHarness.Until(() => !vm.IsLoading);
        return vm;
    }

    private static string Png(AppHarness h, string name, SKColor colour)
    {
        // The name may hold a subfolder, as in the export test, and the file lands under the
        // harness data root.
        var path = Path.Combine(h.Paths.Root, name);
        using var bitmap = new SKBitmap(16, 16);
        // The 16×16 bitmap is filled with one colour, so two pictures written with different
        // colours differ in their bytes.
        bitmap.Erase(colour);
        using var image = SKImage.FromBitmap(bitmap);
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }

    [Fact]
    public async Task Sheet_LoadsFieldsVariantsOwnershipAndRelatedTypes()
    {
        var type = Sheet();
        var related = TestDb.Type("France", 100, 2002);
        related.Images.Add(new ImageAsset { Side = ImageSide.Obverse, LocalPath = "reference/one.png" });
        var noImage = TestDb.Type("France", 50, 2002);
        var elsewhere = TestDb.Type("Italie", 200, 2002);
        elsewhere.Images.Add(new ImageAsset { Side = ImageSide.Obverse, LocalPath = "reference/it.png" });
        // Four types cover each case of the related-coins rule: the sheet's own type, a
        // same-country type with an image, a same-country type with none, and another country's
        // type with an image.
        using var h = new AppHarness(type, related, noImage, elsewhere);
        var collection = h.Get<ICollectionService>();
        // This coin supplies the purchase price, seller and notes that the sheet shows; the second
        // coin, of the related type, makes the owned count for the group two.
        await collection.AddAsync(new CollectionCoin
        {
            InventoryNumber = "INV-1", CoinTypeId = type.Id, Seller = "Dupont",
            PurchasePrice = 12m, PurchaseCurrency = "EUR", Notes = "Lyon",
        });
        await collection.AddAsync(new CollectionCoin { InventoryNumber = "INV-2", CoinTypeId = related.Id });

        var vm = await Open(h, type.Id);

        Assert.False(vm.NotFound);
        // Expected texts use a comma decimal separator ("8,5 g", "25,75 mm"), and 200 cents shows
        // as "2 euro".
        Assert.Equal("France — 2 euro, Pessac", vm.Title);
        Assert.Equal(("France", "Pessac", "2002", "2 euro"), (vm.Authority, vm.Mint, vm.Date, vm.Denomination));
        Assert.Equal(("8,5 g", "25,75 mm", "KM-1289"), (vm.Weight, vm.Diameter, vm.ReferencePrimary));
        Assert.Equal(("reference/obv.png", "reference/rev.png"), (vm.ObverseImagePath, vm.ReverseImagePath));
        Assert.Equal(["2002 A", "2002 B", "2003 A"], vm.Variants.Select(v => v.Year + " " + v.MintMark));
        Assert.True(vm.IsOwned);
        Assert.Equal(L.T("DetOwnedStatus"), vm.OwnedStatus);
        Assert.Equal(("12 EUR", "Dupont", "Lyon"), (vm.PurchasePriceText, vm.SellerText, vm.MyNotes));
        // There are three France types (sheet, related, noImage), so the catalogue count starts
        // with "3 "; the Italie type is not counted.
        Assert.StartsWith("3 ", vm.CatalogueCountText);
        Assert.StartsWith("2 ", vm.OwnedGroupText);
        // Only the same country's types with an image, never the type itself.
        Assert.Equal([related.Id], vm.RelatedCoins.Select(r => r.Id));

        // From the related type's sheet, the first type becomes its only related coin, since it
        // has an image and the same country.
        vm.OpenRelatedCommand.Execute(related.Id);
        var next = await Current(h);
        Assert.Equal("1 euro", next.Denomination);
        Assert.Equal([type.Id], next.RelatedCoins.Select(r => r.Id));
    }

    [Fact]
    public async Task Sheet_UnknownId_IsNotFound()
    {
        using var h = new AppHarness(Sheet());
        // A freshly generated id matches no seeded type.
        var vm = await Open(h, Guid.NewGuid());
        Assert.True(vm.NotFound);
    }

    [Fact]
    public async Task Edit_SavesAnOverrideWithImages()
    {
        var type = Sheet();
        using var h = new AppHarness(type);
        var edit = CoinTypeEditViewModel.Create(h.Services, type.Id);
        // Create loads asynchronously, so the test waits until Authority has been filled from the
        // type.
        await AppHarness.Until(() => edit.Authority == "France");
        Assert.Equal(("Pessac", "8,5", "2002"), (edit.Mint, edit.WeightText, edit.DateFromText));

        edit.Mint = "Paris";
        // The weight is typed with a dot, yet the sheet afterwards shows "8,6 g".
        edit.WeightText = "8.6";
        // The dialog stub hands this path to the pick command.
        h.Dialogs.ImagePath = Png(h, "photo.png", SKColors.Gold);
        await edit.PickObverseCommand.ExecuteAsync(null);
        edit.RemoveReverseCommand.Execute(null);
        await edit.SaveCommand.ExecuteAsync(null);

        Assert.True(await h.Get<IEditorialOverrideService>().HasOverrideAsync(type.Id));
        // Saving navigates to the type sheet, which Current then reads.
        var sheet = await Current(h);
        Assert.Equal(("Paris", "8,6 g", "2 euro"), (sheet.Mint, sheet.Weight, sheet.Denomination));
        // The picked photo is copied into the data root and shown; the removed reverse is gone.
        Assert.StartsWith(h.Paths.CollectionImagesDir, sheet.ObverseImagePath);
        Assert.Equal(File.ReadAllBytes(h.Dialogs.ImagePath), File.ReadAllBytes(sheet.ObverseImagePath));
        Assert.False(sheet.HasReverse);
        Assert.Null(sheet.ReverseImagePath);
    }

    [Fact]
    public async Task Edit_OnACatalogueThatFailsToLoad_SaysSo_AndSavingKeepsTheEarlierEdit()
    {
        var type = Sheet();
        using var h = new AppHarness(type);
        // The override with Mint "Paris" is saved straight through the service before the
        // catalogue is broken, so there is an earlier edit to keep.
        var edited = (await h.Get<ICatalogueService>().GetByIdAsync(type.Id))!;
        edited.Mint = "Paris";
        await h.Get<IEditorialOverrideService>().SaveAsync(edited);
        // A raw connection drops CoinVariants outside the app's contexts, so the editor's load of
        // the type fails.
        using (var db = new SqliteConnection("Data Source=" + h.Paths.CatalogDatabase))
        {
            db.Open();
            new SqliteCommand("DROP TABLE CoinVariants", db).ExecuteNonQuery();
        }
        var notifications = h.Get<NotificationService>();

        var edit = CoinTypeEditViewModel.Create(h.Services, type.Id);
        // The test waits on the notification rather than on a load flag, because the load never
        // completes.
        await AppHarness.Until(() => notifications.Message is not null);
        Assert.StartsWith(L.T("CrashAvoided"), notifications.Message);
        // Saving from the failed editor throws, and the override saved earlier is still found
        // afterwards.
        await Assert.ThrowsAsync<SqliteException>(() => edit.SaveCommand.ExecuteAsync(null));

        Assert.True(await h.Get<IEditorialOverrideService>().HasOverrideAsync(type.Id));
    }

    [Fact]
    public async Task Edit_CancelLeavesTheCatalogueAlone()
    {
        var type = Sheet();
        using var h = new AppHarness(type);
        var edit = CoinTypeEditViewModel.Create(h.Services, type.Id);
        await AppHarness.Until(() => edit.Authority == "France");

        edit.Mint = "Paris";
        // Cancel follows a change to Mint; the sheet still shows "Pessac" and no override is
        // stored.
        edit.CancelCommand.Execute(null);

        Assert.Equal("Pessac", (await Current(h)).Mint);
        Assert.False(await h.Get<IEditorialOverrideService>().HasOverrideAsync(type.Id));
    }

    [Fact]
    public async Task ExportPdf_WritesTheTypesFields()
    {
        var type = Sheet();
        using var h = new AppHarness(type);
        // This writes a real picture at images/reference/obv.png under the data root, which
        // matches the type's relative obverse path "reference/obv.png".
        Png(h, "images/reference/obv.png", SKColors.Gold);
        var vm = await Open(h, type.Id);

        // A cancelled save dialog writes nothing.
        await vm.ExportPdfCommand.ExecuteAsync(null);
        // SavePath has not been set at this point, and the first export leaves no notification.
        Assert.Null(h.Get<NotificationService>().Message);

        h.Dialogs.SavePath = Path.Combine(h.Paths.Root, "sheet.pdf");
        await vm.ExportPdfCommand.ExecuteAsync(null);

        using var pdf = PdfDocument.Open(h.Dialogs.SavePath);
        // Text from every page is joined, so a field is found whichever page it lands on; "2003"
        // can only come from the variants.
        var text = string.Concat(pdf.GetPages().Select(p => p.Text));
        foreach (var field in new[] { "France", "2 euro", "Pessac", "8,5 g", "2003" })
            Assert.Contains(field, text);
    }
}
