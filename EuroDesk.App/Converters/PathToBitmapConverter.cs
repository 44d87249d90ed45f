using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using EuroDesk.App.Services;

namespace EuroDesk.App.Converters;

/// <summary>
/// Charge un chemin d'image (absolu, ou relatif au dossier images) en Bitmap ; null quand le
/// fichier manque ou ne se lit pas. Un paramètre entier est la largeur de décodage.
/// </summary>
public class PathToBitmapConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (ImagePathResolver.Resolve(value as string) is not { } path) return null;
        try
        {
            using var stream = File.OpenRead(path);
            return int.TryParse(parameter?.ToString(), out var width)
                ? Bitmap.DecodeToWidth(stream, width)
                : new Bitmap(stream);
        }
        catch { return null; }
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
