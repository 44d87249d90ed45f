/*
 * Contract for loading, saving and clearing a single StoredLicense.
 */
namespace EuroDesk.Core.Licensing;

public interface ILicenseStore
{
    StoredLicense Load();
    void Save(StoredLicense license);
    void Clear();
}
