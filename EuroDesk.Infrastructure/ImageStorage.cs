using System.Security.Cryptography;
using EuroDesk.Core.Images;

namespace EuroDesk.Infrastructure;

/// <summary>
/// Copies the user's photos into the data root's collection folder, under new unique names.
/// </summary>
public class ImageStorage : IImageStorage
{
    private readonly AppPaths _paths;

    public ImageStorage(AppPaths paths)
    {
        _paths = paths;
    }

    /// <summary>
    /// The returned path is absolute, so the views can load it as is; the source file is untouched.
    /// </summary>
    public async Task<StoredImage> SaveCollectionImageAsync(string sourcePath, CancellationToken ct = default)
    {
        Directory.CreateDirectory(_paths.CollectionImagesDir);
        var target = Path.Combine(_paths.CollectionImagesDir, Guid.NewGuid().ToString("N") + Path.GetExtension(sourcePath));

        await using (var source = File.OpenRead(sourcePath))
        await using (var dest = File.Create(target))
        {
            await source.CopyToAsync(dest, ct);
        }

        string sha;
        await using (var stored = File.OpenRead(target))
        {
            sha = Convert.ToHexString(await SHA256.HashDataAsync(stored, ct));
        }
        return new StoredImage(target, sha);
    }

    public void DeleteIfExists(string localPath)
    {
        if (!string.IsNullOrWhiteSpace(localPath) && File.Exists(localPath)) File.Delete(localPath);
    }
}
