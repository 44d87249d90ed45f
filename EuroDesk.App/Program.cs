/*
 * Starts Avalonia with the desktop lifetime; a fatal exception is logged to the crash file,
 * written to stderr with the log path when one exists, then rethrown.
 */
using Avalonia;
using EuroDesk.App.Bootstrap;

namespace EuroDesk.App;

public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        try
        {
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        }
        catch (Exception ex)
        {
            var log = GlobalExceptionHandler.LogFatal(ex, "Fatal");
            Console.Error.WriteLine($"EuroDesk: {ex.Message}" + (log is null ? "" : $" ({log})"));
            throw;
        }
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>().UsePlatformDetect().LogToTrace();
}
