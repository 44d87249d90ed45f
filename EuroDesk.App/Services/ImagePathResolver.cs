namespace EuroDesk.App.Services;

/// <summary>
/// Les images du catalogue ont des chemins relatifs (« reference/x.png ») sous le dossier images
/// de la racine de données ; Resolve en fait un chemin absolu, null quand le fichier manque.
/// </summary>
public static class ImagePathResolver
{
    public static string ImagesRoot { get; set; } = "";

    public static string? Resolve(string? path)
    {
        if (string.IsNullOrWhiteSpace(path)) return null;
        var full = Path.IsPathRooted(path) ? path : Path.Combine(ImagesRoot, path);
        return File.Exists(full) ? full : null;
    }
}
