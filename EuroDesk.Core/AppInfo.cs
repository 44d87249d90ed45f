/*
 * Compile-time constants for the product name, its version string and the address of a JSON update
 * manifest.
 */
namespace EuroDesk.Core;

public static class AppInfo
{
    public const string ProductName = "EuroDesk";
    public const string Version = "0.2.3";
    public const string UpdateEndpoint = "https://updates.example/installers/manifests/EuroDesk-latest.json";
}
