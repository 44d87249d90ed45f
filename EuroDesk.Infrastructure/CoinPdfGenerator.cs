/*
 * Turns a catalogue type, a collection coin or a whole list of coins into an A4 PDF file. Each
 * public method runs on the thread pool and opens one nested PdfWriter on the target path. It then
 * feeds the writer a title, images, label/value lines and headings in order. The writer keeps a
 * running vertical position and opens a new page when the next block would cross the bottom
 * margin. The static helpers turn nullable fields into display strings or null, and the writer
 * skips any line whose value is null or blank, so missing data leaves no line. Texts come from the
 * current Localizer table, and numbers and dates use its culture.
 */
using System.Globalization;
using DeskSuite.Localization;
using EuroDesk.Core;
using EuroDesk.Core.Entities;
using EuroDesk.Core.Pdf;
using SkiaSharp;

namespace EuroDesk.Infrastructure;

/// <summary>
/// Writes the coin sheets and the collection report as A4 PDFs with SkiaSharp's PDF document:
/// a title, label/value lines and the obverse/reverse images whose files exist.
/// </summary>
public class CoinPdfGenerator(AppPaths paths) : ICoinPdfGenerator
{
    /// <summary>
    /// The token given to Task.Run only stops the work from starting; once running, the sheet is
    /// written to the end. Disposing the writer at the end of the lambda ends the last page and
    /// closes the file.
    /// </summary>
    public Task GenerateCoinTypeAsync(CoinType type, string targetPath, CancellationToken ct = default)
        => Task.Run(() =>
        {
            using var pdf = new PdfWriter(targetPath);
            pdf.Title(TypeTitle(type));
            pdf.Images(type.Images);
            WriteType(pdf, type);
            if (type.Variants.Count > 0)
            {
                pdf.Heading(T("PdfVariants"));
                // Variants are sorted by year, and a variant with no year sorts first and is
                // labelled "?". Each variant becomes one line whose blank parts drop out of the
                // join; a mintage is grouped by the culture, as in "N0" formatting.
                foreach (var v in type.Variants.OrderBy(v => v.Year))
                    pdf.Line(v.Year?.ToString() ?? "?", Join(" — ", v.MintMark,
                        v.Mintage is { } m ? T("PdfMintage") + " " + m.ToString("N0", Culture) : null, v.Notes));
            }
        }, ct);

    public Task GenerateCollectionCoinAsync(CollectionCoin coin, string targetPath, CancellationToken ct = default)
        => Task.Run(() =>
        {
            using var pdf = new PdfWriter(targetPath);
            pdf.Title(CoinTitle(coin));
            // The coin's own photos first, the catalogue images when it has none.
            // The type's catalogue images are stored relative to the data root's images folder.
            pdf.Images(coin.Images.Count > 0 ? coin.Images : (coin.CoinType?.Images ?? new List<ImageAsset>())
                .Select(i => new ImageAsset { Side = i.Side, LocalPath = Path.Combine(paths.ImagesDir, i.LocalPath) }));
            // WriteCoin chooses between the catalogue type's fields and the coin's own custom
            // fields.
            WriteCoin(pdf, coin);
            if (coin.ProvenanceEvents.Count > 0)
            {
                pdf.Heading(T("PdfProvenance"));
                // Events print in their stored Order. Each line is keyed by its date in the
                // culture's short format, or by a dash when undated, and a lot number is prefixed
                // with the localized lot label.
                foreach (var e in coin.ProvenanceEvents.OrderBy(e => e.Order))
                    pdf.Line(e.Date?.ToString("d", Culture) ?? "—", Join(" — ", EventType(e.EventType),
                        e.Seller, e.AuctionHouse, e.Collection, e.LotNumber is null ? null : T("PdfLot") + " " + e.LotNumber,
                        Money(e.Price, e.Currency), e.Notes));
            }
        }, ct);

    public Task GenerateCollectionReportAsync(IReadOnlyList<CollectionCoin> coins, string targetPath, CancellationToken ct = default)
        => Task.Run(() =>
        {
            using var pdf = new PdfWriter(targetPath);
            // The title counts the coins given; for example, 12 coins give "<collection> — 12
            // <coins>".
            pdf.Title($"{T("PdfCollection")} — {coins.Count} {T("PdfCoins")}");
            foreach (var coin in coins)
            {
                // Checked once per coin, so a long report stops between blocks and the Task ends
                // cancelled. The partly written file is still closed, because the using disposes
                // the writer.
                ct.ThrowIfCancellationRequested();
                // One block per coin; the writer opens a new page when the block would not fit.
                pdf.Heading(CoinTitle(coin));
                // Country and denomination fall back to the coin's own fields when it has no
                // catalogue type.
                pdf.Line(T("PdfCoin"), Join(" — ", Country(coin), coin.CoinType?.Denomination ?? coin.Denomination,
                    Year(coin), coin.Grade));
                pdf.Line(T("PdfPurchase"), Join(" — ", Money(coin.PurchasePrice, coin.PurchaseCurrency),
                    coin.PurchaseDate?.ToString("d", Culture), coin.Seller));
                pdf.Line(T("PdfEstimatedValue"), Money(coin.EstimatedValue, coin.EstimatedCurrency));
            }
        }, ct);

