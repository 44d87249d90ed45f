/*
 * Crops the region given by relX, relY, relW and relH into a temporary file and returns its path,
 * or null.
 */
namespace EuroDesk.Core.Images;

public interface IImageCropper
{
    string? CropToTemp(string sourcePath, double relX, double relY, double relW, double relH);
}
