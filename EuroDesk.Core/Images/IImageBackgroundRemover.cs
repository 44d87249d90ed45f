/*
 * Contract that makes a background-removed copy of an image as a temporary file and returns its
 * path, or null.
 */
namespace EuroDesk.Core.Images;

public interface IImageBackgroundRemover
{
    string? RemoveBackgroundToTemp(string sourcePath);
}
