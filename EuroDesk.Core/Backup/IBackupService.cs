/*
 * Contract for creating a backup, reporting when the last backup was made (null if none is known),
 * and restoring from a zip file.
 */
namespace EuroDesk.Core.Backup;

public interface IBackupService
{
    Task<string> CreateBackupAsync(CancellationToken ct = default);
    DateTime? LastBackupAt();
    Task RestoreAsync(string zipPath, CancellationToken ct = default);
}
