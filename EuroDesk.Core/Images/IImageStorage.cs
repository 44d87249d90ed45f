/*
 * Contract for saving a source image into collection storage and for deleting a stored local file.
 */
namespace EuroDesk.Core.Images;

public interface IImageStorage
{
    Task<StoredImage> SaveCollectionImageAsync(string sourcePath, CancellationToken ct = default);
    void DeleteIfExists(string localPath);
}
