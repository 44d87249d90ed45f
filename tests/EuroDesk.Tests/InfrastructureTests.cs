/*
 * Tests the file and image helpers against real files in a per-test temp folder. The helpers store
 * a hashed copy of a photo, crop by fractions of the image size, make the border colour
 * transparent, and write PDF sheets and a collection report whose text is read back with PdfPig.
 * WritePng and Save draw solid SkiaSharp bitmaps as PNG inputs, and Generate runs a PDF writer and
 * returns the text of every page. The class belongs to the Static language collection because one
 * test changes Localizer.Current.Culture, which is shared static state.
 */
using System.Globalization;
using System.Security.Cryptography;
using DeskSuite.Localization;
using EuroDesk.Core;
using EuroDesk.Core.Entities;
using EuroDesk.Infrastructure;
using SkiaSharp;
using UglyToad.PdfPig;
using Xunit;

namespace EuroDesk.Tests;

[Collection("Static language")]
public class InfrastructureTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder, created by the
    /// constructor and deleted with its contents by Dispose.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "EuroDeskInfra_" + Guid.NewGuid().ToString("N"));

    public InfrastructureTests() => Directory.CreateDirectory(_root);

    public void Dispose() => Directory.Delete(_root, recursive: true);

    [Fact]
    public async Task ImageStorage_SavesAHashedCopy_AndDeletesIt()
    {
        var source = WritePng("photo.png", 20, 10, SKColors.Red);
        var storage = new ImageStorage(new AppPaths(_root));

        var stored = await storage.SaveCollectionImageAsync(source);

        Assert.True(File.Exists(stored.LocalPath));
        // The result is a copy, not the original path: the source is still present after the
        // delete below.
        Assert.NotEqual(source, stored.LocalPath);
        Assert.Equal(".png", Path.GetExtension(stored.LocalPath));
        // The stored hash is the uppercase hex SHA-256 of the source file's bytes.
        Assert.Equal(Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(source))), stored.Sha256);

        storage.DeleteIfExists(stored.LocalPath);
        Assert.False(File.Exists(stored.LocalPath));
        Assert.True(File.Exists(source));
    }

    [Fact]
    public void ImageCropper_CropsTheFraction_OrReturnsNull()
    {
        var cropper = new ImageCropper();
        var source = WritePng("big.png", 200, 100, SKColors.Blue);

        // The last two arguments, 0.5 each, take half of each side of the 200×100 image, giving
        // 100×50 pixels.
        var cropped = cropper.CropToTemp(source, 0.25, 0.25, 0.5, 0.5);
        using (var bitmap = SKBitmap.Decode(cropped))
        {
            Assert.Equal(100, bitmap.Width);
            Assert.Equal(50, bitmap.Height);
        }
        File.Delete(cropped!);

        // A rectangle past the edge is clamped to the image.
        var clamped = cropper.CropToTemp(source, 0.5, 0.5, 1, 1);
        // Starting at the middle, a full-size rectangle keeps only the remaining half of each
        // side, so the result is again 100×50.
        using (var bitmap = SKBitmap.Decode(clamped)) Assert.Equal((100, 50), (bitmap.Width, bitmap.Height));
        File.Delete(clamped!);

        // A missing file, or a rectangle with one zero side, gives null instead of throwing.
        Assert.Null(cropper.CropToTemp(Path.Combine(_root, "missing.png"), 0, 0, 1, 1));
        Assert.Null(cropper.CropToTemp(source, 0.5, 0.5, 0, 0.5));
    }

    [Fact]
    public void BackgroundRemover_ClearsTheBorderColour_AndKeepsTheObject()
    {
        var source = Path.Combine(_root, "coin.png");
        using (var bitmap = new SKBitmap(100, 100))
        using (var canvas = new SKCanvas(bitmap))
        using (var paint = new SKPaint { Color = new SKColor(200, 30, 30) })
        {
            // A light grey background with a red disc of radius 30 centred in the 100×100 image,
            // so the corners are background and the centre is the object.
            canvas.Clear(new SKColor(245, 245, 245));
            canvas.DrawCircle(50, 50, 30, paint);
            Save(bitmap, source);
        }

        var result = new BackgroundRemover().RemoveBackgroundToTemp(source);

        using var output = SKBitmap.Decode(result);
        // Both corners become fully transparent, while the centre keeps its exact colour.
        Assert.Equal(0, output.GetPixel(0, 0).Alpha);
        Assert.Equal(0, output.GetPixel(99, 99).Alpha);
        Assert.Equal(new SKColor(200, 30, 30), output.GetPixel(50, 50));
        File.Delete(result!);
        Assert.Null(new BackgroundRemover().RemoveBackgroundToTemp(Path.Combine(_root, "missing.png")));
    }

    [Fact]
    public async Task PdfGenerator_WritesTheTypeSheet_TheCoinSheet_AndTheReport()
    {
        var pdf = new CoinPdfGenerator(new AppPaths(_root));
        // The folder is created first because WritePng writes the file without creating
        // directories.
        Directory.CreateDirectory(Path.Combine(_root, "images", "reference"));
        WritePng(Path.Combine("images", "reference", "obv.png"), 40, 40, SKColors.Gold);
        var type = new CoinType
        {
            Authority = "France",
            Denomination = "2 euros",
            Kind = CoinKind.Commemorative2Euro,
            Theme = "Schleswig-Holstein : Holstentor de Lübeck",
            DateFrom = 2019,
            Material = "Bimétallique",
            WeightGrams = 8.5m,
            KmNumber = "KM-1234",
            Variants = { new CoinVariant { Year = 2019, Mintage = 1000000 } },
            // Stored as the catalogue stores it, relative to the data root's images folder.
            Images = { new ImageAsset { Side = ImageSide.Obverse, LocalPath = "reference/obv.png" } }
        };
        // A catalogued coin with grade, seller and auction details that the coin sheet is expected
        // to print.
        var coin = new CollectionCoin
        {
            InventoryNumber = "INV-0042",
            CoinType = type,
            Grade = "SUP",
            Seller = "Numismatique Dupont",
            ProvenanceEvents = { new ProvenanceEvent { EventType = ProvenanceEventType.Auction, AuctionHouse = "MDC Monaco" } }
        };
        // A coin with no type, carrying its own authority, denomination and year.
        var custom = new CollectionCoin { InventoryNumber = "INV-0043", Authority = "Monaco", Denomination = "1 euro", Year = 2001 };

        var typePath = Path.Combine(_root, "type.pdf");
        var typeText = await Generate(path => pdf.GenerateCoinTypeAsync(type, path), typePath);
        Assert.Contains("France", typeText);
        Assert.Contains("KM-1234", typeText);
        using (var typePdf = PdfDocument.Open(typePath))
        {
            // The long title wrapped whole inside the page.
            var page = typePdf.GetPage(1);
            Assert.Contains("France — 2 euros — Schleswig-Holstein : Holstentor de Lübeck", string.Join(" ", page.GetWords().Select(w => w.Text)));
            // Every letter's right edge lies within the page width, so no part of the title runs
            // off the page.
            Assert.All(page.Letters, l => Assert.True(l.BoundingBox.Right <= page.Width));
        }

        // In the English app: its labels and its number format.
        var culture = Localizer.Current.Culture;
        // Switching the shared culture changes the generator's labels and number format; the
        // finally block restores it so later tests see the previous culture.
        Localizer.Current.Culture = CultureInfo.GetCultureInfo("en");
        try
        {
            var english = await Generate(path => pdf.GenerateCoinTypeAsync(type, path));
            // With English formatting, 8.5m prints as 8.5 and 1000000 prints as 1,000,000.
            foreach (var field in new[] { "Weight", "8.5 g", "Variants", "mintage 1,000,000" })
                Assert.Contains(field, english);
        }
        finally { Localizer.Current.Culture = culture; }

        var coinPath = Path.Combine(_root, "coin.pdf");
        var coinText = await Generate(path => pdf.GenerateCollectionCoinAsync(coin, path), coinPath);
        Assert.Contains("INV-0042", coinText);
        using (var coinPdf = PdfDocument.Open(coinPath))
            Assert.Single(coinPdf.GetPage(1).GetImages());   // no photo of its own: the type's image
        Assert.Contains("France", coinText);
        Assert.Contains("Numismatique Dupont", coinText);
        Assert.Contains("MDC Monaco", coinText);

        // Enough coins to need a second page.
        var coins = Enumerable.Range(0, 30).Select(_ => custom).Prepend(coin).ToList();
        var reportPath = Path.Combine(_root, "report.pdf");
        await pdf.GenerateCollectionReportAsync(coins, reportPath);
        using var report = PdfDocument.Open(reportPath);
        Assert.True(report.NumberOfPages > 1);
        var reportText = string.Concat(report.GetPages().Select(p => p.Text));
        Assert.Contains("INV-0042", reportText);
        Assert.Contains("INV-0043", reportText);
        Assert.Contains("Monaco", reportText);
    }

    /// <summary>
    /// Runs the writer on the given path, or on a fresh random one under the root, then opens the
    /// PDF and joins the text of all its pages.
    /// </summary>
    private async Task<string> Generate(Func<string, Task> write, string? path = null)
    {
        path ??= Path.Combine(_root, Guid.NewGuid().ToString("N") + ".pdf");
        await write(path);
        using var document = PdfDocument.Open(path);
        return string.Concat(document.GetPages().Select(p => p.Text));
    }

    /// <summary>
    /// Writes a PNG of one solid colour at a path relative to the test root and returns the full
    /// path.
    /// </summary>
    private string WritePng(string name, int width, int height, SKColor colour)
    {
        var path = Path.Combine(_root, name);
        using var bitmap = new SKBitmap(width, height);
        bitmap.Erase(colour);
        Save(bitmap, path);
        return path;
    }

    /// <summary>
    /// Encodes the bitmap as PNG through an SKImage and writes the bytes, replacing any file
    /// already at that path.
    /// </summary>
    private static void Save(SKBitmap bitmap, string path)
    {
        using var image = SKImage.FromBitmap(bitmap);
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(path, data.ToArray());
    }
}