    /// <summary>
    /// Prints the catalogue fields in a fixed order. Line skips each null or blank value, so a
    /// sparse type gives a short list.
    /// </summary>
    private static void WriteType(PdfWriter pdf, CoinType t)
    {
        pdf.Line(T("PdfCountry"), t.IssuingCountryLocalized);
        pdf.Line(T("PdfDenomination"), t.Denomination);
        // Kind returns null for any kind other than the two mapped ones, which leaves the line
        // out.
        pdf.Line(T("PdfNature"), Kind(t.Kind));
        pdf.Line(T("PdfSeries"), t.SeriesNameLocalized);
        pdf.Line(T("PdfTheme"), t.ThemeLocalized);
        // A range such as 2002 to 2005 prints as "2002–2005".
        pdf.Line(T("PdfYears"), Years(t.DateFrom, t.DateTo));
        pdf.Line(T("PdfMint"), t.Mint);
        pdf.Line(T("PdfComposition"), t.CompositionLocalized);
        pdf.Line(T("PdfWeight"), Unit(t.WeightGrams, "g"));
        pdf.Line(T("PdfDiameter"), Unit(t.DiameterMm, "mm"));
        pdf.Line(T("PdfEdge"), t.EdgeInscriptionLocalized);
        pdf.Line(T("PdfObverse"), t.ObverseDescriptionLocalized);
        pdf.Line(T("PdfReverse"), t.ReverseDescriptionLocalized);
        pdf.Line(T("PdfDescription"), t.DisplayDescriptionLocalized);
        pdf.Line(T("PdfKmNumber"), t.KmNumber);
        pdf.Line(T("PdfNumista"), t.NumistaNumber);
    }

    private static void WriteCoin(PdfWriter pdf, CollectionCoin c)
    {
        pdf.Line(T("PdfInventoryNumber"), c.InventoryNumber);
        // With a catalogue type, the type's full field list is printed, and the coin's custom
        // authority, denomination, material and description are not.
        if (c.CoinType is not null)
        {
            WriteType(pdf, c.CoinType);
        }
        else
        {
            // No catalogue type: the coin's own custom fields describe it.
            pdf.Line(T("PdfCountry"), c.Authority);
            pdf.Line(T("PdfDenomination"), c.Denomination);
            pdf.Line(T("PdfMetal"), c.Material);
            pdf.Line(T("PdfDescription"), c.Description);
        }
        // The coin's own measurements, when they differ from its type's.
        if (c.WeightGrams != c.CoinType?.WeightGrams) pdf.Line(T("PdfCoinWeight"), Unit(c.WeightGrams, "g"));
        // When the coin has no type, the comparison is against null, so any recorded value prints.
        // A coin of 25.75 mm whose type also says 25.75 mm prints no line.
        if (c.DiameterMm != c.CoinType?.DiameterMm) pdf.Line(T("PdfCoinDiameter"), Unit(c.DiameterMm, "mm"));
        pdf.Line(T("PdfYear"), Year(c));
        pdf.Line(T("PdfGrade"), c.Grade);
        pdf.Line(T("PdfPurchasePrice"), Money(c.PurchasePrice, c.PurchaseCurrency));
        pdf.Line(T("PdfPurchaseDate"), c.PurchaseDate?.ToString("d", Culture));
        pdf.Line(T("PdfSeller"), c.Seller);
        pdf.Line(T("PdfEstimatedValue"), Money(c.EstimatedValue, c.EstimatedCurrency));
        pdf.Line(T("PdfNotes"), c.Notes);
    }

    /// <summary>
    /// When country, denomination and theme are all blank, Join gives null and the generic label
    /// becomes the title.
    /// </summary>
    private static string TypeTitle(CoinType t)
        => Join(" — ", t.IssuingCountryLocalized, t.Denomination, t.ThemeLocalized) ?? T("PdfCoinType");

    private static string CoinTitle(CollectionCoin c)
        => Join(" — ", c.InventoryNumber, Country(c), c.CoinType?.Denomination ?? c.Denomination) ?? T("PdfCoin");

    private static string? Country(CollectionCoin c) => c.CoinType?.IssuingCountryLocalized ?? c.Authority;

    /// <summary>
    /// A numeric year wins; otherwise the coin's free date text is used, which may be null.
    /// </summary>
    private static string? Year(CollectionCoin c) => c.Year?.ToString() ?? c.DateText;

