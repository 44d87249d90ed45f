using System.Threading.Tasks;
using Avalonia.Threading;
using EuroDesk.App.Services;
using EuroDesk.Infrastructure;

namespace EuroDesk.App.Bootstrap;

/// <summary>
/// Filet : toute exception non geree (thread UI, task non observee, threads
/// de fond) est journalisee dans le fichier de crash ; les erreurs UI et
/// des tasks ne tuent pas l'application.
/// </summary>
public static class GlobalExceptionHandler
{
    private static AppPaths? _paths;
    private static NotificationService? _notifications;

    public static void Install(AppPaths paths, NotificationService notifications)
    {
        _paths = paths;
        _notifications = notifications;

        Dispatcher.UIThread.UnhandledException += (_, e) =>
        {
            Handle(e.Exception, "UI");
            // Marking it handled keeps the UI thread running after the error is logged and shown.
            e.Handled = true; // l'app continue a vivre
        };
        TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            Handle(e.Exception, "Task");
            // SetObserved stops the unobserved task exception from escalating to a process crash.
            e.SetObserved();
        };
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
        {
            // This event cannot be cancelled, so the error is only logged here and no notification
            // is attempted.
            if (e.ExceptionObject is Exception ex) Log(ex, "AppDomain");
        };
    }

    private static void Handle(Exception ex, string origin)
    {
        Log(ex, origin);
        var summary = L.T("CrashAvoided") + " " + Flatten(ex).Message;
        try { _notifications?.Notify(summary); } catch { /* jamais d'exception dans le handler */ }
    }

    /// <summary>Enregistre une erreur fatale et renvoie le chemin du fichier de crash.</summary>
    public static string? LogFatal(Exception ex, string origin)
    {
        Log(ex, origin);
        return _paths?.CrashLogFile;
    }

    private static void Log(Exception ex, string origin)
    {
        // Before Install runs there is no crash file path, so errors are silently dropped.
        if (_paths is null) return;
        try
        {
            var entry = $"[{DateTime.Now:O}] ({origin}) {ex}\n\n";
            File.AppendAllText(_paths.CrashLogFile, entry);
        }
        catch { /* ecriture impossible : ne surtout pas re-lever */ }
    }

    private static Exception Flatten(Exception ex)
        => (ex is AggregateException { InnerException: not null } ag) ? ag.InnerException : ex;
}
