using EuroDesk.Core.Images;
using SkiaSharp;

namespace EuroDesk.Infrastructure;

/// <summary>
/// Makes the background of a photo transparent: the colour that reaches the image's borders,
/// flood-filled inwards while pixels stay close to it.
/// </summary>
public class BackgroundRemover : IImageBackgroundRemover
{
    // Largest RGB distance (squared) from the border colour that still counts as background.
    private const int ToleranceSquared = 40 * 40;

    /// <summary>
    /// Writes a new PNG in the temp folder; null when the file cannot be decoded or when
    /// everything would be background.
    /// </summary>
    public string? RemoveBackgroundToTemp(string sourcePath)
    {
        try
        {
            if (!File.Exists(sourcePath)) return null;
            using var source = SKBitmap.Decode(sourcePath);
            if (source is null) return null;

            int w = source.Width, h = source.Height;
            var pixels = source.Pixels;
            var background = BorderColour(pixels, w, h);

            // Flood fill from every border pixel close to the background colour.
            var visited = new bool[pixels.Length];
            var stack = new Stack<int>();
            for (int x = 0; x < w; x++) { Push(x, 0); Push(x, h - 1); }
            for (int y = 0; y < h; y++) { Push(0, y); Push(w - 1, y); }

            int cleared = 0;
            while (stack.Count > 0)
            {
                int i = stack.Pop();
                pixels[i] = SKColors.Transparent;
                cleared++;
                int x = i % w, y = i / w;
                Push(x - 1, y); Push(x + 1, y); Push(x, y - 1); Push(x, y + 1);
            }
            if (cleared == pixels.Length) return null;

            using var result = new SKBitmap(new SKImageInfo(w, h, SKColorType.Rgba8888, SKAlphaType.Unpremul));
            result.Pixels = pixels;
            return ImageCropper.SaveTempPng(result);

            void Push(int x, int y)
            {
                if (x < 0 || y < 0 || x >= w || y >= h) return;
                int i = y * w + x;
                if (visited[i]) return;
                visited[i] = true;
                if (Distance(pixels[i], background) <= ToleranceSquared) stack.Push(i);
            }
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// The most common border colour (grouped by its top 4 bits per channel), averaged, so an
    /// object touching one edge does not shift it.
    /// </summary>
    private static SKColor BorderColour(SKColor[] pixels, int w, int h)
    {
        var groups = new Dictionary<int, (long R, long G, long B, int N)>();
        void Add(SKColor c)
        {
            int key = (c.Red >> 4) << 8 | (c.Green >> 4) << 4 | c.Blue >> 4;
            groups.TryGetValue(key, out var g);
            groups[key] = (g.R + c.Red, g.G + c.Green, g.B + c.Blue, g.N + 1);
        }
        for (int x = 0; x < w; x++) { Add(pixels[x]); Add(pixels[(h - 1) * w + x]); }
        for (int y = 0; y < h; y++) { Add(pixels[y * w]); Add(pixels[y * w + w - 1]); }

        var best = groups.Values.MaxBy(g => g.N);
        return new SKColor((byte)(best.R / best.N), (byte)(best.G / best.N), (byte)(best.B / best.N));
    }

    private static int Distance(SKColor a, SKColor b)
    {
        int dr = a.Red - b.Red, dg = a.Green - b.Green, db = a.Blue - b.Blue;
        return dr * dr + dg * dg + db * db;
    }
}