    private static string? Kind(CoinKind kind) => kind switch
    {
        CoinKind.Circulation => T("PdfKindCirculation"),
        CoinKind.Commemorative2Euro => T("PdfKindCommemorative"),
        _ => null
    };

    private static string? EventType(ProvenanceEventType type) => type switch
    {
        ProvenanceEventType.PrivateCollection => T("PdfEventPrivateCollection"),
        ProvenanceEventType.Auction => T("PdfEventAuction"),
        ProvenanceEventType.Dealer => T("PdfEventDealer"),
        ProvenanceEventType.Gift => T("PdfEventGift"),
        ProvenanceEventType.Inheritance => T("PdfEventInheritance"),
        ProvenanceEventType.Find => T("PdfEventFind"),
        ProvenanceEventType.Acquisition => T("PdfEventAcquisition"),
        _ => null
    };

    /// <summary>The key's text in the app's language.</summary>
    private static string T(string key) => Localizer.Current[key];

    /// <summary>The app's culture, for the numbers and dates.</summary>
    private static CultureInfo Culture => Localizer.Current.Culture;

    /// <summary>
    /// Worked cases: (2002, 2005) gives "2002–2005"; (2002, 2002) and (2002, null) give "2002";
    /// (null, 2005) gives "2005"; (null, null) gives null.
    /// </summary>
    private static string? Years(int? from, int? to)
        => from is null ? to?.ToString() : to is null || to == from ? from.ToString() : $"{from}–{to}";

    /// <summary>
    /// Uses up to two decimals with trailing zeros dropped, so 7.50 gives "7.5 g" with the
    /// culture's decimal separator.
    /// </summary>
    private static string? Unit(decimal? value, string unit) => value is { } v ? $"{v.ToString("0.##", Culture)} {unit}" : null;

    /// <summary>
    /// Always uses two decimals, and EUR when no currency is stored, so 12.5 with no currency gives
    /// "12.50 EUR" with the culture's separator.
    /// </summary>
    private static string? Money(decimal? value, string? currency) => value is { } v ? $"{v.ToString("0.00", Culture)} {currency ?? "EUR"}" : null;

    /// <summary>The non-blank parts joined with the separator; null when there are none.</summary>
    private static string? Join(string separator, params string?[] parts)
    {
        // Whitespace-only parts are dropped along with nulls, so separators never double up.
        var kept = parts.Where(p => !string.IsNullOrWhiteSpace(p)).ToList();
        return kept.Count == 0 ? null : string.Join(separator, kept);
    }

    /// <summary>
    /// Lays out text top to bottom on A4 pages, opening a new page when the next line would not fit.
    /// </summary>
    private sealed class PdfWriter : IDisposable
    {
        /// <summary>
        /// Sizes are PDF points, and 595 by 842 is A4 at 72 points per inch. Content stays inside
        /// the 50-point margins, and values start 140 points to the right of their labels.
        /// </summary>
        private const float PageWidth = 595, PageHeight = 842, Margin = 50, LabelWidth = 140, ImageSize = 180;

        private readonly FileStream _stream;
        private readonly SKDocument _document;
        private readonly SKTypeface _typeface;
        private readonly SKFont _titleFont, _headingFont, _font;
        private readonly SKPaint _ink = new() { Color = SKColors.Black, IsAntialias = true };
        private readonly SKPaint _muted = new() { Color = new SKColor(0x60, 0x60, 0x60), IsAntialias = true };
        /// <summary>
        /// Set by the constructor's NewPage call and null only until then; NewPage uses that null
        /// to tell the first page from later ones.
        /// </summary>
        private SKCanvas _canvas = null!;
        /// <summary>
        /// The top of the next thing to draw, measured down from the page top; Room compares it
        /// with the bottom limit.
        /// </summary>
        private float _y;

        public PdfWriter(string path)
        {
            _stream = File.Create(path);
            _document = SKDocument.CreatePdf(_stream);
            // DejaVu Sans carries the accented letters; the default typeface is the fallback.
            _typeface = SKFontManager.Default.MatchFamily("DejaVu Sans") ?? SKTypeface.Default;
            // Bold is synthesised by Embolden on the same typeface, so no separate bold face is
            // looked up.
            _titleFont = new SKFont(_typeface, 18) { Embolden = true };
            _headingFont = new SKFont(_typeface, 13) { Embolden = true };
            _font = new SKFont(_typeface, 10);
            // A first page is open from construction onward, so every write has a canvas.
            NewPage();
        }

