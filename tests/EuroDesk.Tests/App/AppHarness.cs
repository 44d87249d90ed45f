using Xunit;
using System.Globalization;
using DeskSuite.Localization;
using EuroDesk.App;
using EuroDesk.App.Services;
using EuroDesk.Core.Entities;
using EuroDesk.Data;
using EuroDesk.Infrastructure;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace EuroDesk.Tests.App;

/// <summary>
/// The app's own container (App.ConfigureServices) over a data root in a temp folder, with a
/// catalogue made by the migration and an empty user database; dialogs answer as the test says.
/// </summary>
public sealed class AppHarness : IDisposable
{
    public AppPaths Paths { get; }
    public ServiceProvider Services { get; }
    public TestDialogs Dialogs { get; } = new();

    public AppHarness(params CoinType[] types)
    {
        Paths = new AppPaths(Path.Combine(Path.GetTempPath(), "eurodesk-app-" + Guid.NewGuid().ToString("N")));
        Paths.EnsureDirectories();
        TestDb.CreateCatalog(Paths.CatalogDatabase, types);
        using (var user = new UserDbContext(new DbContextOptionsBuilder<UserDbContext>().UseSqlite("Data Source=" + Paths.UserDatabase).Options))
            user.Database.EnsureCreated();
        var s = global::EuroDesk.App.App.ConfigureServices(Paths);
        s.AddSingleton<DialogService>(Dialogs);
        Services = s.BuildServiceProvider();
    }

    /// <summary>The app's French tables, in place before any test reads a string.</summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void UseFrench()
    {
        EuroDesk.App.Localization.Strings.Register();
        Localizer.Current.Culture = CultureInfo.GetCultureInfo("fr");
    }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public T Create<T>(params object[] args) => ActivatorUtilities.CreateInstance<T>(Services, args);

    /// <summary>Waits for work a view model started on its own (its constructor's load).</summary>
    public static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++) await Task.Delay(25);
        Assert.True(condition(), "condition not met in time");
    }

    public void Dispose()
    {
        Services.Dispose();
        SqliteConnection.ClearAllPools();
        try { Directory.Delete(Paths.Root, true); } catch { }
    }

    public class TestDialogs : DialogService
    {
        public bool Confirm { get; set; } = true;
        public string? SavePath { get; set; }
        public string? ImagePath { get; set; }
        public override Task<bool> ConfirmAsync(string title, string message) => Task.FromResult(Confirm);
        public override Task<string?> SaveFileAsync(string suggestedName, string extension, string description) => Task.FromResult(SavePath);
        public override Task<string?> PickImageAsync() => Task.FromResult(ImagePath);
    }
}
