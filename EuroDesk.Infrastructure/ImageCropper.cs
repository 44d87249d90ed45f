using EuroDesk.Core.Images;
using SkiaSharp;

namespace EuroDesk.Infrastructure;

/// <summary>
/// Crops a fraction of an image into a new PNG in the temp folder; the source is untouched.
/// </summary>
public class ImageCropper : IImageCropper
{
    /// <summary>
    /// The rectangle is clamped to the image; null when the file cannot be decoded or the
    /// clamped rectangle is empty.
    /// </summary>
    public string? CropToTemp(string sourcePath, double relX, double relY, double relW, double relH)
    {
        try
        {
            if (!File.Exists(sourcePath)) return null;
            using var source = SKBitmap.Decode(sourcePath);
            if (source is null) return null;

            int left = Clamp(relX, source.Width);
            int top = Clamp(relY, source.Height);
            int right = Clamp(relX + relW, source.Width);
            int bottom = Clamp(relY + relH, source.Height);
            if (right <= left || bottom <= top) return null;

            using var cropped = new SKBitmap(right - left, bottom - top, source.ColorType, source.AlphaType);
            if (!source.ExtractSubset(cropped, new SKRectI(left, top, right, bottom))) return null;
            return SaveTempPng(cropped);
        }
        catch
        {
            return null;
        }
    }

    private static int Clamp(double fraction, int size) => (int)Math.Round(Math.Clamp(fraction, 0, 1) * size);

    /// <summary>Writes the bitmap to a new PNG file in the temp folder and returns its path.</summary>
    internal static string SaveTempPng(SKBitmap bitmap)
    {
        var path = Path.Combine(Path.GetTempPath(), "EuroDesk_" + Guid.NewGuid().ToString("N") + ".png");
        using var image = SKImage.FromBitmap(bitmap);
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        using var file = File.Create(path);
        data.SaveTo(file);
        return path;
    }
}