        /// <summary>The title, wrapped to the page width.</summary>
        public void Title(string text)
        {
            foreach (var line in Wrap(text, PageWidth - 2 * Margin, _titleFont))
            {
                // Each wrapped title line asks for 30 points but advances only 24; its baseline
                // sits 18 points below _y.
                Room(30);
                _canvas.DrawText(line, Margin, _y + 18, SKTextAlign.Left, _titleFont, _ink);
                _y += 24;
            }
            _y += 10;
        }

        /// <summary>A subheading, kept on one page with the few lines that follow it.</summary>
        public void Heading(string text)
        {
            // The 70 points cover the 28 the heading itself takes plus three 14-point lines, so a
            // heading is not left alone at the foot of a page.
            Room(70);
            _y += 8;
            _canvas.DrawText(text, Margin, _y + 13, SKTextAlign.Left, _headingFont, _ink);
            _y += 20;
        }

        /// <summary>A label and its value, the value wrapped to the page width; skipped when blank.</summary>
        public void Line(string label, string? value)
        {
            // A blank value prints nothing, not even its label.
            if (string.IsNullOrWhiteSpace(value)) return;
            // Values wrap to 595 − 100 − 140 = 355 points.
            var lines = Wrap(value, PageWidth - 2 * Margin - LabelWidth, _font);
            for (int i = 0; i < lines.Count; i++)
            {
                // A page break can fall between the wrapped lines of one value, and the label
                // appears only beside the first of them.
                Room(14);
                if (i == 0) _canvas.DrawText(label, Margin, _y + 10, SKTextAlign.Left, _font, _muted);
                _canvas.DrawText(lines[i], Margin + LabelWidth, _y + 10, SKTextAlign.Left, _font, _ink);
                _y += 14;
            }
        }

        /// <summary>The obverse and reverse images side by side, each fitted in a square.</summary>
        public void Images(IEnumerable<ImageAsset> images)
        {
            var list = images.ToList();
            // Keeps at most one obverse and one reverse: the first of each side whose file exists.
            // Other sides and missing files are ignored.
            var sides = new[]
            {
                list.FirstOrDefault(i => i.Side == ImageSide.Obverse && File.Exists(i.LocalPath)),
                list.FirstOrDefault(i => i.Side == ImageSide.Reverse && File.Exists(i.LocalPath))
            }.Where(i => i is not null).ToList();
            if (sides.Count == 0) return;

            // Both images share one row, so the room checked is one image height plus the gap.
            Room(ImageSize + 10);
            float x = Margin;
            foreach (var asset in sides)
            {
                // An existing file that does not decode is skipped, and x is not advanced, so the
                // next image takes its slot at the left.
                using var image = SKImage.FromEncodedData(asset!.LocalPath);
                if (image is null) continue;
                // Fits the image inside a 180-point square and keeps its aspect; a 900×600 image
                // scales by 0.2 to 180×120.
                float scale = Math.Min(ImageSize / image.Width, ImageSize / image.Height);
                var rect = SKRect.Create(x, _y, image.Width * scale, image.Height * scale);
                _canvas.DrawImage(image, rect, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
                // Slots are 200 points apart, whatever the scaled width.
                x += ImageSize + 20;
            }
            // The row advances by the full square height even when both images are wide and short.
            _y += ImageSize + 10;
        }

        /// <summary>
        /// Wraps each paragraph greedily, adding words while the measured line fits. A single word
        /// wider than the width stays whole on its own line. An empty paragraph yields an empty
        /// string, which still takes a line's height in Line.
        /// </summary>
        private static List<string> Wrap(string text, float width, SKFont font)
        {
            var lines = new List<string>();
            // Carriage returns are removed so that CRLF line endings split the same way as plain
            // newlines.
            foreach (var paragraph in text.Replace("\r", "").Split('\n'))
            {
                var current = "";
                foreach (var word in paragraph.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    var candidate = current.Length == 0 ? word : current + " " + word;
                    if (current.Length > 0 && font.MeasureText(candidate) > width)
                    {
                        lines.Add(current);
                        current = word;
                    }
                    else current = candidate;
                }
                lines.Add(current);
            }
            return lines;
        }

        private void Room(float height)
        {
            // Breaks to a new page when the needed height would pass 842 − 50 = 792 points.
            if (_y + height > PageHeight - Margin) NewPage();
        }

        private void NewPage()
        {
            // The constructor's call comes before any page has begun, so there is nothing to end.
            if (_canvas is not null) _document.EndPage();
            _canvas = _document.BeginPage(PageWidth, PageHeight);
            _y = Margin;
        }

        public void Dispose()
        {
            // The page opened last is still open here, so it is ended before the document is
            // closed. The stream is disposed after Close, which writes the document into it.
            _document.EndPage();
            _document.Close();
            _document.Dispose();
            _font.Dispose();
            _headingFont.Dispose();
            _titleFont.Dispose();
            _ink.Dispose();
            _muted.Dispose();
            _stream.Dispose();
        }
    }
}
