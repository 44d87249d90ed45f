/*
 * Contract for writing the collection as a CSV file to a path the caller chooses.
 */
namespace EuroDesk.Core.Export;

public interface IExportService
{
    Task ExportCollectionCsvAsync(string targetPath, CancellationToken ct = default);
}
